/*
 * Holds the postal parts of a location value as five independent strings and is the type of
 * FieldLocationValue.Address. The properties are plain get/set with no validation or trimming, so
 * each part stays null until assigned.
 */
namespace zenririx.CSOM.Normalizers.FieldValues {
	public class Address {
		private string _street;
		private string _city;
		private string _state;
		private string _country_or_region;
		private string _postal_code;
		public Address() {
		}
		public string Street {
			get {
				return this._street;
			}
			set {
				this._street = value;
			}
		}
		public string City {
			get {
				return this._city;
			}
			set {
				this._city = value;
			}
		}
		public string State {
			get {
				return this._state;
			}
			set {
				this._state = value;
			}
		}
		public string CountryOrRegion {
			get {
				return this._country_or_region;
			}
			set {
				this._country_or_region = value;
			}
		}
		public string PostalCode {
			get {
				return this._postal_code;
			}
			set {
				this._postal_code = value;
			}
		}
	}
}
