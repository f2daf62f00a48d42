/*
 * Holds a role's name and description; UserInRole rows point to it by UserRole_Id.
 */
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Attributes;

namespace SYTEVIO.Models
{
    /// <summary>
    /// This class represents a UserRole
    /// </summary>
    public class UserRole : ModelBase
    {
        #region Original properties

        [MappedProperty]
        public string Name { get; set; }

        [MappedProperty]
        public string Description { get; set; }

        #endregion Properties
    }
}
