/*
 * Delays a callback until triggers stop arriving. trigger arms it and restarts a count, and a
 * pool-thread loop advances the count once every interval/8 ms while it is armed. After 8 steps
 * with no new trigger, the loop disarms it and raises onExecute on that pool thread. With the
 * default interval of 100 ms each step is 12 ms, so the callback fires about 96 ms after the last
 * trigger.
 */
using System.Threading;

namespace db_client_new.ClientModules
{
    class LiveSearchTrigger
    {
        public delegate void Execute();
        public event Execute onExecute;

        public void fireOnExecute()
        {
            if (onExecute != null) onExecute();
        }

        protected int interval = 100;

        protected bool triggerOn = false;
        protected bool started = false;
        protected int cycles = 0;

        /// <summary>
        /// Static, so this one mutex guards triggerOn and cycles for all instances.
        /// </summary>
        protected static Mutex mutex = new Mutex();

        private LiveSearchTrigger(int interval)
        {
            // An interval of 100 or less keeps the default of 100 ms.
            if (interval > 100) this.interval = interval;
        }

        ~LiveSearchTrigger()
        {
            stop();
        }

        public void start()
        {
            if (!started)
            {
                started = true;
                ThreadPool.QueueUserWorkItem(loop);
            }
        }

        public void stop()
        {
            started = false;
        }

        public void trigger()
        {
            // Calling again resets cycles, so the delay counts from the last trigger.
            mutex.WaitOne();
            triggerOn = true;
            cycles = 0;
            mutex.ReleaseMutex();
        }

        /// <summary>
        /// Cancels a pending callback without stopping the loop.
        /// </summary>
        public void triggerOff()
        {
            mutex.WaitOne();
            triggerOn = false;
            cycles = 0;
            mutex.ReleaseMutex();
        }

        public static LiveSearchTrigger newInstance(int interval)
        {
            return new LiveSearchTrigger(interval);
        }

        private void loop(object o)
        {
            while (started)
            {
                Thread.Sleep(interval / 8);
                // cycles advances only while the trigger is armed, so an idle loop just sleeps.
                if (triggerOn)
                {
                    mutex.WaitOne();
                    cycles++;
                    mutex.ReleaseMutex();
                }
                if (cycles == 8)
                {
                    mutex.WaitOne();
                    triggerOn = false;
                    cycles = 0;
                    mutex.ReleaseMutex();
                    fireOnExecute();
                }
            }
        }
    }
}
