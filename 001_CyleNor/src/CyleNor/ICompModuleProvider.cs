/*
 * Contract for a provider that reports function information, starts modules, tells which function
 * ids and controls it handles, gives outer and inner identifiers per function id, and starts or
 * closes ActiveX modules.
 */
using CWBaseDefinitions;

namespace CyleNor
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ICompModuleProvider
    {
        void GetFunctions(ref FunctionInfo FuncInfo);
        bool StartModule(string strModuleName, string strModuleProgID, string strInitString, long lFlags);
        bool IsHandlingFunction(int functionId);
        string GetOuterProgID(int functionId);
        string GetOuterGuid(int functionId);
        string GetInnerProgID(int functionId);
        bool IsHandlingControl(object ctrlInner);
        /// <summary>
        /// CloseActiveXModule takes the same function id and invoke id, so callers need to keep
        /// both.
        /// </summary>
        bool StartActiveXModule(string strModuleProgId, int functionId, string invokeId, object ctrlInner);
        bool CloseActiveXModule(int functionId, string strInvokeId);
    }
}
