/*
 * A one-shot timer that carries a State object, which is handed to the handler when the timer
 * fires. Start throws if a timer already exists. ChangeInterval either reschedules the running
 * timer with a new state or starts a fresh one when idle. Stop cancels the timer and can also run
 * the handler at once with the current State. Start, ChangeInterval and Stop share one lock.
 */
using System;
using System.Threading;


namespace VelraRia
{
    internal class IntervalTimerExtand : IDisposable
    {
        public object State { get; private set; }
        private readonly object _syncObject = new object();

        private Timer _timer = null;

        internal delegate void OnTime(object obj); //делегат, чтобы объявить, адрес какого метода будет использоваться
        private OnTime _onTime = null; //здесь хранится обработчик события

        /// <summary>
        /// A period near int.MaxValue milliseconds, about 24.8 days, so the timer does not repeat
        /// soon. The first tick disposes it anyway.
        /// </summary>
        private static int MAX_PERIOD = 2147483646;

        public bool IsRunning { get; private set; }

        public IntervalTimerExtand(OnTime onTimeDelegate)
        {
            _onTime = onTimeDelegate;
        }

        public void Start(int interval, object state)
        {
            lock (_syncObject)
            {
                // StartInternal takes no lock itself, so ChangeInterval can call it while already
                // holding the lock.
                StartInternal(interval, state);
            }
        }

        private void StartInternal(int interval, object state)
        {
            if (_timer != null)
            {
                throw new Exception("Timer already running");
            }

            State = state;
            // The Timer is given no state, because the callback reads the State property when it
            // fires. A state set later by ChangeInterval is therefore the one used.
            _timer = new Timer(TimerCallBack, null, interval, MAX_PERIOD);
            IsRunning = true;
        }

        public void ChangeInterval(int interval, object state)
        {
            lock (_syncObject)
            {
                // IsRunning is false after a tick or a Stop. A change then starts a new timer
                // instead of calling Change on a disposed one.
                if (IsRunning)
                {
                    State = state;
                    _timer?.Change(interval, MAX_PERIOD);
                }
                else
                {
                    StartInternal(interval, state);
                }
            }           
        }

        private void TimerCallBack(object obj)
        {
            // The timer is stopped before the handler, so a Start or ChangeInterval made by the
            // handler or by another thread while it runs schedules a new tick that is kept.
            Stop(false);
            try
            {
                if (_onTime != null) _onTime(State);
            }
            catch (System.Exception)
            {
            }
        }

        public void Stop(bool withCallback = false)
        {
            try
            {
                lock (_syncObject)
                {
                    IsRunning = false;

                    if (_timer != null)
                    {
                        Timer t = _timer;
                        _timer = null;
                        t.Dispose();
                    }
                }
                // The handler runs after the lock is released and the timer is disposed. Its
                // exceptions are swallowed by the outer catch.
                if (withCallback == true)
                {
                    if (_onTime != null) _onTime(State);
                }

            }
            catch (System.Exception)
            {
            }
        }

        public void Dispose()
        {
            Stop(false);
            _onTime = null;
        }
    }
}
