/*
 * Writes the chosen options of a multi-choice field joined by semicolons.
 */
namespace zenririx.CSOM.Normalizers.ToRaw
{
    using Microsoft.SharePoint.Client;

    [SPFieldValueType("MultiChoice")]
    public class MultiChoiceToRawValueConverter : BaseToRawValueConverter<object[]>
    {
        public MultiChoiceToRawValueConverter(object[] value) : base(value)
        {
        }

        public override string Convert()
        {
            if (this.Value != null)
            {
                // The options Red and Blue give "Red;Blue"; a null array gives an empty string
                // rather than null.
                return string.Join(";", this.Value);
            }

            return string.Empty;
        }
    }
}
