/*
 * Loads the signed-in user's profile and booth details and caches them in a static instance and in
 * the platform preference store. GetCurrentUserAsync first fills the fields from preferences. It
 * reloads from LandeTor when any field is missing or the data is over an hour old. It then asks
 * LandeTor whether the user has a booth before storing the instance. ReloadCurrentUserAsync and
 * ParseUserInfo write fresh values back to preferences, and DeleteCurrentUserInfo clears the
 * cache.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace ElneTo {
	public class UserInfo : BaseModel {

		/// <summary>
		/// Set only at the end of a successful GetCurrentUserAsync, so a failed load leaves it null
		/// and the next call starts over.
		/// </summary>
		private static UserInfo instance;
		private const string userIdKey = "userIdKey";
		private const string emailKey = "emailKey";
		private const string userNameKey = "userNameKey";
		private const string boothNameKey = "boothNameKey";
		private const string boothTitleKey = "boothTitleKey";
		private const string timeLastUpdatedKey = "timeLastUpdated";
		private const string profilePicKey = "profilePicKey";

		public String UserId {get; private set;}
		public String Email { get; private set;}
		public String UserName {get; private set;}
		public String BoothName {get; private set;}
		public String BoothTitle {get; private set;}
		public Photo ProfilePic { get; private set;}
		public Boolean UserHasBooth { get; private set; }

		public static async Task<UserInfo> GetCurrentUserAsync() {
			if (instance != null) {
				return instance;
			}
			UserInfo inst = new UserInfo ();
			inst.BoothName = DependencyService.Get<IPrefs> ().GetPref (boothNameKey, Common.PrefsName);
			inst.BoothTitle = DependencyService.Get<IPrefs> ().GetPref (boothTitleKey, Common.PrefsName);
			inst.UserId = DependencyService.Get<IPrefs> ().GetPref (userIdKey, Common.PrefsName);
			inst.Email = DependencyService.Get<IPrefs> ().GetPref (emailKey, Common.PrefsName);
			inst.UserName = DependencyService.Get<IPrefs> ().GetPref (userNameKey, Common.PrefsName);
			var profilePicUrl = DependencyService.Get<IPrefs> ().GetPref (profilePicKey, Common.PrefsName);
			// A Photo is built only when a URL was stored; a null ProfilePic forces a reload
			// below.
			if (profilePicUrl != null) {
				inst.ProfilePic = new Photo (profilePicUrl);
			}
			DateTime timeLastUpdated;
			if (DateTime.TryParse (DependencyService.Get<IPrefs> ().GetPref (timeLastUpdatedKey, Common.PrefsName), out timeLastUpdated)) {
				inst.TimeLastUpdated = timeLastUpdated;
			}
			// Data stamped more than 60 minutes ago counts as stale. A stored timestamp that fails
			// to parse leaves TimeLastUpdated at its value from construction.
			DateTime oneHourAgo = DateTime.Now.AddMinutes (-60);
			if (inst.BoothName == null || inst.UserId == null || inst.UserName == null || inst.Email == null 
				|| inst.BoothTitle == null || inst.TimeLastUpdated < oneHourAgo || inst.ProfilePic == null) {
				await inst.ReloadCurrentUserAsync ();
			}
			// This runs on every first load, even when the cached fields were fresh.
			inst.UserHasBooth = await LandeTor.UserHasBooth (inst.UserName);
			instance = inst;
			return instance;
		}

		public UserInfo () {
		}

		/// <summary>
		/// Builds a user from a name and a picture URL without touching the static instance or
		/// preferences.
		/// </summary>
		public UserInfo (string userName, string profilePic) {
			UserName = userName;
			ProfilePic = new Photo (profilePic);
		}

		/// <summary>
		/// ProfilePic must be set first; the parameterless constructor leaves it null.
		/// </summary>
		public async Task LoadProfilePicAsync() {
			await ProfilePic.DownloadAsync ();
		}

		/// <summary>
		/// Removes only the five listed keys; the profile picture and last-updated keys stay in
		/// preferences.
		/// </summary>
		public static void DeleteCurrentUserInfo() {
			// Not asynchronous in case it's called from any destructors
			instance = null;
			DependencyService.Get<IPrefs> ().DeleteNamedPrefs (Common.PrefsName, boothNameKey, userIdKey, userNameKey,
				emailKey, boothTitleKey);
		}

		/// <summary>
		/// ParseUserInfo saves the user fields first, and then the booth title is fetched on its
		/// own. If that fetch fails the title becomes an empty string. The empty title is saved,
		/// and because it is not null it does not trigger another reload in GetCurrentUserAsync.
		/// </summary>
		public async Task ReloadCurrentUserAsync() {
			var resp = await LandeTor.GetUserAsync ();
			ParseUserInfo (resp);
			try {
				var boothInfo = await LandeTor.GetBoothInfoAsync (UserName);
				BoothTitle = ExtractString (boothInfo ["getBoothResponse"] ["store"] ["name"]);
			} catch {
				// May be unable to retrieve any info if user's booth has no items
				BoothTitle = "";
			}
			DependencyService.Get<IPrefs> ().SavePref (boothTitleKey, BoothTitle, Common.PrefsName);

		}

		private void ParseUserInfo (JObject resp) {
			UserId = ExtractString (resp ["getUserResponse"] ["userID"]);
			Email = ExtractString (resp ["getUserResponse"] ["email"]);
			UserName = ExtractString (resp ["getUserResponse"] ["userName"]);
			ProfilePic = new Photo (ExtractString (resp ["getUserResponse"] ["avatarUrl"]));
			// The booth name is the last '/'-separated segment of the store URL. For example,
			// "shop/booths/abc" gives "abc", and a trailing slash gives an empty name.
			var boothNameParts = ExtractString(resp ["getUserResponse"] ["sellerInfo"] ["storeURL"]).Split ('/');
			BoothName = boothNameParts [boothNameParts.Length - 1];
			TimeLastUpdated = DateTime.Now;

			DependencyService.Get<IPrefs> ().SavePref (userIdKey, UserId, Common.PrefsName);
			DependencyService.Get<IPrefs> ().SavePref (emailKey, Email, Common.PrefsName);
			DependencyService.Get<IPrefs> ().SavePref (userNameKey, UserName, Common.PrefsName);
			DependencyService.Get<IPrefs> ().SavePref (boothNameKey, BoothName, Common.PrefsName);
			DependencyService.Get<IPrefs> ().SavePref (profilePicKey, ProfilePic.RemoteUrl, Common.PrefsName);

			// Stored as text and read back with DateTime.TryParse in GetCurrentUserAsync.
			DependencyService.Get<IPrefs> ().SavePref (timeLastUpdatedKey, TimeLastUpdated.ToString (), Common.PrefsName);
		}

	}
}
