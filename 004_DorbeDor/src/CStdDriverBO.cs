/*
 * Defines the business object that holds the driver's parameter data. After the base entries,
 * InitializeDataSet adds a persistent generic variable with id 1 for the communication log, and
 * CStdDriverComm.AddLog finds it by name and writes to it.
 */
using CyleNor;


namespace DorbeDor
{
    public class CStdDriverBO : CWCustomBusinessObject
    {
        public const string _cstrVarCommunicationLog = "CommunicationLog";

        public enum enumStdComDTMVariable
        {
            CommunicationLog = 1,       // 通信ログ / Communication log
            /// <summary>
            /// HighLimit implicitly takes the value 2, and InitializeDataSet does not add it.
            /// </summary>
            HighLimit
        }

        /// <summary>
        /// constructor
        /// </summary>
        public CStdDriverBO()
        {
            SetDataSet(null, new CWBaseDataSet());          // Parameter data set
        }


        public override void InitializeDataSet(string DtmDeviceName)
        {
            base.InitializeDataSet(DtmDeviceName);

            //通信ログ
            AddObject((int)enumStdComDTMVariable.CommunicationLog, new CWGenericDataType(_cstrVarCommunicationLog, "", "",
                CWBaseDefinitions.PERSISTENT.VALUE)
                , null);    // changed flag
        }
    }
}
