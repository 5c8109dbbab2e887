/*
 * Enumerations for package sizes, including USPS Priority boxes and a manually entered size, and
 * for shipping destination regions.
 */
namespace ElneTo
{
    public enum PackageSize { Unspecified, LargeEnvelope, NormalEnvelope, LargePackage, VeryLargePackage, USPSPrioritySmall, USPSPriorityMedium, USPSPriorityLarge, ManuallyEntered };

    public enum ShippingDestination { US, Worldwide, Africa, Asia, Australia, Europe, NorthSouthAmerica, Canada, Germany, Japan, Mexico, UnitedKingdom, None }
}
