/*
 * Persisted contact person belonging to a customer, linked by Customer_Id;
 * Customer.CustomerContacts loads these as children on that key. Only Name is marked as required.
 */
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using System;
using System.ComponentModel.DataAnnotations;

namespace SYTEVIO.Models
{
    public class CustomerContact : ModelBase
    {
        [MappedProperty]
        public int Customer_Id { get; set; }

        [MappedProperty, Required]
        public String Name { get; set; }

        [MappedProperty]
        public string Telephone { get; set; }

        [MappedProperty]
        public string Mobile { get; set; }

        [MappedProperty]
        public string Email { get; set; }

        [MappedProperty]
        public string Function { get; set; }
    }
}
