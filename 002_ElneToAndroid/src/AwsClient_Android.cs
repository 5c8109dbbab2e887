/*
 * Registers, reads, refreshes and deletes Amazon SNS mobile push endpoints for a device push
 * token. Each method builds its own SNS client for us-east-1 through GetSnsClient and disposes it
 * when the method returns. CreateAmazonDeviceIdAsync turns a token into an endpoint ARN, and the
 * other three methods take that ARN as their id.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using ElneTo.Models;

namespace ElneTo.Android
{
	public class AwsClient_Android : IAwsClient
	{		
		public async Task<string> CreateAmazonDeviceIdAsync(string gcmId)
        {
			using var snsClient = GetSnsClient();

            CreatePlatformEndpointRequest request = new CreatePlatformEndpointRequest();
            request.Token = gcmId;
            // The application ARN names us-east-1, which matches the region GetSnsClient connects
            // to.
            request.PlatformApplicationArn = "arn:aws:sns:us-east-1:YOUR_ACCOUNT_ID:app/GCM/YOUR_PLATFORM_APPLICATION";

			return (await snsClient.CreatePlatformEndpointAsync(request)).EndpointArn;
		}

		public async Task<Dictionary<string, string>> GetAmazonDeviceIdAttributes(string deviceId)
		{
			using var snsClient = GetSnsClient();

            var request = new GetEndpointAttributesRequest();
            request.EndpointArn = deviceId;

            try
			{
				return (await snsClient.GetEndpointAttributesAsync(request)).Attributes;
			}
			catch (NotFoundException)
			{
				
			}

			// This line is reached only after a NotFoundException, so null means SNS has no
			// endpoint with that ARN; other exceptions propagate.
			return null;
		}

		public async Task UpdateDeviceId(string gcmId, string amazonDeviceId)
		{
			using var snsClient = GetSnsClient();

			SetEndpointAttributesRequest request = new SetEndpointAttributesRequest();
			// One request both re-enables the endpoint and replaces its stored token.
			request.Attributes["Enabled"] = "true";
			request.Attributes["Token"] = gcmId;
            request.EndpointArn = amazonDeviceId;

            // Any exception is swallowed, so the task completes normally even when SNS rejects the
            // update.
            try
            {
                await snsClient.SetEndpointAttributesAsync(request);
            }
            catch (System.Exception)
            { 
            }
		}

		public async Task DeleteDeviceId(string deviceId)
		{
			using var snsClient = GetSnsClient();

            DeleteEndpointRequest request = new DeleteEndpointRequest();
            request.EndpointArn = deviceId;

			await snsClient.DeleteEndpointAsync(request);
		}

		private AmazonSimpleNotificationServiceClient GetSnsClient()
		{
			return new AmazonSimpleNotificationServiceClient(CommonAcrossPlatforms.SnsPublicKey(), CommonAcrossPlatforms.SnsPrivateKey(), RegionEndpoint.USEast1);
        }
	}
}
