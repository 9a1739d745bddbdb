/*
 * Registers this assembly for COM when an installer runs it and removes that registration on
 * uninstall. Each override runs the base Installer step first, then calls RegistrationServices,
 * and turns a false result into an InstallException.
 */
using System.Configuration.Install;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PrisaLio
{
	/// <summary>
	/// CInstallHelper manages the registration and unregistration of the COM component
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	[System.ComponentModel.RunInstallerAttribute(true)]
	public class CInstallHelper : Installer
	{
		public CInstallHelper()
		{
		}

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            RegistrationServices      regsrv; 

			regsrv = new RegistrationServices();

			// SetCodeBase writes the assembly's file location into the registration, so COM
			// clients can load it from where it is installed.
			if (!regsrv.RegisterAssembly( GetType().Assembly, 
										   AssemblyRegistrationFlags.SetCodeBase)) 
			{ 
				throw new InstallException("Failed To Register for COM"); 
			} 
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);

            RegistrationServices      regsrv; 

			regsrv = new RegistrationServices();

			// A false result becomes an InstallException, so the uninstall reports an error.
			if(! regsrv.UnregisterAssembly( GetType().Assembly)) 
			{ 
				throw new InstallException("Failed To Unregister for COM"); 
			} 
        }
	}
}
