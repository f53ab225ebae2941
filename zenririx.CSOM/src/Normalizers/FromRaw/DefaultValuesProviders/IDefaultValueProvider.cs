/*
 * Contract for anything that supplies a default value, typed only as object.
 */
namespace zenririx.CSOM.Normalizers.FromRaw.DefaultValuesProviders
{
    public interface IDefaultValueProvider
    {
        object GetDefaultValue();
    }
}
