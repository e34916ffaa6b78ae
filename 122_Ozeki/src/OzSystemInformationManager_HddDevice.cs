/*
 * Holds one drive's display data: total, free and used GB, type, format, and pie slices for used
 * and free space. It adds an application slice when the drive holds the program's base directory.
 * The constructor takes the first readings. Update refreshes free and used space, plus the
 * application folder size on that drive, and sets Flag when any shown value changes. A
 * DriveNotFoundException during Update raises OnException, which leads the HDD manager to rebuild
 * its list; other failures only return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ozeki
{
	public class OzSystemInformationManager_HddDevice
	{
		public event EventHandler<EventArgs> OnException;

		private System.IO.DriveInfo _info;
		private int _chartDataCount;

		private double _total;
		private double _free;
		private double _used;

		private PieChartData _application;
		private PieChartData _usedset;
		private PieChartData _freeset;

		private string _rootPath;

		public List<PieChartData> ChartDataSet { get; private set; }

		public string HddData { get; private set; }
		public string NameLabel { get; private set; }
		public string TotalData { get; private set; }
		public string FreeData { get; private set; }
		public string UsedData { get; private set; }
		public string TypeData { get; private set; }
		public string FormatData { get; private set; }
		public string FolderSize { get; private set; }

		/// <summary>
		/// Reset at the start of each Update and set only when a shown value changed during that
		/// call.
		/// </summary>
		public bool Flag { get; set; }
		public bool IsOurPartition { get; private set; }

		private void CallOnException() => OnException.Raise(this, EventArgs.Empty);

		private object _sync = new object();

		public OzSystemInformationManager_HddDevice(System.IO.DriveInfo info, int index)
		{
			ChartDataSet = new List<PieChartData>();

			_info = info;
			IsOurPartition = false;

			_total = Math.Round(OzHDDInformationProvider.Instance.GetGigabytes(info.TotalSize, 3), 2);

			var builder = new StringBuilder();

			builder.Append("Disk ");
			builder.Append(index);
			builder.Append(" (");
			// Removes backslashes from the drive name, so index 0 with "C:\" gives "Disk 0 (C:) ".
			builder.Append(info.Name.Replace("\\", string.Empty));
			builder.Append(") ");

			HddData = builder.ToString();

			// The root of the base directory, such as "C:\", is compared with DriveInfo.Name to
			// spot the drive the program runs from.
			_rootPath = Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory);

			// The constructor gives these slices only colors; their values are first set by
			// Update.
			_usedset = new PieChartData();
			_freeset = new PieChartData();

			_usedset.Color = OzColor.FromArgb(220, 77, 87);
			_freeset.Color = OzColor.FromArgb(22, 160, 133);

			ChartDataSet.Add(_usedset);
			ChartDataSet.Add(_freeset);
			// Set to 2, or to 3 when the application slice exists. Update checks for 3 before
			// measuring the application folder.
			_chartDataCount = 2;

			if (_rootPath == info.Name)
			{
				IsOurPartition = true;
				_chartDataCount++;

				_application = new PieChartData();
				_application.Color = OzColor.FromArgb(65, 131, 215);

				ChartDataSet.Add(_application);
			}

			NameLabel = OzHDDInformationProvider.Instance.Name(index);

			_free = Math.Round(OzHDDInformationProvider.Instance.GetGigabytes(info.TotalFreeSpace, 3), 2);
			// Used space is derived rather than read. For example, total 476.94 and free 120.5
			// give 356.44.
			_used = Math.Round(_total - _free, 2);

			TotalData = _total + " GB";
			UsedData = _used + " GB";
			FreeData = _free + " GB";

			FormatData = info.DriveFormat;
			TypeData = info.DriveType.ToString();
			FolderSize = CalculateFolderSize();
		}

		public bool Update()
		{
			lock (_sync)
			{
				try
				{
					Flag = false;

					_free = Math.Round(OzHDDInformationProvider.Instance.GetGigabytes(_info.TotalFreeSpace, 3), 2);
					_used = Math.Round(_total - _free, 2);

					if ((_usedset != null) && (_usedset.Value != _used))
					{
						_usedset.Value = _used;
						UsedData = _used + " GB";
						Flag = true;
					}

					if ((_freeset != null) && (_freeset.Value != _free))
					{
						_freeset.Value = _free;
						FreeData = _free + " GB";
						Flag = true;
					}

					if (_chartDataCount == 3)
					{
						// Walks the whole application folder tree on every call, so each Update on
						// this drive does a full folder scan.
						var applicationSize = Math.Round(OzHDDInformationProvider.Instance.GetGigabytes(OzHDDInformationProvider.Instance.GetExeParentFolderSize(SearchOption.AllDirectories), 3), 2);

						if ((_application != null) && (_application.Value != applicationSize))
						{
							_application.Value = applicationSize;
							// CalculateFolderSize measures the folder again instead of reusing
							// applicationSize.
							FolderSize = CalculateFolderSize();
							Flag = true;
						}
					}
				}
				catch (DriveNotFoundException)
				{
					CallOnException();
					return false;
				}
				catch (Exception)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Converts the folder size from bytes to MB, switching to GB above 1024 MB. For example,
		/// 1,610,612,736 bytes becomes 1536 MB, shown as "1.5 GB". A size of zero gives an empty
		/// string.
		/// </summary>
		public static string CalculateFolderSize()
		{
			string Folder = string.Empty;

			double Counter = OzHDDInformationProvider.Instance.GetExeParentFolderSize(SearchOption.AllDirectories);
			if (Counter != 0)
			{
				Counter = Math.Round(Counter / 1024 / 1024, 2);
				if (Counter > 1024)
				{
					Folder = Math.Round(Counter / 1024, 2) + " GB";
				}
				else
				{
					Folder = Counter + " MB";
				}
			}
			return Folder;
		}
	}
}
