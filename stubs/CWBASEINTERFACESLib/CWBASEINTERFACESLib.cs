// Stand-in for the maker's GUI-connection type library (the GUI container's COM interfaces).
// Only the members the DTM implements or calls are declared.
namespace CWBASEINTERFACESLib
{
	/// <summary>
	/// What a GUI container reaches through the DTM: the start and end of the user interface of a
	/// function, the control given by the ProgId the DTM named for it.
	/// </summary>
	public interface ICWGUIConnector
	{
		bool StartActiveXModule(int functionId, string invokeId, object ctrlInner);
		bool CloseActiveXModule(int functionId, string invokeId);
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
