using Xamarin.Forms;
using Android.Util;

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
