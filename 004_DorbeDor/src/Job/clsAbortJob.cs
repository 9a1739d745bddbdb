/*
 * Carries an abort request's channel and fieldbus frame through the DTM's job manager.
 * CStdDriverComm.StartJob recognizes this type and passes the frame to the channel's AbortHelper.
 */
using ZenbeFen.JobManager;
using CyleNor;


namespace DorbeDor.Job
{
    /// <summary>
    /// Abort job
    /// Event destination: Invoke Manager
    /// 
    /// Event Source: Communication Handler
    /// </summary>
    public class clsAbortJob : clsAsyncJob
    {
        private CWChannel _channel;

        private string _strFieldbusFrame;

        public CWChannel Channel 
        { 
            get {return _channel;} 
        }

        public string FieldbusFrame
        {
            get { return _strFieldbusFrame; }
        }

        public clsAbortJob(CWChannel channel, string fieldbusFrame, delAsyncJobExecute del)
            : base(0, "clsAbortJob", del)
        {
            _channel = channel;
            _strFieldbusFrame = fieldbusFrame;
        }
    }
}
