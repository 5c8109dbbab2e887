using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ElneTo
{
    /// <summary>
    /// Small helpers for sizes, padding, colours, currency text and request building.
    /// </summary>
    public static class Util
    {
        public static Thickness NoPadding = new Thickness(0);

        public static double FontSize(NamedSize size)
        {
            return Device.GetNamedSize(size, typeof(Label));
        }

        /// <summary>
        /// Reads the amount with en-US rules and gives it two decimals, e.g. "12.5" gives "12.50",
        /// or "$12.50" with the symbol. Text that is not a number comes back unchanged.
        /// </summary>
        public static string FormatCurrency(string amount, bool includeSymbol)
        {
            var enUS = new CultureInfo("en-US");
            if (!decimal.TryParse(amount, NumberStyles.Number | NumberStyles.AllowCurrencySymbol, enUS, out decimal value))
                return amount;
            return includeSymbol ? value.ToString("C2", enUS) : value.ToString("0.00", enUS);
        }

        public static Thickness Pad(int left, int right, int top, int bottom)
        {
            return new Thickness(left, top, right, bottom);
        }

        public static View PadView(View view, int left, int right, int top, int bottom)
        {
            return new ContentView { Padding = Pad(left, right, top, bottom), Content = view };
        }

        /// <summary>
        /// amount 0 gives from, 1 gives to, and values between mix the two channel by channel.
        /// </summary>
        public static Color ColorBetween(Color from, Color to, double amount)
        {
            return new Color(from.R + (to.R - from.R) * amount,
                             from.G + (to.G - from.G) * amount,
                             from.B + (to.B - from.B) * amount,
                             from.A + (to.A - from.A) * amount);
        }

        /// <summary>
        /// Turns an anonymous object into a dictionary that can take more keys; anonymous objects
        /// nested in it become dictionaries too, other values are kept as they are.
        /// </summary>
        public static IDictionary<string, object> AnonymousObjectToDictionary(object anonymousObject)
        {
            var dictionary = new Dictionary<string, object>();
            foreach (var property in anonymousObject.GetType().GetRuntimeProperties())
            {
                var value = property.GetValue(anonymousObject);
                dictionary[property.Name] = value != null && IsAnonymousType(value.GetType()) ? AnonymousObjectToDictionary(value) : value;
            }
            return dictionary;
        }

        static bool IsAnonymousType(Type type)
        {
            return type.Name.Contains("AnonymousType") && type.GetTypeInfo().IsDefined(typeof(CompilerGeneratedAttribute), false);
        }

        public static void Debug(string message)
        {
            DependencyService.Get<ILog>()?.Write(message);
        }

        /// <summary>
        /// Adds an "s" unless the count is exactly one, e.g. (" new sale", 2) gives " new sales".
        /// </summary>
        public static string GetPluralOrSingularWord(string word, int count)
        {
            return count == 1 ? word : word + "s";
        }
    }
}
