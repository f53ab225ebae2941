/*
 * Names a list of SelectiveDeploymentOptionDTO entries and adds no members of its own.
 */
namespace zenririx.Common.ServiceData.SelectiveDeployment
{
    using System.Collections.Generic;

    public class SelectiveDeploymentOptionsDTO: List<SelectiveDeploymentOptionDTO>
    {

    }
}
