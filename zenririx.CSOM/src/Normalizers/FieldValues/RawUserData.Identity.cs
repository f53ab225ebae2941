using Newtonsoft.Json;

namespace zenririx.CSOM.Normalizers.FieldValues {
	/// <summary>
	/// The login forms of a person entry that the user actions (add users to site, remove group
	/// members) match SharePoint users by. All are read from the entry's claims key (e.g.
	/// "i:0#.f|membership|anna@contoso.com") and its e-mail; none is stored.
	/// </summary>
	public partial class RawUserData {
		/// <summary>The claims login name: the key.</summary>
		[JsonIgnore]
		public string LoginName => Key;

		/// <summary>The user principal name of a membership claim (the key's part after its last '|'), else null.</summary>
		[JsonIgnore]
		public string Upn {
			get {
				if (string.IsNullOrEmpty(Key) || Key.IndexOf("|membership|", System.StringComparison.OrdinalIgnoreCase) < 0) return null;
				return Key.Substring(Key.LastIndexOf('|') + 1);
			}
		}

		/// <summary>The login with its claim type: the key when it has one, else the e-mail as a membership claim.</summary>
		[JsonIgnore]
		public string UserIdPrefixedWithClaimType {
			get {
				if (!string.IsNullOrEmpty(Key) && Key.Contains("|")) return Key;
				var id = !string.IsNullOrEmpty(Email) ? Email : Key;
				return string.IsNullOrEmpty(id) ? null : "i:0#.f|membership|" + id;
			}
		}
	}
}
