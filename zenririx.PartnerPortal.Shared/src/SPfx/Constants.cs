/*
 * Holds the fixed names and ids of the SPFx command-actions package: the package file and app
 * folder names, the unique name of each component, and the product id and component ids the
 * package ships with. The builders compare these shipped ids with the ids configured for a partner
 * and rewrite them across the package files. The trailing ids give names for some of the same
 * values and for further components.
 */
using System;

namespace zenririx.PartnerPortal.Shared.SPfx
{
    public static class Constants
    {
        /// <summary>
        /// Package file name and the app folder name used for it.
        /// </summary>
        public const string SPfxSolution_FileName = "zenririx-spfx-command-actions.sppkg";
        public const string SPfxSolution_AppFolder = "commandactions";

        /// <summary>
        /// Unique names of the components, one per component listed in SPFxSolutionBuilderBase;
        /// each is paired there with the matching component id below.
        /// </summary>
        public const string SPfxCommandActions_AppUniqueName = "zenririxCommandActions";
        public const string SkyForms_AppUniqueName = "skyForms";
        public const string SkyForms_FormCustomizer_AppUniqueName = "FormCustomizer";
        public const string DataLookupField_AppUniqueName = "DataLookupField";
        public const string LegacyUISwitcher_AppUniqueName = "LegacyUISwitcher";
        public const string SPFxActionButtons_AppUniqueName = "ActionButtons";
        public const string SPFxList_AppUniqueName = "List";
        public const string SPfxCommandActionsCustomizer_AppUniqueName = "zenririxCommandActionsCustomizer";



        /// <summary>
        /// Ids as they stand inside the shipped package. BuildProductAndComponentIdsMapping
        /// searches for their lowercase "D" text and swaps in the configured ids.
        /// </summary>
        public static readonly Guid SPfxSolution_ProductId_Original = new Guid("09394a0f-dd88-4258-9bab-286f19e7fa08");
        public static readonly Guid SPfxCommandActions_ComponentId_Original = new Guid("8ed8738f-ab5c-40c3-ae23-a7d5a66112d9");
        public static readonly Guid SkyForms_ComponentId_Original = new Guid("d110e6ba-3612-4fd4-8b34-231a7f771d18");
        public static readonly Guid SkyForms_FormCustomizer_ComponentId_Original = new Guid("fcabd7a5-8539-4e16-ab13-379eab74828b");
        public static readonly Guid DataLookupField_ComponentId_Original = new Guid("98d17155-99b9-4fe2-a422-da706847efff");

        public static readonly Guid LegacyUISwitcher_ComponentId_Original = new Guid("2f3ff4e5-6d8d-4fe8-ae68-f9878a805c27");

        public static readonly Guid SPFxActionButtons_ComponentId_Original = new Guid("7e8ab126-a11b-4b1a-89d0-854529f20bf1");
        public static readonly Guid SPFxList_ComponentId_Original = new Guid("8e8ab126-a11b-4b1a-89d0-854539f20b12");
        public static readonly Guid SPfxCommandActionsCustomizer_ComponentId_Original = new Guid("43fdedb3-3afc-4f10-bd7d-e106ee6ecef6");

        /// <summary>
        /// All eight shipped component ids in a single array, in a different order from the
        /// builder's component list.
        /// </summary>
        public static readonly Guid[] SPfxSolutionComponentIds = new Guid[]
        {
           SPfxCommandActions_ComponentId_Original,
           SkyForms_ComponentId_Original,
           SkyForms_FormCustomizer_ComponentId_Original,
           DataLookupField_ComponentId_Original,
           SPfxCommandActionsCustomizer_ComponentId_Original,
           SPFxActionButtons_ComponentId_Original,
           LegacyUISwitcher_ComponentId_Original,
           SPFxList_ComponentId_Original,
        };
        /// <summary>
        /// These hold the same values as SkyForms_ComponentId_Original and
        /// SPfxCommandActions_ComponentId_Original, so a comparison against either name gives the
        /// same result.
        /// </summary>
        public static readonly Guid zenririx_LT_ModernForms_ComponentId = new Guid("d110e6ba-3612-4fd4-8b34-231a7f771d18");
        public static readonly Guid zenririx_ListActions_ComponentId = new Guid("8ed8738f-ab5c-40c3-ae23-a7d5a66112d9");
        /// <summary>
        /// Has no counterpart among the shipped ids above.
        /// </summary>
        public static readonly Guid LT_ListActions_ComponentId = new Guid("fea6014e-cac1-4199-9a2d-48d625a92fae");

        /// <summary>
        /// Same value as SPFxActionButtons_ComponentId_Original.
        /// </summary>
        public static readonly Guid zenririx_ActionButtons_ComponentId = new Guid("7e8ab126-a11b-4b1a-89d0-854529f20bf1");
        public static readonly Guid LT_ActionButtons_ComponentId = new Guid("b7b35d93-3034-4bb1-aa26-443da8db54eb");

        /// <summary>
        /// Library name kept as a static readonly string rather than a const.
        /// </summary>
        public static readonly string DG_Addin_LibraryName = "mDocumentGenerator";
    }
}
