/*
 * Internal numbering of Modbus request kinds, not protocol function codes: READ_HOLDING_REGISTER
 * is 2 here, while Modbus uses 3.
 */
namespace CyleNor
{
    /// <summary>
    /// The MODBUS_COMMAND must be set in CWTransactionInformation
    /// </summary>
    public enum MODBUS_COMMAND
    {
        /// <summary>
        /// A field that is never assigned defaults to this zero value.
        /// </summary>
        UNDEFINED = 0,
        READ_INPUT_REGISTER = 1,
        READ_HOLDING_REGISTER = 2,
        WRITE_SINGLE_REGISTER = 3,
        WRITE_MULTIPLE_REGISTER = 4,
        READ_EXCEPTION_STATUS = 5,
        DIAGNOSTIC = 6,
        READ_DEVICE_IDENTIFICATION = 7,
        ENCAPSULATED_INTERFACE_TRANSPORT = 8,
        USER_DEFINED = 9
    }
}
