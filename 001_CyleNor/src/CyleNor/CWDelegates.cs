/*
 * Declares the callback signatures the component uses to report changes and forward requests, plus
 * a three-valued result type. The change callbacks take a bool, an int or a CWBaseDefinitions
 * enum. The three request callbacks take an invoke id and a fieldbus frame string and return a
 * bool.
 */
using CWBaseDefinitions;

namespace CyleNor
{
    public delegate bool AsyncBool();

    public delegate void AsyncVoid();

    public delegate void AvailableChanged(bool Changed);

    /// <summary>
    /// Adds UNKNOWN to FALSE and TRUE; FALSE is 0 and is therefore the default.
    /// </summary>
    public enum BLOCK_RESULT
    {
        FALSE = 0,
        TRUE = 1,
        UNKNOWN = 2
    }

    public delegate void DelegateActiveXChange(bool bOpened, int functionId, string instanceId, int nInstances);

    public delegate bool DelegateAsyncConnectRequest(string invokeId, string fieldbusFrame);

    public delegate void DelegateCommunicationStateChanged(bool bHasCommunication);

    public delegate bool DelegateDisconnectRequest(string invokeId, string fieldbusFrame);

    public delegate void DelegateLanguageChanged(int iLanguageId);

    public delegate void DelegateOnlineStateChanged(bool bIsOnline);

    public delegate void DelegateStateChanged(FDT_STATE oldState, FDT_STATE newState);

    public delegate bool DelegateTransactionRequest(string invokeId, string fieldbusFrame);

    public delegate void HandlingChanged(HANDLING Changed);
}
