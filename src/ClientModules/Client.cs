/*
 * Queues requests for a server as Command objects and runs them one at a time over a line-based
 * TCP exchange on a thread-pool loop. The send methods build each request's text and pass it to
 * addCommand, which puts it on a queue shared by every Client. clientLoop, started by connect,
 * peeks at the head of the queue, writes its text as one line and reads one reply line. It then
 * hands the result to the model or reports it through the view, and only after that dequeues the
 * command. A failed connect, a failed connection check or an exception in the loop raises
 * onLoseConnect with the command in flight, and a command whose handling was cut short stays at
 * the head of the queue.
 */
using db_client_new.Commands;
using db_client_new.Essentials;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;

namespace db_client_new.ClientModules
{
    /// <summary>
    /// Built only through newInstance, so the endpoint, view and model are fixed for the life of
    /// the instance.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Cleared by addCommand around Enqueue so the loop skips Peek while the queue is being
        /// changed. Every use of the queue also locks it.
        /// </summary>
        static bool allowReadCommand = true;
        /// <summary>
        /// Static, so every Client instance shares this one queue; the loop removes a command only
        /// after handling it, so the head is always the command in progress or the next one to run.
        /// </summary>
        static Queue<Command> clientCommands = new Queue<Command>();

        public delegate void onLoseConnectDelegate(Command com);
        public delegate void onConnectedDelegate();

        /// <summary>
        /// Handlers receive the command that was in flight, or null when there was none or when
        /// disconnect raised it.
        /// </summary>
        public event onLoseConnectDelegate onLoseConnect;
        public event onConnectedDelegate onConnected;

        private void fireOnLoseConnect(Command com)
        {
            onLoseConnect(com);
        }

        private void fireOnConnected()
        {
            onConnected();
        }

        private bool offlineMode = false;

        /// <summary>
        /// The command clientLoop is handling, taken from the queue head and set back to null just
        /// before it is dequeued, so onLoseConnect can report what was interrupted.
        /// </summary>
        private Command currentCommand = null;

        /// <summary>
        /// clientLoop hands query results and cache changes to m, and shows outcome messages for
        /// write commands through v.
        /// </summary>
        private IModel m;
        private IView v;

        private IPEndPoint ipEndPoint;
        private TcpClient tcpClient;

        private Client(IPEndPoint ipEndPoint, IView v, IModel m)
        {
            this.ipEndPoint = ipEndPoint;
            this.v = v;
            this.m = m;
        }

        public static Client newInstance(IPEndPoint ipEndPoint, IView v, IModel m)
        {
            return new Client(ipEndPoint, v, m);
        }

        public IPEndPoint getIPEndPoint()
        {
            return ipEndPoint;
        }

        /// <summary>
        /// Connects synchronously on the calling thread, so the caller blocks until the socket
        /// opens or fails. On success the new TcpClient is handed to clientLoop on a pool thread.
        /// On any failure the socket is closed and onLoseConnect is raised with whatever command is
        /// current. Each call creates a new TcpClient and starts a new loop.
        /// </summary>
        public void connect()
        {
            try
            {
                tcpClient = new TcpClient();
                tcpClient.Connect(ipEndPoint);
                ThreadPool.QueueUserWorkItem(clientLoop, tcpClient);
            }
            catch (Exception)
            {
                if (tcpClient != null) tcpClient.Close();
                fireOnLoseConnect(currentCommand);
            }
        }

        /// <summary>
        /// Closes the socket and raises onLoseConnect with null rather than with the command in
        /// flight.
        /// </summary>
        public void disconnect()
        {
            if (tcpClient != null) tcpClient.Close();
            fireOnLoseConnect(null);
        }

        /// <summary>
        /// Commands run strictly in the order they are added, and nothing here limits the queue's
        /// length.
        /// </summary>
        public void addCommand(Command com)
        {
            allowReadCommand = false;
            lock (clientCommands) clientCommands.Enqueue(com);
            allowReadCommand = true;
        }

        /// <summary>
        /// Each request is exactly one line, and Flush sends it at once because the loop then
        /// blocks reading the reply; a null writer makes this a no-op.
        /// </summary>
        public void sendMessage(string message, StreamWriter streamWriter)
        {
            if (streamWriter != null)
            {
                streamWriter.WriteLine(message);
                streamWriter.Flush();
            }

        }

        /// <summary>
        /// Returns the next line, or null when the reader is null.
        /// </summary>
        public string getMessage(StreamReader streamReader)
        {
            if (streamReader != null)
            {
                return streamReader.ReadLine();
            }
            else return null;
        }

        /// <summary>
        /// Without a lifetime the command gets Command.STANDART_LIFETIME; for limit 100 it sends
        /// "dump 100", and the loop passes the raw reply to m.fillCache.
        /// </summary>
        public void sendDump(int limit)
        {
            addCommand(new Command(
                                    ProgramSettings.COM_CODE_DUMP,
                                    "dump " + limit));
        }

        public void sendDump(int limit, int lifeTime)
        {
            addCommand(new Command(
                                    ProgramSettings.COM_CODE_DUMP,
                                    "dump " + limit,
                                    lifeTime));
        }

        /// <summary>
        /// The filter is sent as JSON inside backticks, the same quoting that CommandMatcher reads
        /// as one argument even when it contains spaces.
        /// </summary>
        public void sendSearch(Filter filter)
        {
            addCommand(new Command(
                                    ProgramSettings.COM_CODE_SEARCH,
                                    "search `" + JsonConvert.SerializeObject(filter) + "`"));
        }

        public void sendSearch(Filter filter, int lifeTime)
        {
            addCommand(new Command(
                                    ProgramSettings.COM_CODE_SEARCH,
                                    "search `" + JsonConvert.SerializeObject(filter) + "`",
                                    lifeTime));
        }

        /// <summary>
        /// The Record travels in Obj so that, on success, the loop can pass it to the model's cache
        /// as JSON.
        /// </summary>
        public void sendInsert(Record r)
        {
            addCommand(new Command(
                                    ProgramSettings.COM_CODE_INSERT,
                                    "insert `" + JsonConvert.SerializeObject(r) + "`",
                                    Command.STANDART_LIFETIME,
                                    r));
        }

        public void sendUpdate(Record r)
        {
            addCommand(new Command(
                                    ProgramSettings.COM_CODE_UPDATE,
                                    "update `" + JsonConvert.SerializeObject(r) + "`",
                                    Command.STANDART_LIFETIME,
                                    r));
        }

        /// <summary>
        /// Carries no Record, so Obj is null when the loop's delete branch runs for this command.
        /// </summary>
        public void sendDelete(int id)
        {
            addCommand(new Command(
                                    ProgramSettings.COM_CODE_DELETE,
                                    "delete " + id));
        }

        /// <summary>
        /// Sends only the Id but keeps the whole Record in Obj for the cache and buffer updates
        /// after a successful reply.
        /// </summary>
        public void sendDelete(Record r)
        {
            addCommand(new Command(
                                    ProgramSettings.COM_CODE_DELETE,
                                    "delete " + r.Id,
                                    Command.STANDART_LIFETIME,
                                    r));
        }

        /// <summary>
        /// For limit 20 it sends "get 20"; the reply is read as a JSON list of records for
        /// m.fillViewTable.
        /// </summary>
        public void sendGetLast(int limit)
        {
            addCommand(new Command(
                                    ProgramSettings.COM_CODE_LAST,
                                    "get " + limit));
        }

        public void sendGetLast(int limit, int lifeTime)
        {
            addCommand(new Command(
                                    ProgramSettings.COM_CODE_LAST,
                                    "get " + limit,
                                    lifeTime));
        }


        /// <summary>
        /// Runs until the connection check fails or an exception escapes, and it is the only place
        /// commands are taken off the queue.
        /// </summary>
        public void clientLoop(Object o)
        {
            // The connection this loop was started for; connect may since have opened a newer one.
            TcpClient tcpClient = (TcpClient)o;
            NetworkStream networkStream = null;
            StreamReader streamReader = null;
            StreamWriter streamWriter = null;
            try
            {
                // The reader and the writer share one network stream, and each request line is
                // followed by exactly one reply line, so replies are matched to requests by order
                // alone.
                networkStream = tcpClient.GetStream();
                streamReader = new StreamReader(networkStream);
                streamWriter = new StreamWriter(networkStream);
                int tickCounter = 0;
                // onConnected is raised only if the first line is "ok"; any other line still lets
                // the loop run, and a stream that closes first gives null, so Equals throws and
                // control ends in the catch below.
                string okStr = streamReader.ReadLine();
                if (okStr.Equals("ok")) fireOnConnected();
                while (true)
                {
                    // Each tick sleeps 100 ms, so the connection check below runs once every 31
                    // ticks, about every 3.1 s.
                    Thread.Sleep(100);
                    tickCounter++;
                    if (tickCounter > 30)
                    {
                        tickCounter = 0;
                        // When IsConnected() returns false the loop raises onLoseConnect and
                        // returns, and the finally block closes the socket and streams.
                        if (!tcpClient.Client.IsConnected())
                        {
                            fireOnLoseConnect(currentCommand);
                            return;
                        }
                    }
                    // Peek, not Dequeue, is used here, so if a send or read throws, the command is
                    // still queued and the next loop picks it up again.
                    lock (clientCommands)
                    if (allowReadCommand && clientCommands.Count > 0)
                    {
                        currentCommand = clientCommands.Peek();
                    }


                    // On idle ticks currentCommand is null, so the loop only sleeps and checks the
                    // connection.
                    if (currentCommand != null)
                    {
                        switch (currentCommand.Code)
                        {
                            //search
                            case ProgramSettings.COM_CODE_SEARCH:
                                {
                                    // An expired command is dropped without being sent: break
                                    // skips to the dequeue below, and every case does the same.
                                    if (currentCommand.isDeprecate()) break;
                                    sendMessage(currentCommand.Statements, streamWriter);
                                    // Blocks until the server answers; a reply that is not a JSON
                                    // record list throws in the try, and fillViewTable is then not
                                    // called.
                                    string serverAnswer = streamReader.ReadLine();
                                    try
                                    {
                                        m.fillViewTable(JsonConvert.DeserializeObject<List<Record>>(serverAnswer));
                                    }
                                    catch (Exception)
                                    {

                                    }
                                    break;
                                }
                            //get
                            case ProgramSettings.COM_CODE_LAST:
                                {
                                    if (currentCommand.isDeprecate()) break;
                                    sendMessage(currentCommand.Statements, streamWriter);
                                    string serverAnswer = streamReader.ReadLine();
                                    try
                                    {
                                        m.fillViewTable(JsonConvert.DeserializeObject<List<Record>>(serverAnswer));

                                    }
                                    catch (Exception)
                                    {

                                    }
                                    break;
                                }
                            //dump
                            case ProgramSettings.COM_CODE_DUMP:
                                {
                                    if (currentCommand.isDeprecate()) break;
                                    sendMessage(currentCommand.Statements, streamWriter);
                                    string serverAnswer = streamReader.ReadLine();
                                    try
                                    {
                                        // The raw reply goes to the model without being parsed
                                        // here, and any exception from it is ignored.
                                        m.fillCache(serverAnswer);

                                    }
                                    catch (Exception)
                                    {

                                    }
                                    break;
                                }
                            //insert
                            case ProgramSettings.COM_CODE_INSERT:
                                {
                                    if (currentCommand.isDeprecate()) break;
                                    sendMessage(currentCommand.Statements, streamWriter);
                                    // The reply is read even when it will not be shown, so that it
                                    // cannot be taken as the answer to the next command.
                                    string serverAnswer = streamReader.ReadLine();
                                    // Outcomes are shown only for commands less than 10 s old; for
                                    // example, one queued 15 s ago while offline is still sent but
                                    // finishes silently.
                                    if ((DateTime.Now - currentCommand.Created).TotalSeconds < 10)
                                    { 
                                        try
                                        {
                                            // The reply must be an integer: above 0 counts as
                                            // success and 0 or less as failure, while a non-number
                                            // or null reply lands in the catch, which shows the
                                            // parse error text.
                                            if (int.Parse(serverAnswer) > 0)
                                            {
                                                v.showInfoMessage("Запись добавлена");
                                                // The model's cache call takes JSON text, so Obj is
                                                // serialized again here.
                                                m.insertToCache(JsonConvert.SerializeObject(currentCommand.Obj));
                                            }
                                            else
                                            {
                                                v.showErrorMessage("Не удалось добавить запись");

                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                            v.showErrorMessage("Не удалось добавить запись. Exception: " + exc.Message);

                                        }
                                    }
                                    break;
                                }
                            //update
                            case ProgramSettings.COM_CODE_UPDATE:
                                {
                                    if (currentCommand.isDeprecate()) break;
                                    sendMessage(currentCommand.Statements, streamWriter);
                                    string serverAnswer = streamReader.ReadLine();
                                    if ((DateTime.Now - currentCommand.Created).TotalSeconds < 10)
                                    {
                                        try
                                        {
                                            if (int.Parse(serverAnswer) > 0)
                                            {
                                                v.showInfoMessage("Запись обновлена");
                                                // On success both the cache and the buffer are
                                                // updated, in that order, from the same Record in
                                                // Obj.
                                                m.updateCache(JsonConvert.SerializeObject(currentCommand.Obj));
                                                m.updateRecordFromBuffer((Record)currentCommand.Obj);
                                            }
                                            else
                                            {
                                                v.showErrorMessage("Не удалось обновить запись");

                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                            v.showErrorMessage("Не удалось обновить запись. Exception: " + exc.Message);

                                        }
                                    }
                                    break;
                                }
                            //delete
                            case ProgramSettings.COM_CODE_DELETE:
                                {
                                    if (currentCommand.isDeprecate()) break;
                                    sendMessage(currentCommand.Statements, streamWriter);
                                    string serverAnswer = streamReader.ReadLine();
                                    if ((DateTime.Now - currentCommand.Created).TotalSeconds < 10)
                                    {
                                        try
                                        {
                                            if (int.Parse(serverAnswer) > 0)
                                            {
                                                v.showInfoMessage("Запись удалена");
                                                // For a command made by sendDelete(int), Obj is null
                                                // at this point.
                                                m.deleteFromCache(JsonConvert.SerializeObject(currentCommand.Obj));
                                                m.deleteRecordFromBuffer((Record)currentCommand.Obj);
                                            }
                                            else
                                            {
                                                v.showErrorMessage("Не удалось удалить запись");

                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                            v.showErrorMessage("Не удалось удалить запись. Exception: " + exc.Message);

                                        }
                                    }
                                    break;
                                }
                            // A command with any other code is never sent; it is reported if it is
                            // under 10 s old and then dequeued like the rest.
                            default:
                                {
                                    if ((DateTime.Now - currentCommand.Created).TotalSeconds < 10)
                                    {
                                        v.showErrorMessage("Сервер не смог обработать команду");
                                    }
                                    break;
                                }
                        }

                        // Only this loop calls Dequeue, and the head is still the command just
                        // handled, so this drops exactly that command.
                        currentCommand = null;
                        lock (clientCommands) clientCommands.Dequeue();
                    }
                }
            }
            catch (Exception)
            {
                // Any other exception, such as a failed read or write on the socket, reports the
                // interrupted command, which remains on the queue.
                fireOnLoseConnect(currentCommand);
            }
            finally
            {
                // Runs on every exit, including the return after a failed connection check.
                if (tcpClient != null) tcpClient.Close();
                if (networkStream != null) networkStream.Close();
                if (streamReader != null) streamReader.Close();
                if (streamWriter != null) streamWriter.Close();
            }
        }

    }
}
