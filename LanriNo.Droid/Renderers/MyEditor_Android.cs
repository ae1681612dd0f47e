/*
 * Android renderer, registered for every Xamarin.Forms Editor, that draws the native text box
 * black on white and hides the soft keyboard when the box leaves its window.
 */
using Android.Content;
using Android.Graphics;
using Android.Views.InputMethods;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Editor), typeof(LanriNo.Droid.Renderers.MyEditor_Android))]

namespace LanriNo.Droid.Renderers
{
    public class MyEditor_Android : EditorRenderer
    {
        public  MyEditor_Android (Context context): base (context) {}

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            
            // Runs only when there was no previous element, so swapping elements does not add a
            // second detach handler.
            if (e.OldElement == null)
            {
                var nativeEditText = Control;

                nativeEditText.SetBackgroundColor (Android.Graphics.Color.White);
                nativeEditText.SetTextColor (Android.Graphics.Color.Black);

                nativeEditText.ViewDetachedFromWindow += (s, a) => {
                    var inputMethodManager = (InputMethodManager) Context.GetSystemService (Context.InputMethodService);
                    inputMethodManager.HideSoftInputFromWindow (Control.WindowToken, 0);
                };
            }
        }
    }
}
