// Namespaces that files import with a using directive while using nothing from them. Declaring
// them lets those directives resolve. Importers: DataProviders/ItemVersioningDataProvider.cs,
// DataProviders/PageDataProvider.cs.
namespace zenririx.CSOM.Core
{
}

namespace zenririx.CSOM.FieldValueMapper.Interfaces
{
}
