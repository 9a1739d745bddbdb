/*
 * Adds a StartModule overload that takes a System.Type in place of a ProgID string.
 */
namespace CyleNor
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ICompModuleProvider2 : ICompModuleProvider
    {
        bool StartModule(string strModuleName, System.Type moduletype, string strInitString, long lFlags);
    }
}
