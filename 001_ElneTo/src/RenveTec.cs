/*
 * Four list-row view models turn a mail thread, sale, offer or item into the shared row fields:
 * right-side date or price, three text lines, colors, tap handler and at most two context actions.
 * Each first shows a camera placeholder as RowIcon, then either uses the photo's local path or
 * adds a setter callback and the photo to PhotosToDownload, so code that later gets a local path
 * can update the row. The sale and offer models set their icon through Common.RunInMainThread.
 * NewBmailPage fills in a subject and body from a transaction and sends them to the buyer with
 * LandeTor.SendMessageAsync, showing a spinner while it waits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Newtonsoft.Json;
using System.Net.Http;
using Xamarin.Essentials;
using static ElneTo.Transaction;
using System.Threading;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Collections.Concurrent;

namespace ElneTo
{
	public class BmailThreadViewModel : CommonListViewModel
	{

		public override void ConvertModel(BaseModel model, Action onTap, List<MenuItem> contextActions)
		{

			// The cast throws if the model passed in is not a Thread, and the next lines need at
			// least one author.
			var thread = (Thread)model;

			RightText = Common.GetUserFriendlyDate(thread.MostRecentDate);
			// Only the first two authors are named; a thread with one author shows that name alone.
			MainText = thread.Authors.Count > 1 ? $"{thread.Authors[0].UserName}, {thread.Authors[1].UserName}" : thread.Authors[0].UserName;
			SecondaryText = thread.Subject;
			TertiaryText = "";
			SecondaryTextColor = Common.BmailColor;
			IsNew = thread.ContainsNewEmail;
			// Threads holding unread mail stand out in white, and the rest use the common
			// background color.
			BackgroundColor = thread.ContainsNewEmail ? Color.White : Common.BgColor;
			OnTap = onTap;
			// A null or empty list leaves both actions null, and actions after the second are
			// ignored.
			ContextAction1 = contextActions?.Count > 0 ? contextActions[0] : null;
			ContextAction2 = contextActions?.Count > 1 ? contextActions[1] : null;

			// Get the photo for the other person in the conversation
			IsRowIconVisible = true;
			// The row icon comes from the first author's picture, even when two names are shown.
			var photo = thread.Authors[0].ProfilePic;

			// The placeholder stays when there is no photo, or when the photo is neither
			// downloaded nor has a local path.
			RowIcon = Common.GetPathToImage("ico_camera");
			if (photo != null)
			{
				// A photo that is not downloaded and has no RemoteUrl falls through to the local
				// path check.
				if (!photo.IsDownloaded() && photo.RemoteUrl != null)
				{
					// The lambda captures this view model, so when the queued callback runs later
					// it updates this row's icon.
					Action<string> action = (path) => RowIcon = path;
					PhotosToDownload.Add(new KeyValuePair<Action<string>, Photo>(action, photo));
				}
				else if (photo.LocalPath != null)
					RowIcon = photo.LocalPath;
			}

		}
	}

	public class SaleViewModel : CommonListViewModel
	{

		public override void ConvertModel(BaseModel model, Action onTap, List<MenuItem> contextActions)
		{

			var sale = (Sale)model;

			// Retrieve the icon
			var photo = sale.Items[0].GetRepresentativePhoto();

			Common.RunInMainThread(() =>
			{

				RowIcon = Common.GetPathToImage("ico_camera");
			});

			if (photo != null)
			{

				if (!photo.IsDownloaded() && photo.RemoteUrl != null)
				{
					Action<string> action = (path) => RowIcon = path;
					PhotosToDownload.Add(new KeyValuePair<Action<string>, Photo>(action, photo));
				}
				else if (photo.LocalPath != null)
				{
					Common.RunInMainThread(() =>
					{

						RowIcon = photo.LocalPath;
					});

				}
			}
			IsRowIconVisible = true;




			RightText = Common.GetUserFriendlyDate(sale.DateSold);
			MainText = sale.AllItemTitles;
			SecondaryText = sale.Buyer;
			// The total is always shown in US dollars, whatever the device culture; 12.5 becomes
			// "$12.50".
			TertiaryText = sale.Total.ToString("C2", new CultureInfo("en-US"));

			// For example, an unpaid sale shows "$12.50 (awaiting payment)".
			if (sale.Status == OrderStatus.AwaitingPayment)
			{
				TertiaryText += " (awaiting payment)";
			}

			SecondaryTextColor = Common.OrdersColor;
			IsNew = false;
			BackgroundColor = Color.White;
			OnTap = onTap;
			ContextAction1 = contextActions?.Count > 0 ? contextActions[0] : null;
			ContextAction2 = contextActions?.Count > 1 ? contextActions[1] : null;
		}
	}

	public class OfferViewModel : CommonListViewModel
	{

		public override void ConvertModel(BaseModel model, Action onTap, List<MenuItem> contextActions)
		{

			var offer = (Offer)model;

			// Retrieve the icon
			var photo = offer.Items[0].GetRepresentativePhoto();

			Common.RunInMainThread(() =>
			{

				RowIcon = Common.GetPathToImage("ico_camera");
			});

			if (photo != null)
			{
				if (!photo.IsDownloaded() && photo.RemoteUrl != null)
				{
					Action<string> action = (path) => RowIcon = path;
					PhotosToDownload.Add(new KeyValuePair<Action<string>, Photo>(action, photo));
				}
				else if (photo.LocalPath != null)
				{
					Common.RunInMainThread(() =>
					{

						RowIcon = photo.LocalPath;
					});
				}
			}
			IsRowIconVisible = true;

			RightText = Common.GetUserFriendlyDate(offer.DateSold);
			MainText = offer.AllItemTitles;
			SecondaryText = offer.Buyer;
			// Offers format their total like sales but add no status suffix.
			TertiaryText = offer.Total.ToString("C2", new CultureInfo("en-US"));

			SecondaryTextColor = Common.OrdersColor;
			IsNew = false;
			BackgroundColor = Color.White;
			OnTap = onTap;
			ContextAction1 = contextActions?.Count > 0 ? contextActions[0] : null;
			ContextAction2 = contextActions?.Count > 1 ? contextActions[1] : null;
		}
	}

	public class BoothViewModel : CommonListViewModel
	{

		public override void ConvertModel(BaseModel model, Action onTap, List<MenuItem> contextActions)
		{

			var item = (Item)model;

			// Set the list item icon
			var photo = item.GetRepresentativePhoto();

			RowIcon = Common.GetPathToImage("ico_camera");
			if (photo != null)
			{
				if (!photo.IsDownloaded() && photo.RemoteUrl != null)
				{
					Action<string> action = (path) => RowIcon = path;
					PhotosToDownload.Add(new KeyValuePair<Action<string>, Photo>(action, photo));
				}
				else if (photo.LocalPath != null)
					RowIcon = photo.LocalPath;
			}
			IsRowIconVisible = true;

			double itemPrice;
			// The parse result is not checked, so a null or unparseable price leaves itemPrice at
			// 0 and shows "$0.00"; "1,234.5" shows "$1,234.50".
			double.TryParse(item.Price, NumberStyles.Number, new CultureInfo("en-US"), out itemPrice);
			RightText = String.Format(new CultureInfo("en-US"), "{0:C2}", itemPrice);
			// A null or empty title shows the placeholder text instead of a blank row.
			MainText = item.Title == null || item.Title.Length == 0 ? "Missing a title" : item.Title;
			SecondaryText = item.ItemStatusString;
			SecondaryTextColor = Common.BoothColor;
			// Items for sale get a green icon, items missing fields an orange one, and any other
			// status a grey one.
			if (item.ItemStatus == Item.Status.ForSale)
				SecondaryTextIcon = Common.GetPathToImage("status_green_sm");
			else if (item.ItemStatus == Item.Status.MissingFields)
				SecondaryTextIcon = Common.GetPathToImage("status_orange_sm");
			else
				SecondaryTextIcon = Common.GetPathToImage("status_grey");
			IsNew = false;
			BackgroundColor = Color.White;
			OnTap = onTap;
			ContextAction1 = contextActions?.Count > 0 ? contextActions[0] : null;
			ContextAction2 = contextActions?.Count > 1 ? contextActions[1] : null;

		}
	}

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewBmailPage : BaseContentPage
	{

		/// <summary>
		/// This compose page turns off the base page's refresh.
		/// </summary>
		protected override bool CanRefresh => false;


		public NewBmailPage(Transaction transaction)
		{
			InitializeComponent();
			// The spinner overlay is semi-transparent and stays hidden until a send starts.
			spinnerContainer.Opacity = 0.7;

			this.subject.Text = "Regarding your order of " + transaction.AllItemTitles;
			// The body starts with the order link and a greeting to the buyer, and the user types
			// after it.
			this.text.Text = String.Format("Order: {0} \n\n Hi {1},\n", transaction.LinkToTransaction,
				transaction.Buyer);

			// On success the page goes back with the spinner still visible. On failure the spinner
			// is hidden and the error is reported and shown, and the typed text stays so the user
			// can try again.
			send.OnClicked += async () =>
			{
				spinnerContainer.IsVisible = true;

				// Analytics
				Analytics.TrackEvent("Sent new message to buyer");

				try
				{
					// The transaction's Buyer is passed as the recipient.
					await LandeTor.SendMessageAsync(this.text.Text, transaction.Buyer, this.subject.Text);
					await GoBackOnePage(this);
				}

				catch (Exception e)
				{
					spinnerContainer.IsVisible = false;
					Common.ReportError(e);
					DisplayException("Sorry, unable to send your message", e);
				}
			};

		}

	}
}
