/*
 * Passes a CAML configuration model to its base class, which builds the query XML that Calculate
 * sends.
 */
using zenririx.SPApps.Common.CamlQuery.Configurations;
using zenririx.SPApps.Common.CamlQuery.Models;

internal sealed class ActionCamlConfiguration : BaseActionCamlConfiguration
{
    internal ActionCamlConfiguration(CamlConfigurationModel parentSensitiveModel) : base(parentSensitiveModel)
    {
    }
}
