/*
 * Keeps a long-polling HTTP connection to an event endpoint open and turns its line-by-line body
 * into ClassEvent notifications. The public InitEvents builds the request address. Under one lock,
 * it then opens the request, response, stream and reader, and starts a background thread that
 * reads one line per GetEvents call. A read failure or end of stream makes that thread release the
 * connection with DoneEvents(false) and reopen it. DoneEvents(true) stops everything: it clears
 * the address, aborts the request, signals the thread and waits for it, then closes the reader,
 * stream and response.
 */
using System;
using System.IO;
using System.Threading;
using System.Net;
using System.Runtime.InteropServices;
using ESprom.Taurus.Logging;

namespace Brirarel.Client
{
    class EventProcessor
    {
        /// <summary>
        /// Used as the logger source when the reader thread fails to stop in time.
        /// </summary>
        private const String MY_NAME = "Brirarel.Client";
        //events
        ClassEvent classEvent = new ClassEvent();
        /// <summary>
        /// The reader thread and its auto-reset stop signal are created by OpenThread only when
        /// null and released by CloseThread.
        /// </summary>
        private Thread threadEvents = null;
        private EventWaitHandle eventEvents = null;
        private WebRequest eventRequest = null;
        private WebResponse eventResponse = null;
        private Stream eventResponseStream = null;
        private StreamReader eventStreamReader = null;


        /// <summary>
        /// Full request URL. Null or empty makes the private InitEvents return at once, which is
        /// how DoneEvents(true) keeps the reader thread from reconnecting.
        /// </summary>
        private string request;
        // Поток чтения (переподключение) и остановка меняют поля запроса и ответа по очереди.
        private readonly object sync = new object();


        /// <summary>
        /// Raised on the reader thread once per completed block. The same ClassEvent instance is
        /// passed every time and is cleared by the next '{' line.
        /// </summary>
        public event EventHandler<ClassEvent> OnEventMsg;



        public void InitEvents(string host, string port, string login, string password)
        {
            // The password is sent as the 32-character uppercase MD5 hex from GetEncodedPassword,
            // not as given.
            request = "http://" + host + ":" + port + "/event?login=" + login +
                                "&password=" + BrirarelCommon.GetEncodedPassword(password) + "&responsetype=json";
            InitEvents();                
            
        }

        private void InitEvents()
        {
            lock (sync)
            {
                if (String.IsNullOrEmpty(request))
                {
                    return;
                }

                if (eventRequest == null)
                {
                    eventRequest = WebRequest.Create(request);
                    // 30 000 ms limits obtaining the response; the long-polling body then stays
                    // open for further reads.
                    eventRequest.Timeout = 30 * 1000;
                }

                if (eventResponse == null)
                {
                    // Blocks until the server answers. An exception here reaches the public
                    // caller, or is dropped in ReinitEvents when reconnecting, which leaves the
                    // reader null.
                    eventResponse = eventRequest.GetResponse();
                    eventResponseStream = eventResponse.GetResponseStream();
                }

                if (eventStreamReader == null)
                {
                    eventStreamReader = new StreamReader(eventResponseStream);
                }

                // Starts the reader thread only when none exists. On a reconnect the existing
                // thread and signal are kept.
                OpenThread(ref eventEvents, ref threadEvents, new ThreadStart(startEvents));
            }
        }



        /// <summary>
        /// closingThread false is the reconnect path, run on the reader thread itself, where
        /// joining that thread would wait on itself; it only releases the connection objects.
        /// </summary>
        public void DoneEvents(bool closingThread)
        {
            lock (sync)
            {
                if (closingThread)
                {
                    // Адрес сбрасывается до Abort: без него поток чтения не переподключается сам
                    // после обрыва чтения или закрытия потока ответа.
                    request = null;
                }

                if (eventRequest != null)
                {
                    eventRequest.Abort();
                    eventRequest = null;
                }
            }

            if (closingThread)
            {
                // Waits up to 3000 ms outside the lock, so a reader thread inside ReinitEvents can
                // still take the lock and finish instead of blocking against this call.
                CloseThread(ref eventEvents, ref threadEvents, 3000);
            }

            lock (sync)
            {
                if (eventStreamReader != null)
                {
                    eventStreamReader.Close();
                    eventStreamReader.Dispose();
                    eventStreamReader = null;
                }

                if (eventResponseStream != null)
                {
                    eventResponseStream.Close();
                    eventResponseStream.Dispose();
                    eventResponseStream = null;
                }

                if (eventResponse != null)
                {   
                    eventResponse.Close();
                    eventResponse = null;
                }
            }

        }



        private void ReinitEvents()
        {
            try
            {
                try
                {
                    // Releases first, then reopens in finally, so a failure while closing still
                    // attempts a reconnect. Any exception from either step, such as a refused
                    // connection, is dropped here.
                    DoneEvents(false);
                }
                finally
                {
                    InitEvents();
                }
            }
            catch (Exception) {}
        }

        private void startEvents()
        {
            try
            {
                // The wait doubles as a pause. With a live reader it checks the stop signal for 0
                // ms; after a failed reconnect it waits 1000 ms before retrying; a signal from
                // CloseThread ends the loop.
                do
                {
                    try
                    {
                        GetEvents();
                    }
                    catch (Exception)
                    {
                        ReinitEvents();
                    }
                }
                while (!eventEvents.WaitOne(eventStreamReader != null ? 0 : 1000));
            }
            catch (Exception)
            {
            }
        }

        private void GetEvents()
        {
            if (eventStreamReader != null)
            {
                String resp = "";

                try
                {
                    // Blocks until the server sends a line. Any read error is rethrown as a plain
                    // Exception so startEvents reconnects.
                    resp = eventStreamReader.ReadLine();
                }
                catch
                {
                    throw new Exception("readLine == null");
                }

                // Null means the server closed the body and forces a reconnect. An empty line is
                // skipped after a 100 ms pause.
                if (String.IsNullOrEmpty(resp))
                {
                    if (resp == null)
                    {
                        throw new Exception("LongPolling stoped");
                    }
                    else
                    {
                        Thread.Sleep(100);
                        return;
                    }
                }
                // Lines are compared whole, so braces must arrive alone on their lines to start
                // and finish a block. Every other line goes to NewLine.
                if (resp.Equals("{"))
                {
                    classEvent.Clear();
                    return;
                }
                if (resp.Equals("}"))
                {
                    // A block lacking Timestamp or ChannelId is dropped without notice at its
                    // closing brace.
                    if (classEvent.Complete())
                    {
                        OnEventMsg?.Invoke(this, classEvent);
                    }
                }
                else classEvent.NewLine(resp);
            }
            else throw new Exception("eventStreamReader == null"); // переподключение не удалось: повторить
        }

        private void OpenThread(ref EventWaitHandle Event, ref Thread Thread, ThreadStart ThreadStart)
        {
            if (Event == null)
            {
                Event = new EventWaitHandle(false, EventResetMode.AutoReset);
            }

            if (Thread == null)
            {
                Thread = new Thread(ThreadStart);

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    Thread.SetApartmentState(ApartmentState.MTA);
                }

                Thread.Start();
            }
        }

        private void CloseThread(ref EventWaitHandle Event, ref Thread Thread, Int32 Timeout)
        {
            if (Event != null)
            {
                Event.Set();
            }

            if (Thread != null)
            {
                // On timeout a warning is logged and the references are dropped anyway; the thread
                // itself is not stopped.
                if (!Thread.Join(Timeout))
                {
                    Logger.LogWarning(MY_NAME, "ClassDvr.Close: timeout error " + DateTime.Now.ToString());
                }

                Thread = null;
            }

            if (Event != null)
            {
                Event.Dispose();
                Event = null;
            }
        }
    }
}
