using System;

namespace zenririx.PartnerPortal.Shared.SPfx
{
    // Starting from v6.8 of the SPfx we are building one SPfx solution and deploying it to multiple SharepointApps, depending on application type (sknAppTypes enum)
    // During build time each of these apps gets its unique ID, and a 'place-holder' ID is kept in the constants file, refactoring the existing
    // zenririx.common.constants.js to achieve it might create integration issues with all the parts of the system untill everything is refactored 
    // to be able to work with the new approach, therefore we are introducing this class that should ease the process of mapping the original ID with the place holder ID;
    // The ComponentBuildItem is a wrapper around those two IDens, created with the build process
    public class ComponentBuildItem
    {
        public ComponentBuildItem(SPfxSolutionComponentType componentType, string appUniqueName, Guid originalComponentId)
        {
            ComponentType = componentType;
            AppUniqueName = appUniqueName;
            OriginalComponentId = originalComponentId;
        }
        public SPfxSolutionComponentType ComponentType { get; }
        public string AppUniqueName { get; }
        public Guid OriginalComponentId { get; }
        /// <summary>
        /// The only mutable member. It holds Guid.Empty until set, while OriginalComponentId keeps
        /// its constructed value.
        /// </summary>
        public Guid ComponentId { get; set; }
    }
}
