/*
 * Holds one time window of a LoadAddress, linked through LoadAddress_Id, with separate flags for
 * loading and unloading within that window.
 */
using System;
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Attributes;


namespace SYTEVIO.Models
{
    /// <summary>
    ///  Represents a time to load/unload for <see cref="LoadAddress"/>
    /// </summary>
    public class LoadAddressTime : ModelBase
    {

        #region Original properties


        [MappedProperty]
        public int LoadAddress_Id { get; set; }

        /// <summary>
        /// Stored as a plain int. No range is enforced here, so any int is accepted.
        /// </summary>
        [MappedProperty]
        public int DayOfWeek { get; set; }

        [MappedProperty]
        public DateTime TimeStart { get; set; }

        [MappedProperty]
        public DateTime TimeEnd { get; set; }

        [MappedProperty]
        public bool CanLoad { get; set; }

        [MappedProperty]
        public bool CanUnLoad { get; set; }
        #endregion
    }
}
