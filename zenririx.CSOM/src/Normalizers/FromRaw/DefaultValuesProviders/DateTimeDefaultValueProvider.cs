/*
 * Supplies the current local time as the DateTime fallback, read anew on each GetDefaultValue
 * call.
 */
using System;

namespace zenririx.CSOM.Normalizers.FromRaw.DefaultValuesProviders {
	[SPFieldValueType("DateTime")]
	public class DateTimeDefaultValueProvider : IDefaultValueProvider {
		public DateTimeDefaultValueProvider() { }
		public object GetDefaultValue() => DateTime.Now;
	}
}
