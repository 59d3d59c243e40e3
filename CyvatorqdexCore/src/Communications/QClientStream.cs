/*
 * Keeps a blocking, thread-based connection to a stream driver chosen by the URI scheme,
 * reconnecting after each disconnect until closed. A receive task connects the driver and reads
 * into a fixed-size receive buffer when the driver reports read access. A separate send task,
 * started only for drivers with write access, drains the send buffer to the driver. Callers
 * exchange data only through those buffers with ReceiveDoubleArray and SendDoubleArray, which
 * release semaphores the blocked tasks wait on. Connect starts the work, and Close cancels it and
 * waits for the receive task to finish.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cyvator.qdex.Core.Data;
using Cyvator.qdex.Core.Files;
using Unity;

namespace Cyvator.qdex.Core.Communications
{
    public class QClientStream
    {
        string uri { get; set; }

        /// <summary>
        /// Resolved inside ClientReceiveHandler, so it is null until that handler runs; the send
        /// task uses it only after the connect.
        /// </summary>
        IQClientStreamDriver driver;

        QCommunicationBuffer receiveBuffer;
        QCommunicationBuffer sendBuffer;

        /// <summary>
        /// Counting semaphores: each caller release adds one, so several releases made while a task
        /// was busy let it pass as many later waits, each of which just retries its buffer
        /// operation.
        /// </summary>
        SemaphoreSlim receiveSpaceAvailable;
        SemaphoreSlim sendDataAvailable;

        /// <summary>
        /// Set by Connect and cleared by Close; IsConnected checks only this, not the driver state.
        /// </summary>
        Task clientReceiveThread;
        CancellationTokenSource clientTokenSource;

        // Events
        public event Action OnConnected;
        public event Action OnReceive;
        public event Action OnDisconnected;

        public bool IsConnected
        {
            get { return clientReceiveThread != null; }
        }

        public QClientStream(int receiveBufferSize = 8192, int sendBufferSize = 8192)
        {
            receiveBuffer = new QCommunicationBuffer(receiveBufferSize);
            sendBuffer = new QCommunicationBuffer(sendBufferSize);

            receiveSpaceAvailable = new SemaphoreSlim(0);
            sendDataAvailable = new SemaphoreSlim(0);
        }

        /// <summary>
        /// Runs for one connection, and the context is that connection's local token, boxed.
        /// Whenever Write reports zero or less, it blocks until SendUnitArray releases
        /// sendDataAvailable or the token is cancelled. Cancellation throws and ends the loop
        /// quietly.
        /// </summary>
        private void ClientSendHandler(Object context)
        {
            CancellationToken token = (CancellationToken)context;
            try
            {
                // Bound once, so each Write call in the loop uses the same delegate.
                Func<System.Collections.Generic.IList<ArraySegment<byte>>, CancellationToken, int> write = driver.Write;
                while (!token.IsCancellationRequested)
                {
                    if (sendBuffer.Write(write, token) <= 0) sendDataAvailable.Wait(token);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception e) { QLog.Write(this, "Error sending data to peer. " + e, QLogLevel.Error); }
            finally
            {
                QLog.Write(this, "Exiting client send task", QLogLevel.Debug);
            }
        }

        /// <summary>
        /// Client read handler
        /// </summary>
        private void ClientReceiveHandler()
        {
            try
            {
                Uri uri = new Uri(this.uri);
                driver = QContext.Container.Resolve<IQStreamDriverFactory>().GetClientDriver(uri.Scheme);
                Func<System.Collections.Generic.IList<ArraySegment<byte>>, CancellationToken, int> read = driver.Read;

                while (!clientTokenSource.IsCancellationRequested)
                {
                    // A new local source is created for each attempt and disposed in the finally;
                    // cancelling it stops that connection's send task.
                    CancellationTokenSource localSource = new CancellationTokenSource();
                    try
                    {
                        // Blocks until connected; it uses the client token, so only Close
                        // interrupts it, and a failure is logged and followed by a retry after the
                        // pause.
                        driver.Connect(uri, clientTokenSource.Token);
                        OnConnected?.Invoke();

                        // Client send task (spawned only if write access)
                        Task sendTask = null;
                        // The access flags decide both whether a send task exists and whether the
                        // read loop runs.
                        if ((driver.Access & QFileAccess.Write) != 0)
                        {
                            sendTask = Task.Run(() => { ClientSendHandler(localSource.Token); }, localSource.Token);
                        }
                        try
                        {
                            // Data processing
                            if ((driver.Access & QFileAccess.Read) != 0)
                            {
                                while (!clientTokenSource.IsCancellationRequested)
                                {
                                    // Read returns -1 when the receive buffer has no room, 0 when
                                    // the peer closed, and otherwise a positive count that
                                    // triggers OnReceive.
                                    int read_count = receiveBuffer.Read(read, clientTokenSource.Token);
                                    if (read_count == -1)
                                    {
                                        // Receive buffer full
                                        receiveSpaceAvailable.Wait(clientTokenSource.Token);
                                    }
                                    else if (read_count == 0)
                                    {
                                        // Client closed connection
                                        QLog.Write(this, "Peer closed connection.", QLogLevel.Debug);
                                        break;
                                    }
                                    else
                                    {
                                        OnReceive?.Invoke();
                                    }
                                }
                            }
                            else
                            {
                                // A driver without read access holds the connection here until
                                // cancellation or, when a send task runs, until that task exits;
                                // otherwise until cancellation or a receive-space release.
                                if (sendTask != null) sendTask.Wait(clientTokenSource.Token);
                                else receiveSpaceAvailable.Wait(clientTokenSource.Token);
                            }
                        }
                        finally
                        {
                            // Allow local pending tasks to return safely before closing stream
                            QLog.Write(this, "Cancelling local operations", QLogLevel.Debug);
                            // Cancelling ends the send task's wait on sendDataAvailable so the
                            // Wait below returns.
                            localSource.Cancel();

                            // Wait for sendTask to complete
                            if (sendTask != null)
                            {
                                // Both catches cover a send task cancelled before it ran;
                                // exceptions inside ClientSendHandler are caught there.
                                try { sendTask.Wait(); }
                                catch (AggregateException ae) { QLog.Write(this, $"Send thread was not even started before connection closed. {ae}", QLogLevel.Debug); }
                                catch (TaskCanceledException tce) { QLog.Write(this, $"Send thread was not even started before connection closed. {tce}", QLogLevel.Debug); }
                                sendTask = null;
                                // Drains the send buffer until Write reports nothing more written.
                                // This runs after the send task has ended, so only this thread
                                // writes; errors are ignored and closing continues.
                                try
                                {
                                    // Write remaining send data before closing
                                    do { } while (sendBuffer.Write(driver.Write, CancellationToken.None) > 0);
                                }
                                catch (Exception) { }
                            }

                            QLog.Write(this, "Closing stream", QLogLevel.Debug);
                            // The driver is closed on every exit from the connected section,
                            // including cancellation.
                            driver.Close();
                        }
                    }
                    catch (OperationCanceledException)
                    {

                    }
                    catch (AggregateException ae)
                    {
                        QLog.Write(this, ae.ToString(), QLogLevel.Error);
                    }
                    catch (Exception e)
                    {
                        QLog.Write(this, e.ToString(), QLogLevel.Error);

                    }
                    finally
                    {
                        // Raised after every attempt, including one where Connect threw before
                        // OnConnected was raised.
                        OnDisconnected?.Invoke();
                        localSource.Dispose();
                    }

                    // Doubles as a half-second pause before reconnecting. A pending receive-space
                    // release ends it early and is consumed, and cancellation throws to the outer
                    // catch, ending the handler.
                    receiveSpaceAvailable.Wait(500, clientTokenSource.Token);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                QLog.Write(this, e.ToString(), QLogLevel.Error);
            }
            finally
            {
                QLog.Write(this, $"Exiting client task {clientReceiveThread}", QLogLevel.Debug);
            }
        }

        int ReceiveUnitArray<T>(T[] buffer, int unitSize)
        {
            int received = -1;

            if (receiveBuffer.Dequeue(buffer, unitSize))
            {
                // The release lets the receive loop resume if it is blocked on a full buffer.
                receiveSpaceAvailable.Release();
                received = 1;   // For compatibility it must be >0 when not sure of the actual value
            }

            return received;
        }

        int SendUnitArray<T>(T[] buffer, int unitSize)
        {
            int sent = -1;

            if (sendBuffer.Enqueue(buffer, unitSize))
            {
                sent = 1;           // For compatibility it must be >0 when not sure of the actual value
            }

            // Released even when Enqueue failed, so the send task retries writing either way.
            sendDataAvailable.Release();

            return sent;
        }

        public bool Connect(string uri, int milliseconds = 0)
        {
            if (IsConnected) throw new QException("Stream is already connected. Call Close() to close and then Connect().");
            this.uri = uri;

            receiveBuffer.Clear();
            sendBuffer.Clear();

            // Created before the task starts, because ClientReceiveHandler reads clientTokenSource
            // in its first loop check.
            clientTokenSource = new CancellationTokenSource();

            bool waitResult = false;

            // With milliseconds 0, the task starts and Connect returns false at once. Otherwise it
            // returns true only if OnConnected fired within the timeout, and the task keeps
            // retrying regardless.
            if (milliseconds != 0)
            {
                // Wait for client to connect 
                var semaphore = new SemaphoreSlim(0);
                void Signal() { semaphore.Release(); };
                // Subscribed before Task.Run, so a connection made right away still signals.
                OnConnected += Signal;

                // Queue client receive task
                clientReceiveThread = Task.Run(ClientReceiveHandler);

                waitResult = semaphore.Wait(milliseconds);
                OnConnected -= Signal;
            }
            else
            {
                // Queue client receive task
                clientReceiveThread = Task.Run(ClientReceiveHandler);
            }

            QLog.Write(this, $"Client task created {clientReceiveThread}", QLogLevel.Debug);
            return waitResult;
        }

        public int ReceiveDoubleArray(double[] buffer)
        {
            return ReceiveUnitArray(buffer, 8);
        }

        public int SendDoubleArray(double[] buffer)
        {
            return SendUnitArray(buffer, 8);
        }

        public void Close()
        {
            QLog.Write(this, $"Closing client task {clientReceiveThread}", QLogLevel.Debug);

            if (IsConnected)
            {
                clientTokenSource.Cancel();
                // Blocks the caller until the receive task has closed the driver and raised
                // OnDisconnected.
                try { clientReceiveThread.Wait(); }
                catch (OperationCanceledException) { /* expected */ }
                catch (Exception e) { QLog.Write(this, e.ToString(), QLogLevel.Error); }
                clientReceiveThread = null;
            }

            if (clientTokenSource != null)
            {
                // Disposed only after the task that reads it has ended.
                clientTokenSource.Dispose();
                clientTokenSource = null;
            }
        }
    }
}
