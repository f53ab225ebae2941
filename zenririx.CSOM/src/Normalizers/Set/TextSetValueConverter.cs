/*
 * Registers Text columns for Set; the string goes through the base Convert, so null becomes an
 * empty string.
 */
namespace zenririx.CSOM.Normalizers.Set
{
    [SPFieldValueType("Text")]
    public class TextSetValueConverter : BaseSetValueConverter<string>
    {
        #region [ Public members ]

        public TextSetValueConverter(string value, System.Globalization.CultureInfo culture) : base(value, culture) { }
        #endregion
    }
}
