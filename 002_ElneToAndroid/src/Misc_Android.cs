/*
 * Android implementation of IMisc: a connectivity check, a blocking sleep, a new HttpClient per
 * call, and forced or cleared push registration through GoogleCloudMessagingUtil.
 */
using System.Net.Http;
using System.Threading;
using Android.Gms.Common;
using Android.Gms.Gcm;
using Android.Gms.Iid;
using Android.OS;
using Android.Util;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

[assembly: Dependency(typeof(ElneTo.Android.Misc_Android))]
namespace ElneTo.Android
{
	public class Misc_Android : IMisc
	{
		public HttpClient HttpClient()
		{
			return new HttpClient();
		}

		public void Sleep(int milliseconds)
		{
			Thread.Sleep(milliseconds);
		}

		public bool IsOnline()
		{
			var cm = (global::Android.Net.ConnectivityManager)global::Android.App.Application.Context.GetSystemService("connectivity");
			if (cm != null)
			{
				var ni = cm.ActiveNetworkInfo;
				if (ni != null)
				{
					return ni.IsConnected;
				}
			}
			// A missing connectivity service or no active network both count as offline.
			return false;
		}

		public void RefreshGCMToken()
		{
			var context = Forms.Context;

			// Passing true starts the registration service even when the saved ids and the app
			// version still match.
			GoogleCloudMessagingUtil.Register(context, MainActivity.GetAppVersion(context), true);
		}

		public void ClearGCMToken()
		{
			GoogleCloudMessagingUtil.ClearGcmID();
		}
	}
}
