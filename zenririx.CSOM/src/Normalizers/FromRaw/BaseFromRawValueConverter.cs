/*
 * The generic fallback for converting raw text: Convert passes the string to
 * System.Convert.ChangeType, which throws on text the target type cannot parse.
 */
using Microsoft.SharePoint.Client;
using System;

namespace zenririx.CSOM.Normalizers.FromRaw {
	public class BaseFromRawValueConverter<TConvert> : SPFieldValueConverter<string, TConvert> {
		public BaseFromRawValueConverter(string value) : base(value) { }

		public override TConvert Convert() => (TConvert)System.Convert.ChangeType(Value, typeof(TConvert));

		public override bool PrepareData(ClientContext context) => false;
	}
}
