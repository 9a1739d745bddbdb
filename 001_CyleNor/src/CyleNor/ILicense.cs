/*
 * Read-only view of license state: flags for the kind of license (test, default, online, demo) and
 * for allowed saving, printing and online use, plus per-module checks.
 */
using System.Windows.Forms;

using LicenseProviderInterop;

namespace CyleNor
{
    public interface ILicense
    {
        bool IsLicensed
        {
            get;
        }

        bool TestLicense
        {
            get;
        }

        bool DefaultLicense
        {
            get;
        }

        bool OnlineLicense
        {
            get;
        }

        bool DemoLicense
        {
            get;
        }

        bool SaveAllowed
        {
            get;
        }

        bool PrintAllowed
        {
            get;
        }

        bool OnlineAllowed
        {
            get;
        }

        bool IsModuleLicensed(string strModuleProgId, string strModuleVersion);

        /// <summary>
        /// Same module check, narrowed by an enumModuleOperations value for the requested
        /// operation.
        /// </summary>
        bool IsModuleLicensed(enumModuleOperations enModuleOperation, string strModuleProgId, string strModuleVersion);
    }
}
