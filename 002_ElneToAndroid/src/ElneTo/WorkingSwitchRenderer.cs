/*
 * Shows WorkingSwitch on Android as a native Switch. Each change to that control's checked state
 * is forwarded to the Forms element's ToggleSwitch, wrapped in ToggledEventArgs that carry the new
 * state.
 */
using Android.Content;
using Android.Graphics;
using ElneTo;
using ElneTo.Android;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Views.View;
using static Android.Widget.CompoundButton;

[assembly: ExportRenderer(typeof(WorkingSwitch), typeof(WorkingSwitchRenderer))]
namespace ElneTo
{
    public class WorkingSwitchRenderer : ViewRenderer<WorkingSwitch, global::Android.Views.View>
    {
        global::Android.Widget.Switch AndroidNativeSwitch;

        public WorkingSwitchRenderer(Context c) : base(c)
        { }

        protected override void OnElementChanged(ElementChangedEventArgs<WorkingSwitch> e)
        {
            base.OnElementChanged(e);

            // The native switch is created and subscribed only when there was no previous element.
            // If the renderer is reused for a new element, it keeps the existing control and
            // handler rather than adding a second subscription.
            if (e.OldElement == null)
            {
                AndroidNativeSwitch = new global::Android.Widget.Switch(this.Context);
                AndroidNativeSwitch.CheckedChange += CheckChangeHandler;
                SetNativeControl(AndroidNativeSwitch);
            }
        }

        private void CheckChangeHandler(object sender, global::Android.Widget.CompoundButton.CheckedChangeEventArgs e)
        {
            Element.ToggleSwitch(sender, new ToggledEventArgs(e.IsChecked));
        }

    }
}
