/*
 * Holds the ComboBox module's ProgId and class id as const strings, which callers compile in as
 * literal values.
 */
using System.Runtime.InteropServices;

namespace ZenbeFen.SDKModuleComboBox
{
	/// <summary>
	/// Constants class 
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class Const
	{
		public const string c_strProgId = "FFCOMMSDKModule.ComboBox";
		public const string c_strClassId = "C44555F9-A382-4980-BE39-02C3DB983756";
	}
}
