// Stand-in for the maker's GUI-connection type library (the GUI container's COM interfaces).
// Only the members the DTM implements or calls are declared.
namespace CWBASEINTERFACESLib
{
	public interface ICWGUIConnector
	{
	}

	public interface ICWGUIConnProvider
	{
		ICWGUIConnector GetGuiConnector();
	}

	public interface ICWGUIInformer
	{
		void SetStatusPart(int part, int iconResId, string text);
		void SetLock(bool locked);
		void SetCustomLock(byte red, byte green, byte blue, string bitmapPath, bool transparent);
		void OnStateChanged(int fdtState);
	}

	public interface ICWGUILicense
	{
		void SetLicenseStatus(bool show, int height, bool useExternBitmap, string imagePath, int textXPos, string text,
			int fgRed, int fgGreen, int fgBlue, int bgRed, int bgGreen, int bgBlue, string fontName, int fontHeight, bool bold, bool italic);
	}
}
