// Stand-in for the COM persistence interop that the FDT frame uses to persist a DTM
// (IPersistStreamInit, IPersist, IPersistPropertyBag). Only the members the DTM implements or calls.
using System.Runtime.InteropServices;

namespace Jigfdt.COMInterop
{
	public interface UCOMIPersist
	{
	}

	public interface UCOMIPersistStreamInit
	{
		int IsDirty();
		void Load(UCOMIStream pstm);
		void Save(UCOMIStream pstm, bool fClearDirty);
		void GetSizeMax(out long pcbSize);
		void InitNew();
	}

	public interface UCOMIPersistPropertyBag
	{
		void Load(UCOMIPropertyBag pPropBag, UCOMIErrorLog pErrorLog);
		void Save(UCOMIPropertyBag pPropBag, bool fClearDirty, bool fSaveAllProperties);
	}

	public interface UCOMIPropertyBag
	{
		void Read(string pszPropName, out object pVar, UCOMIErrorLog pErrorLog);
		void Write(string pszPropName, ref object pVar);
	}

	public interface UCOMIErrorLog
	{
	}
}
