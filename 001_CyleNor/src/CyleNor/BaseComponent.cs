/*
 * Base class for components that receive CWBaseDTM, CWBaseComm, CWBaseBusinessObject and CWTracer
 * instances through InitializeComponent after the parameterless constructor, not at construction.
 * Subclasses react through the OnInitialized and OnRelease hooks. Any exception a hook throws is
 * caught and traced rather than passed to the caller. ReleaseComponent runs OnRelease before
 * clearing references, so the hook can still use the modules.
 */
using System;
using ZenbeFen.JobManager;
using Microsoft.Win32;
using LicenseProviderInterop;
using CWLicenseServer;

namespace CyleNor
{
  public abstract class BaseComponent : IComponent
  { //> IComponent

      private CWBaseDTM _DTMModule;
      private CWBaseComm _CommModule;
      private CWBaseBusinessObject _BOModule;
      private CWTracer _Tracer;

      protected CWBaseDTM DTMModule { get { return _DTMModule; } }
      protected CWBaseComm CommModule { get { return _CommModule; } }
      protected CWBaseBusinessObject BOModule { get { return _BOModule; } }
      protected CWTracer Tracer { get { return _Tracer; } }

      public BaseComponent()
      {

      }

      public void InitializeComponent(CWBaseDTM DTMModule, CWBaseComm CommModule, CWBaseBusinessObject BOModule, CWTracer Tracer)
      {
          _DTMModule = DTMModule;
          _CommModule = CommModule;
          _BOModule = BOModule;
          _Tracer = Tracer;
          try
          {
              this.OnInitialized();
          }
          catch (Exception ex)
          {
              Tracer.Exception(TRACE_MODULE.GENERICBASE, ex);
          }
      }

      public void ReleaseComponent()
      {
          try
          {
              this.OnRelease();
          }
          catch (Exception ex)
          {
              Tracer.Exception(TRACE_MODULE.GENERICBASE, ex);
          }
          // The tracer reference is kept; only these three module references are cleared.
          _DTMModule = null;
          _CommModule = null;
          _BOModule = null;
      }

      protected virtual void OnInitialized()
      {

      }

      protected virtual void OnRelease()
      {

      }

  };//BaseComponent

}//namespace CyleNor
