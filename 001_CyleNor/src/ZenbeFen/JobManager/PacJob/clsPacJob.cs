/*
 * Two internal jobs, each with type ID 0 and a fixed description, that only carry an invoke ID
 * string for their executor delegate to read; clsAsyncJob supplies everything else.
 */
using ZenbeFen.JobManager;
using ZenbeFen.JobManager.PacJob;

namespace ZenbeFen.JobManager.PacJob
{
  /// <summary>
  /// The invoke ID is stored exactly as passed, null included, and is never changed after
  /// construction.
  /// </summary>
  class clsPacJobCloseActiveXControlRequest
  : clsAsyncJob
  {
    private const string _cstrJobDesc = "PacJobCloseActiveXControlRequest";
    private string _strInvokeId;

    internal
    clsPacJobCloseActiveXControlRequest(string InvokeId, delAsyncJobExecute delExecutor)
      : base(0, _cstrJobDesc, delExecutor)
    {
      _strInvokeId = InvokeId;
    }//clsPacJobCloseActiveXControlRequest



    internal
    string InvokeId
    {
      get
      {
        return _strInvokeId;
      }
    }//InvokeId


  }//clsPacJobCloseActiveXControlRequest



  /// <summary>
  /// Built the same way as the close request job; only the description differs.
  /// </summary>
  class clsPacJobOnPrepareToRelease
  : clsAsyncJob
  {

    private const string _cstrJobDesc = "PacJobOnPrepareToRelease";
    private string _strInvokeId;

    internal
    string InvokeId
    {
      get
      {
        return _strInvokeId;
      }
    }//InvokeId

    internal
    clsPacJobOnPrepareToRelease(string InvokeId, delAsyncJobExecute delExecutor)
      : base(0, _cstrJobDesc, delExecutor)
    {
      _strInvokeId = InvokeId;
    }//clsPacJobOnPrepareToRelease


  }//clsPacJobOnPrepareToRelease

}//namespace ZenbeFen.JobManager.PacJob
