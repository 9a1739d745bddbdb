/*
 * Abstract base for a network channel that answers FDT channel queries on behalf of a DTM. The
 * constructor binds the channel to a DTM, communication and business-object module and takes its
 * tracer from the DTM; Dispose releases these references again. Each IFdtChannel method first
 * checks that the DTM is in one of seven accepted states. In those states the parameter methods
 * delegate to abstract handlers that derived classes implement, and GetChannelPath composes the
 * path itself; in any other state they return an empty string or false. Load and Save persist the
 * channel tag under a key built from the channel name.
 */
using System;
using System.Collections;
using System.Resources;
using Microsoft.Win32;

using Jigfdt.Fdt100;

using CWBaseDefinitions;

namespace CyleNor
{
  /// <summary>
  /// Class representing an instance of a network channel, including the interface implementation.
  /// Derived networks can interpret this specific class according to their needs.
  /// </summary>
  public abstract class CWBaseChannel : IFdtChannel, IDisposable
  {
    /// <summary>
    /// Suffix joined to the channel name to form the resource key for the tag; for example, channel
    /// "CH1" stores its tag under "CH1_TAG".
    /// </summary>
    private const String _cstrTagID = "TAG";


    private String          m_ChannelName;
    private String          m_ChannelTag;

    private CWBaseDTM       m_DTMModule;
    private CWBaseComm      m_CommModule;
    private CWBaseBusinessObject m_BOModule;
    private CWTracer        m_Tracer;

    private Boolean         _bDisposed = false;


    /// <summary>
    /// Passing true to Obsolete makes any call to this constructor a compile error, so every
    /// channel must be built with a DTM.
    /// </summary>
    [Obsolete("Usage of empty constructor. Use parameterized constructor instead.", true)]
    public CWBaseChannel()        // No default constructor:  Always pass DTM...  ;)
    {
    }


    /// <summary>
    /// DTMModule must be non-null, because the tracer is read from it at once. The tag starts equal
    /// to the channel name until Load replaces it.
    /// </summary>
    public CWBaseChannel(String ChannelName, CWBaseDTM DTMModule, CWBaseComm CommModule, CWBaseBusinessObject BOModule)
    {
      m_ChannelName = ChannelName;
      m_ChannelTag  = ChannelName;
      m_DTMModule   = DTMModule;
      m_CommModule  = CommModule;
      m_BOModule    = BOModule;
      m_Tracer      = DTMModule.Tracer;
    }


    /// <summary>
    /// Runs only if Dispose() was not called, since Dispose() suppresses finalization.
    /// </summary>
    ~CWBaseChannel()
    {
      Dispose (false);
    }


    /// <summary>
    /// Only clears references and ignores the Disposing flag, so the finalizer and Dispose() do the
    /// same work; the _bDisposed guard turns repeated calls into no-ops. Afterwards Tracer and
    /// DTMModule return null, and the IFdtChannel methods dereference both.
    /// </summary>
    protected virtual void Dispose (Boolean Disposing)
    {
      if (!_bDisposed)
      {
        m_DTMModule  = null;
        m_CommModule = null;
        m_BOModule   = null;
        m_Tracer     = null;

        _bDisposed   = true;
      }
    }

    
    public void Dispose()
    {
      Dispose (true);

      // Stops the finalizer from running Dispose a second time on an object already released.
      GC.SuppressFinalize (this);
    }


    #region Public Properties

    public String ChannelName
    {
      get 
      { 
        return m_ChannelName; 
      }
    }


    /// <summary>
    /// Set by derived classes or by Load; Save writes whatever value it holds at that time.
    /// </summary>
    protected String ChannelTag 
    { 
      get 
      { 
        return m_ChannelTag; 
      }

      set 
      { 
        m_ChannelTag = value; 
      }
    }


    /// <summary>
    /// Joins the DTM's system tag and the channel name; for example, system tag "Bus1" and channel
    /// "CH1" give "Bus1/CH1".
    /// </summary>
    public String ChannelPath
    {
      get 
      { 
        return DTMModule.SystemTag + "/" + ChannelName;
      }
    }


    public CWBaseDTM DTMModule 
    { 
      get 
      { 
        return m_DTMModule; 
      } 
    }


    public CWBaseComm CommModule 
    { 
      get 
      { 
        return m_CommModule; 
      } 
    }


    public CWBaseBusinessObject BOModule 
    { 
      get 
      {
        return m_BOModule; 
      } 
    }


    protected CWTracer Tracer
    {
      get 
      {
        return m_Tracer;
      }
    }


    protected Boolean Disposed
    {
      get
      {
        return _bDisposed;
      }
    }

    #endregion

    #region IFdtChannel Members

    /// <summary>
    /// Return the currently used parameter set.
    /// </summary>
    /// <param name="parameterPath">the path identifying the parameters in the device</param>
    /// <param name="protocolId">the ID number of the protocol providing the parameters</param>
    /// <returns>XML string with parameters</returns>
    public virtual string GetChannelParameters(string parameterPath, string protocolId)
    {
      // Returned unchanged when the state check fails.
      String  Data = String.Empty;
      
      if (Tracer.IsEnabled)
      {
        Tracer.TraceIn();
        Tracer.Trace (TRACE_MODULE.FDT, TRACE_LEVEL.FREQUENTLY, "GetChannelParameters [Path:" + parameterPath + "] [ProtocolId: " + protocolId + "]");
      }

      // Seven states are accepted, and any other state skips the handler and leaves Data empty.
      // SetChannelParameters and GetChannelPath check the same list.
      if ((DTMModule.CurrentState == FDT_STATE.RUNNING) ||
          (DTMModule.CurrentState == FDT_STATE.CONFIGURED) ||
          (DTMModule.CurrentState == FDT_STATE.COMMUNICATIONSET) ||
          (DTMModule.CurrentState == FDT_STATE.GOINGONLINE) ||
          (DTMModule.CurrentState == FDT_STATE.ONLINE_VALIDATING) ||
          (DTMModule.CurrentState == FDT_STATE.ONLINE) ||
          (DTMModule.CurrentState == FDT_STATE.GOINGOFFLINE))
      {
        try
        {
          // The handler fills Data by reference, so a value it assigns before throwing has already
          // reached the local and is still returned.
          HandleIFdtChannel_GetChannelParameters(parameterPath, protocolId, ref Data);
        }
        catch (Exception Exception)
        {
          if (Tracer.IsEnabled)
          {
            // The exception is only traced, not rethrown, so the caller gets whatever Data holds.
            Tracer.Exception (TRACE_MODULE.FDT, Exception);
          }
        }
      }
      else
      {
        if (Tracer.IsEnabled)
        {
          Tracer.Error (TRACE_MODULE.CHANNEL, TRACE_LEVEL.ALWAYS, "GetChannelParameters ignored due to wrong FDT state");
        }
      }

      if (Tracer.IsEnabled)
      {
        Tracer.Trace (TRACE_MODULE.CHANNEL, TRACE_LEVEL.AVERAGED, "GetChannelParameters [Return: " + Data + "]");
        Tracer.TraceOut();
      }
      
      return Data;
    }


    /// <summary>
    /// Initiate the setting of the parameter set.
    /// </summary>
    /// <param name="parameterPath">The path identifying the parameters in the device</param>
    /// <param name="protocolId">The ID number of the protocol providing the parameters</param>
    /// <param name="XmlDocument">XML string with parameters</param>
    /// <returns>true - parameters have been accepted; false - error encountered</returns>
    public bool SetChannelParameters(string parameterPath, string protocolId, string XmlDocument)
    {
      // Stays false for a wrong state, an observer user, a handler exception or a rejection by the
      // handler.
      Boolean  Result = false;

      if (Tracer.IsEnabled)
      {
        Tracer.TraceIn();
        Tracer.Params (TRACE_MODULE.FDT, TRACE_LEVEL.FREQUENTLY, "[Path:" + parameterPath + "] [ProtocolId: " + protocolId + "]");
        Tracer.Trace (TRACE_MODULE.CHANNEL, TRACE_LEVEL.FREQUENTLY, "SetChannelParameters [XmlDocument:" + XmlDocument + "]");
      }

      if ((DTMModule.CurrentState == FDT_STATE.RUNNING) ||
          (DTMModule.CurrentState == FDT_STATE.CONFIGURED) ||
          (DTMModule.CurrentState == FDT_STATE.COMMUNICATIONSET) ||
          (DTMModule.CurrentState == FDT_STATE.GOINGONLINE) ||
          (DTMModule.CurrentState == FDT_STATE.ONLINE_VALIDATING) ||
          (DTMModule.CurrentState == FDT_STATE.ONLINE) ||
          (DTMModule.CurrentState == FDT_STATE.GOINGOFFLINE))
      {
        // An observer may not change anything. The change is then rejected and returns
        // false without raising OnErrorMessage.
        if (DTMModule.UserInfo.UserLevel != USERLEVEL.USER_LEVEL_OBSERVER)
        {
          try
          {
            // A handler exception leaves Result false, which then raises the error message below
            // just like an ordinary rejection.
            Result = HandleIFdtChannel_SetChannelParameters(parameterPath, protocolId, XmlDocument);
          }
          catch (Exception Exception)
          {
            if (Tracer.IsEnabled)
            {
              Tracer.Exception (TRACE_MODULE.FDT, Exception);
            }
          }

          if (!Result)
          {
            // Reached only in an accepted state by a non-observer, so a wrong-state rejection
            // returns false with nothing but a trace entry.
            DTMModule.Events.OnErrorMessage ("Set parameters in Channel " + ChannelName + " failed");
          }
        }
        else
        {
          if (Tracer.IsEnabled)
          {
            Tracer.Error (TRACE_MODULE.CHANNEL, TRACE_LEVEL.ALWAYS, "SetChannelParameters rejected due to wrong UserLevel");
          }
        }

      }
      else
      {
        if (Tracer.IsEnabled)
        {
          Tracer.Error (TRACE_MODULE.CHANNEL, TRACE_LEVEL.ALWAYS, "SetChannelParameters rejected due to wrong FDT state");
        }
      }

      if (Tracer.IsEnabled)
      {
        Tracer.Trace (TRACE_MODULE.CHANNEL, TRACE_LEVEL.AVERAGED, "SetChannelParameters [Return: " + Result.ToString() + "]");
        Tracer.TraceOut();
      }

      return Result;
    }


    /// <summary>
    /// Return the channel path.
    /// </summary>
    /// <returns>Channel path</returns>
    public string GetChannelPath()
    {
      String  Data = String.Empty;

      if (Tracer.IsEnabled)
      {
        Tracer.TraceIn();
      }

      if ((DTMModule.CurrentState == FDT_STATE.RUNNING) ||
          (DTMModule.CurrentState == FDT_STATE.CONFIGURED) ||
          (DTMModule.CurrentState == FDT_STATE.COMMUNICATIONSET) ||
          (DTMModule.CurrentState == FDT_STATE.GOINGONLINE) ||
          (DTMModule.CurrentState == FDT_STATE.ONLINE_VALIDATING) ||
          (DTMModule.CurrentState == FDT_STATE.ONLINE) ||
          (DTMModule.CurrentState == FDT_STATE.GOINGOFFLINE))
      {
        // Unlike the parameter methods, this needs no handler and no try block, because
        // ChannelPath composes the string directly.
        Data = ChannelPath;
      }
      else
      {
        if (Tracer.IsEnabled)
        {
          Tracer.Error (TRACE_MODULE.CHANNEL, TRACE_LEVEL.ALWAYS, "GetChannelPath ignored due to wrong FDT state");
        }
      }

      if (Tracer.IsEnabled)
      {
        Tracer.Trace (TRACE_MODULE.CHANNEL, TRACE_LEVEL.AVERAGED, "GetChannelPath [Return: " + Data + "]");
        Tracer.TraceOut();
      }

      return Data;
    }

    #endregion


    internal virtual void Load (Hashtable dict)
    {
      // Reads the key ChannelName + "_TAG" through the DTM's GetEntry, passing String.Empty as the
      // fallback argument.
      this.m_ChannelTag = (String)DTMModule.GetEntry (dict, this.ChannelName + "_" + _cstrTagID, String.Empty);
    }


    /// <summary>
    /// Writes the same key that Load reads, so a saved tag is restored by the next Load.
    /// </summary>
    internal virtual void Save (ResXResourceWriter xmlres)
    {
      xmlres.AddResource (this.ChannelName + "_" + _cstrTagID, this.m_ChannelTag);
    }


    /// <summary>
    /// Derived classes return the parameter XML through strParams; GetChannelParameters calls this
    /// only in an accepted state.
    /// </summary>
    protected abstract void HandleIFdtChannel_GetChannelParameters(String strParameterPath, String strProtocolId, ref String strParams);
    /// <summary>
    /// Returns whether the parameters were accepted. A false result makes SetChannelParameters
    /// raise OnErrorMessage, and it calls this only for non-observer users.
    /// </summary>
    protected abstract Boolean HandleIFdtChannel_SetChannelParameters(String strParameterPath, String strProtocolId, String xmlDocument);
  }
}
