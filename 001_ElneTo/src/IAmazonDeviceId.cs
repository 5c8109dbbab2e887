/*
 * Contract for a platform service that creates a device id from a platform cloud id and runs
 * callbacks when the id is saved or cannot be obtained.
 */
using System;
using System.Threading.Tasks;

namespace ElneTo
{

    public interface IAmazonDeviceId
    {
        void RunWhenDeviceIdIsSaved(Action action);
        Task CreateAmazonDeviceId(string platformSpecificCloudId);
        void RunIfDeviceIdCannotBeObtained(Action action);
        string DeviceId { get; }
    }
}
