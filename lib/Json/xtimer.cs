/*
 * Runs a callback on the thread pool at an interval given in seconds. start builds a Timer whose
 * state carries the instance and the user state. With finish true, each tick disables the timer,
 * runs the callback and re-arms it once for period seconds, so runs never overlap and each gap
 * counts from the end of a run. stop, Dispose and the finalizer all end the timer through one
 * locked path.
 */
using System;
using System.Threading;

namespace Json
{
    /// <summary>
    /// 基于线程池的定时器
    /// </summary>
    public class xtimer : IDisposable
    {
        ~xtimer()
        {
            stop();
        }
        public static xtimer start(TimerCallback callback, int period, int dueTime = 0, Object state = null, bool finish = true)
        {
            var o = new xtimer();
            o._callback = callback;
            o._state = state;
            o._dueTime = dueTime;
            o._period = period;
            o._finish = finish;
            // With dueTime 0 and period 5, the first run comes at once and the next after 5000 ms.
            // With finish false, runs fire on schedule even while a previous run is still going.
            o._timer = new Timer(e =>
            {
                var vec = e as object[];
                var x = vec[0] as xtimer;
                var s = vec[1];
                // stop() may run on another thread meanwhile: the lock keeps Change off a timer it
                // has disposed, and a stopped timer is null.
                if (x._finish)
                {
                    lock (x) x._timer?.Change(-1, -1);
                }
                x._callback.Invoke(s);
                if (x._finish)
                {
                    // A period of -1 makes this a single shot; the next tick re-arms it again.
                    lock (x) x._timer?.Change(x._period * 1000, -1);
                }
            }, new object[] { o, state }, dueTime * 1000, period * 1000);
            return o;
        }

        public void stop()
        {
            lock (this)
            {
                if (_timer != null)
                {
                    _timer.Change(-1, -1);
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        private Timer _timer = null;
        private TimerCallback _callback = null;
        private Object _state = null;
        private int _dueTime = 0;
        private int _period = 0;
        private bool _finish = true;



        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                stop();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
