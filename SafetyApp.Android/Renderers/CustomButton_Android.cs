/*
 * A button renderer that lets through only the first touch-down within half a second. A touch-down
 * sets a static flag, and a thread-pool task clears it 500 ms later. Any touch-down that arrives
 * while the flag is set is dropped.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using SafetyApp.Android.Renderers;
using SafetyApp.Core.Renderers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomButton), typeof(CustomButton_Android))]

namespace SafetyApp.Android.Renderers
{
    public class CustomButton_Android : ButtonRenderer
    {
        /// <summary>
        /// The flag is static, so a press on any one of these buttons blocks touch-downs on all of
        /// them for the 500 ms.
        /// </summary>
        public static bool _justClicked;

        public CustomButton_Android(Context context) : base(context)
        {
        }

        public override bool OnFilterTouchEventForSecurity(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down) // avoids firing twice when you come back from the background and releasing the finger
            {
                if (_justClicked)
                {
                    // Returning false makes Android discard this touch event.
                    return false;
                }

                _justClicked = true;

                Task.Run(async () =>
                {
                    await Task.Delay(500);
                    _justClicked = false;
                });
                return true;
            }
            // Events other than touch-down, such as moves and releases, go through the normal
            // filtering.
            return base.OnFilterTouchEventForSecurity(e);
        }
    }
}
