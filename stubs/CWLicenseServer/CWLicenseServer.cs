// Stand-in for the maker's licence server (a COM server that checks licence files). It always
// refuses: no client is ever attached and no action is ever allowed. Nothing changes that.
namespace CWLicenseServer
{
	public interface clsServer
	{
		string Version { get; }
		bool AttachClient(ref int threadId, ref string deviceDescription, ref object exeDir, ref object counterString, ref object lookMain);
		void DetachClient();
		bool IsActionAllowed(ref string moduleId, ref string functionName);
	}

	public class clsServerClass : clsServer
	{
		public string Version
		{
			get { return "0.0"; }
		}

		public bool AttachClient(ref int threadId, ref string deviceDescription, ref object exeDir, ref object counterString, ref object lookMain)
		{
			return false;
		}

		public void DetachClient()
		{
		}

		public bool IsActionAllowed(ref string moduleId, ref string functionName)
		{
			return false;
		}
	}
}

namespace LicenseProviderInterop
{
	public enum enumModuleOperations
	{
	}
}
