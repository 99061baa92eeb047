// Stand-in for the host program's contract assembly Thorlabs.Device.Shared: the base of a
// plug-in's data service, keeping the open state of one device and a thread that runs the work
// queued for it.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Thorlabs.Device.Shared.DeviceDataService
{
    public abstract class DataService
    {
        private Thread queueThread;
        private CancellationTokenSource queueStop;

        /// <summary>Work for the device, run in order on the queue thread.</summary>
        protected readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        /// <summary>Negative while no device is open.</summary>
        protected int deviceHandle = -1;

        public string SerialNO { get; set; }

        public bool IsConnected
        {
            get { return deviceHandle >= 0; }
        }

        public abstract int TryOpenDevice(string serialNo);

        public abstract int TryCloseDevice();

        public void StartQueueThread()
        {
            if (queueThread != null)
                return;
            queueStop = new CancellationTokenSource();
            var token = queueStop.Token;
            queueThread = new Thread(() =>
            {
                try
                {
                    foreach (var action in queue.GetConsumingEnumerable(token))
                        action();
                }
                catch (OperationCanceledException)
                {
                }
            }) { IsBackground = true };
            queueThread.Start();
        }

        public void StopQueueThread()
        {
            if (queueThread == null)
                return;
            queueStop.Cancel();
            queueThread.Join();
            queueThread = null;
        }
    }
}
