using System;
using Jigfdt.Fdt100;

namespace CyleNor
{
	/// <summary>
	/// class PacScanEvents, Sends events to the FDT server.
	/// </summary>
	public class PacScanEvents
	{
		/// <summary>
		/// event interface, reference to the fdt window
		/// </summary>
		private IDtmScanEvents _DtmScanEvents;

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="pContainer">container for event interface</param>
		internal PacScanEvents(IFdtContainer pContainer)
		{
			// A container without the scan interface leaves this null, and OnScanResponse then
			// does nothing.
			_DtmScanEvents = pContainer as IDtmScanEvents;
		}
		/// <summary>
		/// cleans up any references
		/// </summary>
		internal void Release()
		{
			_DtmScanEvents = null;
		}

		/// <summary>
		/// This method sends OnScanResponse event to the fdt window.
		/// </summary>
		/// <param name="strInvokeId">ScanId</param>
		/// <param name="strDocument">document (xml file in string format)</param>
		internal virtual void OnScanResponse(string strInvokeId, string strDocument)
		{
			// A local copy is taken so that a concurrent Release cannot null the field between the
			// check and the call.
			IDtmScanEvents ev = _DtmScanEvents;
			if (ev != null)
			{
				try
				{
					// Host failures are swallowed silently, with no trace.
					ev.OnScanResponse(strInvokeId, strDocument);
				} catch(Exception){}
			}
		}
	}
}
