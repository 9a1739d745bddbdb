/*
 * Registers the assembly for COM on install and unregisters it on uninstall, calling the base
 * installer first in both cases. RunInstaller(true) lets installer tools find this class.
 * SetCodeBase writes the assembly's location into the registration, so COM clients can load it
 * from its install folder. If either registration call returns false, the step ends with an
 * InstallException.
 */
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Runtime.InteropServices;

namespace MineLinDTM
{
	[RunInstaller(true), ComVisible(false)]
	public class InstallHelper : System.Configuration.Install.Installer
	{
		public InstallHelper()
		{
		}

		public override void Install(System.Collections.IDictionary stateSaver)
		{
			base.Install (stateSaver);

			System.Runtime.InteropServices.RegistrationServices rs = new System.Runtime.InteropServices.RegistrationServices();

			bool	bResult	= rs.RegisterAssembly(this.GetType().Assembly, System.Runtime.InteropServices.AssemblyRegistrationFlags.SetCodeBase);
			
			if (bResult == false)
			{
				throw new System.Configuration.Install.InstallException("Failed To Register for COM");
			}
		}
		
		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall(savedState);

			System.Runtime.InteropServices.RegistrationServices rs = new System.Runtime.InteropServices.RegistrationServices();

			bool	bResult				= rs.UnregisterAssembly(this.GetType().Assembly);
			
			if (bResult == false)
			{
				throw new System.Configuration.Install.InstallException("Failed To Unregister for COM"); 
			}
		}
	}
}
