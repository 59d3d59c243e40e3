/*
 * Runs one background task that connects a stream driver chosen by the URI scheme. It then moves
 * bytes between that driver and two fixed-size buffers until cancelled, reconnecting after a
 * half-second pause whenever a connection ends. Callers move data only through the buffers:
 * ReceiveDoubleArray dequeues and sets receiveSpaceAvailable, and SendDoubleArray enqueues and
 * sets sendDataAvailable. The handler awaits those signals instead of polling. Connect starts the
 * work, and CloseAsync must run before Connect can be called again. The events are raised from the
 * background task, not from the caller's thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cyvator.qdex.Core.Data;
using Cyvator.qdex.Core.Files;
using Unity;

namespace Cyvator.qdex.Core.Communications
{
    public class QAsyncStream
    {
        /// <summary>
        /// Set by Connect and parsed once when the handler starts; the handler's local Uri shadows
        /// it.
        /// </summary>
        string uri { get; set; }

        /// <summary>
        /// Resolved from the container inside the handler, so it is null until the handler has run;
        /// buffer reads and writes bind to its ReadAsync and WriteAsync.
        /// </summary>
        IQAsyncStreamDriver driver;

        QCommunicationBuffer receiveBuffer;
        QCommunicationBuffer sendBuffer;

        /// <summary>
        /// Set by ReceiveUnitArray after a dequeue frees space; awaited by the handler only after a
        /// read reported a negative result.
        /// </summary>
        QAutoResetEvent receiveSpaceAvailable;
        /// <summary>
        /// Set by SendUnitArray on every call; awaited by the handler after a write reported
        /// nothing written.
        /// </summary>
        QAutoResetEvent sendDataAvailable;

        Task clientTask;
        /// <summary>
        /// Created in Connect before the task starts, because the handler reads it in its first
        /// loop check; cancelled and disposed by CloseAsync.
        /// </summary>
        CancellationTokenSource clientTokenSource;

        // Events
        public event Action OnConnected;
        public event Action OnReceive;
        public event Action OnDisconnected;

        public bool IsConnected
        {
            // True from Connect until CloseAsync clears clientTask, whether or not the driver
            // currently holds a live connection.
            get { return clientTask != null; }
        }

        public QAsyncStream(int receiveBufferSize = 8192, int sendBufferSize = 8192)
        {
            receiveBuffer = new QCommunicationBuffer(receiveBufferSize);
            sendBuffer = new QCommunicationBuffer(sendBufferSize);

            receiveSpaceAvailable = new QAutoResetEvent(false);
            sendDataAvailable = new QAutoResetEvent(false);
        }

        /// <summary>
        /// Each outer pass makes one connection. The inner loop runs two pipelines in tasks: slot 0
        /// is receiving and slot 1 is sending, and each slot holds whichever of its two pending
        /// tasks is current. WhenAny returns the finished task, which is matched by reference
        /// against the four locals. A local is nulled once its task is handled, so a stale
        /// completed task cannot match again.
        /// </summary>
        async private Task ClientHandler()
        {
            try
            {
                Uri uri = new Uri(this.uri);
                driver = QContext.Container.Resolve<IQStreamDriverFactory>().GetAsyncDriver(uri.Scheme);

                // Wait-handles for loop
                Task[] tasks = new Task[2];

                while (!clientTokenSource.IsCancellationRequested)
                {
                    try
                    {
                        Task receiveSpaceTask;
                        Task<int> receiveDataTask = null;
                        Task sendDataTask;
                        Task<int> sendSpaceTask = null;

                        // Cancelling this per-connection source in the finally ends this
                        // connection's pending waits without cancelling the client. The linked
                        // token also ends them when CloseAsync cancels clientTokenSource.
                        CancellationTokenSource localSource = new CancellationTokenSource();
                        CancellationTokenSource tokenSource = CancellationTokenSource.CreateLinkedTokenSource(clientTokenSource.Token, localSource.Token);

                        await driver.ConnectAsync(uri, tokenSource.Token).ConfigureAwait(false);
                        OnConnected?.Invoke();

                        // A completed task in slot 0 makes the first WhenAny pass start a read at
                        // once; slot 1 stays idle until a send is signalled.
                        tasks[0] = receiveSpaceTask = Task.FromResult(0);
                        tasks[1] = sendDataTask = sendDataAvailable.WaitAsync(tokenSource.Token);

                        try
                        {
                            while (!tokenSource.IsCancellationRequested)
                            {
                                Task task = await Task.WhenAny(tasks).ConfigureAwait(false);
                                if (tokenSource.IsCancellationRequested) break;

                                // Handle various tasks
                                if (task == receiveDataTask)
                                {
                                    // The read result is handled as data when positive, as the
                                    // peer closing when 0, and as a full receive buffer when
                                    // negative.
                                    if (receiveDataTask.Result == 0)
                                    {
                                        QLog.Write(this, "Peer closed connection.");
                                        break;
                                    }
                                    else if(receiveDataTask.Result > 0)
                                    {
                                        QLog.Write(this, $"Received {receiveDataTask.Result} bytes.");
                                        OnReceive?.Invoke();
                                        // Re-arming with a completed task schedules the next read
                                        // on the following pass without waiting.
                                        tasks[0] = receiveSpaceTask = Task.FromResult(0);
                                    }
                                    else
                                    {
                                        QLog.Write(this, $"Waiting for space in receive buffer.");
                                        tasks[0] = receiveSpaceTask = receiveSpaceAvailable.WaitAsync(tokenSource.Token);
                                    }
                                    receiveDataTask = null;
                                }
                                else if (task == receiveSpaceTask)
                                {
                                    QLog.Write(this, $"Receiving new data.");
                                    // Slot 0 now holds the read, and the handled space task is
                                    // nulled so it cannot match again.
                                    tasks[0] = receiveDataTask = receiveBuffer.ReadAsync(driver.ReadAsync, tokenSource.Token);
                                    receiveSpaceTask = null;
                                }
                                else if (task == sendDataTask)
                                {
                                    QLog.Write(this, "Sending data");
                                    // Writes get CancellationToken.None, so a write in progress is
                                    // not cut short by cancellation; the finally waits for it
                                    // through WhenAll.
                                    tasks[1] = sendSpaceTask = sendBuffer.WriteAsync(driver.WriteAsync, CancellationToken.None);
                                    sendDataTask = null;
                                }
                                else if (task == sendSpaceTask)
                                {
                                    // A positive result means something was written, so slot 1
                                    // gets a completed task and the next pass writes again.
                                    // Otherwise the loop waits for SendUnitArray to set
                                    // sendDataAvailable.
                                    if (sendSpaceTask.Result > 0)
                                    {
                                        sendDataTask = Task.FromResult(0);
                                    }
                                    else
                                    {
                                        QLog.Write(this, "Waiting for data to send");
                                        sendDataTask = sendDataAvailable.WaitAsync(tokenSource.Token);
                                    }
                                    tasks[1] = sendDataTask;
                                    sendSpaceTask = null;
                                }
                                else
                                {
                                    // Reached only if WhenAny returns a task matching none of the
                                    // four locals; it logs the ids and calls Debugger.Break.
                                    QLog.Write(this, $"Unrecognized task: {task} (id={task.Id})", QLogLevel.Error);
                                    QLog.Write(this, $"receiveDataTask id = {receiveDataTask.Id}", QLogLevel.Error);
                                    QLog.Write(this, $"receiveSpaceTask id = {receiveSpaceTask.Id}", QLogLevel.Error);
                                    QLog.Write(this, $"sendDataTask id = {sendDataTask.Id}", QLogLevel.Error);
                                    QLog.Write(this, $"sendSpaceTask id = {sendSpaceTask.Id}", QLogLevel.Error);
                                    QLog.Write(this, "Tasks:", QLogLevel.Error);
                                    foreach (var t in tasks) QLog.Write(this, $"  id = {t.Id}", QLogLevel.Error);
                                    System.Diagnostics.Debugger.Break();
                                }
                            }
                        }
                        finally
                        {
                            // Allow local pending tasks to return safely before closing stream
                            QLog.Write(this, "Cancelling local operations");
                            // Cancelling the local source ends the waits still held in tasks so
                            // the WhenAll below can finish; cancellation exceptions from those
                            // waits are swallowed.
                            localSource.Cancel();

                            // Wait for tasks to clean up (this is important to ensure no task is still
                            // writing to receiveBuffer when Close() is called below)
                            try { await Task.WhenAll(tasks).ConfigureAwait(false); } catch (OperationCanceledException) { } catch (Exception e) { QLog.Write(this, e.ToString(), QLogLevel.Error); }

                            // Flushes what is left in the send buffer after the pending tasks have
                            // ended and before the driver is closed; a failure is logged and
                            // closing continues.
                            try { await sendBuffer.WriteAsync(driver.WriteAsync, CancellationToken.None).ConfigureAwait(false); }
                            catch (Exception e) { QLog.Write(this, "Error flushing stream: " + e.Message, QLogLevel.Error); }

                            QLog.Write(this, "Closing stream");
                            driver.Close();
                        }
                        // Cleared so the next connection starts with no stale task that could
                        // match in WhenAny.
                        receiveDataTask = null;
                        sendSpaceTask = null;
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
                        // Raised after every attempt that leaves the try, including one whose
                        // ConnectAsync failed before OnConnected was raised.
                        OnDisconnected?.Invoke();
                    }

                    // Half-second pause before reconnecting; cancellation during it ends the outer
                    // loop.
                    try { await Task.Delay(500, clientTokenSource.Token).ConfigureAwait(false); } catch (OperationCanceledException) { break; }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                QLog.Write(this, e.ToString(), QLogLevel.Error);
            }
            finally
            {
                QLog.Write(this, $"Exiting client task {clientTask}, status={clientTask?.Status}");
            }
        }

        int ReceiveUnitArray<T>(T[] buffer, int unitSize)
        {
            int received = -1;

            // Dequeue receives the element size, 8 for doubles; on success the set wakes the
            // handler if it is waiting for receive space.
            if (receiveBuffer.Dequeue(buffer, unitSize))
            {
                receiveSpaceAvailable.Set();
                received = 1;   // For compatibility it must be >0 when not sure of the actual value
            }

            // Returns -1 when Dequeue did not succeed.
            return received;
        }

        int SendUnitArray<T>(T[] buffer, int unitSize)
        {
            int sent = -1;

            if (sendBuffer.Enqueue(buffer, unitSize))
            {
                sent = 1;           // For compatibility it must be >0 when not sure of the actual value
            }

            // Set even when Enqueue failed, so the handler attempts a write either way.
            sendDataAvailable.Set();

            return sent;
        }

        public bool Connect(string uri, int milliseconds = 0)
        {
            // A second Connect without CloseAsync throws, because IsConnected stays true until
            // CloseAsync clears the task.
            if (IsConnected) throw new QException("Stream is already connected. Call Close() to close and then Connect().");
            this.uri = uri;

            // Cleared before the task starts, so data left from an earlier connection is not
            // delivered.
            receiveBuffer.Clear();
            sendBuffer.Clear();

            // Must exist before Task.Run, because the handler reads clientTokenSource immediately.
            clientTokenSource = new CancellationTokenSource();

            // The handler is subscribed before the task starts so an early OnConnected is seen.
            var semaphore = new SemaphoreSlim(0);
            void Signal() { semaphore.Release(); };
            // With milliseconds 0, nothing is subscribed and Connect returns false at once without
            // waiting.
            if (milliseconds != 0) OnConnected += Signal;

            // Queue client receive task
            clientTask = Task.Run(ClientHandler, clientTokenSource.Token);

            bool waitResult = false;

            if (milliseconds != 0)
            {
                // Wait for client to connect
                waitResult = semaphore.Wait(milliseconds);
                OnConnected -= Signal;
            }

            if (clientTask != null)
            {
                try { QLog.Write(this, $"Client task created {clientTask}, status={clientTask.Status}"); }
                catch { QLog.Write(this, $"Client task was null"); }
            }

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

        /// <summary>
        /// Cancelling first makes the handler leave its loops, flush, close the driver and raise
        /// OnDisconnected. Awaiting it before nulling clientTask keeps IsConnected true until that
        /// cleanup is over.
        /// </summary>
        public async Task CloseAsync()
        {
            QLog.Write(this, $"Closing client task {clientTask}, status={clientTask?.Status}");

            if (IsConnected)
            {
                clientTokenSource.Cancel();
                try { await clientTask.ConfigureAwait(false); }
                catch (OperationCanceledException) { /* expected */ }
                catch (Exception e) { QLog.Write(this, e.ToString(), QLogLevel.Error); }
                clientTask = null;
            }

            // Disposed only after the handler that reads it has finished.
            if (clientTokenSource != null)
            {
                clientTokenSource.Dispose();
                clientTokenSource = null;
            }
        }
    }
}
