/*
 * Supplies the nav bar icon's resource name and opens web addresses in whatever external app
 * handles them.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AApplication = Android.App.Application;
using Android.Net;

[assembly: Dependency(typeof(ElneTo.Android.NavUtil_Android))]
namespace ElneTo.Android
{
	public class NavUtil_Android : INavUtil
	{
		public string GetNavBarIcon()
		{
			return "nav_bar_icon";
		}

		public bool Browse(string websiteUrl)
		{
			string url = websiteUrl.ToUpperInvariant().StartsWith("HTTP") ? websiteUrl : "http://" + websiteUrl;
			var uri = global::Android.Net.Uri.Parse(url);
			var intent = new Intent(Intent.ActionView, uri);
			// A URL that no installed app can open makes StartActivity throw, and then false is
			// returned.
			try
			{
				Forms.Context.StartActivity(intent);
			}
			catch (ActivityNotFoundException)
			{
				return false;
			}
			return true;
		}
	}
}
