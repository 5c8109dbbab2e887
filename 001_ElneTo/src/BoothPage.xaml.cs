/*
 * Shows the user's booth items in a paged, searchable list and lets the user add, delete, reserve
 * and publish them. Each refresh loads items through BoothItems, creating it on the first load and
 * reloading it after that. Then, on the main thread, it wires search once and rebuilds the list
 * source and page arrows, with the spinner covering the list while this runs. With no booth or an
 * offline booth, a single warning row appears instead of items. Reserve and Publish share one
 * context menu item per row, which is switched to the opposite action after each successful
 * upload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Extensions;

using Microsoft.AppCenter.Analytics;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoothPage : BaseContentPage
	{
		/// <summary>
		/// Null until the first successful load. After that it is kept and reloaded in place, so a
		/// failed reload leaves the earlier data on screen.
		/// </summary>
		BoothItems boothItems;
		bool isSearchSetUp;

        public BoothPage ()
        {
            InitializeComponent ();
            // The spinner hides the empty list at construction, and OnAppearing then starts the
            // actual load.
            ShowSpinner(Color.White);
            Analytics.TrackEvent("Opened Listings Page");

            // Adding is blocked when no booth was loaded (null) or when the booth is offline. Only
            // a loaded online booth opens the item form with a new blank Item.
            addItems.OnClicked += async () =>
            {
                if (boothItems == null)
                {
                    await DisplayAlert("Error", "You must create a booth on Belbenix.com to add items", "Ok");
                }
                else if (boothItems.IsBoothOffline)
                {
                    await ShowBoothOfflineWarning();
                }
                else 
                {
                    await NavigateTo(Navigation, new ItemFormFirstPage(new Item()));
                }
            };
        }

        public override async Task Refresh()
		{
            // Refresh the booth page
            ShowSpinner(Color.White);
            await LayoutUIAsync();
            HideSpinner();
        }
			
		protected override void OnAppearing()
		{
			base.OnAppearing();

			// The refresh is not awaited, so OnAppearing returns at once and the spinner stays up
			// until loading ends.
			Refresh().Forget();

			// Bug on iOS where this is not being adjusted dynamically
            if (Device.RuntimePlatform == Device.iOS)
				addItems.WidthRequest = App.ScreenWidth;
		}

		async Task LayoutUIAsync()
		{
            // Load booth items
            await RequestBoothItemsAsync();

            // The add button is shown even when loading failed, because its click handler itself
            // checks for a missing or offline booth.
            addItems.IsVisible = true;

            // Display booth items
			Common.RunInMainThread(() =>
			{
                // Both calls touch views after an await, so they run on the main thread, and
                // search wiring runs before the list is built.
                SetupSearchFunctionality();
                DisplayBoothItems();
            });
		}

        async Task RequestBoothItemsAsync()
        {
			try
			{
                // Later calls reload the same object, so the Keywords and CurrPage set by search
                // and paging carry into the reload.
                if (boothItems == null)
                    boothItems = await BoothItems.GetInstanceAsync();
                else 
                    await boothItems.ReloadAsync();
            }
			catch (Exception e)
			{
                Common.ReportError(e);
                // A message containing CannotFindBooth is treated as the user having no booth. An
                // alert replaces the generic error, and boothItems stays as it was, which is null
                // on a first load.
                if (e.Message != null && e.Message.Contains("CannotFindBooth"))
                {
                    Common.RunInMainThread(async () =>
                    {
                        await DisplayAlert("Error", "You must create a booth on Belbenix.com to see any booth items", "Ok");
                    });
                    return;
                }

                DisplayException("Unable to get booth items", e);
                return;
            }

            // Reached only after a successful load, so an offline booth shows the popup on every
            // successful refresh.
            if (boothItems.IsBoothOffline)
            {
                await ShowBoothOfflineWarning();
            }
        }

        async Task ShowBoothOfflineWarning() 
        {
           // A message supplied by the loaded booth data takes precedence over the default text.
           string msg = boothItems.BoothOfflineErrorMessage ?? 
                        "Please set your booth as online on the Belbenix website to view or add items";
           
           await this.Navigation.PushPopupAsync(new OfflineBoothPopup(msg));
        }

        /// <summary>
        /// Passing true for isListVisible keeps the list on screen under the spinner, as reserve
        /// and publish do. Clearing boothPagination.Content removes old arrows until
        /// DisplayBoothItems builds new ones.
        /// </summary>
        private void ShowSpinner(Color bgColor, bool isListVisible = false)
        {
            boothList.IsVisible = isListVisible;
            boothSpinner.BackgroundColor = bgColor;
            boothPagination.Content = null;
            boothSpinner.IsVisible = true;
        }

        private void HideSpinner()
        {
            boothList.IsVisible = true;
            boothSpinner.IsVisible = false;
        }

		void DisplayBoothItems()
		{
			SetBoothItemsSource();

			// With no booth or an offline booth, the warning row set above is shown without
			// pull-to-refresh or page arrows.
			if (boothItems == null || boothItems.IsBoothOffline) 
			{
				HideSpinner();
				return;
			}

			boothList.SetRefresh(async () => { await Refresh(); });

			// A page arrow sets CurrPage and runs a full Refresh, which reloads items for that
			// page and rebuilds these arrows.
			boothPagination.Content = Common.BuildPageArrows<Item>(boothItems.Items, async (newPageNum) =>
			{
                ShowSpinner(Common.PickerSpinnerBackground);
			    boothItems.Items.CurrPage = newPageNum;
				await Refresh();
			});

			// An empty arrow row means there is nothing to page. The pagination area is hidden and
			// the rest of the layout gets height 1 instead of 0.9.
			if (((StackLayout) boothPagination.Content).Children.Count == 0)
			{
				boothPagination.IsVisible = false;
				AbsoluteLayout.SetLayoutBounds(everythingButPagination, new Rectangle(0, 0, 1, 1));
			}
			else
			{
				boothPagination.IsVisible = true;
				AbsoluteLayout.SetLayoutBounds(everythingButPagination, new Rectangle(0, 0, 1, 0.9));
			}

			HideSpinner();
		}
        void SetupSearchFunctionality()
        {
			if (boothItems == null || boothItems.IsBoothOffline || isSearchSetUp) 
				return;

			// SearchButtonPressed and TextChanged are added once, though this method runs after
			// every load and after a failed delete, so a search runs once.
			isSearchSetUp = true;
			search.SearchButtonPressed += async (sender, e) =>
			{
                ShowSpinner(Common.PickerSpinnerBackground);

				string searchText = ((SearchBar)sender).Text;
				// If the user pressed search with the exact same text as before OR if they didn't type in any text. 
				// We don't want to do a new search since this is almost surely a mistake. Just show the regular list
				if (searchText != boothItems.Keywords && searchText != null && searchText.Length > 0) 
				{
				    // Keywords is stored before reloading so the reload uses it. An identical
				    // search afterwards is then skipped by the check above.
				    boothItems.Keywords = searchText;
				    await ReloadBoothItemsAsync();
				}
				else
				    HideSpinner();

			};

            search.TextChanged += async (sender, e) =>
            {
                string searchText = ((SearchBar)sender).Text;
                // Waiting for TextChanged might be too soon 
                // since when the user hits the search button, TextChanged will be triggered and then
                // the code in SearchButtonPressed will trigger.
				if (searchText == null || searchText.Length == 0)
				{
					// Clearing the bar reloads only when a search was active, which restores the
					// unfiltered list. Clearing with no keywords set does nothing.
					if (boothItems.Keywords != null && boothItems.Keywords.Length > 0)
					{
						boothItems.Keywords = null;
						await ReloadBoothItemsAsync();
					}
				}
            };
        }


		async Task ReloadBoothItemsAsync()
		{
            boothItems.Items.CurrPage = 1; // We want to go back to the first page when we do any search
            await RequestBoothItemsAsync();
            SetupSearchFunctionality();
			DisplayBoothItems();
		}

		void SetBoothItemsSource()
		{
			// A new collection is built on every call and replaces the list source, so rows from
			// the previous load are dropped.
			var ds = new ObservableCollection<CommonListViewModel>();

			// Check for various error scenarios
			if (boothItems == null)
			{
				Analytics.TrackEvent("User does not have a booth");
				var model = new MissingDataViewModel();
				model.WarningText = "Please create a booth on Belbenix.com \n(if this message is a mistake, try refreshing)";
				ds.Add(model);
			}
			else if (boothItems.IsBoothOffline)
			{
				Analytics.TrackEvent("User's booth is off-line");
				var model = new MissingDataViewModel();
				model.WarningText = "Items are unavailable due to your booth being offline; \nit could be suspended or need to be activated;\nplease check on \nBelbenix.com";
				ds.Add(model);
			}
			else if (boothItems.Items == null || boothItems.Items.Items.Count == 0)
			{
				Analytics.TrackEvent("User has no items in his/her booth");
				var model = new MissingDataViewModel();
				model.WarningText = "You have no items";
				ds.Add(model);
			}
			else
			{
				Analytics.TrackEvent("User has items in his/her booth");
				// Rows are ordered newest DateUpdated first, and null entries are skipped. Each
				// row gets its own context actions and a tap that opens the item summary.
				foreach (var item in (from bi in boothItems.Items.Items orderby bi.DateUpdated descending select bi))
				{
					if (item != null)
					{
						var contextActions = GetContextActions(item);
						var model = new BoothViewModel();
						model.ConvertModel(item, async () =>
						{
							await NavigateTo(Navigation, new ItemSummaryPage(item));
						}, contextActions);
						ds.Add(model);
					}
				}
			}

            // Photo download is started without awaiting, so the list is set before images arrive.
            CommonListViewModel.DownloadPhotosAsync().Forget();
			boothList.SetSource(ds);
		}
        private List<MenuItem> GetContextActions(Item item)
        {
	        // Delete is always present. A second action is added only for statuses that map to
	        // Reserve or Publish.
	        var actions = new List<MenuItem>() { GetDeleteContextAction(item) };
			var publishReserveAction = GetPublishReserveContextAction(item);
			if (publishReserveAction != null)
				actions.Add(publishReserveAction);

            return actions;
        }

		private MenuItem GetDeleteContextAction(Item item)
		{
            var mi = new MenuItem()
            {
                Text = "Delete",
				IsDestructive = true
            };

			mi.Clicked += async (sender, e) =>
    			{
					try
					{
						// The row leaves the list before the server delete. If DeleteAsync throws,
						// the Refresh in the catch reloads items.
						boothList.Delete(sender);
						await item.DeleteAsync();
						boothItems.Items.Items.Remove(item);
					}
					catch (Exception exception)
					{
                        Common.ReportError(exception);
                        DisplayException("Unable to delete item", exception);
						Refresh().Forget();
						SetupSearchFunctionality();
					}
				};
			
            return mi;
        }

		private void ConfigureReserveContextAction(ClearableMenuItem menuItem, Item item)
		{
			menuItem.Text = "Reserve";
			menuItem.IsDestructive = false;
			EventHandler eh = async (sender, e) =>
            {
				try
				{
                    ShowSpinner(Common.PickerSpinnerBackground, true);

					// The status is set before the upload, and set back if the upload fails.
					var statusBefore = item.ItemStatus;
					item.ItemStatus = Item.Status.Reserved;
					try
					{
						await LandeTor.ListItemAsync(item, false);
					}
					catch
					{
						item.ItemStatus = statusBefore;
						throw;
					}

					// The row's new text depends on this check: "Reserved" if the booth is on
					// vacation, otherwise "Ready to post".
					bool isBoothOnVacation = await LandeTor.IsBoothOnVacationAsync(
						(await UserInfo.GetCurrentUserAsync()).UserName);

					// The sender is the menu item itself, and its CommandParameter holds the row's
					// view model, so the row's text and icon change in place without a reload.
					var tappedItem = (ClearableMenuItem) sender;

					var viewModel = (CommonListViewModel) tappedItem.CommandParameter;
					viewModel.SecondaryText = isBoothOnVacation ? "Reserved" : "Ready to post";
					viewModel.SecondaryTextIcon = Common.GetPathToImage("status_grey");

					// The same menu item becomes Publish, so the next tap on this row publishes
					// the item.
					ConfigurePublishContextAction(tappedItem, item);

                    HideSpinner();
				}
				catch (Exception exception)
				{
                    Common.ReportError(exception);
                    DisplayException("Unable to reserve this item", exception);
                    HideSpinner();
                }
            };

			menuItem.SetOnClicked(eh);
		}

		private void ConfigurePublishContextAction(ClearableMenuItem menuItem, Item item)
		{
			menuItem.Text = "Publish";
			menuItem.IsDestructive = false;
			EventHandler eh = async (sender, e) =>
			{
				try
				{
                    ShowSpinner(Common.PickerSpinnerBackground, true);

					var username = (await UserInfo.GetCurrentUserAsync()).UserName;
					bool isBoothOnVacation = await LandeTor.IsBoothOnVacationAsync(username);
					// Publishing is refused while the booth is on vacation, before the status
					// changes, so nothing is uploaded.
					if (isBoothOnVacation)
					{
                        await DisplayAlert("Error", "Your booth is currently on vacation", "Ok");
                        HideSpinner();
						return;
					}

					// As with reserving, the status is set back if the upload fails.
					var statusBefore = item.ItemStatus;
					item.ItemStatus = Item.Status.ForSale;
					try
					{
						await LandeTor.ListItemAsync(item, false);
					}
					catch
					{
						item.ItemStatus = statusBefore;
						throw;
					}

					var tappedItem = (ClearableMenuItem)sender;

					var viewModel = (CommonListViewModel)tappedItem.CommandParameter;
					viewModel.SecondaryText = "For Sale";
					viewModel.SecondaryTextIcon = Common.GetPathToImage("status_green_sm");

					// After publishing, the same menu item switches back to offering Reserve.
					ConfigureReserveContextAction(tappedItem, item);

                    HideSpinner();
				}
				catch (Exception exception)
				{
                    Common.ReportError(exception);
                    DisplayException("Unable to publish this item", exception);
                    HideSpinner();
                }
			};

			menuItem.SetOnClicked(eh);
		}

		/// <summary>
		/// ForSale items get Reserve, and Reserved or ReadyToPost items get Publish. Any other
		/// status returns null, so GetContextActions keeps only Delete.
		/// </summary>
		private MenuItem GetPublishReserveContextAction(Item item)
		{
			var pubReserve = new ClearableMenuItem();

			if (item.ItemStatus == Item.Status.ForSale)
			{
				ConfigureReserveContextAction(pubReserve, item);
			}
			else if (item.ItemStatus == Item.Status.Reserved || item.ItemStatus == Item.Status.ReadyToPost)
			{
				ConfigurePublishContextAction(pubReserve, item);
			}
			else
			{
				 return null;
			}

			return pubReserve;
		}

	}

	/// <summary>
	/// A blank row shown alone in the list when there is no booth, the booth is offline or there
	/// are no items. The caller sets WarningText.
	/// </summary>
	public class MissingDataViewModel : CommonListViewModel
	{
		public MissingDataViewModel()
		{
			RowIcon = null;
			MainText = "";
			RightText = "";
			SecondaryText = "";
			IsNew = false;
            BackgroundColor = Color.White;
		}

        /// <summary>
        /// Left empty, so these rows never get a tap action or context actions from a model.
        /// </summary>
        public override void ConvertModel(BaseModel model, Action onTap, List<MenuItem> contextActions)
        {
        }
	}
}
