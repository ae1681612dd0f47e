/*
 * Sets up a carousel welcome page bound to App.Locator.Welcome, then collapses each slide grid's
 * first row when that view model's ImageVisible is false.
 */
using SafetyApp.Core;
using SafetyApp.Core.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanriNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : CarouselPage
    {
        public WelcomePage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, AppResources.Back);
            BindingContext = App.Locator.Welcome;
            // Must run after InitializeComponent, because the named grids are only assigned when
            // the XAML loads.
            SetupResolutionTweaks();
        }

        void SetupResolutionTweaks()
        {
            if(!App.Locator.Welcome.ImageVisible)
            {
                // A height of zero hides row 0 of each of the four grids.
                gridMain1.RowDefinitions[0].Height = 0;
                gridMain2.RowDefinitions[0].Height = 0;
                gridMain3.RowDefinitions[0].Height = 0;
                gridMain4.RowDefinitions[0].Height = 0;
            }
        }
    }
}
