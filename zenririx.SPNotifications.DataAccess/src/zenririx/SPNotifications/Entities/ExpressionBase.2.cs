/*
 * Abstract base that adds a required expression string to the shared calculation base for derived
 * types.
 */
namespace zenririx.SPNotifications.Entities
{
    using System.ComponentModel.DataAnnotations;
    using zenririx.SPNotifications.DataAccess.Entities;


    public abstract class ExpressionBase : CalculationBase
    {
        /// <summary>
        /// Data-annotation validation rejects null, empty or whitespace-only expressions here.
        /// </summary>
        [Required]
        public string Expression { get; set; }
    }
}
