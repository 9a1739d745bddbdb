/*
 * Callback for transactions: a BaseTransactionInfo for a response, and a TransactionBlock with its
 * TBLOCK_STATE when the block's state changes.
 */
using System.Runtime.InteropServices;

using System.Xml.Serialization;

using CyleNor;
using CWBaseDefinitions;

namespace CyleNor
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ITransactionCallback
    {
        void OnTransactionResponse(BaseTransactionInfo TInfo);
        void OnTransactionBlockStateChange(TransactionBlock TBlock, TBLOCK_STATE blockState);
    }
}
