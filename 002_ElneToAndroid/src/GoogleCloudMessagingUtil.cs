/*
 * Decides whether push registration must run, and stores the GCM id together with the app version
 * it was saved under. Register returns early when Play services are missing. If it finds a saved
 * GCM id, a saved device id and an unchanged version, and no refresh is forced, it only asks
 * AmazonDeviceId_Android to check the remote id. Otherwise it starts GcmRegistrationIntentService.
 * SaveGcmIdToPrefs stores the version with the id, so after an app update Register runs the
 * service again.
 */
using Android.Content;
using Android.Gms.Common;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;

namespace ElneTo.Android
{
	public class GoogleCloudMessagingUtil
	{
		public const string gcmIdUsedToCreateAmazonDeviceIdKey = "gcmIdUsedToCreateAmazonDeviceIdKey";
		const string appVersionKey = "appVersionKey";

		static bool IsAppVersionTheSameAsPrevious(int currAppVersion)
		{
			var prefs = new Prefs_Android();
			var prevAppVersion = prefs.GetIntPref(appVersionKey, Common.NotificationsPrefsName);
			return currAppVersion == prevAppVersion;
		}

		public static void Register(global::Android.Content.Context context, int currAppVersion, bool forceRefresh = false)
		{
			bool isPlayServicesAvailable = IsPlayServicesAvailable(context);
			if (!isPlayServicesAvailable)
				return;

			//make sure both our GCM ID and Amazon device ID exist...
			//If not then go through the registration process
			var prefs = new Prefs_Android();
			var gcmIdUsedToCreateAmazonDeviceId = prefs.GetPref(gcmIdUsedToCreateAmazonDeviceIdKey, Common.NotificationsPrefsName);

			var deviceIdObj = new AmazonDeviceId_Android();
			var amazonDeviceId = deviceIdObj.DeviceId;

			// All four conditions must hold to skip registration. After an update from version 5
			// to 6, the saved 5 no longer matches, so registration reruns even with both ids
			// present.
			if (gcmIdUsedToCreateAmazonDeviceId != null && amazonDeviceId != null && IsAppVersionTheSameAsPrevious(currAppVersion) && !forceRefresh)
			{
				deviceIdObj.EnsureDeviceIdIsEnabled(context, currAppVersion);
				new Log_Android().Write($"Prefs contain GCM ID / Amazon Device ID and the app version hasn't changed: {gcmIdUsedToCreateAmazonDeviceId}");
				return;
			}

			//Start the IntentService to register this device with GCM
			var intent = new Intent();
			intent.SetClass(context, typeof(GcmRegistrationIntentService));
			context.StartService(intent);
		}

		public static void ClearGcmID()
		{
			var prefs = new Prefs_Android();
			// The whole notifications group is deleted, which also removes the saved device id and
			// app version.
			prefs.DeleteNamedPrefs(Common.NotificationsPrefsName);
		}

		public static void SaveGcmIdToPrefs(string id)
		{
			Prefs_Android prefs = new Prefs_Android();
			prefs.SavePref(gcmIdUsedToCreateAmazonDeviceIdKey, id, Common.NotificationsPrefsName);
			var currAppVersion = MainActivity.GetAppVersion(global::Android.App.Application.Context);

			// The version is saved even when id is null, as it is when EnsureDeviceIdIsEnabled
			// clears the GCM id.
			prefs.SaveIntPref(appVersionKey, currAppVersion, Common.NotificationsPrefsName);
		}

		public static bool IsPlayServicesAvailable(global::Android.Content.Context context)
		{
			var resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);
			if (resultCode != ConnectionResult.Success)
			{
				// Both branches return false; they differ only in the analytics text.
				if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
				{
					Analytics.TrackEvent("Google Play services unavailable due to result code (user correctable): " + resultCode);
				}
				else
				{
					Analytics.TrackEvent("Google Play services unavailable due to result code: " + resultCode);
				}
				return false;
			}
			return true;
		}
	}
}
