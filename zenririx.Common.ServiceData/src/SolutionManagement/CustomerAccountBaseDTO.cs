/*
 * Customer account with a numeric Id, a string CustomerId and a display name.
 */
namespace zenririx.Common.ServiceData.SolutionManagement;

public class CustomerAccountBaseDTO
{
    public int Id { get; set; }

    public string CustomerId { get; set; }
    public string DisplayName { get; set; }
}
