/*
 * Keeps a Client connected by retrying on a thread-pool loop. While the manager is started but not
 * connected, the loop pings the server's address, calls Client.connect when the ping succeeds, and
 * then waits 5 s. The outcome arrives through the Client's events: onConnected sets connected,
 * while onLoseConnect clears it, raises onDisconnected and calls start to begin retrying again.
 */
using System.Net.NetworkInformation;
using System.Threading;

namespace db_client_new.ClientModules
{
    public class ConnectManager
    {

        private bool connected = false;
        private bool started = false;

        public delegate void OnConnectedEvent();
        public delegate void OnDisconnectedEvent();
        public delegate void OnConnect();

        public event OnConnectedEvent onConnected;
        public event OnDisconnectedEvent onDisconnected;
        public event OnConnect onConnect;

        private void fireOnConnected()
        {
            onConnected();
        }

        private void fireOnDisconnected()
        {
            onDisconnected();
        }

        private void fireOnConnect()
        {
            onConnect();
        }

        private Client client;

        private ConnectManager(Client client)
        {
            this.client = client;
            this.client.onConnected += client_onConnected;
            this.client.onLoseConnect += client_onLoseConnect;
        }

        /// <summary>
        /// If connect fails inside the loop, this handler runs while started is still true, so
        /// start returns at once and the running loop keeps retrying.
        /// </summary>
        void client_onLoseConnect(Commands.Command com)
        {
            connected = false;
            fireOnDisconnected();
            start();
        }

        void client_onConnected()
        {
            connected = true;
            fireOnConnected();
        }

        public static ConnectManager newInstance(Client client)
        {
            return new ConnectManager(client);
        }

        public void start()
        {
            // started is set before the loop is queued, so a second quick call queues none, and a
            // stop before the loop begins holds.
            if (connected || started) return;
            started = true;
            ThreadPool.QueueUserWorkItem(loop, client);
        }

        /// <summary>
        /// Only clears the flag, so the loop exits at its next check, after its current ping and 5
        /// s sleep.
        /// </summary>
        public void stop()
        {
            started = false;
        }

        private void loop(object o)
        {
            while (!connected && started)
            {
                fireOnConnect();
                Ping ping = new Ping();
                PingReply reply = ping.Send(client.getIPEndPoint().Address);
                ping.Dispose();
                // Send is synchronous, so reply.Status does not change here: a failed ping waits
                // 500 × 10 ms, about 5 s, and with the sleep below a failed round takes about 10 s
                // plus the ping time.
                int counterSleep = 0;
                while (reply.Status != IPStatus.Success && counterSleep < 500)
                {
                    Thread.Sleep(10);
                    counterSleep++;
                }
                counterSleep = 0;
                if (reply.Status == IPStatus.Success)
                {
                    // connect only opens the socket; connected becomes true once the client raises
                    // onConnected after the server's "ok".
                    client.connect();
                }
                else
                {
                    fireOnDisconnected();
                }
                Thread.Sleep(5000);
            }
            // Clearing started lets a later call to start queue a new loop.
            started = false;
        }

    }
}
