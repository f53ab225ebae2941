/*
 * Customer account that adds an email address to the base fields.
 */
namespace zenririx.Common.ServiceData.SolutionManagement;

public class ManualOrderCustomerAccountDTO : CustomerAccountBaseDTO
{
    public string Email { get; set; }
}
