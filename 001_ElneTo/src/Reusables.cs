/*
 * Small reusable UI types: a plain data holder describing a context menu action, a menu item that
 * can swap its single click handler, and an image with a bindable outline width.
 */
using System;

using Xamarin.Forms;

namespace ElneTo
{
    public class ContextActionDescription
    {
        public Action<MenuItem> ContextAction { get; set; }
        public Color BgColor { get; set; }
        public string Title { get; set; }
        public bool WillDelete { get; set; }
    }

    public class ClearableMenuItem : MenuItem
    {
        /// <summary>
        /// Last handler attached through SetOnClicked, kept so it can be detached later; handlers
        /// added to Clicked directly are not tracked here.
        /// </summary>
        EventHandler onClicked;
        public ClearableMenuItem() : base() { }

        public void SetOnClicked(EventHandler handler)
        {
            // Detaching first means repeated calls replace the handler instead of stacking it, so
            // one click never runs several handlers set this way.
            RemoveOnClicked();

            Clicked += handler;
            onClicked = handler;
        }

        public void RemoveOnClicked()
        {
            if (onClicked == null) return;
            Clicked -= onClicked;
        }
    }

    public class ImageCircle : Image
    {
        /// <summary>
        /// Float property that defaults to 0f and binds two-way by default.
        /// </summary>
        public static readonly BindableProperty WhiteOutlineWidthProperty =
            BindableProperty.Create("WhiteOutlineWidth", typeof(float), typeof(ImageCircle), 0f,
                                    BindingMode.TwoWay);

        public float WhiteOutlineWidth
        {
            set { SetValue(WhiteOutlineWidthProperty, value); }
            get { return (float)GetValue(WhiteOutlineWidthProperty); }
        }
    }

}
