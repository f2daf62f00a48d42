/*
 * Holds a driver's personal, contract and login data as mapped fields, sorted by first name and
 * then last name. Optional text fields never read as null, because their getters swap a null for
 * an empty string and keep it. Name builds a display name from the name parts. Country is fetched
 * from Country_Id on first read, and LeaveDays loads the driver's DriverLeaveHours rows by
 * Driver_Id on first read and keeps them.
 */
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using System;
using System.ComponentModel.DataAnnotations;
using PriroTec.Persistence;
using System.Web.Script.Serialization;

namespace SYTEVIO.Models
{
    [OrderBy(Columns = "FirstName, LastName")]
    public class Driver : ModelBase
    {
        [MappedProperty]
        [Required]
        public string FirstName { get; set; }

        /// <summary>
        /// Starts as empty; a null assigned later becomes an empty string on the next read, and
        /// TelHome, TelMobile, Email and Memo follow the same pattern.
        /// </summary>
        private string middleName = string.Empty;
        [MappedProperty]
        public string MiddleName { get { if (middleName == null) middleName = ""; return middleName; } set { middleName = value; } }

        [MappedProperty]
        [Required]
        public string LastName { get; set; }

        [MappedProperty]
        [Required]
        public string Address { get; set; }

        [MappedProperty]
        [Required]
        public string ZipCode { get; set; }

        [MappedProperty]
        [Required]
        public string City { get; set; }

        [MappedProperty]
        [Required]
        [Join(MappedOnProperty = "Id", PutIntoProperty = "Country", Model = typeof(Country))]
        public int Country_Id { get; set; }

        /// <summary>
        /// Decimal, so fractions of a day such as 0.5 can be stored.
        /// </summary>
        [MappedProperty]
        public decimal MaxLeaveDays { get; set; }

        private string telHome = string.Empty;
        [MappedProperty]
        public string TelHome { get { if (telHome == null) telHome = ""; return telHome; } set { telHome = value; } }

        private string telMobile = string.Empty;
        [MappedProperty]
        public string TelMobile { get { if (telMobile == null) telMobile = ""; return telMobile; } set { telMobile = value; } }

        private string email = string.Empty;
        [MappedProperty]
        public string Email { get { if (email == null) email = ""; return email; } set { email = value; } }

        [MappedProperty]
        [Required]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}", ApplyFormatInEditMode = true)]
        public DateTime DateEmployed { get; set; }

        [MappedProperty]
        [Required]
        public decimal ContractHours { get; set; }

        private string memo = string.Empty;
        [MappedProperty]
        public string Memo { get { if (memo == null) memo = ""; return memo; } set { memo = value; } }

        [MappedProperty]
        [Required]
        public string SSN { get; set; }

        [MappedProperty]
        [Required]
        public string EmployeeNumber { get; set; }

        [MappedProperty]
        public int Charter_Id { get; set; }

        [MappedProperty]
        public bool Active { get; set; }

        /// <summary>
        /// Joins first, middle and last name with single spaces and trims the ends. For example
        /// "A", "B", "C" gives "A B C", and an empty middle name gives "A C". A null FirstName
        /// gives "C", because null concatenates as empty and Trim drops the leading space.
        /// </summary>
        public string Name
        {
            get
            {
                string value = FirstName;

                // The property turns a null middle name into an empty string.
                if (MiddleName.Length > 0)
                {
                    value += " " + MiddleName;
                }

                value += " " + LastName;

                return value.Trim();
            }
        }

        /// <summary>
        /// Cached on first read; unlike the getters in Ride and DriverLeave, this one does not
        /// check for an id above zero, so a Country_Id of 0 is still passed to Get.
        /// </summary>
        private Country country;
        [AccessOnQuery("Country_Id", false, false)]
        public Country Country
        {
            get
            {
                if (country == null)
                {
                    country = Get<Country>(Country_Id);
                }

                return country;
            }
            set { country = value; }
        }

        [MappedProperty]
        public string Password { get; set; }

        [MappedProperty]
        public string Username { get; set; }

        [MappedProperty]
        public string AuthToken { get; set; }

        [MappedProperty]
        public string Version { get; set; }

        /// <summary>
        /// No setter, so the list loaded by GetChilds on first read stays for the life of this
        /// object, and rows added elsewhere later are not seen. ScriptIgnore keeps
        /// JavaScriptSerializer from writing this property, so serializing a driver does not run
        /// the child query.
        /// </summary>
        private PersistenceList<DriverLeaveHours> leaveDays = null;
        [AccessOnQuery("Driver_Id", false, false)]
        [ScriptIgnore]
        public PersistenceList<DriverLeaveHours> LeaveDays
        {
            get
            {
                if (leaveDays == null)
                {
                    leaveDays = ModelBaseFunctions.GetChilds<DriverLeaveHours>("Driver_Id", Id);
                }

                return leaveDays;
            }
        }
    }
}
