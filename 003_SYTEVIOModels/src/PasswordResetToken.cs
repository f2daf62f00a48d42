/*
 * Stores a password reset token string against the customer it was issued for, through
 * Customer_Id.
 */
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using System.Web;

namespace SYTEVIO.Models
{
    public class PasswordResetToken : ModelBase
    {
        [MappedProperty]
        public int Customer_Id { get; set; }

        [MappedProperty]
        public string Token { get; set; }
    }
}
