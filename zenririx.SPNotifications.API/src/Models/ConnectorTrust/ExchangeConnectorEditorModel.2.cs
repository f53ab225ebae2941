/*
 * Adds to the shared connector editor fields a sender address, which model validation requires and
 * checks for email format.
 */
using System.ComponentModel.DataAnnotations;

namespace zenririx.SPNotifications.API.Models.ConnectorTrust
{
    public class ExchangeConnectorEditorModel : BaseConnectorEditorModel
    {
        [Required]
        [EmailAddress(ErrorMessage = "Email is not valid.")]
        [Display(Name = "Mail sender")]
        public string SenderEmail { get; set; }

        public string ApplicationAccessPolicyArticle { get; set; }
    }
}
