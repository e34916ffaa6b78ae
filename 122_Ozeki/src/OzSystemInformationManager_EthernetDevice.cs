/*
 * Holds one interface's display data and its traffic chart. The constructor records the current
 * byte counters as a baseline and reads the fixed details: name, description, speed, and the first
 * IPv4 address with its DNS servers, gateway and subnet. Each Update, called once per timer tick,
 * works out the kilobytes sent and received since the previous call. It then stores the new
 * counters as the baseline and appends an upload/download pair to a chart series capped by
 * ChartMaxCount.
 */
using Ozeki.Charts;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace Ozeki
{
	public class OzSystemInformationManager_EthernetDevice
	{
		private OzManagedNetworkInterface Interface;

		/// <summary>
		/// The last byte counters read. Update subtracts them to get traffic per interval. They
		/// start at 0 if the statistics cannot be read.
		/// </summary>
		private long lngBytesSendArray;
		private long lngBtyesReceivedArray;

		public string IpAddress { get; private set; }
		public string DnsAddress { get; private set; }
		public string Gateway { get; private set; }
		public string Subnet { get; private set; }
		public string Maxspeed { get; private set; }
		public string InterFacaNameLabel { get; private set; }
		public string InterfaceDescriptionLabel { get; private set; }
		public string UpSpeed { get; private set; }
		public string DownSpeed { get; private set; }

		public bool IsInterNetwork { get; private set; }

		public List<OzChartDataSet> ChartDataSet { get; private set; }

		public OzSystemInformationManager_EthernetDevice(OzManagedNetworkInterface interf)
		{
			this.Interface = interf;

			System.Net.NetworkInformation.IPv4InterfaceStatistics nic = null;

			try
			{
				nic = this.Interface.GetIPv4Statistics();
				lngBtyesReceivedArray = nic.BytesReceived;
				lngBytesSendArray = nic.BytesSent;
			}
			catch
			{
				nic = null;
				lngBtyesReceivedArray = 0;
				lngBytesSendArray = 0;
			}

			InterFacaNameLabel = Interface.Name;
			InterfaceDescriptionLabel = Interface.Description;
			// Divides Speed by 1,000,000 for display; a value of 1,000,000,000 shows as "1000
			// Mbps".
			Maxspeed = (this.Interface.Speed / 1000000).ToString() + " Mbps";

			var IPAddresses = this.Interface.IPAddresses.Select().Query();
			// Only the first IPv4 address is used. If there is none, IsInterNetwork stays false
			// and the address strings stay null. DNS servers are joined with <BR> for HTML
			// display.
			foreach (var IPAddress in IPAddresses)
			{
				if (IPAddress.AddressFamily == AddressFamily.InterNetwork)
				{
					IsInterNetwork = true;
					string Origin = IPAddress.AddressSource.ToString();
					this.IpAddress = IPAddress.IPAddress + " (" + Origin + ")";
					this.DnsAddress = string.Join("<BR>", IPAddress.DNSAddresses.ToArray());
					this.Gateway = IPAddress.DefaultGateway;
					this.Subnet = IPAddress.SubnetMask;
					break;
				}
			}


			ChartDataSet = new List<OzChartDataSet>();
		}

		public void Update()
		{
			// Keeps two Update calls on the same device from interleaving their reads and baseline
			// writes.
			lock (this)
			{
				long lngBtyesReceivedExact;
				long lngBytesSendExact;

				try
				{
					var nic = Interface.GetIPv4Statistics();
					lngBtyesReceivedExact = nic.BytesReceived;
					lngBytesSendExact = nic.BytesSent;
				}
				catch
				{
					// A failed read counts as zero, and that zero also becomes the new baseline
					// for the next interval.
					lngBtyesReceivedExact = 0;
					lngBytesSendExact = 0;
				}

				// Byte deltas divided by 1024 give KB per tick. For example, a sent counter moving
				// from 5,000,000 to 5,102,400 gives 100.
				long lngUpload = (lngBytesSendExact - lngBytesSendArray) / (1024);
				long lngDownload = (lngBtyesReceivedExact - lngBtyesReceivedArray) / (1024);

				this.lngBytesSendArray = lngBytesSendExact;
				this.lngBtyesReceivedArray = lngBtyesReceivedExact;

				UpSpeed = lngUpload.ToString();
				DownSpeed = lngDownload.ToString();

				// Each chart entry holds two values, upload first and download second.
				var data = new OzChartDataSet(string.Empty, new List<double>() { lngUpload, lngDownload });

				AddToDataSet(ChartDataSet, data);
			}
		}

		private void AddToDataSet(List<OzChartDataSet> dataset, OzChartDataSet data)
		{
			if (data == null) return;

			if (dataset.Count > OzSystemInformationManager.ChartMaxCount)
				dataset.RemoveAt(0);
			dataset.Add(data);
		}
	}
}
