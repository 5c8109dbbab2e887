using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElneTo
{
    /// <summary>
    /// Keeps Belbenix told which device id to send push notifications to.
    /// </summary>
    public static class NotificationsUtil
    {
        const string deviceIdRegisteredWithBelbenixKey = "amazonDeviceIdRegisteredWithBelbenixKey";

        /// <summary>
        /// The id Belbenix last confirmed, or null if none was registered on this device.
        /// </summary>
        public static string GetAmazonDeviceIdRegisteredWithBelbenix()
        {
            return DependencyService.Get<IPrefs>().GetPref(deviceIdRegisteredWithBelbenixKey, Common.NotificationsPrefsName);
        }

        /// <summary>
        /// Sends the device id of the IAmazonDeviceId service (deviceId is that service's current
        /// id) with mail, feedback and transaction notifications enabled, then stores the id the
        /// server answers with.
        /// </summary>
        public static async Task RegisterDeviceIdWithBelbenix(string deviceId)
        {
            var resp = await LandeTor.SetNotificationPrefsAsync(DependencyService.Get<IAmazonDeviceId>(), true, true, true);
            var registeredId = BaseModel.ExtractString(resp["modifyNotificationPreferencesResponse"]?["amazon"]?["deviceUid"]);
            DependencyService.Get<IPrefs>().SavePref(deviceIdRegisteredWithBelbenixKey, registeredId, Common.NotificationsPrefsName);
        }
    }
}
