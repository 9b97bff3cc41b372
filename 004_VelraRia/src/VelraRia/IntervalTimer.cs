using System;
using System.Threading;

namespace VelraRia
{
    /// <summary>
    /// One-shot timer: the callback runs once, then the timer stops itself; Start may be called
    /// again after that.
    /// </summary>
    internal class IntervalTimer : IDisposable
    {
        internal delegate void OnTime();

        private Timer _timer = null;
        private OnTime _OnTime = null;
        private static int MAX_PERIOD = 2147483646;

        public bool IsRunning { get; private set; }

        public IntervalTimer(OnTime OnTimeDelegate)
        {
            _OnTime = OnTimeDelegate;
        }

        public void Start(int interval)
        {
            if (_timer != null)
            {
                throw (new Exception("Timer already running"));
            }

            // The period is only a placeholder near int.MaxValue; TimerCallBack disposes the timer
            // on the first tick, so it never repeats.
            _timer = new Timer(TimerCallBack, null, interval, MAX_PERIOD);
            IsRunning = true;
        }

        public void ChangeInterval(int interval)
        {
            _timer?.Change(interval, MAX_PERIOD);
        }      

        private void TimerCallBack(object obj)
        {
            try
            {
                // Exceptions from the handler are swallowed so the finally block still stops the
                // timer.
                if (_OnTime != null) _OnTime();
            }
            catch (System.Exception)
            {
            }
            finally
            {
                Stop();
            }
        }

        public void Stop()
        {
            try
            {
                IsRunning = false;
                if (_timer != null)
                {
                    // The field is cleared before Dispose so a repeated Stop or a new Start sees
                    // no live timer.
                    Timer t = _timer;
                    _timer = null;
                    t.Dispose();
                }
            }
            catch (System.Exception)
            {
            }
        }

        public void Dispose()
        {
            Stop();
            _OnTime = null;
        }
    }
}
