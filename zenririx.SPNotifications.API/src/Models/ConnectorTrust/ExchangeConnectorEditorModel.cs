/*
 * Extends the base connector editor data with a required sender email, validated by data
 * annotations, plus an article value for the access policy.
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
