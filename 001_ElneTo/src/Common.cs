/*
 * Shared layout constants, the app color palette, and small helpers used across pages. The helpers
 * post work to the UI thread, report errors to App Center, format dates, build image paths per
 * platform, and build recurring views. Each builder returns a new StackLayout on every call.
 * BuildPageArrows connects a PageContainer's page state to a reload callback that the caller
 * supplies.
 */
using System;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using System.Globalization;

namespace ElneTo {
	public class Common {

		/// <summary>
		/// Left and right padding used by the warning label builders.
		/// </summary>
		public const int ListSidePadding = 20;
		public const int IconSize = 40;

		/// <summary>
		/// Name of the preference store; UserInfo reads and writes all of its cached fields under
		/// this name.
		/// </summary>
		public const string PrefsName = "BelbenixPrefs";
		public const string NotificationsPrefsName = "NotificationsPrefsName";
		public static String FarBgColorHex = "d0d0d0";
		public static Color WarningColor = Color.FromHex ("#d35501");
		public static Color LabelColor = Color.FromHex ("516735");
		public static Color TextFieldColor = Color.FromHex ("efefef");
		/// <summary>
		/// Built from FarBgColorHex, so the string form and the Color always match.
		/// </summary>
		public static Color FarBackgroundColor = Color.FromHex (FarBgColorHex);
		public static Color FarBackgroundEmailColor = Color.FromHex ("bbb");
		public static Color OldEmailThreadCellColor = Color.FromHex("ddd");
		public static Color ButtonColor = Color.FromHex ("509b13");
		public static Color HighlightedTextColor = Color.FromHex ("b7c9a9");
		public static Color ArrowColor = Color.FromHex ("acbf9e");
		public static Color LoginButtonColor = Color.FromHex ("70994b");
		public static Color PickerSpinnerBackground = Color.FromHex ("4777");

		/// <summary>
		/// A single grey level used for all three channels of DarkTextColor.
		/// </summary>
		public static int DarkTextColorRgb = 30;
		public static Color DarkTextColor = Color.FromRgb (DarkTextColorRgb, DarkTextColorRgb, DarkTextColorRgb);
		public static Color MediumTextColor = Color.FromHex ("777");
		public static Color LightTextColor = Color.FromHex ("aaa");
		public static Color DisabledTextColor = Color.FromHex ("ccc");
		public static Color HighlightOnWhite = Color.FromHex ("ddd");
		public static String ZebraStripeGreyHex = "f5f5f5";
		public static Color ZebraStripeGrey = Color.FromHex(ZebraStripeGreyHex);
		public static Color BgColor = Color.FromHex ("eee");
		public static Color MediumBgColor = Color.FromHex ("f0f0f0");
		public static Color DarkDividerColor = Color.FromHex ("ccc");

		public static Color BmailColor = Color.FromHex ("55a626");
		public static Color BoothColor = Color.FromHex ("f09236");
		public static Color OrdersColor = Color.FromHex ("2f75a2");

		public static Color TabShadowColor = Color.FromHex ("bbb");

		public static Color ItemFormLineColor = Color.FromHex ("#ccc");
		public static Color LightHighlightColor = Color.FromHex ("#efefef");

		public static Color TextHightlightForMasterDetail = Color.FromHex ("#4b8c00");

		/// <summary>
		/// Queues the action on the UI thread and returns without waiting for it to run.
		/// </summary>
		public static void RunInMainThread (Action action) {
			Device.BeginInvokeOnMainThread (action);
		}

		/// <summary>
		/// Drops the report if the exception message contains any string in errorsToSkip. Otherwise
		/// the exception goes to App Center with extra properties that depend on its type.
		/// </summary>
		public static void ReportError(Exception e, string[] errorsToSkip=null) {
			if (errorsToSkip != null &&
				e != null && e.Message != null) {
				foreach (var errStr in errorsToSkip) {
					if (e.Message.Contains (errStr)) {
						return;
					}
				}
			}
			// API failures carry their description and the request text, so the report shows what
			// was sent.
			if (e is LandeTorException) {
                var apiException = e as LandeTorException;
                var properties = new Dictionary<string, string> { 
                { "description", apiException.Description },
                    { "requestAsStr", apiException.RequestAsStr },
                }; 
                Crashes.TrackError(e, properties); 
			} else { 
                // A null exception or a null message produces the property value "no message".
                var properties = new Dictionary<string, string> { 
                { "message", e != null && e.Message != null ? e.Message : "no message" }, 
                };
                Crashes.TrackError(e, properties); 
            }

		}

		/// <summary>
		/// A date from an earlier year gives two-digit month/day/year. An earlier day of this year
		/// gives an abbreviated month and day. Anything else, including today, gives the time with
		/// AM/PM. The fixed en-US culture keeps month names and AM/PM markers in English.
		/// </summary>
		public static String GetUserFriendlyDate(DateTime dateTime) {
			if (dateTime.Year < DateTime.Now.Year) {
				return String.Format (new CultureInfo("en-US"), "{0:MM/dd/yy}", dateTime);
			} else if (dateTime.DayOfYear < DateTime.Now.DayOfYear) {
				return String.Format (new CultureInfo ("en-US"), "{0:MMM d}", dateTime);
			} else {
				return String.Format (new CultureInfo ("en-US"), "{0:h:mm tt}", dateTime);
			}
		}

		/// <summary>
		/// Android resolves images by bare resource name, while iOS looks under an Images folder.
		/// Any other platform gets null.
		/// </summary>
		public static String GetPathToImage(string imageName) {
			switch (Device.RuntimePlatform) {
			case Device.Android:
				return imageName;
			case Device.iOS:
				return "Images/" + imageName;
			}
			return null;
		}

		/// <summary>
		/// A light caption followed by a dark value, side by side.
		/// </summary>
		public static StackLayout BuildSideBySideLabels (string firstStr, string secondStr) {
			StackLayout layout = new StackLayout { Spacing = 10, Orientation = StackOrientation.Horizontal };
			layout.Children.Add(
				new Label { 
					Text = firstStr,
					TextColor = LightTextColor
				});
			layout.Children.Add(
				new Label { 
					Text = secondStr,
					TextColor = DarkTextColor
				});
			return layout;
		}

		/// <summary>
		/// A row with a 40-unit icon and a large label; on iOS a right arrow is added at the end.
		/// </summary>
		public static StackLayout BuildNavButtonLayout(string text, string iconPath)
		{
			Label label = new Label 
			{ 
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FontSize      = Util.FontSize(NamedSize.Large),
				Text          = text,
				TextColor     = DarkTextColor
			};
			Image img = new Image {
				WidthRequest = IconSize,
				HeightRequest = IconSize,
			};

			StackLayout newLayout = new StackLayout 
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 50,
				Orientation = StackOrientation.Horizontal,
				Spacing = 10,
				Children =
				{
					img,
					label
				}				
			};

			if (Device.RuntimePlatform == Device.iOS) {
				newLayout.Children.Add (new Image {
					HorizontalOptions = LayoutOptions.EndAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Source = Common.GetPathToImage ("arrow_right"),
				});
			}
			// The icon source is set on the first size change rather than at construction. The
			// null check stops later resizes from setting it again. With a null iconPath the image
			// stays empty.
			if (iconPath != null) {
				newLayout.SizeChanged += (object sender, EventArgs e) => {
					if (img.Source == null) {
						img.Source = iconPath;
					}
				};
			}
			return newLayout;
		}

		public static StackLayout BuildWarningLabel(string text) {
			StackLayout layout = new StackLayout ();
			layout.Padding = new Thickness (ListSidePadding, 10, ListSidePadding, 10);
			layout.BackgroundColor = Color.White;
			layout.Children.Add (new Label { Text = text, HorizontalTextAlignment = TextAlignment.Center, TextColor = WarningColor, 
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label))});
			return layout;
		}

		public static StackLayout BuildClearBackgroundWarningLabel(string text) {
			StackLayout layout = new StackLayout ();
			layout.Padding = Util.Pad (ListSidePadding, ListSidePadding, 10, 10);
			layout.BackgroundColor = Color.Transparent;
			layout.Children.Add (new Label {
				Text = text,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label))
			});
			return layout;
		}

		/// <summary>
		/// Builds a bar with Previous, a page count and More. The callback receives the target page
		/// number; the bar itself never changes CurrPage.
		/// </summary>
		public static View BuildPageArrows<T>(PageContainer<T> container, Action<int> reloadItems) {
			// Create the arrows
			StackLayout arrows = new StackLayout ();
			// With no container, or with only one page, an empty layout is returned instead of
			// null.
			if (container == null || (!container.HasMorePages() && !container.HasPreviousPages())) {
				return arrows;
			}
			arrows.Orientation = StackOrientation.Horizontal;
			arrows.BackgroundColor = Color.White;
			arrows.Padding = 0;
			StackLayout previousLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 10, Children = {
					new FontAwesomeIcon{ TextColor = Common.HighlightedTextColor, VerticalTextAlignment = TextAlignment.Center, Text="\uf060"},
					new Label { TextColor = MediumTextColor, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Text="Previous", VerticalOptions = LayoutOptions.Center }
			}};
			StackLayout moreLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Padding = 10, Children = {
					new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.EndAndExpand, Children = {
							new Label { TextColor = MediumTextColor, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Text ="More", HorizontalOptions = LayoutOptions.EndAndExpand,VerticalOptions = LayoutOptions.Center },
							new FontAwesomeIcon{ TextColor = Common.HighlightedTextColor, VerticalTextAlignment = TextAlignment.Center, Text="\uf061", HorizontalOptions = LayoutOptions.EndAndExpand }
						}
					}
				}
			};
			TapGestureRecognizer previousArrowTapGestureRecognizer = new TapGestureRecognizer ();
			previousLayout.GestureRecognizers.Add(previousArrowTapGestureRecognizer);
			previousArrowTapGestureRecognizer.Tapped += (sender, e) => {
				// The IsEnabled check stops a greyed-out Previous on page 1 from requesting page
				// 0. The More handler does the same on the last page.
				if (((StackLayout)sender).IsEnabled) {
					DependencyService.Get<ILog> ().Write ("previous arrow callback");
					reloadItems (container.CurrPage - 1);
				}
			};
			TapGestureRecognizer moreArrowTapGestureRecognizer = new TapGestureRecognizer ();
			moreLayout.GestureRecognizers.Add (moreArrowTapGestureRecognizer);
			moreArrowTapGestureRecognizer.Tapped += (sender, e) => {
				if (((StackLayout)sender).IsEnabled) {
					DependencyService.Get<ILog> ().Write ("more arrow callback");
					reloadItems (container.CurrPage + 1);
				}
			};

			arrows.Children.Add (previousLayout);
			// Greys out the arrow icon and the text by looking them up by child position. The
			// order built above must stay icon first, label second.
			if (!container.HasPreviousPages()) {
				previousLayout.IsEnabled = false;
				((Label)previousLayout.Children [0]).TextColor = DisabledTextColor;
				((Label)previousLayout.Children [1]).TextColor = DisabledTextColor;
			}
			if (container.HasMorePages() || container.HasPreviousPages()) {
				arrows.Children.Add (new StackLayout {
					Padding = 0,
					Spacing = 0,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Children = {
						new Label {
							// Shows the current page over the total page count. For example,
							// CurrPage 2 with 25 items at 10 per page gives "2/3", because 25/10 =
							// 2.5 rounds up to 3.
							Text = container.CurrPage.ToString () + "/" + Math.Ceiling(container.NumItemsAcrossAllPages / (double)PageContainer<T>.NumItemsInPage).ToString(),
							HorizontalOptions = LayoutOptions.CenterAndExpand,
							VerticalOptions = LayoutOptions.CenterAndExpand,
							TextColor = Common.MediumTextColor,
							FontSize = Util.FontSize(NamedSize.Small)
						}
					}
				});
			}
			arrows.Children.Add (moreLayout);
			if (!container.HasMorePages()) {
				moreLayout.IsEnabled = false;
				// The More label and icon sit one level deeper, inside the inner StackLayout, with
				// the label first and the icon second.
				StackLayout m = (StackLayout)moreLayout.Children [0];
				((Label)m.Children [0]).TextColor = Common.DisabledTextColor;
				((Label)m.Children [1]).TextColor = Common.DisabledTextColor;
			}

			// Whenever the bar resizes, each arrow area gets a third of its width, leaving the
			// middle for the page count.
			arrows.SizeChanged += (sender, arg) => {
				moreLayout.WidthRequest = arrows.Width / 3;
				previousLayout.WidthRequest = arrows.Width / 3;
			};
			return arrows;
		}

	}
}
