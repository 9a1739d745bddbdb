// Stand-in for the maker's GUI SDK type library (the COM interop of SDKTYPELIBLib): the access types,
// observed attributes and observer states, and the interfaces of the SDK manager that a module calls.
// Only the members the modules use are declared.
namespace SDKTYPELIBLib
{
	/// <summary>Which data set a module reads and writes: the offline (project) or the online (device) one.</summary>
	public enum enumSDKAccessType
	{
		SDKAccessOffline,
		SDKAccessOnline
	}

	/// <summary>The attribute of a variable an observer reports: its value, its handling (bit 0x02: may be written) or its state.</summary>
	public enum enumSDKStdAttributeObserver
	{
		SDKStdAttributeObserverValue,
		SDKStdAttributeObserverHandling,
		SDKStdAttributeObserverStatus
	}

	public enum enumSDKObserverStatusType
	{
		SDKObserverStatusBlank,
		SDKObserverStatusComError,
		SDKObserverStatusComWarning,
		SDKObserverStatusDefault,
		SDKObserverStatusError,
		SDKObserverStatusGreen,
		SDKObserverStatusGrey,
		SDKObserverStatusRed,
		SDKObserverStatusToBeWritten,
		SDKObserverStatusUndef,
		SDKObserverStatusValid1,
		SDKObserverStatusValid2,
		SDKObserverStatusValidDynStart,
		SDKObserverStatusValidOffline,
		SDKObserverStatusYellow,
		SDKObserverStatusMax
	}

	/// <summary>The SDK's handle of a variable or menu of the DTM.</summary>
	public interface ISDKDDObjectID
	{
	}

	/// <summary>What the SDK knows of the DTM it serves.</summary>
	public interface ISDKDDInformation
	{
		/// <summary>The DTM's data folder.</summary>
		string DataPath { get; }

		/// <summary>The DTM's version.</summary>
		string Version { get; }
	}

	public interface ISDKManager
	{
		/// <summary>The handle of the variable or menu of the name, null when the DTM has none.</summary>
		ISDKDDObjectID GetObjectID(enumSDKAccessType access, string name);

		ISDKDDInformation DDInformation { get; }
	}

	/// <summary>The labels of the DTM.</summary>
	public interface ISDKLabelModule
	{
	}

	/// <summary>
	/// Writes a value the way a menu of the DTM does: the menus of its path are started, the variable
	/// is entered, executed with the value and left, and the menus are exited. A call the DTM refuses
	/// fails with a COMException.
	/// </summary>
	public interface ISDKProcessing
	{
		void StartMenu(ISDKDDObjectID menu, object reserved);
		void EnterMenuObject(ISDKDDObjectID menu, ISDKDDObjectID param, object reserved);
		void ExecuteMenuObject(ISDKDDObjectID menu, ISDKDDObjectID param, object value, object reserved);
		void ExitMenuObject(ISDKDDObjectID menu, ISDKDDObjectID param, object reserved);
		void ExitMenu(ISDKDDObjectID menu, object reserved);
	}
}
