/*
 * Groups a location's display name, entity type, postal Address and Coordinates into one value,
 * which LocationFromRawValueConverter gets from LocationValueProvider.Parse. The constructor
 * creates no nested objects, so Address and Coordinates stay null until assigned.
 */
using zenririx.CSOM.Normalizers.FieldValueProviders;

namespace zenririx.CSOM.Normalizers.FieldValues {
	public class FieldLocationValue {
		private string _display_name;
		private string _entity_type;
		private Address _address;
		private Coordinates _coordinates;
		public FieldLocationValue() {
		}
		public string DisplayName {
			get {
				return this._display_name;
			}
			set {
				this._display_name = value;
			}
		}
		public string EntityType {
			get {
				return this._entity_type;
			}
			set {
				this._entity_type = value;
			}
		}
		public Address Address {
			get {
				return this._address;
			}
			set {
				this._address = value;
			}
		}
		public Coordinates Coordinates {
			get {
				return this._coordinates;
			}
			set {
				this._coordinates = value;
			}
		}
		/// <summary>
		/// Formatting is handed to LocationValueProvider.
		/// </summary>
		public override string ToString() {
			return LocationValueProvider.ToString(this);
		}
	}
}
