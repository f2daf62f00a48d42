/*
 * Holds one contact person of a LoadAddress, linked through LoadAddress_Id, which
 * LoadAddress.LoadAddressContacts uses to load contacts as children. Name, telephone, mobile,
 * email and function are all marked required.
 */
using System.ComponentModel.DataAnnotations;
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Attributes;


namespace SYTEVIO.Models
{
    /// <summary>
    ///  Represents a contact for <see cref="LoadAddress"/>
    /// </summary>
    public class LoadAddressContact : ModelBase
    {

        #region Original properties


        /// <summary>
        /// Must equal the owning LoadAddress's Id for the contact to appear in that address's list.
        /// </summary>
        [MappedProperty]
        public int LoadAddress_Id { get; set; }

        [MappedProperty]
        [Required]
        public string Name { get; set; }

        [MappedProperty]
        [Required]
        public string Telephone { get; set; }

        [MappedProperty]
        [Required]
        public string Mobile { get; set; }

        [MappedProperty]
        [Required]
        public string Email { get; set; }

        [MappedProperty]
        [Required]
        public string Function { get; set; }
        #endregion
    }
}
