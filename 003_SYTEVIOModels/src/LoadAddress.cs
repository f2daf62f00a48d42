/*
 * Models a load or unload address with its country, region, contacts and time windows. Country and
 * Region are fetched by their ids on first read. Contacts and times are loaded as children whose
 * LoadAddress_Id equals this Id. All four are cached in private fields. The Join on Country_Id
 * names the Country property, whose setter takes the joined object, and BeforeSaving turns a null
 * Address2 or CrmId into an empty string.
 */
using PriroTec.Persistence;
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using System.ComponentModel.DataAnnotations;

namespace SYTEVIO.Models
{
    public class LoadAddress : ModelBase
    {
        /// <summary>
        /// Caches for the lazy getters. They are not cleared when Country_Id or Region_Id change.
        /// </summary>
        private Country country = null;
        private Region region = null;
        private PersistenceList<LoadAddressContact> loadAddressContacts = null;
        private PersistenceList<LoadAddressTime> loadAddressTimes = null;
        #region Original properties

        [MappedProperty]
        [Required(ErrorMessage = "Naam is verplicht")]
        public string Name { get; set; }

        [MappedProperty]
        [Required(ErrorMessage = "Adres is verplicht")]
        public string Address { get; set; }

        [MappedProperty]
        public string Address2 { get; set; }

        [MappedProperty]
        [Required(ErrorMessage = "Postcode is verplicht")]
        public string ZipCode { get; set; }

        [MappedProperty]
        [Required(ErrorMessage = "Plaats is verplicht")]
        public string City { get; set; }

        /// <summary>
        /// On a non-nullable int, Required passes for any value, including 0.
        /// </summary>
        [MappedProperty]
        [Required(ErrorMessage = "Land is verplicht")]
        [Join(MappedOnProperty="Id", PutIntoProperty="Country", Model=typeof(Country))]
        public int Country_Id { get; set; }

        [MappedProperty]
        [Required(ErrorMessage = "Regio is verplicht")]
        public int Region_Id { get; set; }

        [MappedProperty]
        public string Telephone { get; set; }

        [MappedProperty]
        public string Fax { get; set; }

        [MappedProperty]
        public string Email { get; set; }

        /// <summary>
        /// IsLoadAddress and IsUnloadAddress are separate flags, so one address can be both.
        /// </summary>
        [MappedProperty]
        public bool IsLoadAddress { get; set; }

        [MappedProperty]
        public bool IsUnloadAddress { get; set; }

        [MappedProperty]
        public string Latitude { get; set; }

        [MappedProperty]
        public string Longitude { get; set; }

        [MappedProperty]
        public string Memo { get; set; }

        [MappedProperty]
        public string CrmId { get; set; }

        [MappedProperty]
        public bool Active { get; set; }
        #endregion

        #region Expanded properties

        [AccessOnQuery("Country_Id")]
        public Country Country
        {
            get
            {
                // Skipped when the Join or a caller has already filled the field through the
                // setter.
                if (country == null)
                {
                    country = ModelBaseFunctions.Get<Country>(Country_Id);
                }
                return country;
            }
            set
            {
                country = value;
            }
        }

        [AccessOnQuery("Region_Id")]
        public Region Region
        {
            get
            {
                // Region has no setter, so it always comes from Get by Region_Id on first read.
                if (region == null)
                {
                    region = ModelBaseFunctions.Get<Region>(Region_Id);
                }
                return region;
            }
        }

        [AccessOnQuery("LoadAddress_Id", false, true)]
        public PersistenceList<LoadAddressContact> LoadAddressContacts
        {
            get
            {
                // Fetched once as children by LoadAddress_Id. Assigning a list through the setter
                // replaces the cache.
                if (loadAddressContacts == null)
                    loadAddressContacts = ModelBaseFunctions.GetChilds<LoadAddressContact>("LoadAddress_Id", Id);
                return loadAddressContacts;
            }
            set
            {
                loadAddressContacts = value;
            }

        }

        [AccessOnQuery("LoadAddress_Id", false, true)]
        public PersistenceList<LoadAddressTime> LoadAddressTimes
        {
            get
            {
                // Follows the same pattern as the contacts: the first read loads the times by
                // LoadAddress_Id, and later reads use the cache.
                if (loadAddressTimes == null)
                    loadAddressTimes = ModelBaseFunctions.GetChilds<LoadAddressTime>("LoadAddress_Id", Id);
                return loadAddressTimes;
            }
            set
            {
                loadAddressTimes = value;
            }

        }
        #endregion
        /// <summary>
        /// Overrides the ModelBase hook to replace a null Address2 or CrmId with an empty string.
        /// Other optional strings, such as Fax, Email or Memo, are left untouched.
        /// </summary>
        public override void BeforeSaving()
        {
            if (Address2 == null)
                Address2 = "";
            if (CrmId == null)
                CrmId = "";
        }
    }
}
