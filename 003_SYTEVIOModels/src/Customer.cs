/*
 * Holds a customer's company, contact, address, billing and discount data as a persisted model
 * whose properties are marked for mapping. Related rows (countries, contacts and linked load
 * addresses) are fetched lazily on first read through the base class lookups and cached in private
 * fields. Later reads reuse those instances until a setter replaces them. BeforeSaving runs before
 * persistence: it turns several null strings into empty ones, copies the main address into an
 * empty mailing address, and falls back to the general email for the planning and administration
 * addresses.
 */
using System;
using System.ComponentModel.DataAnnotations;

using PriroTec.Persistence;
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Attributes;

namespace SYTEVIO.Models
{
    /// <summary>
    /// Default sort used when customers are listed: by company name, then by city.
    /// </summary>
    [OrderBy(Columns = "CompanyName, City")]
    public class Customer : ModelBase
    {
        [MappedProperty, Required]
        public string CompanyName { get; set; }

        /// <summary>
        /// The backing field starts empty, and the getter writes an empty string back over a stored
        /// null, so Telephone never reads as null even after a null assignment; Fax, Email and
        /// UserName below follow the same pattern.
        /// </summary>
        private string telephone = "";
        [MappedProperty]
        public string Telephone
        {
            get
            {
                if (telephone == null)
                    telephone = "";
                return this.telephone;
            }
            set
            {
                this.telephone = value;
            }
        }

        private string fax = "";
        [MappedProperty]
        public string Fax
        {
            get
            {
                if (fax == null)
                    fax = "";
                return fax;
            }
            set
            {
                fax = value;
            }
        }

        private string email = "";
        [MappedProperty]
        public string Email
        {
            get
            {
                if (email == null)
                    email = "";
                return email;
            }
            set
            {
                email = value;
            }
        }

        private string userName = "";
        [MappedProperty]
        public string UserName
        {
            get
            {
                if (userName == null)
                    userName = "";
                return userName;
            }
            set
            {
                userName = value;
            }
        }

        [MappedProperty]
        public string EmailPlanning { get; set; }

        [MappedProperty]
        public string EmailAdministration { get; set; }

        [MappedProperty]
        public string MailingAddress { get; set; }

        [MappedProperty]
        public string MailingAddress2 { get; set; }

        [MappedProperty]
        public string MailingZipCode { get; set; }

        [MappedProperty]
        public string MailingCity { get; set; }

        /// <summary>
        /// Foreign key for the mailing country; BeforeSaving copies Country_Id here when the
        /// mailing address is empty.
        /// </summary>
        [MappedProperty]
        public int Mailing_Country_Id { get; set; }
        /// <summary>
        /// Cache for MailingCountry, filled from Mailing_Country_Id only while the field is null,
        /// so a later change of that id is not picked up once a country has been cached.
        /// </summary>
        private Country mailingCountry;
        [AccessOnQuery("Country_Id", false, false)]
        public Country MailingCountry
        {
            get
            {
                if (mailingCountry == null)
                {
                    mailingCountry = Get<Country>(this.Mailing_Country_Id);
                }
                return mailingCountry;
            }
        }

        [MappedProperty,Required]
        public string Address { get; set; }

        [MappedProperty]
        public string Address2 { get; set; }

        [MappedProperty, Required]
        public string ZipCode { get; set; }

        [MappedProperty, Required]
        public string City { get; set; }

        /// <summary>
        /// The Join attribute declares that Country_Id matches Country.Id and that the joined row
        /// goes into the Country property, so queries can fill Country without a separate lookup.
        /// </summary>
        [MappedProperty]
        [Join(MappedOnProperty = "Id", PutIntoProperty = "Country", Model = typeof(Models.Country))]
        public int Country_Id { get; set; }

        /// <summary>
        /// Cached country; the setter lets a joined or caller-supplied instance take the place of
        /// the lazy lookup.
        /// </summary>
        Country country = null;
        [AccessOnQuery("Country_Id", false, false)]
        public Country Country
        {
            get
            {
                if (country == null)
                {
                    country = Get<Models.Country>(this.Country_Id);
                }
                return country;
            }
            set
            {
                this.country = value;
            }
        }

        [MappedProperty]
        public string TaxNumber { get; set; }

        [MappedProperty]
        public string CoCNumber { get; set; }

        /// <summary>
        /// Read-only alias of CompanyName, not marked as mapped.
        /// </summary>
        public String Name
        {
            get
            {
                return this.CompanyName;
            }
        }

        [MappedProperty]
        public string BankAccountNumber { get; set; }

        [MappedProperty]
        public string BankAccountName { get; set; }

        [MappedProperty]
        public string DebtorNumber { get; set; }

        [MappedProperty]
        public Models.QuantityDiscountType PreferedDiscountType { get; set; }

        [MappedProperty]
        public bool Blocked { get; set; }

        [MappedProperty]
        public string BlockReason { get; set; }

        /// <summary>
        /// Exposes the underlying value of PreferedDiscountType as an int; not mapped.
        /// </summary>
        public int PreferedDiscountTypeInt
        {
            get
            {
                return (int)this.PreferedDiscountType;
            }
        }

        [MappedProperty]
        public bool OnlyDiscountQualities { get; set; }

        [MappedProperty]
        public decimal FixedFuelPercentage { get; set; }

        [MappedProperty]
        public bool Active { get; set; }

        [MappedProperty]
        public string Password { get; set; }

        /// <summary>
        /// Contacts are loaded on first read as children whose Customer_Id equals this customer's
        /// Id, then cached; assigning null makes the next read query again.
        /// </summary>
        private PersistenceList<CustomerContact> customerContacts;
        [AccessOnQuery("Customer_Id", false, true)]
        public PersistenceList<CustomerContact> CustomerContacts
        {
            get
            {
                if (customerContacts == null)
                {
                    customerContacts = GetChilds<CustomerContact>("Customer_Id", this.Id);
                }
                return customerContacts;
            }
            set
            {
                customerContacts = value;
            }
        }

        private PersistenceList<CustomerLoadAddress> customerLoadAddresses;
        [AccessOnQuery("Customer_Id", false, true)]
        public PersistenceList<CustomerLoadAddress> CustomerLoadAddresses
        {
            get
            {
                if (customerLoadAddresses == null)
                {
                    // Joins the link rows with the load address table, keeps only links whose load
                    // address has a name, and sorts by that name; the Id is concatenated into the
                    // condition text.
                    customerLoadAddresses = Join<CustomerLoadAddress>("customerloadaddresses.Customer_Id = " + this.Id + " and loadaddresses.Name is not null ORDER BY loadaddresses.Name");
                }
                return customerLoadAddresses;
            }
            set
            {
                customerLoadAddresses = value;
            }
        }

        public override void BeforeSaving()
        {
            // Optional text columns are stored as empty strings rather than null.
            if (Address2 == null)
                this.Address2 = "";
            if (MailingAddress2 == null)
                this.MailingAddress2 = "";
            if (BankAccountName == null)
                this.BankAccountName = "";
            if (BankAccountNumber == null)
                this.BankAccountNumber = "";

            // With no mailing address and a non-empty main address, the whole main address block
            // including the country is copied; e.g. Address "Main 1", ZipCode "1234AB" and an
            // empty MailingAddress make every mailing field equal to its main counterpart.
            if (string.IsNullOrEmpty(MailingAddress) && Address != "")
            {
                MailingAddress = Address;
                MailingZipCode = ZipCode;
                MailingAddress2 = Address2;
                MailingCity = City;
                Mailing_Country_Id = Country_Id;
            }

            // Empty planning and administration emails fall back to Email, whose getter never
            // returns null.
            if (string.IsNullOrEmpty(this.EmailPlanning))
            {
                this.EmailPlanning = this.Email;
            }

            if (string.IsNullOrEmpty(this.EmailAdministration))
            {
                this.EmailAdministration = this.Email;
            }
        }
    }
}
