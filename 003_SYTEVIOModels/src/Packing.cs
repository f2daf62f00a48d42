/*
 * Models a packing count for a customer, transportation unit and load address, sorted by
 * TotalCount. Its mutations are loaded as children whose Packing_Id equals this Id. Each related
 * object is fetched by id on first read and cached. TransportationUnit and LoadAddress also have
 * setters, which the Join attributes on their id properties name as targets.
 */
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using System.Collections.Generic;

namespace SYTEVIO.Models
{
    [OrderBy(Columns="TotalCount")]
    public class Packing : ModelBase
    {
        /// <summary>
        /// Caches for the lazy getters. None of them is cleared when an id property changes.
        /// </summary>
        private List<PackingMutation> mutations = null;

        private Customer customer = null;

        private TransportationUnit transportationUnit = null;

        private LoadAddress loadAddress = null;

        #region Original properties


        [MappedProperty]
        public int Customer_Id { get; set; }

        [MappedProperty]
        [Join(MappedOnProperty = "Id", PutIntoProperty = "TransportationUnit", Model = typeof(TransportationUnit))]
        public int TransportationUnit_Id { get; set; }

        [MappedProperty]
        public decimal TotalCount { get; set; }

        [MappedProperty]
        [Join(MappedOnProperty = "Id", PutIntoProperty = "LoadAddress", Model = typeof(LoadAddress))]
        public int LoadAddress_Id { get; set; }
        #endregion

        #region Expanded properties

        [AccessOnQuery("Packing_Id")]
        public List<PackingMutation> Mutations
        {
            get
            {
                if (mutations == null)
                {
                    // Loaded once, so mutations saved afterwards only show up after a fresh load
                    // of the packing.
                    mutations = ModelBaseFunctions.GetChilds<PackingMutation>("Packing_Id", Id);
                }
                return mutations;
            }
        }

        public Customer Customer
        {
            get
            {
                if (customer == null)
                {
                    // Customer has neither a setter nor a Join, so it is always fetched here by
                    // Customer_Id.
                    customer = ModelBaseFunctions.Get<Customer>(Customer_Id);
                }
                return customer;
            }
        }

        public TransportationUnit TransportationUnit
        {
            get
            {
                // Skipped when the Join or a caller has already supplied the unit through the
                // setter.
                if (transportationUnit == null)
                {
                    transportationUnit = ModelBaseFunctions.Get<TransportationUnit>(TransportationUnit_Id);
                }
                return transportationUnit;
            }
            set
            {
                transportationUnit = value;
            }
        }

        public LoadAddress LoadAddress
        {
            get
            {
                // Skipped when the Join or a caller has already supplied the address through the
                // setter.
                if (loadAddress == null)
                {
                    loadAddress = ModelBaseFunctions.Get<LoadAddress>(LoadAddress_Id);
                }
                return loadAddress;
            }
            set
            {
                loadAddress = value;
            }
        }
        #endregion
    }
}
