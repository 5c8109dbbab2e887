/*
 * Maps each PackageSize to a fixed display string and back. The reverse lookup checks the enum
 * values in order and returns the first one whose description appears inside the given text.
 */
using System;

namespace ElneTo
{
    internal static class PackageSizeExtensions
    {
        public static string GetDescription(this PackageSize size)
        {
            switch (size)
            {
                case PackageSize.Unspecified:
                    return "Select a package size";
                case PackageSize.LargeEnvelope:
                    return "Large envelope";
                case PackageSize.NormalEnvelope:
                    return "Normal package";
                case PackageSize.LargePackage:
                    return "Large package";
                case PackageSize.VeryLargePackage:
                    return "Very large package";
                case PackageSize.USPSPrioritySmall:
                    return "USPS Priority Mail Small Flat Rate Box";
                case PackageSize.USPSPriorityMedium:
                    return "USPS Priority Mail Medium Flat Rate Box";
                case PackageSize.USPSPriorityLarge:
                    return "USPS Priority Mail Large Flat Rate Box";
                case PackageSize.ManuallyEntered:
                    return "Manually-entered size";
                default:
                    // Reached by any value outside the named members, such as an integer cast to
                    // PackageSize.
                    throw new ArgumentOutOfRangeException("package size");
            }
        }

        public static PackageSize GetSizeFromDescription(string description)
        {
            if (description == null)
            {
                // A null description gives the same result as a failed match, so callers can't
                // tell the two apart.
                return PackageSize.Unspecified;
            }

            foreach (PackageSize size in Enum.GetValues(typeof(PackageSize)))
            {
                // The match is a case-sensitive substring check. For example, "Size: Large
                // envelope" returns LargeEnvelope, but "large envelope" matches nothing.
                if (description.Contains(size.GetDescription()))
                {
                    return size;
                }
            }

            // Nothing matched, so the default is used.
            return PackageSize.Unspecified;
        }
    }
}
