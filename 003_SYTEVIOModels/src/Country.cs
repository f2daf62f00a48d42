/*
 * Holds a country record whose country code is kept in upper case. Its regions are loaded lazily
 * as children keyed on this country's Id, and the list is cached after the first read.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PriroTec.Persistence;
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Attributes;

namespace SYTEVIO.Models
{
    /// <summary>
    /// This class represents a Country
    /// </summary>
    [OrderBy(Columns = "Name")]
    public class Country : ModelBase
    {
        private PersistenceList<Region> regions = null;

        /// <summary>
        /// Starts empty, so CountryCode reads as an empty string until it is set.
        /// </summary>
        private string countryCode = String.Empty;

        [MappedProperty]
        [Required]
        public string Name { get; set; }

        [MappedProperty]
        [Required]
        public string CountryCode
        {
            get
            {
                return countryCode;
            }
            set
            {
                // The value must not be null, because ToUpper is called on it directly. Codes are
                // stored in upper case, so nl becomes NL.
                countryCode = value.ToUpper();
            }
        }

        [MappedProperty]
        [Required]
        public string TelephoneCountryCode { get; set; }

        [MappedProperty]
        public int CalculateLength { get; set; }

        [MappedProperty]
        public bool IsActive { get; set; }

        [AccessOnQuery("Country_Id", false, true)]
        public PersistenceList<Region> Regions
        {
            get
            {
                // Loaded once; later reads return the cached list even if regions are added to the
                // store afterwards.
                if (regions == null)
                {
                    regions = ModelBaseFunctions.GetChilds<Region>("Country_id", Id);
                }
                return regions;
            }
        }
    }
}
