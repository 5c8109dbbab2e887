/*
 * Base for the app's data models, with static helpers that pull typed values out of Newtonsoft
 * JSON trees. Missing or null tokens fall back to defaults ("", 0, `DateTime.MinValue`) instead of
 * failing. `TimeLastUpdated` starts at `DateTime.MinValue`, so a model that has never been updated
 * compares as older than any real update time.
 */
using System;
using System.Globalization;
using System.Net.Http;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace ElneTo
{
    public abstract class BaseModel
    {
        public BaseModel()
        {
            TimeLastUpdated = DateTime.MinValue;
        }

        public delegate void OnErrorHandler(string errorMsg);

        //returns null if a node at any position doesn't exist
        public static JToken ExtractJToken(JToken root, params string[] path)
        {            
            var current = root;
            foreach (var key in path)
            {
                try
                {
                    current = current[key];
                }catch
                {
                    return null;
                }                
            }
            return current;
        }

        public static string ExtractString(JObject jObject)
        {
            if (jObject == null)
            {
                return "";            
            }
            else
            {
                return jObject.ToString();
            }
        }


        /// <summary>
        /// For a plain value this gives its raw text without JSON quotes. For objects and arrays it
        /// gives formatted JSON.
        /// </summary>
        public static string ExtractString(JToken jToken)
        {
            if (jToken == null)
            {
                return "";
            }
            else
            {
                return jToken.ToString();
            }
        }

        public DateTime TimeLastUpdated { get; set; }

        /// <summary>
        /// Passes through `ExtractString`, so a null token reaches the formatter as "".
        /// </summary>
        public static string ExtractCurrency(JToken jToken)
        {
            return Util.FormatCurrency(ExtractString(jToken), false);
        }

        /// <summary>
        /// Strings are parsed as en-US with thousands separators, so "1,234.5" gives 1234.5 and
        /// unparsable text gives 0. Booleans, objects and arrays throw.
        /// </summary>
        public static float ExtractFloat(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return 0f;
            }

            if (token.Type == JTokenType.Float || token.Type == JTokenType.Integer) //if it's already a number
            {
                return token.Value<float>();
            }
            if (token.Type == JTokenType.String)
            {
                var returnNumber = 0f;
                float.TryParse(token.Value<string>(), NumberStyles.Number, new CultureInfo("en-US"), out returnNumber);
                return returnNumber;
            }
            throw new Exception("Unable to get a float from the given JToken");
        }

        /// <summary>
        /// A JSON float such as 3.0 throws here. Non-numeric or out-of-range strings throw from
        /// `Convert.ToInt32`.
        /// </summary>
        public static int ExtractInt(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return 0;
            }
            if (token.Type == JTokenType.Integer)
            {
                return token.Value<int>();
            }
            if (token.Type == JTokenType.String)
            {
                return Convert.ToInt32(token.Value<string>());
            }

            throw new Exception("Unable to get an int from the given JToken");
        }

        /// <summary>
        /// Unparsable strings are reported to Crashes and return `DateTime.MinValue`. Valid values
        /// go through UTC and back to local, which shifts UTC values to local time and marks
        /// unspecified ones as local with the same clock time.
        /// </summary>
        public static DateTime ExtractDateTime(JToken token)
        {
            var returnDateTime = DateTime.MinValue;
            if (token != null && token.Type == JTokenType.Date)
            {
                returnDateTime = token.Value<DateTime>();
            }
            if (token != null && token.Type == JTokenType.String)
            {
                try
                {
                    returnDateTime = DateTime.Parse(token.Value<string>(), new CultureInfo("en-US"));
                }
                catch
                {
                    var exception = new Exception("Unable to save the following as a DateTime:" + token.Value<string>());
                    Crashes.TrackError(exception);
                }
            }
                        
            // The fallback is returned as it is; east of UTC the round trip below would move it on.
            if (returnDateTime == DateTime.MinValue)
                return returnDateTime;

            returnDateTime = returnDateTime.ToUniversalTime();
            return returnDateTime.ToLocalTime();
        }

        /// <summary>
        /// Returns false only for messages containing `BoothNotOnline`; a null message returns
        /// true.
        /// </summary>
        private static bool ShouldReportErrorToRaygun(string errMessage)
        {
            if (errMessage == null)
            {
                return true;
            }
            if (errMessage.Contains("BoothNotOnline"))
            {
                return false;
            }
            return true;
        }
    }
}
