/*
 * Models an invoice together with its customer, contact, user, lines and log entries, each fetched
 * by id on first read and cached in a private field unless a caller sets it. The Join attributes
 * on Customer_Id and User_Id name the Customer and User properties, whose setters accept the
 * joined objects. GetTaxes and GetTotalTax both compute each line's tax as Total divided by 100
 * times the Tax percentage. GetTaxes groups the results by rate, while GetTotalTax adds them into
 * one sum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence;

namespace SYTEVIO.Models
{
    /// <summary>
    ///  Represents an invoice
    /// </summary>
    public class Invoice : ModelBase
    {
        /// <summary>
        /// Caches for the lazy getters below. Setting a property replaces its cache, but the cache
        /// is not cleared when the matching id changes.
        /// </summary>
        private PersistenceList<InvoiceLine> invoiceLines = null;
        private Customer customer = null;
        private CustomerContact customerContact = null;
        private User user = null;

        #region Original properties

        [MappedProperty]
        [Join(MappedOnProperty = "Id", PutIntoProperty = "Customer", Model = typeof(Customer))]
        public int Customer_Id { get; set; }

        [MappedProperty]
        public InvoiceCreditType CreditType { get; set; }

        [MappedProperty]
        public int Contact_Id { get; set; }

        [MappedProperty]
        public DateTime OrderDate { get; set; }

        [MappedProperty]
        [Join(MappedOnProperty = "Id", PutIntoProperty = "User", Model = typeof(User))]
        public int User_Id { get; set; }

        [MappedProperty]
        public InvoiceType Type { get; set; }

        [MappedProperty]
        public string Description { get; set; }

        [MappedProperty]
        public string MuisResponse { get; set; }

        [MappedProperty]
        public string MuisInvoiceNumber { get; set; }

        [MappedProperty]
        public decimal TotalPriceExcl { get; set; }

        [MappedProperty]
        public decimal TotalPriceIncl { get; set; }

        [MappedProperty]
        public bool Accepted { get; set; }

        [MappedProperty]
        public bool IsMailed { get; set; }

        [MappedProperty]
        public bool Exported { get; set; }
        #endregion

        #region Expanded properties

        public string DebtorNumber
        {
            get
            {
                // Reads through Customer, so the first read may trigger a fetch by Customer_Id.
                return this.Customer.DebtorNumber;
            }
            // Discards any value it is given, so DebtorNumber always reflects the customer record.
            set
            { }
        }

        [MappedProperty]
        public string OriginalMuisInvoiceNumber { get; set; }

        [AccessOnQuery("Invoice_Id", false, true)]
        public PersistenceList<InvoiceLine> InvoiceLines
        {
            get
            {
                // An invoice with an Id of 0 or less gets no query, so the getter returns null
                // until a list is assigned. GetTaxes and GetTotalTax depend on this list.
                if (invoiceLines == null && Id > 0)
                {
                    invoiceLines = ModelBaseFunctions.GetChilds<InvoiceLine>("Invoice_Id", Id);
                }
                return invoiceLines;
            }
            set
            {
                invoiceLines = value;
            }
        }

        [AccessOnQuery("Customer_Id")]
        public Customer Customer
        {
            get
            {
                if (customer == null)
                {
                    customer = ModelBaseFunctions.Get<Customer>(Customer_Id);
                }
                return customer;
            }
            set
            {
                customer = value;
            }
        }

        [AccessOnQuery("Contact_Id")]
        public CustomerContact CustomerContact
        {
            get
            {
                if (customerContact == null)
                {
                    customerContact = ModelBaseFunctions.Get<CustomerContact>(Contact_Id);
                }
                return customerContact;
            }
            set
            {
                customerContact = value;
            }
        }

        [AccessOnQuery("User_Id")]
        public User User
        {
            get
            {
                if (user == null)
                {
                    user = ModelBaseFunctions.Get<User>(User_Id);
                }
                return user;
            }
            set
            {
                user = value;
            }
        }

        private List<InvoiceLog> invoiceLogs = null;

        public List<InvoiceLog> InvoiceLogs
        {
            get
            {
                // Parameterised query for this invoice's log entries, newest TimeStamp first. The
                // result is cached after the first read.
                if (invoiceLogs == null)
                    invoiceLogs = ModelBaseFunctions.Find<InvoiceLog>("Invoice_Id = @invoice order by TimeStamp desc", new { invoice = Id });
                return invoiceLogs;
            }
            set
            {
                invoiceLogs = value;
            }
        }

        /// <summary>
        /// Returns the summed tax per tax rate: each key is a line's Tax percentage and each value
        /// the total tax of all lines at that rate. For example, lines of 200 and 100 at 21 plus
        /// one of 50 at 9 give 21 mapping to 63 and 9 mapping to 4.5.
        /// </summary>
        public Hashtable GetTaxes()
        {
            Hashtable ht = new Hashtable();
            // Needs InvoiceLines to be non-null. With no lines, the table comes back empty.
            foreach (InvoiceLine il in InvoiceLines)
            {
                // The first line at a given rate seeds that key with zero, so the cast below
                // always finds a decimal.
                if (!ht.ContainsKey(il.Tax))
                {
                    ht.Add(il.Tax, decimal.Zero);
                }

                decimal total = (decimal)ht[il.Tax];
                // Line tax is Total / 100 * Tax, so a total of 200 at 21 gives 42.
                total += (il.Total / 100) * il.Tax;

                ht[il.Tax] = total;
            }
            return ht;
        }

        public decimal GetTotalTax()
        {
            // Applies the same per-line formula as GetTaxes and sums it, so the result equals the
            // sum of GetTaxes' values. An empty list gives zero.
            return InvoiceLines.Sum(x => (x.Total / 100) * x.Tax);
        }

        #endregion
    }
}
