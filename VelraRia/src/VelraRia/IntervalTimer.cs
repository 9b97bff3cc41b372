using System;
using System.Threading;

namespace VelraRia
{
    /// <summary>
    /// One-shot timer: the timer stops itself when it fires, then the callback runs once; Start may
    /// be called again from the callback or after it.
    /// </summary>
    internal class IntervalTimer : IDisposable
    {
        internal delegate void OnTime();

        private Timer _timer = null;
        private readonly object _syncObject = new object();
        private OnTime _OnTime = null;
        private static int MAX_PERIOD = 2147483646;

        public bool IsRunning { get; private set; }

        public IntervalTimer(OnTime OnTimeDelegate)
        {
            _OnTime = OnTimeDelegate;
        }

        public void Start(int interval)
        {
            lock (_syncObject)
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
        }

        public void ChangeInterval(int interval)
        {
            _timer?.Change(interval, MAX_PERIOD);
        }      

        private void TimerCallBack(object obj)
        {
            // The timer is stopped before the handler, so a Start made by the handler or by another
            // thread while it runs keeps its new timer.
            Stop();
            try
            {
                // Exceptions from the handler are swallowed.
                if (_OnTime != null) _OnTime();
            }
            catch (System.Exception)
            {
            }
        }

        public void Stop()
        {
            try
            {
                lock (_syncObject)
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
