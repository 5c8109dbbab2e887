using System;
using System.Security.Cryptography;
using System.Text;
using Android.Content;

namespace ElneTo.Android
{
	/// <summary>
	/// A named SharedPreferences file whose values, and keys too when encryptKeys is set, are stored
	/// AES-encrypted (Base64) with a key derived from secureKey.
	/// </summary>
	public class SecurePreferences
	{
		readonly ISharedPreferences preferences;
		readonly byte[] aesKey;
		readonly byte[] iv;
		readonly bool encryptKeys;

		public SecurePreferences(Context context, string preferenceName, string secureKey, bool encryptKeys)
		{
			preferences = context.GetSharedPreferences(preferenceName, FileCreationMode.Private);
			using (var sha = SHA256.Create())
				aesKey = sha.ComputeHash(Encoding.UTF8.GetBytes(secureKey));
			// A fixed IV makes an encrypted key come out the same each time, so it can be looked up.
			using (var md5 = MD5.Create())
				iv = md5.ComputeHash(aesKey);
			this.encryptKeys = encryptKeys;
		}

		public void Put(string key, string value)
		{
			var editor = preferences.Edit();
			if (value == null)
				editor.Remove(ToKey(key));
			else
				editor.PutString(ToKey(key), Transform(value, true));
			editor.Commit();
		}

		/// <summary>
		/// The stored value, or null when the key is not stored.
		/// </summary>
		public string GetString(string key)
		{
			var stored = preferences.GetString(ToKey(key), null);
			return stored == null ? null : Transform(stored, false);
		}

		string ToKey(string key)
		{
			return encryptKeys ? Transform(key, true) : key;
		}

		string Transform(string text, bool encrypt)
		{
			using (var aes = Aes.Create())
			using (var transform = encrypt ? aes.CreateEncryptor(aesKey, iv) : aes.CreateDecryptor(aesKey, iv))
			{
				var input = encrypt ? Encoding.UTF8.GetBytes(text) : Convert.FromBase64String(text);
				var output = transform.TransformFinalBlock(input, 0, input.Length);
				return encrypt ? Convert.ToBase64String(output) : Encoding.UTF8.GetString(output);
			}
		}
	}
}
