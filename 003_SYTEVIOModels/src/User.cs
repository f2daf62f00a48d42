/*
 * Holds a user account and lazily loads its role links as UserInRole children whose User_Id equals
 * this Id, caching the list after the first read. Name, Username and EmailAddress are marked
 * required, while Password, AuthToken and Version are optional strings. Customer_Id links the user
 * to a customer by id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PriroTec.Persistence;
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Attributes;

namespace SYTEVIO.Models
{
    /// <summary>
    /// This class represents a User
    /// </summary>
    public class User : ModelBase
    {
        private PersistenceList<UserInRole> userRoles = null;

        #region Original properties

        [MappedProperty]
        [Required]
        public string Name { get; set; }

        [MappedProperty]
        [Required]
        public string Username { get; set; }

        [MappedProperty]
        [Required]
        public string EmailAddress { get; set; }

        [MappedProperty]
        public string Password { get; set; }

        [MappedProperty]
        public int Customer_Id { get; set; }

        [MappedProperty]
        public bool IsActive { get; set; }

        [MappedProperty]
        public string AuthToken { get; set; }

        [MappedProperty]
        public string Version { get; set; }

        #endregion Properties

        #region Expanded properties

        [AccessOnQuery("User_Id", true, true)]
        public PersistenceList<UserInRole> Roles
        {
            get
            {
                if (userRoles == null)
                {
                    // Fetched only while the cache is empty. Assigning Roles replaces the list
                    // that later reads return.
                    userRoles = ModelBaseFunctions.GetChilds<UserInRole>("User_Id", Id);
                }
                return userRoles;
            }
            set
            {
                userRoles = value;
            }
        }

        #endregion Expanded properties
    }
}
