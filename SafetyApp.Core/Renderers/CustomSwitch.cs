/*
 * Empty subclasses giving Switch and StackLayout distinct types that platform code can target.
 */
using Xamarin.Forms;

namespace SafetyApp.Core.Renderers
{
    public class CustomSwitch : Switch
    {
    }

    public class CustomStackLayout : StackLayout
    {
    }
}
