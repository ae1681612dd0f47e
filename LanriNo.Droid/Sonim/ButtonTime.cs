/*
 * Last key-down time for each hardware key, written by the key-down receivers and read by the
 * key-up receivers.
 */
using System;
namespace LanriNo.Droid.Sonim
{
    public static class ButtonTime
    {
        public static DateTime GreenKeyDown { get; set; }
        public static DateTime RedKeyDown { get; set; }
        public static DateTime YellowKeyDown { get; set; }
    }
}
