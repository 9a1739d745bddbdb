using Jigfdt.Fdt100;
using CWBaseDefinitions;
using System.Windows.Forms;

namespace CyleNor
{
	/// <summary>
	/// Classe base che implementa il comportamento del canale comunicazioni con il device.
	/// Si occupa di gestire il layer di comunicazione con il device.
	/// </summary>
	public abstract class CWBaseCommunicationBypass: ITransactionCallback
	{
		/// <summary>
		/// Set once by the constructor and never changed afterwards, so every callback on this
		/// bypass refers to the same base module.
		/// </summary>
		private CWBaseComm _CommModule; //modulo base cui appartiene questa comminterface

		public abstract void OnTransactionResponse(BaseTransactionInfo TInfo);

		public abstract void OnTransactionBlockStateChange(TransactionBlock TBlock, CWBaseDefinitions.TBLOCK_STATE blockState);

		/// <summary>
		/// modulo base cui appartiene questa comminterface
		/// </summary>
		public CWBaseComm CommModule{
			get{ return _CommModule; }
		}
 
		/// <summary>
		/// The base module is stored as given; a null argument is not rejected here.
		/// </summary>
		public CWBaseCommunicationBypass(CWBaseComm baseComm)
		{
			_CommModule = baseComm;
		}
	}
}
