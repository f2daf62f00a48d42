/*
 * Records one change to a Packing, linked by Packing_Id, with its date, loaded and unloaded
 * quantities, balance, memo and order id. LoadAddress and TransportationUnit are fetched by id on
 * first read and cached. BeforeSaving turns a null Memo into an empty string.
 */
using System;
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Attributes;

namespace SYTEVIO.Models
{
    public class PackingMutation : ModelBase
    {
        /// <summary>
        /// Caches for the read-only getters below. They keep the first loaded object even if the
        /// ids change.
        /// </summary>
        private LoadAddress loadAddress = null;

        private TransportationUnit transportationUnit = null;

        #region Original properties


        [MappedProperty]
        public int Packing_Id { get; set; }

        [MappedProperty]
        public DateTime Date { get; set; }

        [MappedProperty]
        public decimal Balance { get; set; }

        [MappedProperty]
        public int TransportationUnit_Id { get; set; }

        [MappedProperty]
        public int LoadAddress_Id { get; set; }

        [MappedProperty]
        public int Order_Id { get; set; }

        [MappedProperty]
        public decimal Loaded { get; set; }

        [MappedProperty]
        public decimal Unloaded { get; set; }

        [MappedProperty]
        public string Memo { get; set; }

        #endregion

        public override void BeforeSaving()
        {
            // Memo is the only field normalised here; other values stay as they were set.
            if (Memo == null)
                Memo = "";
        }

        public LoadAddress LoadAddress
        {
            get
            {
                if (loadAddress == null)
                {
                    loadAddress = ModelBaseFunctions.Get<LoadAddress>(LoadAddress_Id);
                }
                return loadAddress;
            }
        }

        public TransportationUnit TransportationUnit
        {
            get
            {
                if (transportationUnit == null)
                {
                    transportationUnit = ModelBaseFunctions.Get<TransportationUnit>(TransportationUnit_Id);
                }
                return transportationUnit;
            }
        }

    }
}
