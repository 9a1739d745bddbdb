/*
 * Job classes for the FDT side of the async job manager, each derived from clsAsyncJob through
 * clsFDTJob. clsFDTJob tags a job with an enumJob value and prefixes its description with that
 * value's name. Concrete jobs fix a numeric job type ID and a job kind, keep the payload passed to
 * their constructor in read-only members, and leave execution to the delegate handed in. Response
 * jobs share clsFDTJobTwoStringParameter for their invoke ID and response strings, and add both to
 * the finished debug trace.
 */
using ZenbeFen.JobManager;
using ZenbeFen.JobManager.FDTJob;
using File = System.IO;

namespace ZenbeFen.JobManager.FDTJob
{
  public
  abstract
  class clsFDTJob
  : clsAsyncJob
  {

    /// <summary>
    /// Values are numbered from 1 in declaration order, so FDTJobOnFunctionChanged is 2; no member
    /// is 0, so default(enumJob) names none of them.
    /// </summary>
    internal
    enum enumJob
    {
      FDTJobGetInformation = 1,
      FDTJobOnFunctionChanged,
      FDTJobOnPreparedToRelease,
      FDTJobOnPreparedToReleaseCommunication,
      FDTJobPrepareToDelete,
      FDTJobPrepareToRelease,
      FDTJobPrepareToReleaseCommunication,
      FDTJobReleaseCommunication,
      FDTJobUnlockDataset,
      FDTJobTriggerShutDown,
      FDTJobSaveRequest,
      FDTJobConfig,
      FDTJobGetActiveXGuid,
      FDTJobGetActiveXProgId,
      FDTJobGetDocumentation,
      FDTJobGetFunctions,
      FDTJobGetParameters,
      FDTJobInitNew,
      FDTJobOnAbort,
      FDTJobOnApplicationClosed,
      FDTJobOnChildParameterChanged,
      FDTJobChannelScanRequest,
      FDTJobChannelValidateAddChild,
      FDTJobChannelAddChild,
      FDTJobChannelValidateRemoveChild,
      FDTJobChannelRemoveChild,
      FDTJobChannelOnAbort,
      FDTJobSetCommunication,
      FDTJobSetLanguage,
      FDTJobPrivateDialogEnabled,
      FDTJobOnOnlineStateChange,
      FDTJobConnectRequest,
      FDTJobChannelConnectRequest,
      FDTJobDisconnectRequest,
      FDTJobChannelDisconnectRequest,
      FDTJobTransactionRequest,
      FDTJobChannelOnTransactionResponse,
      FDTJobInvokeFunctionRequest,
      FDTJobOnConnectResponse,
      FDTJobOnDisconnectResponse,
      FDTJobOnLockDataset,
      FDTJobOnParameterChanged,
      FDTJobOnTransactionResponse,
      FDTJobOnUnlockDataset,
      FDTJobSetParameters,
      FDTJobChannelTransactionRequest,
      FDTJobChannelGetParameters,
      FDTJobChannelSetParameters,
      FDTJobEnvironment,
      FDTJobOnDownloadFinished,
      FDTJobOnUploadFinished,
      FDTJobOnInvokedFunctionFinished,
      FDTJobChannelOnConnectResponse,
      FDTJobChannelOnDisconnectResponse,
      FDTJobOnProgress
    };
    /// <summary>
    /// Set once in either constructor and read back through JobIdentifier.
    /// </summary>
    private enumJob m_eJob;


    /// <summary>
    /// The base receives the enum name, a colon, then the caller's text as its description; for
    /// example FDTJobOnConnectResponse with an empty description gives "FDTJobOnConnectResponse:".
    /// </summary>
    internal
    clsFDTJob(clsAsyncJob.enumPriority ePriority, int iJobTypeID, string strJobTypeDescription, delAsyncJobExecute delExecutor, enumJob eJob)
      : base(ePriority, iJobTypeID, eJob.ToString() + ":" + strJobTypeDescription, delExecutor)
    {
      m_eJob = eJob;
    }//clsFDTJob




    /// <summary>
    /// Same as the other constructor, but calls the base overload that takes no priority, leaving
    /// priority to clsAsyncJob.
    /// </summary>
    internal
    clsFDTJob(int iJobTypeID, string strJobTypeDescription, delAsyncJobExecute delExecutor, enumJob eJob)
      : base(iJobTypeID, eJob.ToString() + ":" + strJobTypeDescription, delExecutor)
    {
      m_eJob = eJob;
    }//clsFDTJob




    /// <summary>
    /// Tells apart job kinds that share a job type ID, such as the connect and disconnect responses
    /// on ID 4.
    /// </summary>
    internal enumJob JobIdentifier
    {
      get
      {
        return m_eJob;
      }
    }//JobIdentifier




  }//clsFDTJob


  /// <summary>
  /// Carries the invoke ID and response of a connect response; job type ID 4 is shared with
  /// clsFDTJobOnDisconnectResponse.
  /// </summary>
  internal
  class clsFDTJobOnConnectResponse
  : clsFDTJobTwoStringParameter
  {
    internal
    clsFDTJobOnConnectResponse(string strJobTypeDescription, delAsyncJobExecute delExecutor, string strInvokeId, string strResponse)
      : base(4, strJobTypeDescription, delExecutor, clsFDTJob.enumJob.FDTJobOnConnectResponse, strInvokeId, strResponse)
    {
    }//clsFDTJobOnConnectResponse



    /// <summary>
    /// Uses an empty description, so the full description is just the enum name and a colon.
    /// </summary>
    internal
    clsFDTJobOnConnectResponse(delAsyncJobExecute delExecutor, string strInvokeId, string strResponse)
      : this("", delExecutor, strInvokeId, strResponse)
    {
    }//clsFDTJobOnConnectResponse




    internal
    string InvokeId
    {
      get
      {
        return m_strParameterOne;
      }
    }//InvokeId





    internal
    string Response
    {
      get
      {
        return m_strParameterTwo;
      }
    }//Response



    /// <summary>
    /// Appended to the finished trace; invoke ID "7" and response "ok" give " InvokeId: 7 Response:
    /// ok", and a null string concatenates as empty.
    /// </summary>
    protected
    override
    string GetAdditionalFinishedDebugTrace()
    {
      return " InvokeId: " + InvokeId + " Response: " + Response;
    }//GetAdditionalFinishedDebugTrace



  }//clsFDTJobOnConnectResponse




  /// <summary>
  /// Same structure as the connect response job, but for disconnect responses, on the same job type
  /// ID 4.
  /// </summary>
  internal
  class clsFDTJobOnDisconnectResponse
  : clsFDTJobTwoStringParameter
  {
    internal
    clsFDTJobOnDisconnectResponse(string strJobTypeDescription, delAsyncJobExecute delExecutor, string strInvokeId, string strResponse)
      : base(4, strJobTypeDescription, delExecutor, clsFDTJob.enumJob.FDTJobOnDisconnectResponse, strInvokeId, strResponse)
    {
    }//clsFDTJobOnDisconnectResponse



    internal
    clsFDTJobOnDisconnectResponse(delAsyncJobExecute delExecutor, string strInvokeId, string strResponse)
      : this("", delExecutor, strInvokeId, strResponse)
    {
    }//clsFDTJobOnDisconnectResponse




    internal
    string InvokeId
    {
      get
      {
        return m_strParameterOne;
      }
    }//InvokeId



    internal
    string Response
    {
      get
      {
        return m_strParameterTwo;
      }
    }//Response



    protected
    override
    string GetAdditionalFinishedDebugTrace()
    {
      return " InvokeId: " + InvokeId + " Response: " + Response;
    }//GetAdditionalFinishedDebugTrace



  }//clsFDTJobOnDisconnectResponse




  /// <summary>
  /// Takes no payload; besides the delegate it carries only its job kind and type ID 5.
  /// </summary>
  internal
  class clsFDTJobOnPreparedToReleaseCommunication
  : clsFDTJob
  {

    internal
    clsFDTJobOnPreparedToReleaseCommunication(string strJobTypeDescription, delAsyncJobExecute delExecutor)
      : base(5, strJobTypeDescription, delExecutor, clsFDTJob.enumJob.FDTJobOnPreparedToReleaseCommunication)
    {
    }//clsFDTJobOnPreparedToReleaseCommunication


    internal
    clsFDTJobOnPreparedToReleaseCommunication(delAsyncJobExecute delExecutor)
      : this("", delExecutor)
    {
    }//clsFDTJobOnPreparedToReleaseCommunication


  }//clsFDTJobOnPreparedToReleaseCommunication




  /// <summary>
  /// Progress notice with type ID 0 and a fixed description, so every instance is described as
  /// "FDTJobOnProgress:OnProgressJob"; unlike the other jobs here it has no constructor that takes
  /// a caller description.
  /// </summary>
  internal
  class clsFDTJobOnProgress
  : clsFDTJob
  {
    private const string _cstrDescription = "OnProgressJob";
    private string _strLabel;
    /// <summary>
    /// Stored as given with no range check, so any short value is kept.
    /// </summary>
    private short _iPercent;
    private bool _bShow;

    internal
    clsFDTJobOnProgress(delAsyncJobExecute delExecutor, string strLabel, short iPercent, bool bShow)
      : base(0, _cstrDescription, delExecutor, enumJob.FDTJobOnProgress)
    {
      _strLabel = strLabel;
      _iPercent = iPercent;
      _bShow = bShow;
    }//clsFDTJobOnProgress


    internal
    string Label
    {
      get
      {
        return _strLabel;
      }
    }//Label

    internal
    short Percent
    {
      get
      {
        return _iPercent;
      }
    }//Percent

    internal
    bool Show
    {
      get
      {
        return _bShow;
      }
    }//Show

  }//clsFDTJobOnProgress




  /// <summary>
  /// Job type ID 5 is shared with clsFDTJobOnPreparedToReleaseCommunication, so only
  /// JobIdentifier separates the two.
  /// </summary>
  public
  class clsFDTJobPrepareToReleaseCommunication
  : clsFDTJob
  {

    internal
    clsFDTJobPrepareToReleaseCommunication(string strJobTypeDescription, delAsyncJobExecute delExecutor)
      : base(5, strJobTypeDescription, delExecutor, clsFDTJob.enumJob.FDTJobPrepareToReleaseCommunication)
    {
    }//clsFDTJobPrepareToReleaseCommunication

    internal
    clsFDTJobPrepareToReleaseCommunication(delAsyncJobExecute delExecutor)
      : this("", delExecutor)
    {
    }//clsFDTJobPrepareToReleaseCommunication


  }//clsFDTJobPrepareToReleaseCommunication




  /// <summary>
  /// Has no access modifier, so it is internal; subclasses expose the two protected fields through
  /// their own named properties.
  /// </summary>
  abstract
  class clsFDTJobTwoStringParameter
  : clsFDTJob
  {
    protected string m_strParameterOne;
    protected string m_strParameterTwo;

    internal
    clsFDTJobTwoStringParameter(int iJobTypeID, string strJobTypeDescription, delAsyncJobExecute delExecutor, enumJob eJob, string strParameterOne, string strParameterTwo)
      : base(iJobTypeID, strJobTypeDescription, delExecutor, eJob)
    {
      m_strParameterOne = strParameterOne;
      m_strParameterTwo = strParameterTwo;
    }//clsFDTJobTwoStringParameter


  }//clsFDTJobTwoStringParameter




}//namespace ZenbeFen.JobManager.FDTJob
