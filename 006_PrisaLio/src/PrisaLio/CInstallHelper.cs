using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace PrisaLio
{
    /// <summary>
    /// <para>1.0000-10012014</para>
    /// <para>The installer class of the assembly.</para>
    /// </summary>
    [
    ComVisible(false),
    RunInstaller(true)
    ]
    public class CInstallHelper : System.Configuration.Install.Installer
    {
        /// <summary>
        /// <para>1.0000-10012014</para>
        /// <para>The inherited base constructor.</para>
        /// </summary>
        public CInstallHelper()
        {
        }

        /// <summary>1.0000-10012014
        /// <para>Registering the assembly on install.</para>
        /// </summary>
        /// <param name="stateSaver"></param>
        public override void Install(IDictionary stateSaver)
        {
            // The base install runs first, so its saved state is recorded before COM registration
            // is tried.
            base.Install(stateSaver);
            // SetCodeBase writes the assembly path into the registry, so COM can load it even when
            // it is not in the GAC.
            RegistrationServices rs = new System.Runtime.InteropServices.RegistrationServices();
            // Register assembly
            if (rs.RegisterAssembly(this.GetType().Assembly, AssemblyRegistrationFlags.SetCodeBase) == false)
            {
                // Throwing an InstallException makes the installer roll back the install.
                throw new System.Configuration.Install.InstallException("Failed To Register for COM");
            }
        }

        /// <summary>1.0000-10012014
        /// <para>Unregistering the assembly on uninstall.</para>
        /// </summary>
        /// <param name="savedState"></param>
        public override void Uninstall(IDictionary savedState)
        {
            // The base uninstall runs before unregistering; a failed unregister still throws after
            // it.
            base.Uninstall(savedState);
            RegistrationServices rs = new System.Runtime.InteropServices.RegistrationServices();
            // Unregister assembly
            if (rs.UnregisterAssembly(this.GetType().Assembly) == false)
            {
                throw new System.Configuration.Install.InstallException("Failed To Unregister for COM");
            }
        }
    }
}
