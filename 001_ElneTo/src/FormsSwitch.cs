/*
 * A toggle switch view built as a horizontal row of a narrow spacer, a text label and a wide
 * spacer. Changing state swaps the two spacer widths, which slides the label right when on and
 * left when off, and also changes its text and color. A tap on the row or the label flips the
 * state through the ToggleState setter, which redraws through UpdateToggleUI, and then raises
 * Toggled with the new value. Setting ToggleState from code redraws the switch but does not raise
 * Toggled.
 */
using Xamarin.Forms;

namespace ElneTo
{
    public class FormsSwitch : ContentView
    {
        #region properties
        public static readonly Color OnStateColor = Color.FromHex("#5DA900");
        public static readonly Color OffStateColor = Color.FromHex("#585858");

        public static readonly Color DarkBackgroundColor = Color.FromHex("#1F1F1F");

        //label to show either ON or OFF
        private Label ToggleLabel;
        private BoxView LeftSpacer, RightSpacer;

        /// <summary>
        /// Starts false, so a new switch shows the off state.
        /// </summary>
        private bool _ToggleState;

        /// <summary>
        /// Only UpdateToggleUI reads TextForOn and TextForOff, so a change made after construction
        /// appears at the next state change.
        /// </summary>
        public string TextForOn { get; set; } = "ON";
        public string TextForOff { get; set; } = "OFF";



        public bool ToggleState 
        {
            set
            {
                // Redraws only when the value actually changes, so assigning the current value
                // does nothing.
                if (_ToggleState != value)
                {
                    _ToggleState = value;
                    UpdateToggleUI();
                }

            }
            get
            {
                return _ToggleState;

            }
        }
        #endregion


        public delegate void OnToggledHandler(bool state);

        /// <summary>
        /// Raised only on user taps, after the new state is stored, so handlers see the updated
        /// value both in the argument and in ToggleState.
        /// </summary>
        public event OnToggledHandler Toggled;


        public FormsSwitch()
        {
            StackLayout FormsSwitchStack = new StackLayout
            {
                BackgroundColor = Color.Yellow,
                HeightRequest = 40,
                WidthRequest = 80,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Fill
            };

            LeftSpacer = new BoxView
            {
                WidthRequest = 1,
                HeightRequest = 40,
                BackgroundColor = DarkBackgroundColor
            };

            ToggleLabel = new Label()
            {
                Text = ToggleState ? TextForOn : TextForOff,
                TextColor = Color.White,
                BackgroundColor = OnStateColor,
                FontSize = Util.FontSize(NamedSize.Medium),

                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HeightRequest = 40,
                WidthRequest = 50,
            };


            RightSpacer = new BoxView
            {
                WidthRequest = 30,
                HeightRequest = 40,
                BackgroundColor = DarkBackgroundColor
            };

            // The spacers and the label must all exist before UpdateToggleUI runs below, because
            // it writes to all three.
            FormsSwitchStack.Children.Add(LeftSpacer);
            FormsSwitchStack.Children.Add(ToggleLabel);
            FormsSwitchStack.Children.Add(RightSpacer);


            //set the correct UI
            UpdateToggleUI();

            //tap gesture to update state and UI
            TapGestureRecognizer tapGesture = new TapGestureRecognizer()
            {
                Command = new Command((unused) =>
                {
                    //ignore if the entire switch is disabled
                    if (IsEnabled == false)
                    {
                        return;
                    }

                    // Going through the setter redraws the switch before Toggled fires.
                    ToggleState = !ToggleState;

                    if (this.Toggled != null)
                    {
                        this.Toggled(ToggleState);
                    }

                })
            };

            FormsSwitchStack.GestureRecognizers.Add(tapGesture);
            // The same recognizer is attached to both the row and the label, so a tap anywhere on
            // the switch toggles it.
            ToggleLabel.GestureRecognizers.Add(tapGesture);


            Content = FormsSwitchStack;
        }



        /// <summary>
        /// In the on state the left spacer is 30 wide and the right one is 1, which puts the label
        /// against the right edge. In the off state the widths are swapped.
        /// </summary>
        private void UpdateToggleUI()
        {
            ToggleLabel.Text = ToggleState ? TextForOn : TextForOff;

            if (ToggleState)
            {
                LeftSpacer.WidthRequest = 30;
                RightSpacer.WidthRequest = 1;
                ToggleLabel.BackgroundColor = OnStateColor;
            }
            else
            {
                LeftSpacer.WidthRequest = 1;
                RightSpacer.WidthRequest = 30;
                ToggleLabel.BackgroundColor = OffStateColor;

            }

        }


    }
}
