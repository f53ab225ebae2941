/*
 * Members have implicit values 0 to 7 in declaration order, so reordering or inserting members
 * changes their numbers.
 */
namespace zenririx.PartnerPortal.Shared.SPfx
{
    public enum SPfxSolutionComponentType
    {
        SPfxCommandActions, 
        SkyForms,
        SPFxFormCustomizer,
        DataLookupField,        
        SPfxCommandActionsCustomizer,
        SPFxActionButtons,
        LegacyUISwitcher,
        SPFxList
    }
}
