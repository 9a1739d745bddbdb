/*
 * Registers the assembly for COM when an installer runs it and unregisters it on uninstall, each
 * after the base installer step. If a registration call returns false, InstallException is thrown
 * and that step fails.
 */
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Configuration.Install;


namespace IPC
{
    /// <summary>
    /// Summary description for InstallHelper.
    /// </summary>
    [RunInstaller(true)]
    [ComVisible(false)]
    public class InstallHelper : System.Configuration.Install.Installer
    {
        public InstallHelper()
        {

        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            RegistrationServices regSrv = new RegistrationServices();
            // SetCodeBase records the assembly's file location in the registration, so COM can
            // load it from where it is installed.
            if (!regSrv.RegisterAssembly(this.GetType().Assembly,
                AssemblyRegistrationFlags.SetCodeBase))
                throw new InstallException("Failed To Register for COM");
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            RegistrationServices regSrv = new RegistrationServices();
            if (!regSrv.UnregisterAssembly(this.GetType().Assembly))
                throw new InstallException("Failed To Unregister for COM");
        }


    }
}
