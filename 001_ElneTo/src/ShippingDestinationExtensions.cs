/*
 * Maps ShippingDestination values to two kinds of text, a display label and the string used with
 * the shipping API, and parses API strings back into values. The two maps match except for
 * NorthSouthAmerica and UnitedKingdom, whose API strings differ from their labels. Any value
 * without a case, None included, gives "None" in both. GetDestinationFromAPIValue relies on
 * GetAPIValue, so a destination added to the enum needs an API case there before it can be parsed.
 */
using System;

namespace ElneTo
{
    public static class ShippingDestinationExtensions
    {
        public static string GetDescription(this ShippingDestination dest)
        {
            switch (dest)
            {
                case ShippingDestination.US:
                    return "US";
                case ShippingDestination.Worldwide:
                    return "Worldwide";
                case ShippingDestination.Africa:
                    return "Africa";
                case ShippingDestination.Asia:
                    return "Asia";
                case ShippingDestination.Australia:
                    return "Australia";
                case ShippingDestination.Europe:
                    return "Europe";
                case ShippingDestination.NorthSouthAmerica:
                    return "North and South America";
                case ShippingDestination.Canada:
                    return "Canada";
                case ShippingDestination.Germany:
                    return "Germany";
                case ShippingDestination.Japan:
                    return "Japan";
                case ShippingDestination.Mexico:
                    return "Mexico";
                case ShippingDestination.UnitedKingdom:
                    return "United Kingdom";
                default:
                    return "None";
            }
        }

        public static string GetAPIValue(this ShippingDestination dest)
        {
            switch (dest)
            {
                case ShippingDestination.US:
                    return "US";
                case ShippingDestination.Worldwide:
                    return "Worldwide";
                case ShippingDestination.Africa:
                    return "Africa";
                case ShippingDestination.Asia:
                    return "Asia";
                case ShippingDestination.Australia:
                    return "Australia";
                case ShippingDestination.Europe:
                    return "Europe";
                case ShippingDestination.NorthSouthAmerica:
                    // The API string here differs from the label "North and South America", and
                    // GetDestinationFromAPIValue also accepts "n. and s. america" for this value.
                    return "americas";
                case ShippingDestination.Canada:
                    return "Canada";
                case ShippingDestination.Germany:
                    return "Germany";
                case ShippingDestination.Japan:
                    return "Japan";
                case ShippingDestination.Mexico:
                    return "Mexico";
                case ShippingDestination.UnitedKingdom:
                    return "united kingdom";
                default:
                    return "None";
            }
        }

        public static ShippingDestination GetDestinationFromAPIValue(string apiValue)
        {
            // Compares case-insensitively against each enum value's API string, in the order
            // Enum.GetValues returns them. So "AMERICAS" gives NorthSouthAmerica and "none" gives
            // None. A null apiValue throws at the first ToLower call.
            foreach (ShippingDestination dest in Enum.GetValues(typeof(ShippingDestination)))
            {
                if (dest.GetAPIValue().ToLower() == apiValue.ToLower())
                    return dest;
            }
            // This alias matches no API string, so it is checked only after the loop. Any other
            // unmatched text falls through to None.
            if (apiValue.ToLower() == "n. and s. america")
                return ShippingDestination.NorthSouthAmerica;
            return ShippingDestination.None;
        }
    }
}
