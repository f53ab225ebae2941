/*
 * Implicit values: None is 0, FullDeployment 1, SelectiveDeployment 2.
 */
namespace zenririx.PartnerPortal.Shared.SelectiveDeployment
{
    public enum EDeploymentType
    {
        None,
        FullDeployment,
        SelectiveDeployment
    }
}
