// Stand-in for the maker's GUI SDK log (CWGenericSDKModule.CWLog): writes to the trace listeners.
using System.Diagnostics;

namespace CWGenericSDKModule
{
	public static class CWLog
	{
		/// <summary>
		/// Whether LogDebugInfo writes; one setting for all modules.
		/// </summary>
		public static bool LogDebugInfoAllowed { get; set; }

		public static void Log(string strText)
		{
			Trace.WriteLine(strText, "CWLog");
		}

		public static void LogDebugInfo(string strText)
		{
			if (LogDebugInfoAllowed)
			{
				Log(strText);
			}
		}
	}
}
