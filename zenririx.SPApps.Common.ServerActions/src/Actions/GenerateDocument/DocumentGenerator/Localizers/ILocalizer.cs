/*
 * Declares a localizer that produces its string without taking any arguments.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Localizers
{
    public interface ILocalizer
    {
        string Localize();
    }
}
