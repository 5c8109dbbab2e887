/*
 * Models one listing item: its status, title, price, quantity, specifics, photos and domestic and
 * international shipping. Photos sit in a list where deleted slots become null, so a photo's index
 * never moves. The "main" photo is the first non-null slot. Title edits and changes to the main
 * photo raise PropertyChanged. GetAPIShippingDetails turns the shipping settings into anonymous
 * objects for an API payload, and Copy builds a new item from an existing one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;

namespace ElneTo
{
	public class Item : BaseModel, INotifyPropertyChanged
	{
		/// <summary>
		/// Raised only by the Title setter, when the value really changes, and by the photo methods
		/// that touch the main photo. Price, Quantity and ItemStatus change silently.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		public enum Status
		{
			ForSale,
			ReadyToPost,
			MissingFields,
			Reserved,
			Canceled,
			Sold,
			Unknown,
		}

		public Status ItemStatus { get; set; }

		/// <summary>
		/// Display text for ItemStatus. Unknown, and any cast value outside the enum, both fall to
		/// "Unknown".
		/// </summary>
		public string ItemStatusString
		{
			get
			{
				switch (this.ItemStatus)
				{
					case Status.ForSale:
						return "For Sale";
					case Status.ReadyToPost:
						return "Ready to post";
					case Status.MissingFields:
						return "Missing fields";
					case Status.Reserved:
						return "Reserved";
					case Status.Canceled:
						return "Canceled";
					case Status.Sold:
						return "Sold";
					default:
						return "Unknown";
				}
			}
		}

		/// <summary>
		/// A null Quantity compares false with "&lt;= 0", so a null quantity on its own does not
		/// make the item count as missing. Only a zero or negative quantity does.
		/// </summary>
		public bool IsMissingRequiredInfo()
		{
			bool isMissingCategory = !Specifics.HaveCategoriesBeenChosen();
			return (Title == null || Title.Length == 0 || isMissingCategory || Price == null || Price.Length == 0 
				|| Quantity <= 0);
		}

		/// <summary>
		/// The new item's constructor already creates specifics and shipping objects, and CopyInfo
		/// then replaces them. ID stays null, and ItemStatus and BestOfferEnabled keep their
		/// defaults rather than the original's values.
		/// </summary>
		public Item Copy(string newTitle)
		{
			Item copiedItem = new Item();
			CopyInfo(this, copiedItem, newTitle);
			return copiedItem;
		}

		/// <summary>
		/// Specifics is copied without a null check, so the original must have it set; the
		/// constructor guarantees this. Null photo slots stay null in the copy, so photo indexes
		/// match the original's.
		/// </summary>
		public static void CopyInfo(Item originalItem, Item newItem, string newTitle)
		{
			newItem.Specifics = originalItem.Specifics.Copy();
			newItem.Description = originalItem.Description;
			newItem.Price = originalItem.Price;
			newItem.Quantity = originalItem.Quantity;

			newItem.Title = newTitle;

			newItem.ThumbnailPhoto = originalItem.ThumbnailPhoto?.Copy();
			newItem.Photos = originalItem.Photos?.Select(photo => photo?.Copy()).ToList();

			newItem.Sku = originalItem.Sku;

			newItem.DomesticShipping = originalItem.DomesticShipping?.Copy();
			newItem.InternationalShipping = originalItem.InternationalShipping?.Copy();

			// The copy counts as freshly updated, not as of the original's DateUpdated.
			newItem.DateUpdated = DateTime.Now;
		}

		private string _title;
		private string _Price;
		private int? _Quantity;

		public ItemSpecifics Specifics { get; private set; }
		public string ID { get; set; }
		public string Title
		{
			get { return _title; }
			set
			{
				if (value != _title)
				{
					_title = value;
					OnPropertyChanged();
				}
			}
		}
		public string Price
		{
			get { return _Price; }
			set
			{
				_Price = value;
			}
		}
		public bool BestOfferEnabled { get; set; }
		public DateTime DateUpdated { get; set; }
		public Photo ThumbnailPhoto { get; set; }
		public List<Photo> Photos { get; set; }
		public int? Quantity
		{
			get { return _Quantity; }
			set
			{
				_Quantity = value;
			}
		}
		public string Description { get; set; }
		public string Sku { get; set; }

		public DomesticShipping DomesticShipping { get; private set; }
		public InternationalShipping InternationalShipping { get; private set; }

		/// <summary>
		/// Specifics and both shipping objects are created here because IsMissingRequiredInfo and
		/// GetAPIShippingDetails dereference them without null checks.
		/// </summary>
		public Item()
		{
			ID = null;
			ThumbnailPhoto = null;
			Photos = new List<Photo>();
			Specifics = new ItemSpecifics();
			DomesticShipping = new DomesticShipping();
			InternationalShipping = new InternationalShipping();
		}

		/// <summary>
		/// The branches are tried in order and the first match returns: no shipping at all,
		/// calculated, free-only, flat rate. Each result carries the same international details,
		/// built once up front.
		/// </summary>
		public object GetAPIShippingDetails()
		{
			object internationalShipping = GetInternationalAPIShippingDetails();
			// If there are no shipping services specified or free shipping specified, shipping details are international main and empty domestic
			if ((DomesticShipping.PaidServices == null || DomesticShipping.PaidServices.Count() == 0) && DomesticShipping.FreeShippingService == null)
			{
				return new
				{
					ShippingService = new List<object>(),
					FreeShipping = new { },
					InternationalShippingType = InternationalShippingTypeAPIString(),
					InternationalShippingDetails = internationalShipping
				};
			}

			// Each paid service becomes one entry that names only its rate service type. The
			// package weight, size, carrier and rate options go under the FreeShipping key, and a
			// free service, if set, is not listed here.
			if (DomesticShipping.PaymentType == ShippingPaymentType.Calculated)
			{
				// If we're doing calculated this is the format
				List<object> domesticShippingDetails = new List<object>();
				foreach (ShippingService shipping in DomesticShipping.PaidServices)
				{
					domesticShippingDetails.Add(new
					{
						ShippingType = DomesticShipping.PaymentType.APIValue,
						ShipToInt = false,
						CalculatedShippingCarrier = DomesticShipping.Carrier.APIValue,
						CalculatedShippingRateServiceType = shipping.Method.APIValue
					});
				}

				return new
				{
					ShippingService = domesticShippingDetails.ToArray(),
					FreeShipping = new
					{
						WeightMajor = DomesticShipping.Pounds,
						WeightMinor = DomesticShipping.Ounces,
						CalculatedShippingCarrier = DomesticShipping.Carrier.APIValue,
						ShippingPackage = DomesticShipping.Size.GetDescription(),
						RateOption = DomesticShipping.ShouldBuyerPayShipping,
						RateOptionServices = DomesticShipping.GetCalculatedServiceCodes()
					},
					InternationalShippingType = InternationalShippingTypeAPIString(),
					InternationalShippingDetails = internationalShipping
				};

			}

			// Free-only case: a free service with no paid services gives a single zero-cost entry
			// with ShipToInt true, and no FreeShipping key.
			if (DomesticShipping.FreeShippingService != null)
			{
				if (DomesticShipping.PaidServices == null || DomesticShipping.PaidServices.Count == 0)
				{
					// Just free shipping
					return new
					{
						ShippingService = new object[]	{ new
					    {
							ShippingType = "free",
							ShipToInt = true,
							ShippingCost = "0",
							ShippingService = DomesticShipping.FreeShippingService.Method.APIValue
						} },
						InternationalShippingType = InternationalShippingTypeAPIString(),
						InternationalShippingDetails = internationalShipping
					};
				}
			}

			// Each paid service carries its own CostToAnywhere with ShipToInt false. A free
			// service, if set, is appended after them.
			if (DomesticShipping.PaymentType == ShippingPaymentType.FlatRate)
			{
				// Create list of all specified domestic shipping
				List<object> domesticShippingDetails = new List<object>();
				foreach (ShippingService shipping in DomesticShipping.PaidServices)
				{
					domesticShippingDetails.Add(new 
					{
						ShippingType = DomesticShipping.PaymentType.APIValue,
						ShipToInt = false,
						ShippingCost = shipping.CostToAnywhere,
						ShippingService = shipping.Method.APIValue
					});
				}

				// Add free shipping if specified
				if (DomesticShipping.FreeShippingService != null)
				{
					domesticShippingDetails.Add(new
					{
						ShippingType = "free",
						ShipToInt = true,
						ShippingCost = "0",
						ShippingService = DomesticShipping.FreeShippingService.Method.APIValue
					});
				}

				return new
				{
					ShippingService = domesticShippingDetails,
					InternationalShippingType = InternationalShippingTypeAPIString(),
					InternationalShippingDetails = internationalShipping
				};
			}

			// Reached only when paid services exist and the payment type is neither Calculated nor
			// FlatRate.
			return null;
		}

		/// <summary>
		/// Matching is by case-sensitive substring and the first hit wins. For example, "Sold,
		/// Reserved" becomes Reserved because that test comes before Sold. statusStr must not be
		/// null, since Contains is called on it.
		/// </summary>
		public void SetItemStatus(string statusStr)
		{
			if (statusStr.Contains("Active"))
			{
				ItemStatus = Status.ForSale;
			}
			else if (statusStr.Contains("Ready for sale"))
			{
				ItemStatus = Status.ReadyToPost;
			}
			else if (statusStr.Contains("Missing required fields"))
			{
				ItemStatus = Status.MissingFields;
			}
			else if (statusStr.Contains("Reserved"))
			{
				ItemStatus = Status.Reserved;
			}
			else if (statusStr.Contains("Sold"))
			{
				ItemStatus = Status.Sold;
			}
			else if (statusStr.Contains("Canceled"))
			{
				ItemStatus = Status.Canceled;
			}
			else
			{
				ItemStatus = Status.Unknown;
			}
		}

		/// <summary>
		/// Only ForSale counts as listed; Reserved, ReadyToPost and the rest do not.
		/// </summary>
		public bool IsListed { get { return ItemStatus == Status.ForSale; } }

		/// <summary>
		/// Photos.Count includes deleted slots, which hold null; this count skips them. For
		/// example, [A, null, B] gives 2.
		/// </summary>
		public int NumPhotos
		{
			get
			{
				int numPhotos = 0;
				foreach (Photo p in Photos)
				{
					if (p != null)
					{
						numPhotos++;
					}
				}
				return numPhotos;
			}
		}

		/// <summary>
		/// An index at or past the end appends to the list, and the photo's position there is
		/// returned. The main photo is reported changed when slot 0 or the first
		/// non-null slot is replaced, or when no photos exist yet.
		/// </summary>
		public int SetPhoto(string path, int index, bool isNewPhoto = false)
		{
			bool mainPhotoChanged = false;
			// A negative index passes this test and then fails on the list indexer, so callers
			// must pass an index of 0 or more.
			if (index < Photos.Count)
			{
				if (index == 0 || index == IndexOfFirstPhoto() || NumPhotos == 0)
				{
					mainPhotoChanged = true;
				}
				Photos[index] = new Photo(path, false);
			}
			else
			{
				// Appending always raises the main-photo notification, even when an earlier photo
				// stays first.
				index = Photos.Count;
				Photos.Add(new Photo(path, false));
				mainPhotoChanged = true;
			}

			if (mainPhotoChanged)
			{
				OnPropertyChanged(nameof(MainPhotoPathOrURL));
			}
			
			return index;
		}

		public bool AreAllPhotosDownloaded()
		{
			// Null slots are skipped, so an empty list or one of only null slots returns true.
			for (int i = 0; i < Photos.Count; i++)
			{
				if (Photos[i] != null)
				{
					if (!Photos[i].IsDownloaded())
					{
						return false;
					}
				}
			}
			return true;
		}

		// Deprecated function, Should use "SetPhoto" now (to preserve the index when adding/deleting)
		public void AddPhoto(string path)
		{
			// Duplicates are detected by local path only. The photo is appended at the end, so the
			// caller cannot choose its slot.
			if (!HasPhoto(path))
			{
				Photos.Add(new Photo(path, false));
			}
		}

		/// <summary>
		/// Downloads run one after another, not in parallel. Photos without a remote URL or already
		/// downloaded are skipped.
		/// </summary>
		public async Task DownloadAllPhotos()
		{
			foreach (Photo p in Photos)
			{
				if (p != null && p.RemoteUrl != null && !p.IsDownloaded())
				{
					await p.DownloadAsync();
				}
			}
		}

		public void DeletePhoto(int index)
		{
			// An index past the end does nothing.
			if (index < Photos.Count)
			{
				bool mainPhotoChanged = false;
				if (index == IndexOfFirstPhoto())
				{
					mainPhotoChanged = true;
				}
				// The slot is nulled rather than removed, so later photos keep their indexes. For
				// example, deleting 0 from [A, B] leaves [null, B], and B becomes the main photo.
				Photos[index] = null;
				if (mainPhotoChanged)
				{
					OnPropertyChanged(nameof(MainPhotoPathOrURL));
				}
			}
		}

		/// <summary>
		/// The local path, else the URL, of the first non-null photo; null when there is none.
		/// </summary>
		public string MainPhotoPathOrURL
		{
			get
			{
				int index = IndexOfFirstPhoto();
				return index < 0 ? null : Photos[index].LocalPath ?? Photos[index].RemoteUrl;
			}
		}

		/// <summary>
		/// Returns -1 when the list is empty or every slot is null. MainPhotoPathOrURL, SetPhoto
		/// and DeletePhoto rely on this value.
		/// </summary>
		private int IndexOfFirstPhoto()
		{
			for (int i = 0; i < Photos.Count; i++)
			{
				if (Photos[i] != null)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// A thumbnail wins. Otherwise the first downloaded photo is used, which can come after the
		/// main photo if earlier photos are not downloaded yet.
		/// </summary>
		public Photo GetRepresentativePhoto()
		{
			if (ThumbnailPhoto != null)
			{
				return ThumbnailPhoto;
			}
			return GetFirstDownloadedPhoto();
		}

		public Photo GetFirstDownloadedPhoto()
		{
			for (int i = 0; i < Photos.Count; i++)
			{
				if (Photos[i] != null && Photos[i].IsDownloaded())
				{
					return Photos[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Compares LocalPath only, so a photo known only by its remote URL never matches.
		/// </summary>
		public bool HasPhoto(string localPath)
		{
			if (localPath == null)
			{
				return false;
			}
			foreach (Photo p in Photos)
			{
				if (p != null && p.LocalPath == localPath)
				{
					return true;
				}
			}
			return false;
		}

		public bool HasPhoto(int index)
		{
			// An index past the end returns false, but a negative one throws from the indexer.
			return (index < Photos.Count && Photos[index] != null);
		}

		public Photo GetPhoto(int index)
		{
			if (index < Photos.Count)
			{
				return Photos[index];
			}
			return null;
		}

		/// <summary>
		/// CallerMemberName fills in "Title" when called from that setter. The photo methods pass
		/// nameof(MainPhotoPathOrURL) themselves.
		/// </summary>
		void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Static, so the flag is shared by every Item. While one delete is awaiting, DeleteAsync
		/// on any item returns at once without deleting.
		/// </summary>
		private static bool isDeleting = false;

		public async Task DeleteAsync()
		{
			if (!isDeleting)
			{
				try
				{
					isDeleting = true;
					await LandeTor.DeleteBoothItemAsync(this.ID);
				}
				finally
				{
					// Reset in finally, so a failed delete does not block later ones.
					isDeleting = false;
				}
			}
		}

		private string InternationalShippingTypeAPIString()
		{
			// A null list and an empty list both mean no international shipping.
			if (InternationalShipping.Destinations == null || InternationalShipping.Destinations.Count() == 0)
			{
				return "No";
			}
			return "Yes";
		}

		/// <summary>
		/// Returns null when Destinations is null, but an empty array when it is empty. Every entry
		/// is typed "Fixed". Only flat-rate entries add a cost, and all destinations share the
		/// single InternationalShipping.Cost.
		/// </summary>
		private object GetInternationalAPIShippingDetails()
		{
			if (InternationalShipping.Destinations == null)
			{
				return null;
			}
			List<object> shipTo = new List<object>();
			foreach (ShippingDestination d in InternationalShipping.Destinations)
			{
				if (InternationalShipping.PaymentType == ShippingPaymentType.FlatRate)
				{
					shipTo.Add(new
					{
						ShippingType = "Fixed",
						InternationalShippingService = d.GetAPIValue(),
						InternationalShippingCost = InternationalShipping.Cost
					});
				}
				else
				{
					shipTo.Add(new
					{
						ShippingType = "Fixed",
						InternationalShippingService = d.GetAPIValue()
					});
				}		
			}
			return shipTo.ToArray();
		}
	}
}
