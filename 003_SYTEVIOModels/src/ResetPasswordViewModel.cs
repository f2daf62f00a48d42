/*
 * Form model for setting a new password with a reset token, carrying the token alongside the
 * password and its confirmation.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace SYTEVIO.Models
{
    public class ResetPasswordViewModel
    {
        [Required(ErrorMessage = "Vul je wachtwoord in")]
        [DataType(DataType.Password)]
        [StringLength(25, ErrorMessage = "Wachtwoord moet tussen de 8 en 25 karakters zijn", MinimumLength = 8)]
        public string Password { get; set; }

        /// <summary>
        /// Must equal Password; this Compare has no custom message, so the default mismatch text is
        /// shown.
        /// </summary>
        [Required(ErrorMessage = "Vul je wachtwoord in")]
        [DataType(DataType.Password)]
        [Compare("Password")]
        [StringLength(25, ErrorMessage = "Wachtwoord moet tussen de 8 en 25 karakters zijn", MinimumLength = 8)]
        public string ConfirmPassword { get; set; }

        public string Token { get; set; }
    }
}
