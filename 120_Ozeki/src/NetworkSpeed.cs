/*
 * Measures upload and download throughput of one tracked network interface by sampling its IPv4
 * byte counters on a System.Timers.Timer. Each reading subtracts the counters saved at the
 * previous reading, divides by 1024 and stores a new OzNetworkSpeedInfo in CurrentSpeed. Callers
 * choose the interface with UpdateNetworkInterface and start sampling with StartMeasure. The timer
 * never raises OnBandwidthSpeedChanged; callers raise it through CallOnBandwidthSpeedChanged.
 */
using System;
using System.Net.NetworkInformation;
using System.Timers;
using Ozeki.Gui;

namespace Ozeki
{
    public class OzNetworkSpeed
    {
        /// <summary>
        /// Null until the first successful reading; each reading replaces the whole object instead
        /// of changing its fields.
        /// </summary>
        public OzNetworkSpeedInfo CurrentSpeed { get; private set; }
        private double _bytesSent = 0;
        private double _bytesReceived = 0;
        private System.Timers.Timer timer;
        private OzManagedNetworkInterface _connectedInterface;

        /// <summary>
        /// Creates an OzNetworkSpeed object.
        /// </summary>
        /// <param name="interval">Interval in ms, for scheduling, by default 1000.</param>
        public OzNetworkSpeed(int interval = 1000)
        {
            timer = new System.Timers.Timer();
            // Results are kilobytes per interval, so they equal KB/s only with the default 1000
            // ms.
            timer.Interval = interval;
            timer.Elapsed += timer_Tick;
        }

        /// <summary>
        /// Changes the tracked network interface and resets the byte counters.
        /// </summary>
        /// <param name="netif">Network interface to track.</param>
        public void UpdateNetworkInterface(OzManagedNetworkInterface netif)
        {
            // Passing the same interface again keeps the current baseline. Passing null stops
            // readings, because CalculateDownloadSpeed returns early on null.
            if (netif != _connectedInterface)
            {
                _connectedInterface = netif;
                _bytesSent = 0;
                _bytesReceived = 0;

                // This reading runs against a zero baseline, so the first CurrentSpeed after a
                // switch holds the interface's total counters divided by 1024. It also sets the
                // baseline for the next tick.
                CalculateDownloadSpeed(_connectedInterface);
            }
        }

        void InitializeTimer()
        {
            timer.Start();
        }

        public void StartMeasure()
        {
            timer.Start();
        }

        public void StopMeasure()
        {
            timer.Stop();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            CalculateDownloadSpeed(_connectedInterface);
        }

        private void CalculateDownloadSpeed(OzManagedNetworkInterface connectedInterface)
        {
            if (connectedInterface == null)
            {
                return;
            }

            try
            {
                IPv4InterfaceStatistics statistics = null;
                try
                {
                    statistics = connectedInterface.GetIPv4Statistics();
                }
                catch
                {
                    // Interface may have been removed/disabled - skip this reading
                    return;
                }

                if (statistics == null)
                    return;

                // Example: a previous BytesSent of 2,048,000 and a current one of 2,099,200 give
                // 51,200 / 1024 = 50. The int cast truncates, so a difference of 1,500 bytes
                // reports 1.
                int upspeed = (int)((statistics.BytesSent - _bytesSent) / 1024);
                int downspeed = (int)((statistics.BytesReceived - _bytesReceived) / 1024);

                _bytesReceived = statistics.BytesReceived;
                _bytesSent = statistics.BytesSent;

                long bytesreceived = statistics.BytesReceived;
                long bytessent = statistics.BytesSent;

                int up = upspeed;
                int down = downspeed;

                this.CurrentSpeed =
                    new OzNetworkSpeedInfo
                    {
                        DownloadSpeed = down,
                        UploadSpeed = up,
                        BytesReceived = bytesreceived,
                        BytesSent = bytessent
                    };
            }
            catch
            {

            }
        }

        /// <summary>
        /// Raised only from CallOnBandwidthSpeedChanged, never from the timer.
        /// </summary>
        public event EventHandler<OzEventArgs<OzNetworkSpeedInfo>> OnBandwidthSpeedChanged;

        public void CallOnBandwidthSpeedChanged()
        {
            // Passes whatever CurrentSpeed holds at that moment, which is null if no reading has
            // succeeded yet.
            OnBandwidthSpeedChanged?.Raise(this, new OzEventArgs<OzNetworkSpeedInfo>(CurrentSpeed));
        }
    }

    /// <summary>
    /// Setters are internal, so only this assembly fills it, and a new instance starts with all
    /// four values at zero.
    /// </summary>
    public class OzNetworkSpeedInfo
    {
        public int DownloadSpeed { get; internal set; }
        public int UploadSpeed { get; internal set; }
        public long BytesReceived { get; internal set; }
        public long BytesSent { get; internal set; }

        public OzNetworkSpeedInfo()
        {
            this.DownloadSpeed = 0;
            this.UploadSpeed = 0;
            this.BytesReceived = 0;
            this.BytesSent = 0;
        }
    }
}
