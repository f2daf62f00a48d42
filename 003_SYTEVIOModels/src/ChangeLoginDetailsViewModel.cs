/*
 * Form model for changing login details, checked through data annotations; the user name is
 * required and the new password must be entered twice.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace SYTEVIO.Models
{
    public class ChangeLoginDetailsViewModel
    {
        
        [Required]
        public string UserName { get; set; }

        [Required(ErrorMessage = "Vul je wachtwoord in")]
        [DataType(DataType.Password)]
        [StringLength(25, ErrorMessage = "Wachtwoord moet tussen de 8 en 25 karakters zijn", MinimumLength = 8)]
        public string NewPassword { get; set; }

        /// <summary>
        /// Must equal NewPassword and, when given, be 8 to 25 characters long; a mismatch reports
        /// the Compare message.
        /// </summary>
        [DataType(DataType.Password)]
        [Compare("NewPassword", ErrorMessage = "wachtwoorden komen niet overeen")]
        [StringLength(25, ErrorMessage = "Wachtwoord moet tussen de 8 en 25 karakters zijn", MinimumLength = 8)]
        public string ConfirmPassword { get; set; }
    }
}
