/*
 * Stores and reads string and integer values in private Android SharedPreferences files chosen by
 * name, and is registered as the IPrefs dependency. Plain values go through a SharedPreferences
 * editor that is committed synchronously. Secure values go through a SecurePreferences instance
 * opened on each call with a key that GetKey derives from secureKey. Deleting a named file clears
 * only its plain entries, and secureRecordKeys is not used.
 */
using System.Text;
using Android.App;
using Android.Content;

[assembly: Xamarin.Forms.Dependency(typeof(ElneTo.Android.Prefs_Android))]
namespace ElneTo.Android
{
	//this is the Android implementation of Prefs 
	//the implementation of thie interface is in each platform
	public class Prefs_Android : IPrefs
	{
		string secureKey = "YOUR_SECURE_PREFERENCES_KEY";

		public void SavePref(string key, string value, string name)
		{
			ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences(name, FileCreationMode.Private).Edit();
			editor.PutString(key, value);
			// Commit writes before it returns, so a GetPref call that follows sees the new value.
			editor.Commit();
		}

		public void SaveIntPref(string key, int value, string name)
		{
			ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences(name, FileCreationMode.Private).Edit();
			editor.PutInt(key, value);
			editor.Commit();
		}

		public void SavePrefSecure(string key, string value, string name)
		{
			SecurePreferences securePrefs = new SecurePreferences(Application.Context, name, GetKey(), true);
			securePrefs.Put(key, value);
		}

		public string GetPref(string key, string name)
		{
			// Returns null when the key is absent from that file.
			return Application.Context.GetSharedPreferences(name, FileCreationMode.Private).GetString(key, null);
		}

		public int GetIntPref(string key, string name, int defaultVal = 0)
		{

			return Application.Context.GetSharedPreferences(name, FileCreationMode.Private).GetInt(key, defaultVal);
		}

		public string GetPrefSecure(string key, string name)
		{
			SecurePreferences securePrefs = new SecurePreferences(Application.Context, name, GetKey(), true);
			return securePrefs.GetString(key);
		}

		public void DeleteNamedPrefs(string name, params string[] secureRecordKeys)
		{
			//nothing secure to be handled on android
			ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences(name, FileCreationMode.Private).Edit();
			editor.Clear();
			editor.Commit();
		}

		string GetKey()
		{
			string xKey = string.Empty;
			string counter = secureKey;
			// Each character below 'T' has its code raised by 4, so 'A' becomes 'E' and 'B'
			// becomes 'F'. 'T' and every character above it stay as they are.
			foreach (char c in counter)
			{
				if (c < 'T') // shift characters that are less than T
					xKey = xKey + (char)((int)c + 4);
				else
					xKey = xKey + c.ToString();
			}
			return xKey;
		}
	}
}
