/*
 * Carries one user as the user converters read it from raw JSON: key, display name, optional
 * numeric id and email, none of them validated. ToString yields DisplayName, so it is null when no
 * name was supplied.
 */
namespace zenririx.CSOM.Normalizers.FieldValues {
	public partial class RawUserData {
		private string _key;
		private string _display_name;
		private int? _user_id;
		private string _email;
		public RawUserData() {
		}
		public string Key {
			get {
				return this._key;
			}
			set {
				this._key = value;
			}
		}
		public string DisplayName {
			get {
				return this._display_name;
			}
			set {
				this._display_name = value;
			}
		}
		public int? UserId {
			get {
				return this._user_id;
			}
			set {
				this._user_id = value;
			}
		}
		public string Email {
			get {
				return this._email;
			}
			set {
				this._email = value;
			}
		}
		public override string ToString() {
			return DisplayName;
		}
	}
}
