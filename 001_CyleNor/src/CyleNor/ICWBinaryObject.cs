using System.Runtime.InteropServices;

using CyleNor;

namespace CyleNor
{
    /// <summary>
    /// Defines how a binary data of a data object can be accessed
    /// </summary>
    [ComVisible(false)]
	public interface ICWBinaryObject 
	{
        /// <summary>
        /// Writes a byte array to the underlying system. The value not set to available.
        /// </summary>
        /// <param name="ByteArray">Binary data</param>
        void WriteBinaryData(byte[] ByteArray);

        /// <summary>
        /// Writes a byte array to the underlying system. Additionally set the value available.
        /// </summary>
        /// <param name="ByteArray">Binary data</param>
        /// <param name="bSetAvailable">Set the value available (true) or not (false)</param>
		void WriteBinaryData(byte[] ByteArray, bool bSetAvailable);

        /// <summary>
        /// Reads a byte array from the underlying system.
        /// </summary>
        /// <returns>Binary data</returns>
        byte[] ReadBinaryData();

        /// <summary>
        /// Indicates if it's a numerical type (read-only)
        /// </summary>
        bool IsNumeric
        {
            // Read-only; implementations decide which data types count as numeric.
            get;
	    }
    }
}
