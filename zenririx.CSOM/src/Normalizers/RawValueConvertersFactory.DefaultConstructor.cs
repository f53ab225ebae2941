namespace zenririx.CSOM.Normalizers
{
    // Written from its caller (019's LoopExpressionValuesManager): a factory of the converters that give the
    // values as the expressions read them (ToRaw, the same as ConverterTypes.Default).
    public partial class RawValueConvertersFactory
    {
        public RawValueConvertersFactory() : this(ConverterTypes.ToRaw)
        {
        }
    }
}
