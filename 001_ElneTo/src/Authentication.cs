/*
 * Holds the user's API token in a lazily created singleton that loads its state from platform
 * preferences when first built. The private constructor marks the user approved only when a token
 * is stored and its expiration is still ahead. SetLoginUrlTokenAndApprove fetches a fresh login
 * URL and token through LandeTor and pushes the login page. SaveAuthToken writes the token
 * securely and the expiration as plain text. LandeTor reads Instance.AuthToken while building
 * requests, so the instance must exist before any call that sends credentials.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ElneTo {
    public class Authentication : BaseModel {
        const string PrefsName = "BelbenixPrefs";
        public const string AuthTokenKey = "authTokenKey";
        const string TokenExpirationKey = "tokenExpirationKey";
        public string AuthToken { get; set; }
        public DateTime TokenExpiration { get; set; }

        public string LoginUrl { get; set; }
        public bool HasUserApproved { get; set; }

        public static Authentication Instance { get; private set; }

        /// <summary>
        /// Returns any existing instance unchanged, so stored preferences are read only on the
        /// first call after startup or after DeleteInstance.
        /// </summary>
        public static Authentication CreateInstance() {
            if (Instance == null) {
                Instance = new Authentication();
            }
            return Instance;
        }

        /// <summary>
        /// If an instance already exists, the given token is ignored and the existing one is
        /// returned; call DeleteInstance first to force the test token.
        /// </summary>
        public static Authentication CreateInstanceForTests(string authToken) {
            if (Instance == null) {
                Instance = new Authentication(authToken);
            }
            return Instance;
        }

        public static void DeleteInstance() {
            Instance = null;
        }

        /// <summary>
        /// On any fetch failure it reports the error, shows an alert and calls itself again. It
        /// keeps retrying for as long as fetches fail, and the returned task completes only after a
        /// successful fetch and page push.
        /// </summary>
        public async Task SetLoginUrlTokenAndApprove(ContentPage currPage) {
            JObject jsonResponse;
            try {
                jsonResponse = await LandeTor.FetchLoginUrlAndTokenAsync();
            } catch (Exception e) {
                Common.ReportError(e, null);
                await currPage.DisplayAlert("Error", "Unable to show you the login page due to: " + e.Message, "Try Again");
                await SetLoginUrlTokenAndApprove(currPage);
                return;
            }

            // The new token and expiration are kept in memory only: SaveAuthToken must be called
            // to persist them, and HasUserApproved is not changed here.
            var token = jsonResponse["fetchTokenResponse"];
            LoginUrl = ExtractString(token["authenticationURL"]);
            AuthToken = ExtractString(token["authToken"]);
            TokenExpiration = ExtractDateTime(token["hardExpirationTime"]);
            await currPage.Navigation.PushAsync(new LogInPage(Authentication.Instance.LoginUrl));
        }

        /// <summary>
        /// The expiration is stored as DateTime.ToString() text and read back with DateTime.Parse
        /// in the private constructor. Text that fails to parse becomes MinValue and so counts as
        /// expired.
        /// </summary>
        public void SaveAuthToken() {
            DependencyService.Get<IPrefs>().SavePrefSecure(AuthTokenKey, AuthToken, PrefsName);
            DependencyService.Get<IPrefs>().SavePref(TokenExpirationKey, TokenExpiration.ToString(), PrefsName);
        }

        Authentication(string authToken) {
            AuthToken = authToken;
            // MaxValue keeps the test token from ever counting as expired.
            TokenExpiration = DateTime.MaxValue;
            HasUserApproved = true;
        }

        Authentication() {
            AuthToken = DependencyService.Get<IPrefs>().GetPrefSecure(AuthTokenKey, PrefsName);
            var expirationAsStr = DependencyService.Get<IPrefs>().GetPref(TokenExpirationKey, PrefsName);

            // With no stored expiration, the property keeps its default of DateTime.MinValue, so
            // the user is treated as not approved even when a token is stored.
            if (expirationAsStr != null) {
                try {
                    TokenExpiration = DateTime.Parse(expirationAsStr);
                } catch {
                    TokenExpiration = DateTime.MinValue;
                }
            }

            // both fields need to be filled out so if one has a value and not the other something went wrong
            if (AuthToken != null && TokenExpiration > DateTime.Now) {
                HasUserApproved = true;
            } else {
                HasUserApproved = false;
            }
        }
    }
}
