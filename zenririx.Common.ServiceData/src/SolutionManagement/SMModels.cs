/*
 * Wrappers and payloads for manual orders: array wrappers for orders and customer accounts,
 * payment details for an order, installation data held as a raw JSON string, and a deployment
 * linked to its order instance.
 */
namespace zenririx.Common.ServiceData.SolutionManagement
{
    public class SolutionManualOrdersDTO
    {
        public ManualOrderDTO[] Orders { get; set; }
    }

    public class SolutionManualOrderPaymentDTO
    {
        public string Url { get; set; }
        /// <summary>
        /// Nullable, so a payment request can leave out the user count.
        /// </summary>
        public int? NumberOfUsers { get; set; }
        public string CustomerId { get; set; }
        public string CustomerDisplayName { get; set; }
        public string CustomerEmail { get; set; }
    }

    public class SolutionManualOrderCustomerAccountsDTO
    {
        public ManualOrderCustomerAccountDTO[] Accounts { get; set; }
    }

    public class ManualOrderInstallationDataDTO
    {
        public string InstallationDataJSON { get; set; }
    }

    public class SolutionManualDeploymentDTO : SolutionDeploymentDTO
    {
        public int OrderInstanceId { get; set; }
    }
}
