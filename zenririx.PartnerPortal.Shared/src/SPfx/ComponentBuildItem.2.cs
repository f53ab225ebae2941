/*
 * Describes one SPfx component to build: its type, owning app name and source component id, all
 * fixed at construction, plus a ComponentId that can be assigned later.
 */
using System;

namespace zenririx.PartnerPortal.Shared.SPfx
{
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

        public Guid ComponentId { get; set; }
    }
}
