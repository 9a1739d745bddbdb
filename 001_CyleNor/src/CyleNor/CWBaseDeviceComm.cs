/*
 * Abstract device-channel base whose constructor only forwards bAsyncMode to its base.
 */
using System.Security.Permissions;
using Jigfdt.Fdt100;
using CWBaseDefinitions;

namespace CyleNor
{
	public abstract class CWBaseDeviceComm : CWBaseCommFDTCommEvents
	{
		public CWBaseDeviceComm(bool bAsyncMode) : base(bAsyncMode) 
		{
		}
	}
}
