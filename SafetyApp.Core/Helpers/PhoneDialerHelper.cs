/*
 * Opens the phone dialer with a number through Xamarin.Essentials; any exception is logged under
 * the method's name instead of being thrown.
 */
using System;
using Xamarin.Essentials;

namespace SafetyApp.Core.Helpers
{
    public static class PhoneDialerHelper
    {
        public static void PlacePhoneCall(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (Exception ex)
            {
                ex.LogException(nameof(PlacePhoneCall));
            }
        }
    }
}
