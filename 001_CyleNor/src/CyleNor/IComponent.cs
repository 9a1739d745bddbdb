
/*
 * Components receive the DTM, communication, business-object and tracer modules through
 * InitializeComponent; ReleaseComponent ends their use.
 */
namespace CyleNor
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IComponent
    {
        void InitializeComponent(CWBaseDTM DTMModule, CWBaseComm CommModule,
            CWBaseBusinessObject BOModule, CWTracer Tracer);
        void ReleaseComponent();
    }
}
