/*
 * Turns an integer status, where 0 means success and -1 through -47 are specific failures, into
 * two forms: a numeric triple of class, code and additional code, and an English message. The two
 * static methods switch over the same status values but do not call each other and share no state,
 * so they can be used independently and in any order. Any value outside 0 to -47 falls to a
 * default branch, which gives the triple (8, 0, 0) and a generic unknown-error text. The numeric
 * mapping is many-to-one, since most failures collapse to class 8 with code 0, so only the message
 * still identifies the exact status.
 */
using System;
using System.Linq;

namespace MineLinDTM
{
    /// <summary>
    /// Stateless holder for two static lookup tables keyed on the same status values; it has no
    /// fields, so nothing needs to be set up before either method is called.
    /// </summary>
    class CFFErrorCodeMapping
    {
        /// <summary>
        /// Value type carrying one mapped result; being a struct, each call hands back its own
        /// copy, and all three fields start at 0 when created with new.
        /// </summary>
        internal struct MappedCommDTM
        {
            /// <summary>
            /// Broad category; it is 0 only for the success input, and every failure gets a nonzero
            /// class between 1 and 8.
            /// </summary>
            internal int errorClass;
            /// <summary>
            /// Detail within the class; it is 0 for every input mapped to class 8, so within that
            /// class only additionalCode can tell inputs apart.
            /// </summary>
            internal int errorCode;
            /// <summary>
            /// Extra refinement that is nonzero only for -8 (value 1) and for -37 through -41
            /// (values 1 to 5); every other input leaves it at 0.
            /// </summary>
            internal int additionalCode;
        };

        /// <summary>
        /// Picks exactly one branch of a single switch; each case sets class and code and then
        /// breaks. For example, -7 gives (5, 2, 0) and -38 gives (8, 0, 2). The result is not
        /// one-to-one: -27 and -47 both give (5, 4, 0), and -8 and -37 both give (8, 0, 1).
        /// </summary>
        public static MappedCommDTM ToErrorClassAndCode(int niError_t)
        {
            // The new expression zeroes every field, so any branch that does not set
            // additionalCode returns 0 for it.
            MappedCommDTM result = new MappedCommDTM();
            result.additionalCode = 0; //Success und alles bis auf die auf Explizit gemappten;

            int cfg = niError_t;
            switch (cfg)
            {
                // Success is the only input that yields all-zero fields, so errorClass == 0 alone
                // marks success.
                case 0:
                    result.errorClass = 0;
                    result.errorCode = 0;
                    break;
                // Like many failures below, this status lands in class 8 with code 0 and no
                // additional code, which is the same triple the default branch produces, so the
                // triple cannot tell it apart from an unknown status.
                case -1:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -2:
                    result.errorClass = 1;
                    result.errorCode = 0;
                    break;
                case -3:
                    result.errorClass = 3;
                    result.errorCode = 3;
                    break;
                case -4:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -5:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -6:
                    result.errorClass = 4;
                    result.errorCode = 1;
                    break;
                // Class 5 is shared by -7, -27, -28 and -47, with codes 2, 4, 1 and 4, so -27 and
                // -47 collide.
                case -7:
                    result.errorClass = 5;
                    result.errorCode = 2;
                    break;
                // First case to refine class 8 with a nonzero additionalCode; it uses 1, the same
                // value as -37, so the two give identical results.
                case -8:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    result.additionalCode = 1;
                    break;
                // Class 6 is shared by -9, -11, -12, -34 and -35, which differ only in errorCode:
                // 0, 2, 1, 3 and 6.
                case -9:
                    result.errorClass = 6;
                    result.errorCode = 0;
                    break;
                case -10:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -11:
                    result.errorClass = 6;
                    result.errorCode = 2;
                    break;
                case -12:
                    result.errorClass = 6;
                    result.errorCode = 1;
                    break;
                case -13:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -14:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -15:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -16:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -17:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -18:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -19:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -20:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -21:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -22:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -23:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -24:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -25:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -26:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -27:
                    result.errorClass = 5;
                    result.errorCode = 4;
                    break;
                case -28:
                    result.errorClass = 5;
                    result.errorCode = 1;
                    break;
                case -29:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -30:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -31:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -32:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -33:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -34:
                    result.errorClass = 6;
                    result.errorCode = 3;
                    break;
                case -35:
                    result.errorClass = 6;
                    result.errorCode = 6;
                    break;
                case -36:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                // From -37 to -41 the additionalCode counts up by one per status, equal to -36
                // minus the status; for example, -39 gives -36 + 39 = 3.
                case -37:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    result.additionalCode = 1;
                    break;
                case -38:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    result.additionalCode = 2;
                    break;
                case -39:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    result.additionalCode = 3;
                    break;
                case -40:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    result.additionalCode = 4;
                    break;
                case -41:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    result.additionalCode = 5;
                    break;
                case -42:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -43:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -44:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                // This is the only status mapped to class 2.
                case -45:
                    result.errorClass = 2;
                    result.errorCode = 1;
                    break;
                case -46:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
                case -47:
                    result.errorClass = 5;
                    result.errorCode = 4;
                    break;
                // Positive values and anything below -47 end up here with (8, 0, 0), exactly like
                // the explicit class 8 cases that set no additionalCode.
                default:
                    result.errorClass = 8;
                    result.errorCode = 0;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Produces the display text for the same status range with a parallel switch; because it
        /// is separate from ToErrorClassAndCode, a new status has to be added to both switches for
        /// the text and the triple to stay aligned. For example, -45 gives "Server Connection lost"
        /// here and (2, 1, 0) in the numeric mapping.
        /// </summary>
        public static string nifStatusToString(int niError_t)
        {
            // Left unassigned at declaration; every branch, the default included, assigns it,
            // which lets the compiler accept the return below.
            string result;

            int cfg = niError_t;
            switch (cfg)
            {
                // Only 0 returns "Success"; a positive value gets the default unknown-error text
                // instead.
                case 0:
                    result = "Success";
                    break;
                case -1:
                    result = "Invalid Descriptor";
                    break;
                case -2:
                    result = "Block Not Found";
                    break;
                case -3:
                    result = "Multiple Errors occured";
                    break;
                case -4:
                    result = "Function Timed Out";
                    break;
                case -5:
                    result = "Bad Argument";
                    break;
                case -6:
                    result = "Resources";
                    break;
                case -7:
                    result = "There are not enough buffers allocated";
                    break;
                // This status is also one of the few that carry a nonzero additionalCode in the
                // numeric mapping.
                case -8:
                    result = "Some Configuration information, such as registry information or network configuration information is incorrect";
                    break;
                case -9:
                    result = "Symbol file not found";
                    break;
                case -10:
                    result = "Concurrency Full";
                    break;
                case -11:
                    result = "Comm Error";
                    break;
                case -12:
                    result = "Obsolete Description";
                    break;
                case -13:
                    result = "Server not responding. Possible Causes:  FBus Server Software has not been Started";
                    break;
                case -14:
                    result = "Obsolete Device";
                    break;
                case -15:
                    result = "VCR Full";
                    break;
                case -16:
                    result = "Linkage Full";
                    break;
                case -17:
                    result = "Trend Full";
                    break;
                case -18:
                    result = "Device not cleared";
                    break;
                case -19:
                    result = "PUB VCR not configured";
                    break;
                case -20:
                    result = "LAS schedule full";
                    break;
                case -21:
                    result = "FB schedule full";
                    break;
                case -22:
                    result = "Device is not master";
                    break;
                case -23:
                    result = "Sched not in Device";
                    break;
                case -24:
                    result = "DD Lookup Failed";
                    break;
                case -25:
                    result = "DD Load Failed";
                    break;
                case -26:
                    result = "DD Type Unsupported";
                    break;
                case -27:
                    result = "Ordinal Number Out of Range";
                    break;
                case -28:
                    result = "SM Not Operational";
                    break;
                case -29:
                    result = "SM Not Initialized";
                    break;
                case -30:
                    result = "Object Undefined";
                    break;
                case -31:
                    result = "Device Out of Memory";
                    break;
                case -32:
                    result = "Object State Conflict";
                    break;
                case -33:
                    result = "Illegal Parameter";
                    break;
                case -34:
                    result = "Object Access Denied";
                    break;
                case -35:
                    result = "Object Access Unsupported";
                    break;
                case -36:
                    result = "Acc Elem Unsupported";
                    break;
                case -37:
                    result = "Parameter Check error";
                    break;
                case -38:
                    result = "Exceeded Limit";
                    break;
                case -39:
                    result = "Wrong Mode for Request";
                    break;
                case -40:
                    result = "Write is Prohibited";
                    break;
                case -41:
                    result = "Data Never Writable";
                    break;
                case -42:
                    result = "Block instantiate failure";
                    break;
                case -43:
                    result = "Block Delete Failure";
                    break;
                case -44:
                    result = "Alarm Acknowledged";
                    break;
                case -45:
                    result = "Server Connection lost";
                    break;
                case -46:
                    result = "Other Error";
                    break;
                case -47:
                    result = "Bad Device Data Error";
                    break;
                // Catches every value outside 0 to -47, so the method returns a non-null string
                // for any int input and never throws.
                default:
                    result = "Some unknown Error has occurred during a call to the Fieldbus API";
                    break;
            }

            return result;
        }
    }
}
