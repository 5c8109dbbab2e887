/*
 * A tappable button that shows one or two centered lines of text inside a bordered frame. The
 * constructor builds both labels but adds the second to the layout only when its text is
 * non-empty, and it pads the two cases differently. The public text and color properties read and
 * write straight through to the labels and the frame, so they work as soon as the constructor
 * returns. A tap on the frame raises Clicked unless the view is disabled.
 */
using System;
using Xamarin.Forms;

namespace ElneTo
{
    public class TwoLineButton : ContentView
    {
        #region properties
        private Label Label1, Label2;


        //properties
        public string Text1 { get=> Label1.Text; set => Label1.Text = value; }
        /// <summary>
        /// On a button built with empty text2, setting this changes the label but shows nothing,
        /// because Label2 was never added to the layout.
        /// </summary>
        public string Text2 { get => Label2.Text; set => Label2.Text = value; }

        public FontSizes Line1FontSize = null;
        public FontSizes Line2FontSize = null;

        private Frame FramedLabelStack;

        public double ButtonWidthRequested;
        public Color ButtonBackgroundColor { get => FramedLabelStack.BackgroundColor; set => FramedLabelStack.BackgroundColor = value; }

        /// <summary>
        /// Writes both lines but reads only the first.
        /// </summary>
        public Color TextColor { get => Label1.TextColor; set { Label1.TextColor = value; Label2.TextColor = value; } }

        #endregion


        public TwoLineButton(string text1, string text2)
        {
            // Both null and empty text give a single-line button.
            bool useTwoLines = !string.IsNullOrEmpty(text2);

            Label1 = new Label()
            {
                Text = text1,
                TextColor = Color.White,
                FontSize = Util.FontSize(NamedSize.Medium),
                HorizontalOptions = LayoutOptions.Center
            };

            Label2 = new Label()
            {
                Text = text2,
                TextColor = Color.White,
                FontSize = Util.FontSize(NamedSize.Small),
                HorizontalOptions = LayoutOptions.Center
            };


            StackLayout TwolineStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 2,
                MinimumHeightRequest = 44
            };

            TwolineStack.Children.Add(Util.PadView(Label1, 0, 0, 0, 0));

            // The last two padding arguments are 3 with two lines and 10 with one line.
            if (useTwoLines)
            {
                TwolineStack.Children.Add(Util.PadView(Label2, 0, 0, 0, 0));
                TwolineStack.Padding =Util.Pad(0, 0, 3,3);
            }
            else
            {
                TwolineStack.Padding = Util.Pad(0,0,10,10);
            }

            FramedLabelStack = new Frame()
            {
                Content=TwolineStack,
                BackgroundColor = ColorPalette.INACTIVE_ORANGE,
                Padding=new Thickness(1),
                HasShadow = false,
                BorderColor=Color.Gray,
                WidthRequest=200,
                HorizontalOptions = LayoutOptions.Center,
                MinimumHeightRequest = 44
            };

            //tap gesture to raise the click event
            TapGestureRecognizer tapGesture = new TapGestureRecognizer()
            {
                Command = new Command((unused) =>
                {

                    //ignore if the entire button is disabled
                    if (IsEnabled == false)
                    {
                        return;
                    }
                    // Nothing happens when no handler is attached. Otherwise the sender is this
                    // button and the TappedEventArgs parameter is null.
                    if (Clicked != null)
                    {
                        Clicked(this, new TappedEventArgs(null));
                    }
                })
            };

            // The recognizer sits on the frame, which holds all of the button's content.
            FramedLabelStack.GestureRecognizers.Add(tapGesture);

            Content = FramedLabelStack;
        }


        public delegate void OnTappedHandler(object sender, EventArgs e);

        public event OnTappedHandler Clicked;

    }
}
