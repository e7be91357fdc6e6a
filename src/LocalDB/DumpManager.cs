/*
 * Sends a dump through the client once at creation, then again on each tick of a timer that runs
 * every autoUpdate minutes until stop or finalization.
 */
using db_client_new.ClientModules;
using System.Timers;

namespace db_client_new.LocalDB
{
    class DumpManager
    {
        Client client;
        int limit;
        //autoupdate time in minutes
        int autoUpdate;

        Timer timer;

        private DumpManager(Client client, int limit, int autoUpdate) {
            this.client = client;
            this.limit = limit;
            this.autoUpdate = autoUpdate;

            // Minutes become milliseconds, so autoUpdate 5 gives 300000. A value of 0 or less
            // makes the Timer constructor throw ArgumentException.
            timer = new Timer(autoUpdate * 1000 * 60);
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.Start();

            //first dump
            client.sendDump(limit);

        }


        void timer_Elapsed(object sender, ElapsedEventArgs e) {
            // Runs on a thread-pool thread, and passes the interval in milliseconds as well.
            client.sendDump(limit, autoUpdate * 1000 * 60);
        }

        public void stop() {
            timer.Stop();
        }

        ~DumpManager() {
            stop();
        }

        public static DumpManager newInstance(Client client, int limit, int autoUpdate) {
            return new DumpManager(client, limit, autoUpdate);
        }
    }
}
