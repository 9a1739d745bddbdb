using System.Security.Permissions;
using Jigfdt.Fdt100;
using CWBaseDefinitions;

namespace CyleNor
{
	/// <summary>
	/// Classe base che implementa il comportamento del canale comunicazioni con il gateway.
	/// Si occupa di gestire il layer di comunicazione con il gateway.
	/// </summary>
	public abstract class CWBaseGatewayComm : CWBaseCommFDTCommEvents
	{
		/// <summary>
		/// The async flag is passed on unchanged to the base class; all behaviour comes from the
		/// base class.
		/// </summary>
		public CWBaseGatewayComm(bool bAsyncMode) : base(bAsyncMode)
		{
		}
	}
}
