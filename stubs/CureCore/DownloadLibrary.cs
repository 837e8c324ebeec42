// Stand-in for the maker's CureCore download library and the datalink adapter and ECUs it drives.
// The adapter's link is a bus file: one ECU a line,
// address,productId,ecmId,partNumber,serialNumber,calibrationVersion,deviceType
// with the address decimal or 0x-hex; blank lines and lines starting with # are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using CURE;

namespace CureCore
{
	public delegate CureMsgReturnType_t MessageHandler(Message message);

	public class DownloadLibrary : IDisposable
	{
		private DownloadAlgo algorithm;

		private string productId = "";

		private int ecuCount;

		private int blockSize = 1024;

		private byte[] fileData;

		public event MessageHandler OnMsgReceived;

		public static void startSystem()
		{
			// The stand-in has nothing to start.
		}

		public DownloadLibrary(DownloadAlgo algorithm)
		{
			this.algorithm = algorithm;
		}

		public void setDownloadAlgorithm(DownloadAlgo algorithm)
		{
			this.algorithm = algorithm;
		}

		public void setProductId(string productId)
		{
			this.productId = productId;
		}

		/// <summary>
		/// Reads the bus file and returns the ECUs whose product id is the one set, or all of them
		/// when none is set, keyed by address.
		/// </summary>
		public Dictionary<uint, ECUInfo> getAvailableECUs(string dllName, int deviceId)
		{
			List<ECUInfo> bus = ReadBus(dllName, CureErrorType_t.DriverError);
			ecuCount = bus.Count;
			Dictionary<uint, ECUInfo> found = new Dictionary<uint, ECUInfo>();
			foreach (ECUInfo ecu in bus)
			{
				if (string.IsNullOrEmpty(productId) || ecu.ProductId == productId)
				{
					found[ecu.address] = ecu;
				}
			}
			return found;
		}

		/// <summary>
		/// How many ECUs the last read of the bus saw, whether their product id matched or not.
		/// </summary>
		public int getECUCount()
		{
			return ecuCount;
		}

		/// <summary>
		/// The one setting is BlockSize, the bytes sent in each transfer block.
		/// </summary>
		public void setPDLConfig(string name, string value)
		{
			int size;
			if (name != "BlockSize" || !int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out size) || size <= 0)
			{
				throw new CureException(CureErrorType_t.InvalidConfigParameter);
			}
			blockSize = size;
		}

		public void loadFile(string path)
		{
			try
			{
				fileData = File.ReadAllBytes(path);
			}
			catch (Exception)
			{
				throw new CureException(CureErrorType_t.CURE_ERR_LAZY_LOADING_LOADS);
			}
		}

		public void unloadFile()
		{
			fileData = null;
		}

		/// <summary>
		/// Sends the loaded file to the ECU at ecuAddress in blocks, raising each message on the
		/// calling thread; each block takes as long as its bytes take on the link.
		/// </summary>
		public void executeDownload(string connection, int channel, uint ecuAddress, uint toolAddress)
		{
			if (!ReadBus(connection, CureErrorType_t.CURE_ERR_INVALID_LOGICAL_LINK_STATE).Exists(ecu => ecu.address == ecuAddress))
			{
				throw new CureException(CureErrorType_t.CURE_ERR_QUEUE_OVERFLOW);
			}
			Raise(new Message(MsgID_t.CURE_TRYING_TO_RESTART_SECONDARY_PROGRAM));
			int blocks = (fileData.Length + blockSize - 1) / blockSize;
			for (int block = 1; block <= blocks; block++)
			{
				int sent = Math.Min(fileData.Length, block * blockSize);
				if (DatalinkService.BaudRate > 0)
				{
					Thread.Sleep(TimeSpan.FromSeconds((sent - (block - 1) * blockSize) * 10.0 / DatalinkService.BaudRate));
				}
				Raise(new Message(MsgID_t.CURE_RESPID_PROGRAM, block, blocks, sent, sent * 100f / fileData.Length));
			}
			Raise(new Message(MsgID_t.CURE_TRYING_TO_RESTART_PRIMARY_PROGRAM));
			Raise(new Message(MsgID_t.CURE_RESPID_DOWNLOAD));
		}

		public void Dispose()
		{
			unloadFile();
		}

		private void Raise(Message message)
		{
			if (OnMsgReceived != null)
			{
				OnMsgReceived(message);
			}
		}

		private static List<ECUInfo> ReadBus(string path, CureErrorType_t error)
		{
			try
			{
				List<ECUInfo> bus = new List<ECUInfo>();
				foreach (string line in File.ReadAllLines(path))
				{
					string[] fields = line.Trim().Split(',');
					if (fields[0].Length == 0 || fields[0].StartsWith("#"))
					{
						continue;
					}
					ECUInfo ecu = new ECUInfo();
					string address = fields[0].Trim();
					ecu.address = address.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToUInt32(address.Substring(2), 16) : uint.Parse(address, CultureInfo.InvariantCulture);
					ecu.ProductId = fields[1].Trim();
					ecu.EcmId = fields[2].Trim();
					ecu.partNumber = fields[3].Trim();
					ecu.serialNumber = fields[4].Trim();
					ecu.ECUcalibrationVersion = fields[5].Trim();
					ecu.deviceType = fields[6].Trim();
					bus.Add(ecu);
				}
				return bus;
			}
			catch (Exception)
			{
				throw new CureException(error);
			}
		}
	}
}
