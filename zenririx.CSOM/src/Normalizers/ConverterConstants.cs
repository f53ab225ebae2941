/*
 * Shared text formats for value conversion: a timestamp pattern with milliseconds and a literal Z,
 * and the separators that split field values. Choice and lookup values both split on ";#".
 */
namespace zenririx.CSOM.Normalizers
{
    public static class ConverterConstants
    {
        public const string DateTimePattern = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'";
        public const string ChoiceFieldValueSeparator = ";#";
        public const string LookupSplitter = ";#";
        public const string URLSplitter = ", ";
    }
}
