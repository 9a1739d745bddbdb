using System;
using System.Runtime.InteropServices;

using CyleNor;

namespace CyleNor
{
    /// <summary>
    /// Defines how the manager handles binary data access
    /// </summary>
    [ComVisible(false)]
	public interface ICWBinaryDataAccessMgr
	{
        /// <summary>
        /// Reads binary data from the underlying system.
        /// </summary>
        /// <param name="pDataObject"><see cref="ICWBinaryObject"/></param>
        /// <returns>Byte array</returns>
		byte[] ReadBinaryData(ICWBinaryObject pDataObject);

        /// <summary>
        /// Writes binary data to the underlying system. The value is not set to available
        /// </summary>
        /// <param name="pDataObject"><see cref="ICWBinaryObject"/></param>
        /// <param name="ByteArray">Binary data</param>
		void WriteBinaryData(ICWBinaryObject pDataObject, byte[] ByteArray);

        /// <summary>
        /// Writes binary data to the underlying system. Additionally sets the value available.
        /// </summary>
        /// <param name="pDataObject"><see cref="ICWBinaryObject"/></param>
        /// <param name="ByteArray">Binary data</param>
        /// <param name="bSetAvailable">Set value available</param>
		void WriteBinaryData(ICWBinaryObject pDataObject, byte[] ByteArray, bool bSetAvailable);

        /// <summary>
        /// Sets and gets if binary data is handled as little endian or not (default is little endian)
        /// </summary>
		bool IsLittleEndian 
		{
			// Binary data is treated as little endian by default.
			set;
			get;
		}
    }
}
