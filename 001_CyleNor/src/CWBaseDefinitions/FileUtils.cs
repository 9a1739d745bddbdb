using System;
using System.IO;

namespace CWBaseDefinitions
{
	/// <summary>
	/// File helpers of the DTM base.
	/// </summary>
	public static class FileUtils
	{
		/// <summary>
		/// The whole text of a file, or "" when it is absent or cannot be read.
		/// </summary>
		public static string LoadTextFile(string strPath)
		{
			string strText = "";
			try
			{
				strText = File.ReadAllText(strPath);
			}
			catch (Exception)
			{
				strText = "";
			}
			return strText;
		}
	}
}
