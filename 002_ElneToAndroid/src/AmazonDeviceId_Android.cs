/*
 * Keeps the device id that AwsClient_Android returns in the notifications preference group, and
 * lets callers wait until it is saved or known to be unavailable. CreateAmazonDeviceId awaits the
 * AWS call, saves the result and runs the stored "saved" callback. If the call fails, it sets a
 * static flag and runs the "unavailable" callback instead. All of this state is static and guarded
 * by one lock, so every instance shares it. EnsureDeviceIdIsEnabled reads the remote attributes
 * and starts Register again when the id is missing or disabled.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using static ElneTo.Android.GoogleCloudMessagingUtil;

[assembly: Dependency(typeof(ElneTo.Android.AmazonDeviceId_Android))]
namespace ElneTo.Android
{
	public class AmazonDeviceId_Android : IAmazonDeviceId
	{
		static readonly object onAccessDeviceIdMutex = new object();
		const string currAmazonDeviceIdKey = "currAmazonDeviceIdKey";
		/// <summary>
		/// Only one callback is held, so a later RunWhenDeviceIdIsSaved call replaces an earlier
		/// one; the same holds for onDeviceIdUnableToBeObtained.
		/// </summary>
		static System.Action onDeviceIdSaved;
		static System.Action onDeviceIdUnableToBeObtained;
		static bool determinedDeviceIdIsUnattainable;

		public string DeviceId
		{
			get
			{
				lock (onAccessDeviceIdMutex)
				{
					Prefs_Android prefs = new Prefs_Android();
					// Callers in this file treat a null result as "not yet created".
					return prefs.GetPref(currAmazonDeviceIdKey, Common.NotificationsPrefsName);
				}
			}
		}

		public async Task CreateAmazonDeviceId(string platformSpecificCloudId)
		{
			Util.Debug($"Created AmazonDeviceID with: {platformSpecificCloudId}");
			try
			{
				var deviceId = await new AwsClient_Android().CreateAmazonDeviceIdAsync(platformSpecificCloudId);
				lock (onAccessDeviceIdMutex)
				{
					Prefs_Android prefs = new Prefs_Android();
					// The save and the callback share the lock with RunWhenDeviceIdIsSaved. A
					// waiter therefore either sees the id already saved or has its callback run
					// here, never neither.
					prefs.SavePref(currAmazonDeviceIdKey, deviceId, Common.NotificationsPrefsName);
					if (onDeviceIdSaved != null)
					{
						onDeviceIdSaved();
					}
				}
			}
			catch
			{
				HandleDeviceIdBeingUnattainable("Amazon was unable to return an Amazon Device ID (endpoint)");
			}
		}

		public void UpdateAmazonDeviceId(string gcmId)
		{
			Util.Debug($"Updated AmazonDeviceID: {gcmId}");
			new AwsClient_Android().UpdateDeviceId(gcmId, DeviceId);
		}

		public void EnsureDeviceIdIsEnabled(global::Android.Content.Context context, int currAppVersion)
		{
			var deviceId = DeviceId;
			new AwsClient_Android().GetAmazonDeviceIdAttributes(deviceId).ContinueWith((task) =>
			{
				if (task.Result == null)
				{
					//if it seems to have been deleted while the app was off, then regenerate a new gcm ID, AWS device-id, etc.
					lock (onAccessDeviceIdMutex)
					{
						// Deleting the whole group also removes the saved GCM id, so Register
						// finds both missing and starts GcmRegistrationIntentService, which
						// creates a new device id.
						new Prefs_Android().DeleteNamedPrefs(Common.NotificationsPrefsName);
						//restart registration process
						Register(context, currAppVersion, false);
					}
				}
				else if (task.Result["Enabled"] == "false")
				{
					lock (onAccessDeviceIdMutex)
					{
						// Only the GCM id is cleared and the device id stays. Register's check
						// then fails, and the registration service updates the existing id rather
						// than creating one.
						GoogleCloudMessagingUtil.SaveGcmIdToPrefs(null);
						//restart registration process
						Register(context, currAppVersion, false);
					}
				}
			});
		}

		public void DeleteDeviceIdRemotely(string deviceId)
		{
			new AwsClient_Android().DeleteDeviceId(deviceId);
		}

		public void HandleDeviceIdBeingUnattainable(string errorMsg)
		{
			lock (onAccessDeviceIdMutex)
			{
				determinedDeviceIdIsUnattainable = true;
				if (onDeviceIdUnableToBeObtained != null)
					onDeviceIdUnableToBeObtained();
			}
		}

		public void RunIfDeviceIdCannotBeObtained(System.Action action)
		{
			lock (onAccessDeviceIdMutex)
			{
				// Nothing shown resets this flag, so once it is set every later caller runs at
				// once, inside the lock.
				if (determinedDeviceIdIsUnattainable)
				{
					action();
					return;
				}

				onDeviceIdUnableToBeObtained = action;
			}
		}

		public void RunWhenDeviceIdIsSaved(System.Action action)
		{
			lock (onAccessDeviceIdMutex)
			{
				// DeviceId takes the same lock again; Monitor allows this on the thread that
				// already holds it.
				if (DeviceId != null)
				{
					action();
					return;
				}

				onDeviceIdSaved = action;
			}
		}
	}
}
