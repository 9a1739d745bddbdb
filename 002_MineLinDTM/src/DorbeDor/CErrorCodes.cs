/*
 * Defines numbered error codes for port handling, protocol generator and filter setup, sending,
 * filter timeout or bad data, job cancellation and FDT state. Each member has an explicit value,
 * so its number stays fixed if members are reordered.
 */
using System.Runtime.InteropServices;
namespace DorbeDor
{
    [ComVisible(false)]
	public class CErrorCodes
	{
		#region definition of error messages
		public enum enumErrorCodes
		{
			Ok									= 0,
			COMPortOpenningFailed				= 1,
			COMPortClosingFailed				= 2,
			InvalidController					= 3,
			InvalidProtocolGenerator			= 4,
			UnknownProtocolGeneratorType		= 5,
			InvalidProtocolFilter				= 6,
			SendFrameBuildingFailed				= 7,
			SendingFrameFailed					= 8, 
			ProtocolFilterTimeout				= 9,
			ProtocolFilterInvalidData			= 10,
			JobCancelled						= 12,
			SetFDTStateFailed					= 13
		}
		#endregion
	}
}
