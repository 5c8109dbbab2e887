/*
 * Orientation values and a contract for reading the device's current orientation.
 */
namespace ElneTo
{
    public enum DeviceOrientations
    {
        Undefined,
        Landscape,
        Portrait
    }

    public interface IDeviceOrientation
    {
        DeviceOrientations GetOrientation();
    }
}
