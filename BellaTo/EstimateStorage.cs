/*
 * Tracks used and total space across fixed disks in whole GiB, plus a clamped used percentage for
 * data binding. The constructor builds the drive list once through GetStorage and then reads the
 * sizes. UpdateStorageInfo rereads the sizes and recomputes the percentage, and the property
 * setters raise PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace BellaTo
{
	internal class EstimateStorage : System.ComponentModel.INotifyPropertyChanged
	{
		#region Public Method

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		public EstimateStorage()
		{
			_dOccupyPercent = 0;
			_lOccupySize = 0;
			_lTotalSize = 0;
			GetStorage();
			GetStorageInfo();
			UpdateStorageInfo();
		}

		public double OccupyPercent
		{
			get
			{
				// Clamps the value to 0..100 and rounds it to a whole number. Math.Round defaults
				// to banker's rounding, so 42.5 becomes 42.
				if (_dOccupyPercent > 100)
				{
					return 100;
				}
				else if (_dOccupyPercent < 0)
				{
					return 0;
				}
				return Math.Round(_dOccupyPercent, 0);
			}
			set
			{
				_dOccupyPercent = value;
				OnPropertyChanged("OccupyPercent");
			}
		}

		public long OccupySize
		{
			get
			{
				return _lOccupySize;
			}
			set
			{
				_lOccupySize = value;
				OnPropertyChanged("OccupySize");
			}
		}

		public long TotalSize
		{
			get
			{
				return _lTotalSize;
			}
			set
			{
				_lTotalSize = value;
				OnPropertyChanged("TotalSize");
			}
		}

		public void UpdateStorageInfo()
		{
			GetStorageInfo();
			// No fixed drive read means no total, and then nothing is occupied.
			OccupyPercent = TotalSize > 0 ? ((double)OccupySize / TotalSize) * 100 : 0;

		}
		#endregion

		#region Private Method
		private void GetStorageInfo()
		{
			try
			{
				long TotalFreeSpace = 0;
				long TotalSizeSpace = 0;
				foreach (DriveInfo driveInfo in this._DriveList)
				{
					if (driveInfo.IsReady && driveInfo.DriveType.Equals(DriveType.Fixed))
					{
						// Each drive is truncated to whole GiB before summing, e.g.
						// 500,107,862,016 bytes counts as 465. Drives that are not ready or not
						// fixed are skipped, and any exception leaves the previous totals
						// unchanged.
						TotalFreeSpace = TotalFreeSpace + (driveInfo.TotalFreeSpace / 1024 / 1024 / 1024);
						TotalSizeSpace = TotalSizeSpace + (driveInfo.TotalSize / 1024 / 1024 / 1024);
					}
				}
				this.TotalSize = TotalSizeSpace;
				this.OccupySize = TotalSizeSpace - TotalFreeSpace;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Adds a DriveInfo for each partition letter on disks that CommTools reports as fixed
		/// media. It only appends to _DriveList and has no try, so a failure here escapes the
		/// constructor.
		/// </summary>
		private void GetStorage()
		{
			CommTools.DiskInfoList diskInfoList = new CommTools.DiskInfoList(false);
			CommTools.PartitionInfoList tmpPartitionInfoList;

			foreach (CommTools.DiskInfo tmpDiskInfo in diskInfoList)
			{
				if (tmpDiskInfo.Type.Equals(CommTools.DiskInfo.MediaType.FixedHardDiskMedia))
				{
					tmpPartitionInfoList = new CommTools.PartitionInfoList(tmpDiskInfo.Index);
					for (int count = 0; count < tmpPartitionInfoList.Count(); count++)
					{
						DriveInfo driveInfo = new DriveInfo(tmpPartitionInfoList[count].PartitionLetter);
						_DriveList.Add(driveInfo);
					}
				}

			}
		}

		#endregion

		#region Global Variables
		private List<DriveInfo> _DriveList = new List<DriveInfo>();
		private double _dOccupyPercent;
		private long _lOccupySize;
		private long _lTotalSize;
		#endregion
	}
}
