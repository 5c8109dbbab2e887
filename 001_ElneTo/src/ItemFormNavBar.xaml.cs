/*
 * Navigation bar for a stepped item form, with a step image, a "Step N of 4" label, a main text
 * that doubles as a back link, and an optional right button. By default both the back button and
 * the main text pop the navigation stack. SetOnBack replaces both with a caller action, and
 * ConfigureRightButton wires the right button. Those back-button and right-button handlers share
 * one stopwatch.
 */
using System;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemFormNavBar : ContentView
    {
        private BasicButton.OnClickedDelegate defaultOnBackTapped;
        /// <summary>
        /// Shared debounce clock for the back and right-button handlers, started in the
        /// constructor, so taps in the first 400 ms are also ignored.
        /// </summary>
        private Stopwatch tapTimer;

        public ItemFormNavBar()
        {
            InitializeComponent();

            defaultOnBackTapped = () =>
            {
                Navigation.PopAsync();
            };
            back.OnClicked += defaultOnBackTapped;

            TapGestureRecognizer tgr = new TapGestureRecognizer();
            // Routes main-text taps to the same pop as the back button.
            tgr.Tapped += (sender, e) => defaultOnBackTapped();
            mainText.GestureRecognizers.Add(tgr);

            tapTimer = new Stopwatch();
            tapTimer.Start();
        }

        public void SetCurrentStep(int stepNumber)
        {
            // Other platforms keep the current image but still update the label.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    step.Source = string.Format("Images/step_{0}", stepNumber);
                    break;
                case Device.Android:
                    step.Source = string.Format("step_{0}", stepNumber);
                    break;
            }
            stepText.Text = string.Format("Step {0} of 4", stepNumber);
        }

        public void SetOnBack(Action a)
        {
            back.OnClicked -= defaultOnBackTapped;
            back.OnClicked += () =>
            {
                // Example: a tap 100 ms after the last accepted one is dropped; one at 450 ms runs
                // the action and restarts the clock.
                if (tapTimer.ElapsedMilliseconds > 400)
                {
                    a();
                    tapTimer.Restart();
                }
            };

            // Clearing removes the default pop recognizer, so the main text runs only the new
            // action, without the 400 ms check.
            mainText.GestureRecognizers.Clear();
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += (sender, e) => a();
            mainText.GestureRecognizers.Add(tgr);
        }

        public void SetRightButtonText(string text, Color color)
        {
            rightButton.SetText(text, color);
        }

        public void ConfigureRightButton(Action onRightButtonTapped, Color color, string text = null)
        {
            rightButton.ClearCallbacks();
            rightButton.OnClicked += () =>
            {
                if (tapTimer.ElapsedMilliseconds > 400)
                {
                    onRightButtonTapped();
                    tapTimer.Restart();
                }
            };
            rightButton.SetText(text, color);
            rightButton.Show();
        }

        public void HideProgress()
        {
            progress.IsVisible = false;
        }

        public void HideRightButton()
        {
            rightButton.Hide();
            textAndButtonsLayout.Padding = new Thickness(10, 20, 10, 20);

        }

        public void SetMainText(string text)
        {
            mainText.Text = text;
        }
    }
}
