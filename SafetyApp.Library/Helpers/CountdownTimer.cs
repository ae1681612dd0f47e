using System;
using System.Threading;

namespace SafetyApp.Library.Helpers
{
    public class CountdownTimer
    {
        private readonly Timer _timer;

        private TimeSpan _startTime;

        public event EventHandler<EventArgs> TimeLeftChangedEvent;
        public event EventHandler<EventArgs> TimerFinishedEvent;

        public CountdownTimer()
        {
            // Created stopped, so no tick happens until Start is called.
            _timer = new Timer(TimerTick, null, Timeout.Infinite, Timeout.Infinite);

            TimerIsRunning = false;
            TimerIsPaused = false;

            // Setting StartTime also sets TimeLeft, so a new timer reports one second left.
            StartTime = TimeSpan.FromSeconds(1);
            StopTime = TimeSpan.FromSeconds(0);
        }

        private void TimerTick(object state)
        {
            // Runs on a thread-pool thread, so both events are raised there.
            TimeLeft = TimeLeft.Subtract(TimeSpan.FromSeconds(1));

            OnTimeLeftChangedEvent(new EventArgs());

            // Using <= means the timer still finishes when StartTime minus StopTime is not a whole
            // number of seconds.
            if (TimeLeft.TotalSeconds <= StopTime.TotalSeconds)
            {
                // Reset runs before the finished event, so handlers see the timer stopped with
                // TimeLeft back at StartTime.
                Reset();

                OnTimerFinishedEvent(new EventArgs());
            }
        }

        /// <summary>
        /// Timer is running.
        /// </summary>
        public bool TimerIsRunning { get; private set; }

        /// <summary>
        /// Timer is paused.
        /// </summary>
        public bool TimerIsPaused { get; private set; }

        /// <summary>
        /// The time left till the timer is finished.
        /// </summary>
        public TimeSpan TimeLeft { get; private set; }

        /// <summary>
        /// Represents the time on the start from the TimerCountdown
        ///</summary>
        public TimeSpan StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;

                // This also refills TimeLeft, even while the timer is running.
                TimeLeft = StartTime;
            }
        }

        /// <summary>
        /// Represents the time at which the TimerCountdown finishes
        ///</summary>
        public TimeSpan StopTime { get; set; }

        /// <summary>
        /// Start the timer from the begin or if the timer is paused, it starts from there.
        /// </summary>
        public void Start()
        {
            if (TimerIsPaused)
            {
                TimerIsPaused = false;
            }
            else 
            {
                TimeLeft = StartTime;
            }

            // The first tick comes a second after Start, so a StartTime of 3 s finishes 3 s later.
            _timer.Change(1000, 1000);

            TimerIsRunning = true;
        }

        /// <summary>
        /// Resets the timer to the initial value.
        /// </summary>
        public void Reset()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);

            TimerIsRunning = false;
            TimerIsPaused = false;

            TimeLeft = StartTime;
        }
        
        /// <summary>
        /// Pause the timer.
        /// </summary>
        public void Pause()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);

            TimerIsRunning = false;
            TimerIsPaused = true;
        }

        protected virtual void OnTimeLeftChangedEvent(EventArgs e)
        {
            TimeLeftChangedEvent?.Invoke(this, e);
        }

        protected virtual void OnTimerFinishedEvent(EventArgs e)
        {
            TimerFinishedEvent?.Invoke(this, e);
        }
    }
}
