/*
 * Holds a latitude/longitude pair for FieldLocationValue.Coordinates. Both default to 0 and are
 * stored without any range check.
 */
namespace zenririx.CSOM.Normalizers.FieldValues {
	public class Coordinates {
		private double _latitude;
		private double _longitude;
		public Coordinates() {
		}
		public double Latitude {
			get {
				return this._latitude;
			}
			set {
				this._latitude = value;
			}
		}
		public double Longitude {
			get {
				return this._longitude;
			}
			set {
				this._longitude = value;
			}
		}
	}
}
