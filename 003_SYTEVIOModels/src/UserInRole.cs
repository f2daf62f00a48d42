/*
 * Links a User to a UserRole through User_Id and UserRole_Id. User.Roles loads these rows as
 * children, and Role fetches the UserRole by UserRole_Id on first read and caches it.
 */
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Attributes;

namespace SYTEVIO.Models
{
    /// <summary>
    /// This class represents a Role for a User
    /// </summary>
    public class UserInRole : ModelBase
    {
        private UserRole role = null;

        #region Original properties

        [MappedProperty]
        public int User_Id { get; set; }

        [MappedProperty]
        public int UserRole_Id { get; set; }

        #endregion Properties

        #region Expanded properties

        [AccessOnQuery("User_Id")]
        public UserRole Role
        {
            get
            {
                if (role == null)
                {
                    // Cached after the first read, so a later change to UserRole_Id does not
                    // change what Role returns.
                    role = ModelBaseFunctions.Get<UserRole>(UserRole_Id);
                }
                return role;
            }
        }

        #endregion Expanded properties
    }
}
