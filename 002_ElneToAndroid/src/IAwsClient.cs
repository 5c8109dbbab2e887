using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElneTo.Models
{
	/// <summary>
	/// Amazon SNS endpoints (the "Amazon device ID") for a push token: create, check, update and
	/// delete. GetAmazonDeviceIdAttributes gives the endpoint's attributes, or null when the endpoint does not exist.
	/// </summary>
	public interface IAwsClient
	{
		Task<string> CreateAmazonDeviceIdAsync(string gcmId);
		Task<Dictionary<string, string>> GetAmazonDeviceIdAttributes(string deviceId);
		Task UpdateDeviceId(string gcmId, string amazonDeviceId);
		Task DeleteDeviceId(string deviceId);
	}
}
