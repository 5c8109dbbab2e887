/*
 * Builds the splash and login screen as one stack holding a full-page absolute layout. Inside it
 * sit a background image, a half-transparent bottom band, a footer stack with a warning label and
 * a "Log In" button, and a loading indicator. The constructor first deletes the stored auth token
 * from the named prefs. The button checks the connection through the parent page, then starts
 * login. If login throws, it stops the indicator, shows an alert and reports the error to App
 * Center. The static warning text is shared by all instances.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class LogoLayout : StackLayout
	{
		/// <summary>
		/// Shared by every instance. If it is null or empty when a layout is built, the constructor
		/// fills in a default text. A non-empty value set earlier is shown as it is.
		/// </summary>
		static public string WarningMessage;

		public LogoLayout(BaseContentPage parentPage)
		{
			// Make sure no unwanted sessions are hanging around
			DependencyService.Get<IPrefs>().DeleteNamedPrefs(Common.PrefsName, new []{Authentication.AuthTokenKey});

			// Root AbsoluteLayout, full page
			var rootAbsLayout = new AbsoluteLayout()
				{
					BackgroundColor = Color.Black,
					VerticalOptions = LayoutOptions.Fill,
					HorizontalOptions = LayoutOptions.Fill
				};

			//-----------------------------------------------
			// background image as a child of root AbsoluteLAyout
			//-----------------------------------------------
			// background full page
			var bgimage = new Image {
				Source = Common.GetPathToImage("splash_640w_1136h"),
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Aspect = Aspect.AspectFill
			};  
			AbsoluteLayout.SetLayoutFlags(bgimage, AbsoluteLayoutFlags.All);
			// All flags make the bounds proportional, so (0, 0, 1, 1) covers the whole layout.
			AbsoluteLayout.SetLayoutBounds(bgimage, new Rectangle (0, 0, 1, 1 )); 
			rootAbsLayout.Children.Add(bgimage);

			//-----------------------------------------------
			// FOOTER - the footer layout is a child of the root AbsoluteLAyout
			//-----------------------------------------------
			// background semi-transparent black
			var footerBackground = new BoxView {
				BackgroundColor = Color.Black,
				Opacity = 0.5
			};  
			AbsoluteLayout.SetLayoutFlags(footerBackground, AbsoluteLayoutFlags.All);
			// With proportional y = 1 and height 0.25, the box sits flush against the bottom and
			// covers the lowest quarter.
			AbsoluteLayout.SetLayoutBounds(footerBackground, new Rectangle ( 0, 1, 1, 0.25 ));
			rootAbsLayout.Children.Add(footerBackground);


			var footerlayout = new StackLayout
			{
				Padding = 0,
				BackgroundColor = Color.Transparent,
				Opacity = 1
			};

			AbsoluteLayout.SetLayoutFlags(footerlayout, AbsoluteLayoutFlags.All);
			// A proportional x places the view at x × (W − w), so 0.25 × (1 − 0.95) puts it 1.25%
			// of the width from the left. The height of 0.22 keeps it inside the 0.25 band.
			AbsoluteLayout.SetLayoutBounds(footerlayout, new Rectangle ( 0.25, 1, 0.95f, 0.22f ));
			rootAbsLayout.Children.Add(footerlayout);

			// "Log in" button. Add it to the footer
			var goButton = new Button
			{
				Text = "Log In",
				TextColor = Color.White,
				BackgroundColor = Color.Transparent,
				Font = Font.SystemFontOfSize(20.0),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				WidthRequest = 240,
				BorderWidth = 1,
				BorderColor = Color.White,
				CornerRadius = 1
			};
			var indicator = new ActivityIndicator();

			goButton.Clicked += async (sender, e) =>
			{
				bool isOnline = await parentPage.CheckInternetConnection();
				// When offline, the handler returns before the indicator is started.
				if (isOnline == false)
				{
					return;
				}
				else
				{
					indicator.IsRunning = true;
					try
					{
						await Authentication.Instance.SetLoginUrlTokenAndApprove(parentPage);
					}
					catch (Exception ex)
					{
						indicator.IsRunning = false;
						await parentPage.DisplayAlert("Error", "Unable to open the login page: "+ex.Message+"\n Please try tapping the button again.",
							"Ok");
						// The "isOnline" tag is always "True" here, because the offline case
						// returned earlier.
						Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string,  string>{{"currPage",  "LogoLayout"}, {"isOnline", isOnline.ToString() }});
					}
					return;
				}
			};
			
			if ((LogoLayout.WarningMessage == null) || (LogoLayout.WarningMessage.Length == 0))
			{
				LogoLayout.WarningMessage = "Until you log in, you will not receive notifications.";
			}
			var warningLabel =
				Common.BuildClearBackgroundWarningLabel(LogoLayout.WarningMessage);
			footerlayout.Children.Add(warningLabel);

			// Add the Activity Indicator to the root layout
			AbsoluteLayout.SetLayoutFlags(indicator, AbsoluteLayoutFlags.PositionProportional);
			// Position-only flags center the indicator and put it 60% of the way down, at its
			// natural size. Because it is added after the background and the band, it is drawn on
			// top of them.
			AbsoluteLayout.SetLayoutBounds(indicator, new Rectangle(0.5, 0.6f, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize)); 
			rootAbsLayout.Children.Add(indicator);

			// The button is added after the warning label, so it appears below it.
			footerlayout.Children.Add(goButton);

			this.Padding = Util.NoPadding;
			this.Spacing = 0;
			Children.Add(rootAbsLayout);
		}
	}
}
