/*
 * Holds a region with a name, a code and the owning Country_Id. Country.Regions loads regions as
 * children of a country, and LoadAddress and QuantityDiscount fetch a region by its Id.
 */
using System.ComponentModel.DataAnnotations;
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Attributes;


namespace SYTEVIO.Models
{
    /// <summary>
    /// Represents a Region
    /// </summary>
    public class Region : ModelBase
    {
        #region Original properties

        [MappedProperty]
        [Required]
        public string Name { get; set; }

        [MappedProperty]
        [Required]
        public string Code { get; set; }

        [MappedProperty]
        public int Country_Id
        {
            get;
            set;
        }

        #endregion Properties

        #region Functions

        /// <summary>
        /// Not cached: every call fetches the country again by Country_Id.
        /// </summary>
        public Country GetCountry()
        {
            return ModelBaseFunctions.Get<Country>(Country_Id);
        }

        #endregion
    }
}
