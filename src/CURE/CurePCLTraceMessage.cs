using System;
using System.IO;

namespace CURE
{
	/// <summary>
	/// The control's debug trace: one time-stamped line per call while a log file is open.
	/// </summary>
	internal static class CurePCLTraceMessage
	{
		private static StreamWriter writer;

		public static bool EnableDebugTraceLog(string fileName)
		{
			DisableDebugTraceLog();
			try
			{
				writer = new StreamWriter(fileName, true);
				writer.AutoFlush = true;
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static void UpdateLog(string tag, string text)
		{
			if (writer != null)
			{
				writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + tag + " " + text);
			}
		}

		public static void DisableDebugTraceLog()
		{
			if (writer != null)
			{
				writer.Dispose();
				writer = null;
			}
		}
	}
}
