/*
 * Wraps content in a borderless, shadowless frame that publishes tap and four swipe events, each
 * raised by a public method. OnTap darkens the content's background and records the colors before
 * and after. The restore methods then reset that background fully or blend between the two colors,
 * so OnTap must run first and Content must be set.
 */
using System;
using Xamarin.Forms;

namespace ElneTo
{
    public class GestureFrame : Frame
    {
        Color SelectedContentBackgroundColor;
        Color UnselectedContentBackgroundColor = Color.Transparent;
        public GestureFrame() : base()
        {
            Padding = 0;
            HasShadow = false;
            BorderColor = Color.Transparent;
        }

        public event EventHandler Tap;
        public event EventHandler SwipeDown;
        public event EventHandler SwipeTop;
        public event EventHandler SwipeLeft;
        public event EventHandler SwipeRight;



        /// <summary>
        /// Forwards the caller's sender and arguments to Tap handlers, and leaves the content color
        /// alone, unlike OnTap.
        /// </summary>
        public void RaiseTapEvent(object sender, EventArgs e)
        {
            if (Tap != null)
                Tap(sender, e);
        }

        public void OnSwipeDown()
        {
            if (SwipeDown != null)
                SwipeDown(this, null);
        }

        public void OnSwipeTop()
        {
            if (SwipeTop != null)
                SwipeTop(this, null);
        }

        public void OnSwipeLeft()
        {
            if (SwipeLeft != null)
                SwipeLeft(this, null);
        }

        public void OnSwipeRight()
        {
            if (SwipeRight != null)
                SwipeRight(this, null);
        }

        public void OnTap()
        {
            // Captured before darkening so the change can be undone; a second tap without a
            // restore records the already darkened color.
            UnselectedContentBackgroundColor = Content.BackgroundColor;
            // Default is skipped since it has no concrete color to darken; otherwise luminosity
            // drops by 0.05, e.g. 0.5 becomes 0.45.
            if (this.Content.BackgroundColor != Color.Default)
                this.Content.BackgroundColor = this.Content.BackgroundColor.AddLuminosity(-0.05);
            SelectedContentBackgroundColor = Content.BackgroundColor;

            if (Tap != null)
                Tap(this, null);
        }

        public void RestoreContentBackgroundColor()
        {
            // A Transparent pre-tap color is treated as nothing to restore, so the current
            // background stays.
            if (UnselectedContentBackgroundColor != Color.Transparent)
            {
                this.Content.BackgroundColor = UnselectedContentBackgroundColor;
            }
        }

        public void PartialRestoreContentBackgroundColor(double amount)
        {
            this.Content.BackgroundColor = Util.ColorBetween(SelectedContentBackgroundColor, UnselectedContentBackgroundColor, amount);
        }
    }
}
