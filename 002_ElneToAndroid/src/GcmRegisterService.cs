using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Iid;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Permissions;
using System;
using System.Collections.Generic;
using static ElneTo.Common;
using AppContext = Android.Content.Context;
using Debug = System.Diagnostics.Debug;

namespace ElneTo.Android
{
	//FOR GCM
	[Service(Exported = false)]
	[IntentFilter(new[] { "com.google.android.gms.iid.InstanceID" })]
	public class AmazonInstanceIDService : InstanceIDListenerService
	{
		//Called whenever the token changes. E.g: This function will be called when your app is restored on a new device; the user uninstalls/reinstalls your app;
		//The user clears app data; The instance ID service decides that the security of the token must be refreshed; The developer revokes the token

		public override void OnTokenRefresh()
		{
			var intent = new Intent(this, typeof(GcmRegistrationIntentService));
			StartService(intent);
		}
	}

	// GcmReceiver hands each push message to this service.
	[Service(Exported = false)]
	[IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" })]
	public class GcmNotificationListenerService : GcmListenerService
	{
		public override void OnMessageReceived(string from, Bundle data)
		{
			// A tap starts MainActivity with the message's type, which tells the app the page to open.
			var intent = new Intent(this, typeof(MainActivity));
			intent.AddFlags(ActivityFlags.ClearTop);
			intent.PutExtra("notificationTypeValue", data.GetString("notificationTypeValue"));
			var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.UpdateCurrent);

			var manager = (NotificationManager)GetSystemService(NotificationService);
			// From Android 8 a notification shows only in a channel.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
				manager.CreateNotificationChannel(new NotificationChannel("ElneTo", "ElneTo", NotificationImportance.Default));
			var notification = new NotificationCompat.Builder(this, "ElneTo")
				.SetSmallIcon(Resource.Drawable.nav_bar_icon)
				.SetContentTitle("ElneTo")
				.SetContentText(data.GetString("message"))
				.SetAutoCancel(true)
				.SetContentIntent(pendingIntent)
				.Build();
			manager.Notify(0, notification);
		}
	}

	[Service(Exported = false)]
	public class GcmRegistrationIntentService : IntentService
	{
		static readonly string TAG = "GcmRegistrationIntentService";

		const string GcmSenderId = "YOUR_GCM_SENDER_ID";

		public GcmRegistrationIntentService() : base("GcmRegistrationIntentService")
		{

		}

		protected override void OnHandleIntent(Intent intent)
		{
			// Locking on a static string serializes registrations inside this process, so
			// overlapping intents can't interleave token and endpoint updates.
			lock (TAG)
			{
				var deviceIdObj = new AmazonDeviceId_Android();
				var gcmId = "";

				try
				{
					// The old instance ID is deleted first, so GetToken returns a new token
					// instead of the cached one.
					InstanceID.GetInstance(this).DeleteInstanceID();
					gcmId = InstanceID.GetInstance(this).GetToken(GcmSenderId, GoogleCloudMessaging.InstanceIdScope, null);

					// The token is saved before the Amazon call, so Register's fast path can see a
					// GCM ID even if endpoint creation fails later.
					GoogleCloudMessagingUtil.SaveGcmIdToPrefs(gcmId);
					GcmPubSub.GetInstance(this).Subscribe(gcmId, "/topics/global", null);

					Util.Debug($"Acquired GCM token: {gcmId}");

					if (deviceIdObj.DeviceId == null)
					{
						// This is fire-and-forget: the lock is released before the endpoint
						// exists, and failures are reported through
						// HandleDeviceIdBeingUnattainable.
						deviceIdObj.CreateAmazonDeviceId(gcmId).Forget();
					}
					else //else, save to AWS
					{
						deviceIdObj.UpdateAmazonDeviceId(gcmId);
					}
				}
				catch (Exception ex)
				{
					var dict = new Dictionary<string, string>();
					dict["location"] = $"GcmRegistrationIntentService's method OnHandleIntent";
					dict["gcmToken"] = gcmId;
					Crashes.TrackError(ex, dict);

					// Any failure along the way, including the token request, marks the device ID
					// as unattainable for the rest of the process.
					deviceIdObj.HandleDeviceIdBeingUnattainable(ex.Message);

					return;
				}
			}
		}
	}
}
