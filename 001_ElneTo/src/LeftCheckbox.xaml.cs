/*
 * Implements a tappable checkbox row: an icon label whose text is swapped between two glyph
 * strings, next to a text label. The icon's text is the only record of the checked state, so
 * IsChecked, the tap handler, Check and Uncheck all read or write it. Callers register on and off
 * callbacks through SetOnTapped. A tap flips the icon first and then awaits the matching callback.
 * Check, Uncheck and SetCheck change the icon and run the callback only on request, without
 * awaiting it. Disable and Enable detach and reattach the single tap recognizer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LeftCheckbox : ContentView
    {
        private string checkedIcon = "\uF14A";
        private string uncheckedIcon = "\uF0C8";
        private Func<Task> onToggledOnAsync;
        private Func<Task> onToggledOffAsync;
        private TapGestureRecognizer tap;
        /// <summary>
        /// Set while a tap's callback is running, so further taps are ignored until that task
        /// completes, even if it throws.
        /// </summary>
        private bool isOnTapInProgress;

        public LeftCheckbox()
        {
            InitializeComponent();

            tap = new TapGestureRecognizer();
            tap.Tapped += async (sender, e) => 
            {
                // A tap on a checked box unchecks it, and the icon changes before the callback
                // runs, so the callback already sees the new state.
                if (icon.Text == checkedIcon && isOnTapInProgress == false) // We want to uncheck
                {
                    isOnTapInProgress = true;
                    icon.Text = uncheckedIcon;
                    icon.TextColor = Color.Gray;

                    if (onToggledOffAsync != null)
                    {
                        try
                        {
                            await onToggledOffAsync();
                        }
                        finally
                        {
                            isOnTapInProgress = false;
                        }
                    }
                    else
                    {
                        // Without a callback the flag is cleared at once, so the next tap is
                        // accepted.
                        isOnTapInProgress = false;
                    }
                }
                else if(isOnTapInProgress == false) // We want to check
                {
                    isOnTapInProgress = true;
                    icon.Text = checkedIcon;
                    icon.TextColor = Color.Green;

                    if (onToggledOnAsync != null)
                    {
                        try
                        {
                            await onToggledOnAsync();
                        }
                        finally
                        {
                            isOnTapInProgress = false;
                        }
                    }
                    else
                    {
                        isOnTapInProgress = false;
                    }
                }
            };

            container.GestureRecognizers.Add(tap);
        }

        public void SetOnTapped (Func<Task> onOn, Func<Task> onOff)
        {
            this.onToggledOnAsync = onOn;
            this.onToggledOffAsync = onOff;
        }

        public void SetOnTapped(Action onOn, Action onOff)
        {
            // Each action runs synchronously, then a 1 ms delay task is returned, so taps stay
            // blocked until that delay completes.
            this.onToggledOnAsync = () => { onOn(); return Task.Delay(1); };
            this.onToggledOffAsync = () => { onOff(); return Task.Delay(1); };
        }

        public void MoveCheckToRight()
        {
            // Removing and re-adding the icon moves it to the end of the container's children,
            // after the text.
            container.Children.Remove(icon);
            container.Children.Add(icon);
        }

        public string GetText()
        {
            return text.Text;
        }

        public void SetText(string txt)
        {
            this.text.Text = txt;
        }

        public void SetText(string txt, Color color)
        {
            this.text.Text = txt;
            this.text.TextColor = color;
        }

        public bool IsChecked()
        {
            return icon.Text == checkedIcon;
        }

        public void SetCheck(bool isChecked, bool shouldTriggerCallback)
        {
            if (isChecked){
                Check(shouldTriggerCallback);
                return;
            }

            Uncheck(shouldTriggerCallback);
        }

        public void Check(bool shouldTriggerCallback = false)
        {
            icon.Text = checkedIcon;
            icon.TextColor = Color.Green;

            // The returned task is not awaited and the tap flag is not set, so Check returns
            // before an async callback finishes.
            if (onToggledOnAsync != null && shouldTriggerCallback)
            {
                onToggledOnAsync();
            }
        }

        public void Uncheck(bool shouldTriggerCallback = false)
        {
            icon.Text = uncheckedIcon;
            icon.TextColor = Color.Gray;

            if (onToggledOffAsync != null && shouldTriggerCallback)
            {
                onToggledOffAsync();
            }
        }

        public void Disable()
        {
            // Once the recognizer is removed, taps do nothing, but Check and Uncheck can still
            // change the icon.
            container.GestureRecognizers.Remove(tap);
        }

        public void Enable()
        {
            // The Contains check keeps repeated Enable calls from adding the same recognizer
            // twice.
            if (!container.GestureRecognizers.Contains(tap))
                container.GestureRecognizers.Add(tap);
        }
    }
}
