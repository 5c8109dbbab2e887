using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Microsoft.AppCenter.Analytics;

namespace ElneTo {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TabbedOrdersPage : BaseContentPage{
		Transactions orders;

		// Tracks whether the offers lists is currently being shown
		// The alternative is that the sales list is being shown
		bool isShowingOffers;

		public TabbedOrdersPage() : base(){
			Title = "Orders";

			InitializeComponent();

			Analytics.TrackEvent("Opened Orders Page");

			// Make sure the spinner is ready to show when the page appears
			ShowSpinner();

			// The Sales tab is shown first.
			isShowingOffers = false;

			SetUpTabs();
		}

		public override async Task Refresh(){
			HideAllLists();
			ShowSpinner();

			try{
				// If retrieving transactions for the first time
				if (orders == null) orders = await Transactions.GetInstanceAsync();

				// If already retrieved transactions, refresh
				else await orders.ReloadAsync();
				
				// The code after the await may not be on the UI thread, so all view changes are
				// moved to the main thread.
				Common.RunInMainThread(delegate{
					// The page gets all of the orders when it's first being render
					RenderOrders(shouldRenderAll: true);

					// Show either the offers or the sales list
					ShowCorrectTab();

					HideSpinner();
				});
			}catch(Exception e){
				// On failure the lists stay hidden and the spinner keeps running until the next
				// successful Refresh.
				DisplayException("We were unable to access your transaction information", e);
			}
		}

		protected override void OnAppearing(){
			base.OnAppearing();
			// Refresh runs on every appearance, so returning from a summary, shipping or message
			// page reloads both lists.
			Refresh().Forget();
		}

		// Renders the sales list using the provided list of orders.
		// Each order is in its own CommonListViewModel, using the values corresponding
		// to that order. The view models are added to a collection, and then set
		// to be the source of the list view.
		void RenderSales(){
			// Becomes the source of the list view
			var sources = new ObservableCollection<CommonListViewModel>();

			// If there are no sales, set the list to show that there are no sales
			if (orders.Sales.Items.Count == 0){
				var noSales = new MissingDataViewModel();
				noSales.WarningText = "You have no sales";
				sources.Add(noSales);
			}

			// Otherwise, get each of the sales and display that information
			else{
				foreach (var sale in orders.Sales.Items){
					var menuItem = new MenuItem();
					menuItem.Clicked += async (sender, e) => {
						if (sale.Status == Transaction.OrderStatus.AwaitingShipping){
							await NavigateTo(Navigation, new UpdateTrackingInfo(sale));
						}else{
							await NavigateTo(Navigation, new NewBmailPage(sale));
						}
					};
					// The label uses the same status check as the Clicked handler, so the text
					// always matches the page it opens.
					menuItem.Text = sale.Status == Transaction.OrderStatus.AwaitingShipping ? "Mark Shipped" : "Message Buyer";
					menuItem.IsDestructive = false;

					var vm = new SaleViewModel();
					vm.ConvertModel(sale,
						// We want to go to an order summary page for the order when clicked
						onTap: async () => await NavigateTo(Navigation, new OrderSummaryPage(sale)),

						contextActions: new List<MenuItem>() { menuItem }
					);
					sources.Add(vm);
				}

				// Photos download in the background after the view models exist, so the list shows
				// before the images arrive.
				CommonListViewModel.DownloadPhotosAsync().Forget();
			}

			salesList.SetSource(sources);
		}

		// Renders the offers list using the provided list of orders.
		// Each order is in its own CommonListViewModel, using the values corresponding
		// to that order. The view models are added to a collection, and then set
		// to be the source of the list view.
		void RenderOffers(){
			// Becomes the source of the list view
			var sources = new ObservableCollection<CommonListViewModel>();

			// If there are no offers, set the list to show that there are no offers
			if (orders.Offers.Items.Count == 0) {
				var noOffers = new MissingDataViewModel();
				noOffers.WarningText = "You have no offers";
				sources.Add(noOffers);
			}else{
				// Otherwise, get each of the offers and display that information
				foreach (var offer in orders.Offers.Items){

					// Display an "Accept Offer" menu item only if the offer is a proposed offer
					string menuItemText = offer.Status == Transaction.OrderStatus.ProposedOffer
						? $"Accept {offer.PercentOff}% off"
						: null;
					var menuItem = new MenuItem(){ Text = menuItemText, IsDestructive = false };

					// Need to tell the orders object which offer we want to accept
					menuItem.Clicked += async (sender, e) => {
						try {
							ShowSpinner();
							// AcceptOfferAsync takes a position, so the offer's index in the
							// current page of Offers.Items is looked up by ID when the item is tapped
							// (a pull on the sales list reloads Offers.Items without redrawing this row).
							await orders.AcceptOfferAsync(orders.Offers.Items.FindIndex(o => o.ID == offer.ID));
						}catch(Exception ex){
							DisplayException("Unable to accept this offer", ex);
						}
						
						// We need to redraw the order because changes have been made
						try {
							// This runs even when accepting failed, so the list is redrawn from
							// freshly fetched data either way.
							await orders.UpdateTransactionsAsync();
							// SetUpTabs passes the current isShowingOffers as the selected index,
							// so the Offers tab stays selected after the rebuild.
							SetUpTabs();
							// Only the visible list is redrawn; the offers tab is showing whenever
							// an offer's menu item is tapped.
							RenderOrders(shouldRenderAll: false);
						} catch (Exception ex) {
							DisplayException("We were unable to get a list of offers", ex);
						}
						HideSpinner();
					};

					var vm = new OfferViewModel();
					vm.ConvertModel(offer,
						// We want to go the an offer summary page when we're clicked
						onTap: async () => await NavigateTo(Navigation, new OrderSummaryPage(offer)),

						contextActions: new List<MenuItem>() { menuItem }
					);
					sources.Add(vm);
				}

				CommonListViewModel.DownloadPhotosAsync().Forget();
			}

			offersList.SetSource(sources);
		}


		// Ties together the rendering functions for the sales and offers list.
		// Takes a boolean that indicates whether or not to render the entire
		// order information set, or just the sales list / offers list.
		void RenderOrders(bool shouldRenderAll) {
			// Offers are rendered on a full render, or when only the visible offers tab needs
			// redrawing.
			if (shouldRenderAll || isShowingOffers) {
				RenderOffers();
				// Pull-to-refresh reloads all transactions but redraws only the list being pulled.
				offersList.SetRefresh(async () => {
					try {
						await orders.ReloadAsync();
						RenderOffers();
					} catch (Exception e) {
						DisplayException("We were unable to access your offers", e);
					}
				});
			}
			
			// Sales are rendered on a full render, or when the sales tab is the one showing.
			if (shouldRenderAll || !isShowingOffers){
				RenderSales();
				salesList.SetRefresh(async () => {
					try {
						await orders.ReloadAsync();
						RenderSales();
					} catch (Exception e) {
						DisplayException("We were unable to access your sales", e);
					}
				});
			}
		}

		void ShowSpinner(){
			farBg.BackgroundColor = Color.White;
			ordersSpinner.IsRunning = true;
			ordersSpinner.IsVisible = true;
		}

		void HideAllLists(){
			salesList.IsVisible = false;
			offersList.IsVisible = false;
		}

		void HideSpinner(){
			// The background is white only while the spinner shows and switches to the shared
			// color once loading ends.
			farBg.BackgroundColor = Common.BgColor;
			ordersSpinner.IsRunning = false;
			ordersSpinner.IsVisible = false;
		}

		// Shows either the offers or sales list depending on the user
		// interaction with the tabs to the top of the page.
		void ShowCorrectTab() {
			orderTabs.IsVisible = true;
			// Show the corresponding list and start loading the information
			if (isShowingOffers) {
				offersList.IsVisible = true;
				salesList.IsVisible = false;

				// A tab tapped before the first load only switches list visibility; the arrows are
				// built once orders exists.
				if (orders == null) return;

				// The old arrows are dropped before new ones are built for the paginator of the
				// visible tab.
				ordersPagination.Content = null;
				ordersPagination.Content = Common.BuildPageArrows(
					container: orders.Offers,
					reloadItems: newPageNum => {
						// Changing page goes through a full Refresh, which reloads the data and
						// redraws both lists and the arrows.
						orders.Offers.CurrPage = newPageNum;
						Refresh().Forget();
					}
				);
			}
			else{
				offersList.IsVisible = false;
				salesList.IsVisible = true;

				if (orders == null) return;

				ordersPagination.Content = null;
				ordersPagination.Content = Common.BuildPageArrows(
					container: orders.Sales,
					reloadItems: newPageNum => {
						orders.Sales.CurrPage = newPageNum;
						Refresh().Forget();
					}
				);
			}	
		}

		// Puts together the buttons that allow for the user to shift
		// between the sales list and the offers list
		void SetUpTabs() {
			// All the names of the tabs
			List<string> tabNames = new List<string>() {
				"Sales",
				"Offers"
			};

			// There is one empty subtext per tab, so this list stays the same length as tabNames and
			// tabActions.
			List<string> tabSubtexts = new List<string>() {
				"",
				""
			};

			List<Action> tabActions = new List<Action>() {
				delegate {isShowingOffers = false; ShowCorrectTab(); },
				delegate {isShowingOffers = true; ShowCorrectTab();  }
			};

			// Index 1 selects Offers and 0 selects Sales, matching the order of tabNames.
			orderTabs.ConfigureTabs(tabNames, tabSubtexts, tabActions, Common.OrdersColor, isShowingOffers ? 1 : 0);
		}
	}
}
