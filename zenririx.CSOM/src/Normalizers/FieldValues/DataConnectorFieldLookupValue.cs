/*
 * Pairs an id with its display text for data connector lookups. Unlike FieldLookupValue, the id
 * stays a string, so non-numeric ids from the raw text survive unchanged.
 */
namespace zenririx.CSOM.Normalizers.FieldValues {
	public class DataConnectorFieldLookupValue {
		private string _lookupId;
		private string _lookupValue;
		public DataConnectorFieldLookupValue(string lookupId, string lookupValue) {
			this.LookupId = lookupId;
			this.LookupValue = lookupValue;
		}
		public string LookupId {
			get {
				return this._lookupId;
			}
			set {
				this._lookupId = value;
			}
		}
		public string LookupValue {
			get {
				return _lookupValue;
			}
			set {
				_lookupValue = value;
			}
		}
	}
}
