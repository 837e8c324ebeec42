/*
 * Checks that trace lines are written only between enabling and disabling the log, and that
 * enabling fails when the log's folder does not exist.
 */
using System.IO;
using CURE;
using Xunit;

namespace Security.Tests
{
	public class TraceLogTests : ReflashTestBase
	{
		[Fact]
		public void LogsOnlyWhileEnabled()
		{
			string log = Path.Combine(folder, "trace.log");
			Assert.True(CurePCLTraceMessage.EnableDebugTraceLog(log));
			CurePCLTraceMessage.UpdateLog("SetLanguage", "while enabled");
			CurePCLTraceMessage.DisableDebugTraceLog();
			// The writer is null after disabling, so this line is dropped.
			CurePCLTraceMessage.UpdateLog("SetLanguage", "after disabling");
			string text = File.ReadAllText(log);
			// Each line is the timestamp, tag and text joined by spaces.
			Assert.Contains("SetLanguage while enabled", text);
			Assert.DoesNotContain("after disabling", text);
			// The missing folder makes opening the writer throw, which gives false.
			Assert.False(CurePCLTraceMessage.EnableDebugTraceLog(Path.Combine(folder, "missing", "trace.log")));
		}
	}
}
