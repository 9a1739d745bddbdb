/*
 * Describes an asynchronous abort job that passes 0, the fixed description "OnAbort" and the
 * executor delegate to clsAsyncJob. It keeps the device tag, which GetDeviceTag returns.
 */
using ZenbeFen.JobManager;

namespace MineLinDTM.clsJob
{
	internal class CJobOnAbortFF : clsAsyncJob
	{
		private const string _cstrDescription = "OnAbort";

		private string _DeviceTag;
		
		internal CJobOnAbortFF(string DeviceTag, delAsyncJobExecute delExecutor) 
		:	base(0, _cstrDescription, delExecutor)
		{
			this._DeviceTag = DeviceTag;
		}
		
		internal string GetDeviceTag()
		{
			return _DeviceTag;
		}
	}
}
