/*
 * Writes ILog messages to Android logcat at debug level under the ElneTo tag.
 */
using Xamarin.Forms;
using Android.Util;

[assembly: Dependency(typeof(ElneTo.Android.Log_Android))]
namespace ElneTo.Android
{
    public class Log_Android : ILog
    {
        public void Write(string message)
        {
            Log.Debug("ElneTo", message);
        }
    }
}
