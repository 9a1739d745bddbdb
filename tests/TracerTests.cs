/*
 * Starts the DTM while a DebugCfg.xml sits in its data folder, removes that file once the start is
 * done, then checks which trace, error, exception and assertion messages reach the log file by
 * module and level.
 */
using System;
using System.IO;
using CyleNor;
using Frame;
using MineLinDTM;
using Xunit;

/// <summary>The tracer, switched on by DebugCfg.xml in the DTM's data folder (named after its assembly, beside it).</summary>
[Collection("nifb")]
public class TracerTests
{
	[Fact]
	public void TheDebugConfigurationWritesTheTraceFileByModuleAndLevel()
	{
		string strData = typeof(CFFDriverMain).Assembly.Location;
		// Drops the extension, so a location ending in "X.dll" gives the data folder "X" beside
		// it.
		strData = strData.Substring(0, strData.LastIndexOf('.'));
		string strLog = Path.Combine(Path.GetTempPath(), "fftrace" + Guid.NewGuid().ToString("N"));
		// Only a folder the test itself creates is deleted afterwards.
		bool bNewFolder = !Directory.Exists(strData);
		Directory.CreateDirectory(strData);
		Directory.CreateDirectory(strLog);
		File.WriteAllText(Path.Combine(strData, "DebugCfg.xml"), "<gbd:gbDebug xmlns:gbd=\"urn:gbDebug\"><LogFile filename=\"" + strLog
			+ "/trace.log\"/><Modules><Module name=\"GenericBase\" level=\"1\"/><Module name=\"DTM1\" level=\"2\"/></Modules></gbd:gbDebug>");
		CFFDriverMain dtm;
		try
		{
			// The configuration is read during the start, which is why it can be removed straight
			// after and still govern the traces below.
			dtm = (CFFDriverMain)DtmStartTests.Start(new FrameContainer(new StringWriter(), ""));
		}
		finally
		{
			File.Delete(Path.Combine(strData, "DebugCfg.xml"));
			if (bNewFolder)
			{
				Directory.Delete(strData);
			}
		}
		try
		{
			dtm.Tracer.Trace(TRACE_MODULE.DTM1, TRACE_LEVEL.FREQUENTLY, "DTM1 at 2");
			dtm.Tracer.Trace(TRACE_MODULE.DTM1, TRACE_LEVEL.RARELY, "DTM1 at 4");
			dtm.Tracer.Trace(TRACE_MODULE.SDK, TRACE_LEVEL.ALWAYS, "SDK at 1");
			dtm.Tracer.Error(TRACE_MODULE.SDK | TRACE_MODULE.DTM1, TRACE_LEVEL.ALWAYS, "SDK or DTM1 error");
			dtm.Tracer.Exception(TRACE_MODULE.SDK, new InvalidOperationException("at any level"));
			dtm.Tracer.Assert(true, "assertion that holds");
			dtm.Tracer.Assert(false, "assertion that fails");

			// The file name carries the tracer's number, as its lines do.
			string strFile = Assert.Single(Directory.GetFiles(strLog, "trace*.log"));
			// Substring(5) skips "trace", so a file named trace7.log gives the prefix
			// "[MineLinDTM/7]  ".
			string strPrefix = "[MineLinDTM/" + Path.GetFileNameWithoutExtension(strFile).Substring(5) + "]  ";
			string strText;
			// Sharing ReadWrite lets the read open the file while the tracer may still hold it
			// open for writing.
			using (StreamReader reader = new StreamReader(new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				strText = reader.ReadToEnd();
			}
			foreach (string strLine in new[] { "State change: NEWENABLED->RUNNING", "DTM1 at 2", "SDK or DTM1 error",
				"Exception caught in TracerTests::TheDebugConfigurationWritesTheTraceFileByModuleAndLevel: at any level" })
			{
				Assert.Contains(strPrefix + strLine, strText);
			}
			// DTM1 is configured at level 2, so the message at 4 is dropped; SDK has no Module
			// entry, so its plain trace is dropped too, while the combined error and the SDK
			// exception still appear.
			Assert.DoesNotContain("DTM1 at 4", strText);
			Assert.DoesNotContain("SDK at 1", strText);
			Assert.Contains("assertion that fails", strText);
			Assert.DoesNotContain("assertion that holds", strText);
			// Environment traces the system tag for FDT at level 3; FDT is off.
			Assert.DoesNotContain(strPrefix + Program.SystemTag, strText);
		}
		finally
		{
			Directory.Delete(strLog, true);
		}
	}
}
