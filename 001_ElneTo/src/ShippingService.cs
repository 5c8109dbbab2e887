using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ElneTo
{
    public class ShippingService
    {
        public ShippingMethod Method { get; set; }
        public double CostToAnywhere { get; set; }
        public double CostToWestCoast { get; set; }
        public double CostToMidwest { get; set; }
        public double CostToEastCoast { get; set; }
        public string ServiceCode { get; set; }

        public ShippingService(ShippingMethod method)
        {
            Method = method;
        }

        public ShippingService()
        {

        }

        public ShippingService Copy()
        {
            // Builds a new instance with the same Method, costs and ServiceCode, so changing the
            // copy's costs leaves the source's costs unchanged.
            return new ShippingService(Method) { CostToMidwest = CostToMidwest, CostToAnywhere = CostToAnywhere, CostToEastCoast = CostToEastCoast, CostToWestCoast = CostToWestCoast, ServiceCode = ServiceCode };
        }

        public static async Task<List<ShippingService>> GetCalculatedShippingServicesAsync(DomesticShipping shippingInfo, string categoryId)
        {
            JObject response = null;

            try
            {
                response = await LandeTor.CalculateShippingCostsAsync(null, shippingInfo.Carrier.APIValue, shippingInfo.Pounds.ToString(), shippingInfo.Ounces.ToString(), shippingInfo.Size.GetDescription(), shippingInfo.ShouldBuyerPayShipping, System.Threading.CancellationToken.None, categoryId);
            }
            catch (Exception ex)
            {
				// A failure is reported and turned into a null result instead of being thrown to
				// the caller.
				Common.ReportError(ex);
                return null;
            }

            JToken estimations = response?["getEstimatedShippingRatesResponse"];
            if (estimations == null)
                return null;

            List<ShippingService> services = new List<ShippingService>();
            // When estimations is an object, enumerating it yields its properties, and looking up
            // a child by name on a property throws, so the first pass lands in the catch block.
            foreach(var estimation in estimations)
            {
                ShippingService shippingService = new ShippingService();
                try
                {
                    string serviceName = (string)estimation?["service_name"];
                    shippingService.Method = new ShippingMethod(serviceName, serviceName);
                    // Casting a missing or null price to double throws. That leaves the entry out,
                    // or sends a reply that is not an array to the serviceArray format below.
                    shippingService.CostToWestCoast = (double)estimation?["west_coast"];
                    shippingService.CostToMidwest = (double)estimation?["midwest"];
                    shippingService.CostToEastCoast = (double)estimation?["east_coast"];
                    shippingService.ServiceCode = (string)estimation?["service_code"];
                }
                catch
                {
                    // A first-format entry without a price is left out.
                    if (estimations is JArray)
                        continue;

                    // Parses the whole serviceArray and returns from inside the loop, so an object
                    // reply is handled on the first pass. Entries are grouped by their
                    // shippingService text. For example, two entries for "A" priced "5.5" at
                    // west_coast and "7" at midwest give one service with CostToWestCoast 5.5,
                    // CostToMidwest 7 and CostToEastCoast 0. A missing serviceArray gives an empty
                    // list.
                    JToken estimationsList = estimations["serviceArray"] ?? new JArray();
                    Dictionary<string, ShippingService> serviceDict = new Dictionary<string, ShippingService>();
                    foreach (var possibleEstimation in estimationsList)
                    {
                        string serviceCode = possibleEstimation["shippingService"]?.ToString();
                        if (serviceDict.ContainsKey(serviceCode))
                        {
                            string destination = possibleEstimation["destination"]?.ToString();
                            SetPriceForDestination(serviceDict[serviceCode], destination, ToDouble(possibleEstimation["price"]));
                        }
                        else
                        {
                            // The first entry for a service fixes its name and code. The
                            // shippingService text is used when the display name or code is
                            // absent, and later entries only add prices.
                            serviceDict[serviceCode] = new ShippingService
                            {
                                Method = new ShippingMethod(possibleEstimation["shippingService"]?.ToString(), possibleEstimation["shippingServiceDisplayName"] == null ? possibleEstimation["shippingService"]?.ToString() : possibleEstimation["shippingServiceDisplayName"]?.ToString()),
                                ServiceCode = possibleEstimation["shippingServiceCode"] == null ? possibleEstimation["shippingService"]?.ToString() : possibleEstimation["shippingServiceCode"]?.ToString()
                            };
                            SetPriceForDestination(serviceDict[serviceCode], possibleEstimation["destination"]?.ToString(), ToDouble(possibleEstimation["price"]));
                        }

                    }
                    return new List<ShippingService>(serviceDict.Values);
                }

                services.Add(shippingService);
            }

            return services;
        }

        private static void SetPriceForDestination(ShippingService service, string destination, double price)
        {
            // Any destination other than west_coast or east_coast, null included, sets the Midwest
            // price. CostToAnywhere is never set in this method.
            if (destination == "west_coast")
                service.CostToWestCoast = ToDouble(price);
            else if (destination == "east_coast")
                service.CostToEastCoast = ToDouble(price);
            else
                service.CostToMidwest = ToDouble(price);
        }

        private static double ToDouble(JToken value)
        {
            // A missing or unparseable value leaves price at 0 instead of failing.
            double.TryParse(value?.ToString(), out double price);
            return price;
        }
    }
}
