/*
 * Measures how much wall-clock time has passed since the object was created, and formats it as
 * text on each ToString call.
 */
using System;

namespace CWBaseDefinitions
{
    public class TimeMeasure
    {
        #region Data Members

        private DateTime m_CreationTime;

        #endregion

        #region Constructor

        public TimeMeasure()
        {
            m_CreationTime = DateTime.Now;
		}

        #endregion

        #region ToString

        public override String ToString()
        {
            TimeSpan diff;

            diff = DateTime.Now.Subtract(m_CreationTime);

            // Whole days are dropped and parts are not zero-padded, so 1 day, 2 h and 5 min reads
            // "2:5:0:0".
            return diff.Hours.ToString() + ":"
                + diff.Minutes.ToString() + ":"
                + diff.Seconds.ToString() + ":"
                + diff.Milliseconds.ToString();
        }

        #endregion
	}
}
