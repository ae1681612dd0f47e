/*
 * Event argument holding the single MotionType that was detected.
 */
using System;

namespace Garviro.Essentials.Events
{
    public class MotionEventArgs : EventArgs
    {
        public MotionEventArgs(MotionType motion)
        {
            Motion = motion;
        }

        public MotionType Motion { get; }
    }
}
