/*
 * Replaces the Android renderer for EmergencyButton with one that watches raw touches on the
 * native button. A finger going down calls SendPressed, and a lift or cancel calls SendReleased,
 * so shared code sees press and release as separate events.
 */
[assembly: Xamarin.Forms.ExportRenderer(typeof(SafetyApp.Core.Renderers.EmergencyButton), typeof(LanriNo.Droid.Renderers.EmergencyButton_Android))]

namespace LanriNo.Droid.Renderers
{
    using Android.Content;
    using Android.Views;
    using SafetyApp.Core.Renderers;
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;

    public class EmergencyButton_Android : ButtonRenderer
    {
        public EmergencyButton_Android(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (this.Control != null)
            {
                var button = (EmergencyButton)this.Element;

                // Cancel is handled like Up, so a gesture taken over by a parent view still ends
                // in a release.
                this.Control.Touch += (object sender, Android.Views.View.TouchEventArgs e2) =>
                {
                    if (e2.Event.Action == MotionEventActions.Down)
                    {
                        button.SendPressed();
                    }
                    else if (e2.Event.Action == MotionEventActions.Up || e2.Event.Action == MotionEventActions.Cancel)
                    {
                        button.SendReleased();
                    }
                };
            }
        }
    }
}
