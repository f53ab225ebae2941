/*
 * Base for calculations defined by an expression string, which validation requires to be present.
 */
using System.ComponentModel.DataAnnotations;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.Entities
{
    public abstract class ExpressionBase : CalculationBase
    {
        [Required]
        public string Expression { get; set; }
    }
}  
