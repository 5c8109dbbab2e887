/*
 * Builds API requests and posts them to a secure or a standard endpoint. Most requests are
 * anonymous objects whose single top-level key names the request, with the stored auth token under
 * requesterCredentials. All calls go through SendRequestWithRetryAsync, which tries once, retries
 * once on any failure and parses the body as JSON. A response carrying errorMessage becomes a
 * LandeTorException whose request text has the token stripped. SendRequestAsync turns objects into
 * a JSON body but sends multipart content as built; PostItemAddingMimeImagesAsync builds that
 * multipart content for item listings with photos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;

namespace ElneTo {
    public class LandeTor {

        /// <summary>
        /// Applied as HttpClient.Timeout on each attempt, so with the single retry a request that
        /// times out twice can take about two minutes before the exception surfaces.
        /// </summary>
        const int SecondsToWaitForResponse = 60;

        const string SecureApiUrl = "https://api.belbenix.example/api_requests/secure_request";
        const string StandardApiUrl = "https://api.belbenix.example/api_requests/standard_request";
        const string Test1Url = "https://apitest1.belbenix.example/api_requests/secure_request";
        const string BelbenixNotRespondingErrorMsg = "Belbenix is not responding; please try again.";

        /// <summary>
        /// Carries no credentials, since this call is how a token is obtained; it goes to the
        /// secure URL by default.
        /// </summary>
        public static async Task<JObject> FetchLoginUrlAndTokenAsync() {
            var requestAsObject = new {
                fetchTokenRequest = new { }
            };

            return await SendRequestWithRetryAsync(CancellationToken.None, requestAsObject);
        }

        public static async Task<JObject> GetCategoryTraitsAsync(int categoryId) {
            var authToken = Authentication.Instance.AuthToken;
            var requestAsObject = new {
                getCategorySpecificsRequest = new {
                    categoryId = categoryId
                }
            };

            // shouldUseSSL false sends this to StandardApiUrl, and the body holds no
            // requesterCredentials block.
            return await SendRequestWithRetryAsync(CancellationToken.None, requestAsObject, false);
        }

        public static async Task ListItemAsync(Item item, bool shouldIncludePictures = false) {
            var authToken = Authentication.Instance.AuthToken;
            // Without pictures the field is sent as an empty string. With them it comes from
            // CreatePictureDetails, which returns null when the item has no photo list.
            object pictureDetails = shouldIncludePictures ? CreatePictureDetails(item) : "";
            object shippingDetails = item.GetAPIShippingDetails();
            // The primary category is the last one in the item's list. A null Categories gives a
            // null id, while an empty list makes Last throw InvalidOperationException.
            var requestAsObject = new {
                requesterCredentials = new {
                    elnorixAuthToken = authToken,
                },
                item = new {
                    quantity = item.Quantity,
                    price = item.Price,
                    itemDescription = item.Description,
                    itemTitle = item.Title,
                    pictureDetails = pictureDetails,
                    sku = item.Sku,
                    primaryCategory = new {
                        categoryId = item.Specifics.Categories?.Last()?.CategoryId
                    }
                }
            };
            // Converted to dictionaries so keys can be added after construction. The cast below
            // needs the nested item to come back as an IDictionary; otherwise itemProperties is
            // null and the next line throws.
            var requestAsDictionary = Util.AnonymousObjectToDictionary(requestAsObject);

            var itemProperties = requestAsDictionary["item"] as IDictionary<string, object>;
            itemProperties["shippingDetails"] = shippingDetails;
            itemProperties["allowForSale"] = item.ItemStatus == Item.Status.ForSale;
            if (item.ID != null) {
                // itemId sits at the top level beside item, not inside it, and is sent only for
                // items that already have an ID.
                requestAsDictionary["itemId"] = item.ID;
            }
            itemProperties["itemSpecifics"] = item.Specifics.GetAllAppliedTraitsForAPI();

            // A null ID creates a new listing and an existing ID revises it. The name also labels
            // the JSON part of the multipart body.
            string requestName = item.ID == null ? "addFixedPriceItem": "reviseFixedPriceItem";
            Analytics.TrackEvent("List item API request was sent");
            var itemResponse = await PostItemAddingMimeImagesAsync(item.Photos, JsonConvert.SerializeObject(requestAsDictionary), requestName);
            // A response whose ack lacks Success is only logged to analytics and the method
            // returns normally. A response carrying errorMessage has already thrown inside
            // SendRequestWithRetryAsync.
            if (itemResponse["ack"]?.ToString().Contains("Success") != true) {
                Analytics.TrackEvent("List item API request was not successful");
            }
        }

        /// <summary>
        /// Builds a multipart body whose first part is the JSON request named after the action,
        /// followed by one files[] part per usable photo. It then sends the body through the same
        /// retry path as the JSON requests.
        /// </summary>
        static async Task<JObject> PostItemAddingMimeImagesAsync(List<Photo> photos, string jsonData, string actionName) {
            using (var multipartContent = new MultipartFormDataContent("Upload----")) {

                var itemAsContent = new StringContent(jsonData, Encoding.UTF8, "application/json");
                multipartContent.Add(itemAsContent, "\"" + actionName + "\"");

                if (photos != null) {
                    foreach (var photo in photos) {
                        // A photo is skipped when it is null, has no local path, is not
                        // downloaded, or when the image service returns no bytes.
                        if (photo != null && photo.LocalPath != null && photo.IsDownloaded()) {
                            byte[] toSend = DependencyService.Get<IImageUtil>().GetBytesFromImage(photo.LocalPath);
                            if (toSend != null) {
                                var fileContent = new StreamContent(new MemoryStream(toSend));
                                // Any path containing .png is labeled image/png and everything
                                // else image/jpg; for example, photo.png gives png and photo.jpeg
                                // gives jpg. The part's file name is the path's last segment,
                                // matching the pictureFilename entries from CreatePictureDetails.
                                fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(photo.LocalPath.Contains(".png") ? "image/png" : "image/jpg");
                                multipartContent.Add(fileContent, "\"files[]\"", Path.GetFileName(photo.LocalPath));
                            }
                        }
                    }
                }

                // The await stays inside the using block, so the multipart content is disposed
                // only after the request finishes.
                return await SendRequestWithRetryAsync(CancellationToken.None, multipartContent);
            }
        }

        public static async Task<JObject> GetCategoriesAsync(long categoryParentId) {
            var authToken = Authentication.Instance.AuthToken;
            var request = new {
                getCategoriesRequest = new {
                    categoryParent = categoryParentId
                }
            };

            // Like GetCategoryTraitsAsync, this goes to the standard URL without credentials.
            return await SendRequestWithRetryAsync(CancellationToken.None, request, false);
        }

        public static async Task<JObject> GetBoothStatsAsync(int days) {
            var request = new {
                getBoothStatsRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    },
                    daysBack = days,
                    detailLevel = true
                }
            };
            // Here detailLevel is sent as a boolean, whereas GetTransactionsAsync sends it as the
            // string true.
            return await SendRequestWithRetryAsync(CancellationToken.None, request);
        }

        public static async Task<JObject> AcceptOfferAsync(string offerId) {
            var request = new {
                acceptOfferRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    },
                    accepted = true,
                    entityId = offerId
                }
            };
            return await SendRequestWithRetryAsync(CancellationToken.None, request);
        }

        public static async Task SetBoothVacationStatus(bool isOnVacation) {
            var request = new {
                setStoreDisplayModeRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    },
                    isOnVacation = isOnVacation
                }
            };
            // The response is discarded; failures still surface as a LandeTorException from the
            // retry path.
            await SendRequestWithRetryAsync(CancellationToken.None, request);
        }

        public static async Task MarkShippedAsync(string notes, string carrier, string trackingNumber, string saleId) {
            var request = new {
                acceptOfferRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    },
                    shipmentInfo = new {
                        notes = notes,
                        shipmentTrackingNumber = trackingNumber,
                        shippingCarrierUsed = carrier,
                    },
                    transactionId = saleId,
                    emailCopyToSeller = true
                }
            };

            await SendRequestWithRetryAsync(CancellationToken.None, request);
        }

        public static async Task DeleteBoothItemAsync(string itemId) {
            var request = new {
                deleteItemRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    },
                    itemId = itemId
                }
            };

            await SendRequestWithRetryAsync(CancellationToken.None, request);
        }

        public static async Task<JObject> GetUserAsync() {
            var request = new {
                getUserRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    }
                }
            };

            return await SendRequestWithRetryAsync(CancellationToken.None, request);
        }

        public static async Task<JObject> GetBoothItemsAsync(string keywords, int pageNum, string boothName) {
            // Only items in these four statuses are requested. boothName is sent as userId, and
            // the page size comes from PageContainer<Item>.NumItemsInPage.
            var listingStatuses = new List<string>() { "for_sale", "ready_to_post", "missing_fields", "reserved" };
            var request = new {
                getItemsRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    },
                    userId = boothName,
                    listingStatus = listingStatuses,
                    numItems = PageContainer<Item>.NumItemsInPage,
                    page = pageNum,
                    sortOrder = "newest",
                    keywords = keywords
                }
            };
            return await SendRequestWithRetryAsync(CancellationToken.None, request);
        }

        public static async Task<JObject> DeleteThreadAsync(string messageListId) {
            var requestAsObject = new {
                deleteMessageListRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    },
                    MessageListID = messageListId
                }
            };
            return await SendRequestWithRetryAsync(CancellationToken.None, requestAsObject);
        }

        public static async Task<JObject> GetUnreadThreads() {
            object sortingAndFiltering = new {
                includeDrafts = false,
                includeMessagesFromEbay = true
            };
            var requestAsObject = new {
                getMessageListsRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    },
                    sortingAndFiltering = sortingAndFiltering
                }
            };
            return await SendRequestWithRetryAsync(CancellationToken.None, requestAsObject);
        }

        /// <summary>
        /// The filter is overwritten in order, so isInbox beats isSentBox, which beats the saved
        /// filter. With isSentBox and isInbox both true, only showInbox is sent. When neither is
        /// set, showOnlySaved carries isSavedBox, whether true or false.
        /// </summary>
        public static async Task<JObject> GetThreadsAsync(int pageNum, bool isSavedBox, bool isSentBox, bool isInbox) {
            object filtering = new { showOnlySaved = isSavedBox };
            if (isSentBox) {
                filtering = new {
                    showSent = true
                };
            }
            if (isInbox) {
                filtering = new {
                    showInbox = isInbox
                };
            }
            // For pageNum zero or below, pagination is serialized as an empty string instead of an
            // object.
            object pagination = string.Empty;
            if (pageNum > 0) {
                pagination = new { entriesPerPage = PageContainer<Item>.NumItemsInPage, pageNumber = pageNum };
            }
            var requestAsObject = new {
                getMessageListsRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    },
                    sortingAndFiltering = filtering,
                    pagination = pagination
                }
            };
            return await SendRequestWithRetryAsync(CancellationToken.None, requestAsObject);
        }

        public static async Task SaveMessageListAsync(string threadId) {
            var requestAsObject = new {
                saveMessageListRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    },
                    MessageListID = threadId,
                    save = true
                }
            };
            await SendRequestWithRetryAsync(CancellationToken.None, requestAsObject);
        }

        public static async Task MarkMessageListAsRead(string threadId) {
            var requestAsObject = new {
                saveMessageListRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    },
                    MessageListID = threadId,
                    markAsRead = true
                }
            };
            await SendRequestWithRetryAsync(CancellationToken.None, requestAsObject);
        }

        public static async Task ReplyAsync(string text, string threadId) {
            var requestAsObject = new {
                addMyPersonalMessageRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    },
                    MessageListID = threadId,
                    MessageBody = text
                }
            };
            await SendRequestWithRetryAsync(CancellationToken.None, requestAsObject);
        }

        public static async Task SendMessageAsync(string text, string to, string subject) {
            var requestAsObject = new {
                addMyPersonalMessageRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    },
                    RecipientID = to,
                    Subject = subject,
                    OutgoingMessage = text
                }
            };
            await SendRequestWithRetryAsync(CancellationToken.None, requestAsObject);
        }

        public static async Task<JObject> GetMessagesAsync(string threadId) {
            var requestAsObject = new {
                getMyPersonalMessagesRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    },
                    MessageListID = threadId
                }
            };
            return await SendRequestWithRetryAsync(CancellationToken.None, requestAsObject);
        }

        public static async Task<JObject> GetTransactionsAsync(int pageNum, bool shouldJustGetProposedOffers) {
            object transactionRole = "Seller";
            // By default five statuses are sent as an array. Asking only for proposed offers
            // replaces the array with the single string Proposed, so the field's JSON type differs
            // between the two cases.
            object transactionStatus = new string[] { "Active", "Completed", "Invoiced", "Sold", "Shipped" };
            if (shouldJustGetProposedOffers) {
                transactionStatus = "Proposed";
            }
            object pagination = string.Empty;
            if (pageNum > 0) {
                pagination = new { entriesPerPage = PageContainer<Item>.NumItemsInPage, pageNumber = pageNum };
            }
            var requestAsObject = new {
                myTransactionsRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    },
                    filterRole = transactionRole,
                    numItems = PageContainer<Item>.NumItemsInPage,
                    pagination = pagination,
                    transactionStatus = transactionStatus,
                    detailLevel = "true"
                }
            };
            return await SendRequestWithRetryAsync(CancellationToken.None, requestAsObject);
        }

        public static async Task<JObject> GetNotificationsPrefsAsync() {
            var request = new {
                getNotificationPreferencesRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    }
                }
            };

            return await SendRequestWithRetryAsync(CancellationToken.None, request);
        }

        /// <summary>
        /// A null device id sends deviceUid as null while isActive stays true. All three
        /// notification types are always sent, each with its own enabled flag.
        /// </summary>
        public static async Task<JObject> SetNotificationPrefsAsync(IAmazonDeviceId amazonDeviceId, bool emailEnabled, bool feedbackEnabled, bool transactionsEnabled) {
            var request = new {
                modifyNotificationPreferencesRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    },
                    amazon = new {
                        deviceUid = amazonDeviceId == null ? null : amazonDeviceId.DeviceId,
                        isActive = true
                    },
                    notificationPreferences = new {
                        notificationType = new[] {
                            new {
                                isEnabled = emailEnabled,
                                notificationTypeValue = CommonAcrossPlatforms.GetStringFromNotificationId(CommonAcrossPlatforms.NotificationId.NewBmail)
                            },
                            new {
                                isEnabled = feedbackEnabled,
                                notificationTypeValue = CommonAcrossPlatforms.GetStringFromNotificationId(CommonAcrossPlatforms.NotificationId.Feedback)
                            },
                            new {
                                isEnabled = transactionsEnabled,
                                notificationTypeValue = CommonAcrossPlatforms.GetStringFromNotificationId(CommonAcrossPlatforms.NotificationId.NewTransaction)
                            }
                        }
                    }
                }
            };

            return await SendRequestWithRetryAsync(CancellationToken.None, request);
        }

        /// <summary>
        /// Picks one source for the whole item. When all photos are downloaded it lists local file
        /// names under pictureFilename; otherwise it lists remote URLs under pictureURL. In either
        /// case, photos lacking the needed value are skipped.
        /// </summary>
        static object CreatePictureDetails(Item item) {
            var pictureDetails = new Dictionary<string, object>();
            if (item.Photos == null) {
                return null;
            }

            var urlsOrFilenames = new List<string>();
            if (item.AreAllPhotosDownloaded()) {
                foreach (var p in item.Photos) {
                    if (p.IsDownloaded() && p.LocalPath != null) {
                        // Only the file name is sent, which matches the name given to each
                        // uploaded files[] part.
                        urlsOrFilenames.Add(Path.GetFileName(p.LocalPath));
                    }
                }
                pictureDetails["pictureFilename"] = urlsOrFilenames.ToArray();
            } else {
                foreach (var p in item.Photos) {
                    if (p.RemoteUrl != null) {
                        urlsOrFilenames.Add(p.RemoteUrl);
                    }
                }
                pictureDetails["pictureURL"] = urlsOrFilenames.ToArray();
            }
            pictureDetails["discardOld"] = true;
            return pictureDetails;
        }

        /// <summary>
        /// Dictionary counterpart of the anonymous request objects: it returns {requestName:
        /// {requesterCredentials: {elnorixAuthToken: token}, ...requestArgs}}. A requestArgs key
        /// named requesterCredentials makes Add throw ArgumentException, since that key is already
        /// present. Null requestArgs yields only the credentials.
        /// </summary>
        public static Dictionary<string, object> AuthRequestParams(string requestName, Dictionary<string, object> requestArgs) {
            var authToken = Authentication.Instance.AuthToken;
            var request = new Dictionary<string, object>();
            var args = new Dictionary<string, object>();

            request.Add(requestName, args);
            args.Add("requesterCredentials",
                new Dictionary<string, object> { { "elnorixAuthToken", authToken } }
                );

            // user passed in keys are top level keys on the "request" object
            if (requestArgs != null) {
                foreach (var key in requestArgs.Keys) {
                    args.Add(key, requestArgs[key]);
                }
            }

            return request;
        }

        /// <summary>
        /// Only null is skipped, so an empty string is still added. Adding the same key twice
        /// throws ArgumentException.
        /// </summary>
        public static void AddIfNotNull(Dictionary<string, object> dict, string key, string value) {
            if (value != null) {
                dict.Add(key, value);
            }
        }

        public static async Task<JObject> CalculateShippingCostsAsync(string itemId, string carrier, string weightLbs, string weightOz, string packageSize, bool buyerPaysForLabel, CancellationToken cancellationToken, string catId) {
            var requestArgs = new Dictionary<string, object>();
            AddIfNotNull(requestArgs, "itemId", itemId);
            AddIfNotNull(requestArgs, "carrier", carrier);
            AddIfNotNull(requestArgs, "weightLbs", weightLbs);
            AddIfNotNull(requestArgs, "weightOz", weightOz);
            AddIfNotNull(requestArgs, "packageSize", packageSize);

            // This value is never null, so the key is always sent, as 1 or 0.
            AddIfNotNull(requestArgs, "buyerPaysForLabel", buyerPaysForLabel ? "1" : "0");
            AddIfNotNull(requestArgs, "categoryId", catId);
            var request = AuthRequestParams("getEstimatedShippingRates", requestArgs);
            // The only method here that passes a caller's cancellation token. A cancellation on
            // the first attempt is caught like any failure and retried with the same token, and a
            // second failure is wrapped in LandeTorException.
            return await SendRequestWithRetryAsync(cancellationToken, request);
        }

        /// <summary>
        /// Sends the same body as GetUserAsync and returns only getUserResponse.userName.
        /// </summary>
        public static async Task<string> GetUserNameAsync() {
            var requestAsObject = new {
                getUserRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    }
                }
            };
            var result = await SendRequestWithRetryAsync(CancellationToken.None, requestAsObject);
            return BaseModel.ExtractString(result["getUserResponse"]["userName"]);
        }

        /// <summary>
        /// Returns false only when onVacation extracts to exactly false. Any other text, such as
        /// True or a different casing, is treated as on vacation.
        /// </summary>
        public static async Task<bool> IsBoothOnVacationAsync(string userName) {
            if (BaseModel.ExtractString((await GetBoothInfoAsync(userName))["getBoothResponse"]?["store"]?["onVacation"]).Equals("false")) {
                return false;
            }
            return true;
        }
        public static async Task<JObject> GetBoothInfoAsync(string userName) {
            var request = new {
                getBoothRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    },
                    userName = userName
                }
            };
            return await SendRequestWithRetryAsync(CancellationToken.None, request);
        }

        /// <summary>
        /// Any exception, including one thrown for a response with errorMessage, means no booth, as
        /// does an ack of Failure. Any other ack returns true.
        /// </summary>
        public static async Task<bool> UserHasBooth(string userName) {
            var request = new {
                getBoothRequest = new {
                    requesterCredentials = new {
                        elnorixAuthToken = Authentication.Instance.AuthToken
                    },
                    userName = userName
                }
            };
            JObject response;
            try {
                response = await SendRequestWithRetryAsync(CancellationToken.None, request);
            } catch {
                return false;
            }
            if (BaseModel.ExtractString(response["ack"]).Equals("Failure")) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// For example, {"r":{"requesterCredentials":{"elnorixAuthToken":"abc"}}} becomes
        /// {"r":{REMOVED AUTH TOKEN"}}}. A request without requesterCredentials is returned
        /// unchanged.
        /// </summary>
        static string RemoveAuthToken(object content) {
            // Drops the credentials block up to the end of the token's value, so no part of the
            // token appears in error reports.
            return Regex.Replace(JsonConvert.SerializeObject(content), "\"requesterCredentials.+elnorixAuthToken\":\"[^\"]*", "REMOVED AUTH TOKEN");
        }

        /// <summary>
        /// Any failure on the first attempt, whether a network error, timeout or cancellation, is
        /// discarded and the same request is sent once more. Only the second failure is wrapped,
        /// with credentials removed from RequestAsStr. The HTTP status is not examined, so an error
        /// status surfaces only through unparseable JSON or an errorMessage field.
        /// </summary>
        static async Task<JObject> SendRequestWithRetryAsync(CancellationToken token, object content, bool shouldUseSSL = true) {
            string response = null;

            try {
                response = await SendRequestAsync(shouldUseSSL ? SecureApiUrl : StandardApiUrl, content, token);
            } catch {
                try {
                    response = await SendRequestAsync(shouldUseSSL ? SecureApiUrl : StandardApiUrl, content, token);
                } catch (Exception e) {
                    throw new LandeTorException(e.Message, e) { RequestAsStr = RemoveAuthToken(content), Description = "SendRequestAsync threw an exception on the second try" };
                }
            }

            JObject jsonResponse;
            try {
                // A body that is not valid JSON, such as an HTML error page, fails here.
                jsonResponse = JsonConvert.DeserializeObject<JObject>(response);
            } catch (Exception e) {
                throw new LandeTorException(e.Message, e) { RequestAsStr = RemoveAuthToken(content), Description = "threw an exception trying to deserialize object" };
            }

            var errorMessage = jsonResponse["errorMessage"];
            // A response with errorMessage throws with its message text, so callers never receive
            // a response that carries that field.
            if (errorMessage != null) {
                var msg = errorMessage["message"].ToString();
                throw new LandeTorException(msg, new Exception(msg)) { RequestAsStr = RemoveAuthToken(content), Description = "response contained an error message: " + msg };
            }
            return jsonResponse;
        }

        static async Task<string> SendRequestAsync(string url, object data, CancellationToken cancellationToken) {
            HttpContent content = null;
            // The exact-type check sends a MultipartFormDataContent as built. Any other object,
            // including anonymous objects and dictionaries, becomes a UTF-8 JSON body.
            if (data.GetType() != typeof(MultipartFormDataContent)) {
                content = GetHttpContent(data);
            } else {
                content = data as MultipartFormDataContent;
            }

            // A client comes from the platform service for each request and is disposed
            // afterwards, so the two API name headers and the timeout are set on every call.
            using (var client = DependencyService.Get<IMisc>().HttpClient()) {
                client.DefaultRequestHeaders.Add("x-elnorix-api-dev-name", CommonAcrossPlatforms.ApiDevName());
                client.DefaultRequestHeaders.Add("x-elnorix-api-cert-name", CommonAcrossPlatforms.ApiCertName());
                client.Timeout = TimeSpan.FromSeconds(SecondsToWaitForResponse);
                HttpResponseMessage response = await client.PostAsync(url, content, cancellationToken);
                // The body is read and returned whatever the status code.
                return await response.Content.ReadAsStringAsync();
            }
        }

        static HttpContent GetHttpContent(object data) {
            return new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
        }
    }
}
