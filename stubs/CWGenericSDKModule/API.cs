// Stand-in for the Windows API call the SDK modules make (user32 GetSystemMetrics): the metrics they ask
// for, as Windows Forms reports them on this system.
using System.Windows.Forms;

namespace CWGenericSDKModule
{
	public static class API
	{
		public enum SystemMetrics
		{
			SM_CXVSCROLL = 2,
			SM_CXEDGE = 45
		}

		public static int GetSystemMetrics(int nIndex)
		{
			switch ((SystemMetrics)nIndex)
			{
				case SystemMetrics.SM_CXVSCROLL:
					return SystemInformation.VerticalScrollBarWidth;
				case SystemMetrics.SM_CXEDGE:
					return SystemInformation.Border3DSize.Width;
			}
			return 0;
		}
	}
}
