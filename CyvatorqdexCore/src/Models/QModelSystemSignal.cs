using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Signal mode enumeration. When used in the QModelSystemSignal, specifies the way the signal is received by the
    /// data reader.
    /// </summary>
    public enum QSignalMode
    {
        /// <summary>
        /// Specifies that all the receiving signals are processed. Depending on the source in the framework, this mode
        /// might skip signals when it is not possible to read at the same rate the signals are received. For example,
        /// a TCP socket implementation might receive signals with a delay. However, when the implementation reads the
        /// content of the buffer, the framework might not be able to read all the signals at the same rate they are
        /// received.
        /// </summary>
        All,

        /// <summary>
        /// Specifies that only the most recent signal are processed. When reading the buffer, if many signals were
        /// received, the framework will discard all but the last one and will be ready very quickly to read the next
        /// signal. One should choose this mode when only the most recent signal is important and one wants to read as
        /// fast as possible.
        /// </summary>
        Recent
    }

    /// <summary>
    /// Source driven by external events or streams. Output 0 carries the buffered values and output
    /// 1 is a 0/1 flag that is set when data arrived since the last major step.
    /// </summary>
    public class QModelSystemSignal : QModelSystemSource
    {
        private static readonly string systemName = "Signal";

        private IQModel source;
        private readonly double[] buffer;
        private bool isOneShot;
        private bool isNew;

        /// <summary>
        /// Handlers run on event threads, so every buffer access locks source to stay consistent
        /// with EvaluateOutputs.
        /// </summary>
        private void OnClickHandler()
        {
            // note that at this level we don't need to check for the timer state because an event handler will
            // only be registered when the timer is running
            lock (source)
            {
                for (var i = 0; i < buffer.Length; i++)
                    buffer[i] = 1.0;
                isNew = true;
            }
        }

        private void OnValueChangedHandler(float value)
        {
            lock (source)
            {
                for (var i = 0; i < buffer.Length; i++)
                    buffer[i] = value;
                isNew = true;
            }
        }

        private void OnBooleanValueChangedHandler(bool booleanValue)
        {
            // Booleans are written as 1 or 0 so a switch drives the signal like a slider.
            var v = booleanValue ? 1 : 0;

            lock (source)
            {
                for (var i = 0; i < buffer.Length; i++)
                    buffer[i] = v;
                isNew = true;
            }
        }

        private void OnTextChangedHandler(string text)
        {
            double result;

            // For vector buffers the text is split on spaces. Tokens that fail to parse keep their
            // old value, and extra tokens are ignored. Example: "1 x 3" into width 3 updates
            // elements 0 and 2.
            if (buffer.Length > 1)
            {
                // text is split without a null check.
                var values = text.Split(' ');
                var count = System.Math.Min(values.Length, buffer.Length);

                lock (source)
                {
                    for (var i = 0; i < count; i++)
                    {
                        if (double.TryParse(values[i], out result))
                            buffer[i] = result;
                    }
                    isNew = true;
                }
            }
            else
            {
                // For a scalar buffer, unparsable text is dropped without setting isNew.
                if (double.TryParse(text, out result))
                {
                    lock (source)
                    {
                        buffer[0] = result;
                        isNew = true;
                    }
                }
            }
        }

        public void HandleMotionSensor(double x, double y, double z)
        {
            lock (source)
            {
                // Components that don't fit the buffer width are dropped, so width 1 keeps only x.
                if (buffer.Length > 0)
                    buffer[0] = x;
                if (buffer.Length > 1)
                    buffer[1] = y;
                if (buffer.Length > 2)
                    buffer[2] = z;
                isNew = true;
            }
        }

        public void HandleLocationSensor(QLocation location)
        {
            lock (source)
            {
                if (buffer.Length > 0)
                    buffer[0] = location.Latitude;
                if (buffer.Length > 1)
                    buffer[1] = location.Longitude;
                if (buffer.Length > 2)
                    buffer[2] = location.Altitude;
                if (buffer.Length > 3)
                    buffer[3] = location.Speed;
                if (buffer.Length > 4)
                    buffer[4] = location.Bearing;
                // The timestamp is written as raw ticks, which are large values that lose
                // precision in a double.
                if (buffer.Length > 5)
                    buffer[5] = location.Timestamp.Ticks;

                isNew = true;
            }
        }

        private void RemoveEventHandler()
        {
            switch (source)
            {
                case IQModelButton button:
                    button.OnClick -= OnClickHandler;
                    break;
                case IQModelSlider slider:
                    slider.OnValueChanged -= OnValueChangedHandler;
                    break;
                case IQModelSwitch s:
                    s.OnValueChanged -= OnBooleanValueChangedHandler;
                    break;
                case IQModelTextInput textinput:
                    textinput.OnTextChanged -= OnTextChangedHandler;
                    break;
                case QModelMotionSensor motionSensor:
                    motionSensor.OnMotionChanged -= HandleMotionSensor;
                    // Sensors are stopped as well as unsubscribed, so they do not keep running
                    // while the simulation is paused or stopped.
                    motionSensor.Stop();
                    break;
                case QModelLocation platformLocation:
                    platformLocation.OnValueChanged -= HandleLocationSensor;
                    platformLocation.Stop();
                    break;
            }
        }

        private void AddEventHandler()
        {
            switch (source)
            {
                case IQModelButton button:
                    button.OnClick += OnClickHandler;
                    // A button press is a pulse. isOneShot makes EvaluateOutputs clear the buffer
                    // after one step.
                    isOneShot = true;
                    break;
                case IQModelSlider slider:
                    isOneShot = false;
                    slider.OnValueChanged += OnValueChangedHandler;
                    break;
                case IQModelSwitch s:
                    isOneShot = false;
                    s.OnValueChanged += OnBooleanValueChangedHandler;
                    break;
                case IQModelTextInput textinput:
                    isOneShot = false;
                    textinput.OnTextChanged += OnTextChangedHandler;
                    break;
                case QModelMotionSensor motionSensor:
                    isOneShot = false;
                    motionSensor.OnMotionChanged += HandleMotionSensor;
                    motionSensor.Start();
                    break;
                case QModelLocation platformLocation:
                    isOneShot = false;
                    platformLocation.OnValueChanged += HandleLocationSensor;
                    platformLocation.Start();
                    break;
                default:
                    isOneShot = false;
                    break;
            }
        }

        private async void OnStateChangedHandler(QControlState state)
        {
            switch (source)
            {
                // Streams and clients are polled in EvaluateOutputs, not pushed, so here they are
                // only opened and closed and never subscribed.
                case QModelStream stream:
                    switch (state)
                    {
                        case QControlState.Stopped:
                            await stream.Stream.CloseAsync();
                            break;
                        case QControlState.Running:
                            if (!stream.Stream.IsConnected)
                                stream.Stream.Connect(stream.Uri, 5000);
                            break;
                    }
                    return;
                case QModelClient client:
                    switch (state)
                    {
                        case QControlState.Stopped:
                            client.Close();
                            break;
                        case QControlState.Running:
                            if (!client.IsOpen)
                                client.Open();
                            break;
                    }
                    return;
            }

            switch (state)
            {
                case QControlState.Running:
                    AddEventHandler();
                    break;
                case QControlState.Stopped:
                case QControlState.Paused:
                    // Pause removes handlers the same way Stop does, so Running must re-add them
                    // exactly once to avoid duplicate subscriptions.
                    RemoveEventHandler();
                    break;
            }
        }

        /// <summary>
        /// Output port 0 has the data of width elements, and output port 1 has the new-data flag.
        /// </summary>
        public QModelSystemSignal(QModelSolver context, int width) : base(context, 2)
        {
            if (width < 1)
                throw new System.ArgumentOutOfRangeException(nameof(width));

            buffer = new double[width];
            isNew = false;
            Reset = false;
            Mode = QSignalMode.All;

            // The handler is registered on the shared simulation context and is never removed in
            // this class.
            context.SimContext.OnStateChanged += OnStateChangedHandler;
        }

        public override string SystemName => systemName;

        public IQModel Source
        {
            get => source;
            set
            {
                if (ReferenceEquals(value, source))
                    return;

                // Changing the source while running would leave handlers attached to the old
                // source.
                if (Context.SimContext.IsStopped())
                {
                    source = value;
                }
                else
                {
                    throw new QException(string.Format(CoreResources.PropertyCannotChangeWhileTimerRunning_Name, nameof(Source)));
                }
            }
        }

        public bool Reset { get; set; }

        public QSignalMode Mode { get; set; }

        protected override void EvaluateOutputs(double t)
        {
            // Reading only on major steps keeps each event consumed once and the one-shot pulse
            // one step wide.
            if (solverContext.IsMinorTimestep)
                return;

            if (Y is null)
                return;

            var outputs = GetOutputPort(0);
            if (outputs is null)
                return;

            var unusedFlagOutputs = GetOutputPort(1);
            if (unusedFlagOutputs is null)
                return;

            if (GetOutputPortWidth(0) < 1)
                return;

            // has it new data;
            if (Source is QModelStream qModelStream)
            {
                var size = qModelStream.Stream.ReceiveDoubleArray(buffer);
                if (size >= 1)
                    isNew = true;

                // in case of recent mode, we need to go until we read < 1 which means that no signal was received
                if (Mode == QSignalMode.Recent)
                {
                    // Recent mode drains the queue so the buffer ends up holding the latest array.
                    // The loop continues only while exactly 1 is returned.
                    while (size == 1)
                        size = qModelStream.Stream.ReceiveDoubleArray(buffer);
                }
            }

            if (Source is QModelClient qModelClient)
            {
                var size = qModelClient.ReceiveDoubleArray(buffer);
                if (size >= 1)
                    isNew = true;

                // in case of recent mode, we need to go until we read < 1 which means that no signal was received
                if (Mode == QSignalMode.Recent)
                {
                    while (size == 1)
                        size = qModelClient.ReceiveDoubleArray(buffer);
                }
            }

            // When Source was never set there are no handlers, so the buffer serves as the lock.
            lock (source ?? (object)buffer)
            {
                // With Reset on, the output drops to 0 on steps without new data instead of
                // holding the last value.
                if (!isNew && Reset)
                {
                    for (var i = 0; i < buffer.Length; i++)
                        outputs[i].Value = 0.0;
                }
                else
                {
                    // The loop runs over the buffer length, which assumes output 0 is at least as
                    // wide as the buffer.
                    for (var i = 0; i < buffer.Length; i++)
                        outputs[i].Value = buffer[i];
                }
                unusedFlagOutputs[0].Value = isNew ? 1.0 : 0.0;

                if (isOneShot)
                {
                    for (var i = 0; i < buffer.Length; i++)
                        buffer[i] = 0.0;
                }

                // Clearing the flag means the next step reports 1 only if new data has arrived
                // since.
                isNew = false;
            }
        }

        public override void SetDefaultSignalDimensions()
        {
            SetOutputPortWidth(0, buffer.Length);
            SetOutputPortWidth(1, 1);
        }
    }
}
