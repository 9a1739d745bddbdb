/*
 * Abstract DTM base whose set-communication handler stores nothing: it returns true when given a
 * null communication and false for any other, which is the default result.
 */
using Jigfdt.Fdt100;

namespace CyleNor
{
	/// <summary>
	/// Summary description for CWCommDTM.
	/// </summary>
	public abstract class CWCommDTM : CWBaseDTM
	{
		public CWCommDTM() : base()
		{
		}

		#region Base Implementation of IFdtCommunicationEvents

        protected override bool HandleIDtm_SetCommunication(IFdtCommunication communication)
        {
            bool bResult = false;

            if (communication == null) bResult = true;

            return bResult;
        }
		#endregion
	}
}
