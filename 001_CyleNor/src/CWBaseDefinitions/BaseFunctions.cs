using System;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;

namespace CWBaseDefinitions
{
	/// <summary>
	/// Helpers shared by the DTM base: FDT byte arrays, category ids, XML escaping and namespaces.
	/// </summary>
	public static class BaseFunctions
	{
		#region private data

		/// <summary>
		/// Names of the FDT component categories, indexed by BUSCATEGORIES, as RegisterAll writes them.
		/// </summary>
		private static readonly string[] _astrCategoryDescriptions = 
		{
			"FDT DTM",
			"FDT DTM Device",
			"FDT DTM Module",
			"FDT DTM Channel",
			"FDT DTM Communication",
			"FDT DTM Presentation ActiveXControl",
			"FDT DTM Included Presentation",
			"FDT FIELDBUS Profibus DPV0",
			"FDT FIELDBUS Hart",
			"FDT FIELDBUS Profibus DPV1"
		};

		#endregion

		#region byte arrays

		/// <summary>
		/// Writes the bytes as FDT bin.hex text: two upper-case hex digits a byte, no separators
		/// (0x03, 0xB1 gives "03B1"). Null gives "".
		/// </summary>
		public static string ConvertByteArrayToString(byte[] ByteArray)
		{
			StringBuilder sb = new StringBuilder();

			if (null != ByteArray)
			{
				foreach (byte b in ByteArray)
				{
					sb.Append(b.ToString("X2"));
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reads FDT bin.hex text into bytes. Case and white space do not matter; "" gives an empty
		/// array. An odd digit count or a non-hex digit throws a FormatException.
		/// </summary>
		public static byte[] ConvertStringToByteArray(string strHex)
		{
			StringBuilder sb = new StringBuilder();

			if (null != strHex)
			{
				foreach (char c in strHex)
				{
					if (!char.IsWhiteSpace(c))
					{
						sb.Append(c);
					}
				}
			}
			if (sb.Length % 2 != 0)
			{
				throw new FormatException("bin.hex text needs two digits a byte: " + strHex);
			}

			byte[] ByteArray = new byte[sb.Length / 2];
			for (int i = 0; i < ByteArray.Length; i++)
			{
				ByteArray[i] = Convert.ToByte(sb.ToString(2 * i, 2), 16);
			}
			return ByteArray;
		}

		/// <summary>
		/// Reverses the bytes in place and returns the same array.
		/// </summary>
		public static byte[] ReverseByteArray(byte[] ByteArray)
		{
			Array.Reverse(ByteArray);
			return ByteArray;
		}

		#endregion

		#region FDT categories

		/// <summary>
		/// The FDT component category id of a category, upper case without braces, as registered by
		/// CWBaseDTM.RegisterAll (FDT_HART gives "036D1498-387B-11D4-86E1-00E0987270B9").
		/// </summary>
		public static string GetCategoryGUID(BUSCATEGORIES Category)
		{
			return "036D149" + ((int)Category).ToString() + "-387B-11D4-86E1-00E0987270B9";
		}

		/// <summary>
		/// The registered name of a category, e.g. "FDT FIELDBUS Hart".
		/// </summary>
		public static string GetCategoryDescription(BUSCATEGORIES Category)
		{
			return _astrCategoryDescriptions[(int)Category];
		}

		#endregion

		#region XML

		/// <summary>
		/// Escapes &amp; &lt; &gt; &quot; and &apos; so the text can stand in an attribute value or
		/// element content. Null stays null.
		/// </summary>
		public static string XmlEscapeString(string strText)
		{
			return System.Security.SecurityElement.Escape(strText);
		}

		/// <summary>
		/// Registers the prefix "x" for the default namespace in scope at the root ("" when it has
		/// none, so x: then matches elements without a namespace), and every prefix declared on the
		/// root as declared. A root that declares "x" itself keeps its own mapping.
		/// </summary>
		public static void InitializeXMLNSManager(ref XmlNamespaceManager NsManager, XmlNode Root)
		{
			NsManager.AddNamespace("x", Root.GetNamespaceOfPrefix(""));

			foreach (XmlAttribute attr in Root.Attributes)
			{
				if ("xmlns" == attr.Prefix)
				{
					NsManager.AddNamespace(attr.LocalName, attr.Value);
				}
			}
		}

		#endregion

		#region Win32

		[DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
		private static extern IntPtr User32FindWindow(string strClassName, string strWindowName);

		/// <summary>
		/// user32 FindWindow: the handle of a top-level window, IntPtr.Zero when none matches or
		/// when there is no user32 (Mono on Linux).
		/// </summary>
		public static IntPtr FindWindow(string strClassName, string strWindowName)
		{
			try
			{
				return User32FindWindow(strClassName, strWindowName);
			}
			catch (Exception)
			{
				return IntPtr.Zero;
			}
		}

		#endregion
	}
}
