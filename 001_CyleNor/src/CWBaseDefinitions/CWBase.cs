/*
 * Declares the shared enumerations the component uses for states, error codes, access modes,
 * message-box choices, trace protocol kinds, license and user levels, language identifiers and
 * device classifications. None of the types has behavior; each one fixes names to integer values
 * that other code stores, compares or passes on. Four of them (FEATURE, PERSISTENT, STATUS,
 * TBLOCK_ATTRIBUTES) carry the Flags attribute, so their members combine bitwise. The rest hold
 * one value at a time. Several use a negative member or a missing zero member, which matters
 * because a field of any enum type that is never assigned holds 0.
 */
using System;

namespace CWBaseDefinitions
{
    /// <summary>
    /// Members run from 1 to 12 with UNDEFINED at -1, so no member is 0; a field of this type left
    /// at its default holds 0, which is neither UNDEFINED nor any named application.
    /// </summary>
    public enum APPLIDS
    {
        UNDEFINED = -1,
        ADJUSTSETVALUE = 1,
        ASSETMANAGEMENT = 2,
        AUDITTRAIL = 3,
        MANAGEMENT = 4,
        CONFIGURATION = 5,
        DIAGNOSIS = 6,
        FORCE = 7,
        OBSERVE = 8,
        OFFLINECOMPARE = 9,
        OFFLINEPARAMETERIZE = 10,
        ONLINECOMPARE = 11,
        ONLINEPARAMETERIZE = 12
    }

    /// <summary>
    /// Values are contiguous from 0 to 9, so FDT_DTM is also what an unassigned field of this type
    /// holds.
    /// </summary>
    public enum BUSCATEGORIES
    {
        FDT_DTM = 0,
        FDT_DEVICE = 1,
        FDT_MODULE = 2,
        FDT_CHANNEL = 3,
        FDT_COMMUNICATION = 4,
        FDT_PRESENTATIONCONTROL = 5,
        FDT_PRESENTATION = 6,
        FDT_PROFIBUS_DPV0 = 7,
        FDT_HART = 8,
        FDT_PROFIBUS_DPV1 = 9
    }

    /// <summary>
    /// BOTH is its own value 2 and not a combination; with REQUIRED at 0 and no Flags attribute,
    /// REQUIRED | SUPPORTED would just give 1, which is SUPPORTED.
    /// </summary>
    public enum COMMTYPE
    {
        REQUIRED = 0,
        SUPPORTED = 1,
        BOTH = 2
    }

    public enum COMMUNICATION_ERROR
    {
        /// <summary>
        /// NONE takes -1 so ABORT can be 0. A field of this type that is never assigned therefore
        /// reads as ABORT, not NONE, and code meaning "no error" has to set NONE explicitly.
        /// </summary>
        NONE = -1,
        ABORT = 0,
        BUSY = 1,
        INVALID_COMMREF = 2,
        NO_CONNECTION = 3,
        NO_PARALLEL_SERVICE = 4,
        NO_PENDING_REQUEST = 5,
        UNKNOWN_ERROR = 6,
        TIMEOUT = 7,
        DTM_SPECIFIC = 8
    }

    public enum DATASET
    {
        ONLINE = 0,
        OFFLINE = 1
    }

    /// <summary>
    /// DEFAULT is 0, so it is also the value of an unassigned field of this type.
    /// </summary>
    public enum DATASET_STATE
    {
        DEFAULT = 0,
        VALID_MODIFIED = 1,
        INVALID_MODIFIED = 2,
        ALL_DATA_LOADED = 3
    }

    public enum DATATYPES
    {
        /// <summary>
        /// TYPE_UNDEFINED is -1, so an unassigned field of this type reads as TYPE_BYTE (0), not as
        /// undefined.
        /// </summary>
        TYPE_UNDEFINED = -1,
        TYPE_BYTE = 0,
        TYPE_INT = 1,
        TYPE_FLOAT = 2,
        TYPE_STRING = 3,
        TYPE_USHORT = 4,
        TYPE_SHORT = 5
    }

    /// <summary>
    /// There is no 0 member, so the default value of this type is unnamed. READWRITE equals
    /// READONLY | WRITEONLY numerically even without a Flags attribute. HANDLING uses the same
    /// names for 1 to 3, so a cast between the two types keeps the name.
    /// </summary>
    public enum DTMACCESS
    {
        READONLY = 1,
        WRITEONLY = 2,
        READWRITE = 3
    }

    public enum DTM_TYPE
    {
        DEVICE_DTM = 0,
        GATEWAY_DTM = 1,
        COMMUNICATION_DTM = 2
    }

    public enum EXPORT
    {
        EXPLICIT = 0,
        IMPLICIT = 1,
        NOTHING = 2,
        ALL = 3
    }

    /// <summary>
    /// Values 0 to 11 follow declaration order, and ONLINE_VALIDATING takes 12. Numeric order
    /// therefore places it after DESTROYED and ZOMBIE. For example, a test such as state &gt;=
    /// ONLINE matches 8 to 12, which includes GOINGOFFLINE, DESTROYED, ZOMBIE and
    /// ONLINE_VALIDATING. DelegateStateChanged passes two values of this type, old and new.
    /// </summary>
    public enum FDT_STATE
    {
        NOTLOADED = 0,
        NEWCREATED = 1,
        EXISTINGCREATED = 2,
        NEWENABLED = 3,
        RUNNING = 4,
        CONFIGURED = 5,
        COMMUNICATIONSET = 6,
        GOINGONLINE = 7,
        ONLINE = 8,
        GOINGOFFLINE = 9,
        DESTROYED = 10,
        ZOMBIE = 11,
        ONLINE_VALIDATING = 12
    }

    /// <summary>
    /// Values run without gaps from 1001 to 1037, one per member in declaration order, so the
    /// member count is 37.
    /// </summary>
    public enum FDT_STATUS_ICONS
    {
        IDI_WARTUNGSBEDARF = 1001,
        IDI_AUSFALL = 1002,
        IDI_COMMUNICATION_PROBLEMS = 1003,
        IDI_CONFIGURATION = 1004,
        IDI_CONNECT = 1005,
        IDI_CONNECTED = 1006,
        IDI_DEVICE_SPECIFIC_LOGIN_FUNCTION = 1007,
        IDI_DIRECT_MODE = 1008,
        IDI_DISPLAY_MEASURED_VALUE = 1009,
        IDI_DISPLAY_TREND = 1010,
        IDI_DYNAMIC_VALUE1 = 1011,
        IDI_DYNAMIC_VALUE2 = 1012,
        IDI_DYNAMIC_VALUE3 = 1013,
        IDI_DYNAMIC_VALUE4 = 1014,
        IDI_END_CONNECTION = 1015,
        IDI_EXPORT_DEVICE_DATA = 1016,
        IDI_FUNKTIONSKONTROLLE = 1017,
        IDI_HIDETREE = 1018,
        IDI_IMPORT_DEVICE_DATA = 1019,
        IDI_INSECURE_VALUE = 1020,
        IDI_INVALID_VALUE = 1021,
        IDI_KEINE_MELDUNG = 1022,
        IDI_LOAD_VALUES = 1023,
        IDI_LOAD_DIAGNOSIS = 1024,
        IDI_NO_CONNECTION = 1025,
        IDI_START_CALIBRATION = 1026,
        IDI_START_RESET = 1027,
        IDI_START_SIMULATION = 1028,
        IDI_STORE_VALUES = 1029,
        IDI_VALUE_EQUAL_TO_SOURCE = 1030,
        IDI_VALUE_CHANGED_BY_USER = 1031,
        IDI_VALUE_NOT_EQUAL_TO_SOURCE = 1032,
        IDI_VALUES_FROM_DATABASE = 1033,
        IDI_VALUES_FROM_DEVICE_WITH_PASSWORD = 1034,
        IDI_VALUES_FROM_DEVICE = 1035,
        IDI_VALUES_WITH_PASSWORD = 1036,
        IDI_ADJUST_SET_VALUE = 1037
    }

    /// <summary>
    /// Members are single bits 1, 2 and 4 and can be combined; for example, HASGUI | PRINTABLE is
    /// 3. NOTHING is 0, and HasFlag(NOTHING) is true for any value, so test for "no bit set" by
    /// comparing with zero.
    /// </summary>
    [Flags]
    public enum FEATURE
    {
        NOTHING = 0,
        HASGUI = 1,
        PRINTABLE = 2,
        NOT_RESIZABLE = 4
    }

    public enum GUI_CONTAINER
    {
        CONTAINER1 = 0,
        CONTAINER2 = 1,
        CONTAINER3 = 2,
        CONTAINER7 = 3
    }

    /// <summary>
    /// NOTHING (0) is the default. READONLY, WRITEONLY and READWRITE share their values with
    /// DTMACCESS. HandlingChanged delivers values of this type.
    /// </summary>
    public enum HANDLING
    {
        NOTHING = 0,
        READONLY = 1,
        WRITEONLY = 2,
        READWRITE = 3
    }

    /// <summary>
    /// All members are negative, -1 to -3, and none is 0, so the default value of this type has no
    /// name.
    /// </summary>
    public enum INTERNAL_VARS
    {
        FDT_USER_LEVEL = -1,
        WAITING_TRANSACTIONS = -2,
        LOCK_DATASET = -3
    }

    /// <summary>
    /// Language identifier (same as in Microsoft API LANGID)
    /// </summary>
    public enum LANGUAGE_ID
    {
        /// <summary>
        /// '<b>AFRIKAANS</b>'
        /// </summary>
        AFRIKAANS = 0x0436,

        /// <summary>
        /// '<b>ALBANIAN</b>'
        /// </summary>
        ALBANIAN = 0x041C,

        /// <summary>
        /// '<b>ARABIC_SA</b>'
        /// </summary>
        ARABIC_SA = 0x0401,

        /// <summary>
        /// '<b>ARMENIAN</b>'
        /// </summary>
        ARMENIAN = 0x042B,

        /// <summary>
        /// '<b>AZERI</b>'
        /// </summary>
        AZERI = 0x042C,

        /// <summary>
        /// '<b>BASQUE</b>'
        /// </summary>
        BASQUE = 0x042D,

        /// <summary>
        /// '<b>BELARUSIAN</b>'
        /// </summary>
        BELARUSIAN = 0x0423,

        /// <summary>
        /// '<b>BULGARIAN</b>'
        /// </summary>
        BULGARIAN = 0x0402,

        /// <summary>
        /// '<b>CATALAN</b>'
        /// </summary>
        CATALAN = 0x0403,

        /// <summary>
        /// '<b>CHINESE_CN</b>'
        /// </summary>
        CHINESE_CN = 0x0804,

        /// <summary>
        /// '<b>CHINESE_TW</b>'
        /// </summary>
        CHINESE_TW = 0x0404,

        /// <summary>
        /// '<b>CROATIAN</b>'
        /// </summary>
        CROATIAN = 0x041A,

        /// <summary>
        /// '<b>CZECH</b>'
        /// </summary>
        CZECH = 0x0405,

        /// <summary>
        /// '<b>DANISH</b>'
        /// </summary>
        DANISH = 0x0406,

        /// <summary>
        /// '<b>DUTCH_NL</b>'
        /// </summary>
        DUTCH_NL = 0x0413,

        /// <summary>
        /// '<b>ENGLISH_US</b>'
        /// </summary>
        ENGLISH_US = 0x0409,

        /// <summary>
        /// '<b>ESTONIAN</b>'
        /// </summary>
        ESTONIAN = 0x0425,

        /// <summary>
        /// '<b>FARSI</b>'
        /// </summary>
        FARSI = 0x0429,

        /// <summary>
        /// '<b>FINNISH</b>'
        /// </summary>
        FINNISH = 0x040B,

        /// <summary>
        /// '<b>FAROESE</b>'
        /// </summary>
        FAROESE = 0x0438,

        /// <summary>
        /// '<b>FRENCH_FR</b>'
        /// </summary>
        FRENCH_FR = 0x040C,

        /// <summary>
        /// '<b>GAELIC_GD</b>'
        /// </summary>
        GAELIC_GD = 0x043C,

        /// <summary>
        /// '<b>GERMAN_GER</b>'
        /// </summary>
        GERMAN_GER = 0x0407,

        /// <summary>
        /// '<b>GREEK</b>'
        /// </summary>
        GREEK = 0x0408,

        /// <summary>
        /// '<b>HEBREW</b>'
        /// </summary>
        HEBREW = 0x040d,

        /// <summary>
        /// '<b>HINDI</b>'
        /// </summary>
        HINDI = 0x0439,

        /// <summary>
        /// '<b>HUNGARIAN</b>'
        /// </summary>
        HUNGARIAN = 0x040E,

        /// <summary>
        /// '<b>ICELANDIC</b>'
        /// </summary>
        ICELANDIC = 0x040F,

        /// <summary>
        /// '<b>INDONESIAN</b>'
        /// </summary>
        INDONESIAN = 0x0421,

        /// <summary>
        /// '<b>ITALIEN_IT</b>'
        /// </summary>
        ITALIEN_IT = 0x0410,

        /// <summary>
        /// '<b>JAPANESE</b>'
        /// </summary>
        JAPANESE = 0x0411,

        /// <summary>
        /// '<b>KOREAN</b>'
        /// </summary>
        KOREAN = 0x0412,

        /// <summary>
        /// '<b>LATVIAN</b>'
        /// </summary>
        LATVIAN = 0x0426,

        /// <summary>
        /// '<b>LITHUANIAN</b>'
        /// </summary>
        LITHUANIAN = 0x0427,

        /// <summary>
        /// '<b>FYRO_MACEDONIA</b>'
        /// </summary>
        FYRO_MACEDONIA = 0x042F,

        /// <summary>
        /// '<b>MALAY_MY</b>'
        /// </summary>
        MALAY_MY = 0x043E,

        /// <summary>
        /// '<b>MALTESE</b>'
        /// </summary>
        MALTESE = 0x043A,

        /// <summary>
        /// '<b>MARATHI</b>'
        /// </summary>
        MARATHI = 0x044E,

        /// <summary>
        /// '<b>NORWEGIAN_NO</b>'
        /// </summary>
        NORWEGIAN_NO = 0x0414,

        /// <summary>
        /// '<b>POLISH</b>'
        /// </summary>
        POLISH = 0x0415,

        /// <summary>
        /// '<b>PORTUGESE_PT</b>'
        /// </summary>
        PORTUGESE_PT = 0x0816,

        /// <summary>
        /// '<b>RAETO_RM</b>'
        /// </summary>
        RAETO_RM = 0x0417,

        /// <summary>
        /// '<b>ROMANIAN</b>'
        /// </summary>
        ROMANIAN = 0x0418,

        /// <summary>
        /// '<b>RUSSIAN</b>'
        /// </summary>
        RUSSIAN = 0x0419,

        /// <summary>
        /// '<b>SANKRIT</b>'
        /// </summary>
        SANKRIT = 0x044F,

        /// <summary>
        /// '<b>SETSUANA</b>'
        /// </summary>
        SETSUANA = 0x0432,

        /// <summary>
        /// '<b>SLOVENIAN</b>'
        /// </summary>
        SLOVENIAN = 0x0424,

        /// <summary>
        /// '<b>SLOVAK</b>'
        /// </summary>
        SLOVAK = 0x041B,

        /// <summary>
        /// '<b>SORBIAN</b>'
        /// </summary>
        SORBIAN = 0x042E,

        /// <summary>
        /// '<b>SPANISH_ES</b>'
        /// </summary>
        SPANISH_ES = 0x040A,

        /// <summary>
        /// '<b>SWAHILI</b>'
        /// </summary>
        SWAHILI = 0x0441,

        /// <summary>
        /// '<b>SWEDISH_SE</b>'
        /// </summary>
        SWEDISH_SE = 0x041D,

        /// <summary>
        /// '<b>TAMIL</b>'
        /// </summary>
        TAMIL = 0x0449,

        /// <summary>
        /// '<b>TATAR</b>'
        /// </summary>
        TATAR = 0x0444,

        /// <summary>
        /// '<b>THAI</b>'
        /// </summary>
        THAI = 0x041E,

        /// <summary>
        /// '<b>TURKISH</b>'
        /// </summary>
        TURKISH = 0x041F,

        /// <summary>
        /// '<b>TSONGA</b>'
        /// </summary>
        TSONGA = 0x0431,

        /// <summary>
        /// '<b>UKRAINIAN</b>'
        /// </summary>
        UKRAINIAN = 0x0422,

        /// <summary>
        /// '<b>URDU</b>'
        /// </summary>
        URDU = 0x0420,

        /// <summary>
        /// '<b>UZBEK</b>'
        /// </summary>
        UZBEK = 0x0443,

        /// <summary>
        /// '<b>VIETNAMESE</b>'
        /// </summary>
        VIETNAMESE = 0x042A,

        /// <summary>
        /// '<b>XHOSA</b>'
        /// </summary>
        XHOSA = 0x0434,

        /// <summary>
        /// '<b>YIDDISH</b>'
        /// </summary>
        YIDDISH = 0x043D,

        /// <summary>
        /// '<b>ZULU</b>'
        /// </summary>
        ZULU = 0x0435
    }

    /// <summary>
    /// Values are contiguous from 0 to 4; SAVE is the default.
    /// </summary>
    public enum LICENSE_OPERATION
    {
        SAVE = 0,
        PRINT = 1,
        ONLINE = 2,
        MODULE = 3,
        INSTANTIATION = 4
    }

    /// <summary>
    /// NONE is 0 and is what an unassigned field holds; the other buttons are 1 to 7.
    /// </summary>
    public enum MSGBOXBTN
    {
        NONE = 0,
        ABORT = 1,
        RETRY = 2,
        IGNORE = 3,
        OK = 4,
        CANCEL = 5,
        YES = 6,
        NO = 7
    }

    /// <summary>
    /// Each member names a whole group and is not built from MSGBOXBTN values. For example,
    /// OK_CANCEL is 3, while the OK and CANCEL buttons are 4 and 5.
    /// </summary>
    public enum MSGBOXBTNGROUP
    {
        UNKNOWN = 0,
        ABORT_RETRY_IGNORE = 1,
        OK = 2,
        OK_CANCEL = 3,
        RETRY_CANCEL = 4,
        YES_NO = 5,
        YES_NO_CANCEL = 6
    }

    public enum MSGBOXTYPE
    {
        UNKNOWN = 0,
        EXCLAMATION = 1,
        INFORMATION = 2,
        QUESTION = 3,
        STOP = 4
    }

    /// <summary>
    /// Values are contiguous from 0 to 14, with UNDEFINED as the default.
    /// </summary>
    public enum OBJECT_STATUS
    {
        UNDEFINED = 0,
        ERROR = 1,
        TO_BE_WRITTEN = 2,
        DEFAULT = 3,
        VALID_OFFLINE = 4,
        VALID_DYN_START = 5,
        VALID_1 = 6,
        VALID_2 = 7,
        COM_ERROR = 8,
        COM_WARNING = 9,
        BLANK = 10,
        GREY = 11,
        GREEN = 12,
        YELLOW = 13,
        RED = 14
    }

    /// <summary>
    /// ALL is 0xFFFF, the low 16 bits, so it contains VALUE (1) and (ALL &amp; VALUE) == VALUE
    /// holds. A further flag counts as part of ALL only if its bit lies within those 16 bits.
    /// </summary>
    [Flags]
    public enum PERSISTENT
    {
        NOTHING = 0,
        VALUE = 1,
        ALL = 0xFFFF
    }

    /// <summary>
    /// FSDebugTrace.TraceData casts these to int for the external trace object, so PINFO, PERROR
    /// and PTRACE travel as 0, 1 and 2. CWTracer sends ordinary traces as PTRACE and failures as
    /// PERROR.
    /// </summary>
    public enum PROT
    {
        PINFO = 0,
        PERROR = 1,
        PTRACE = 2
    }

    /// <summary>
    /// ENABLED is 6, the union of ENABLED_OFFLINE | ENABLED_ONLINE (2 | 4), not a bit of its own.
    /// The test (s &amp; ENABLED) != 0 is true when either bit is set, while (s &amp; ENABLED) ==
    /// ENABLED needs both.
    /// </summary>
    [Flags]
    public enum STATUS
    {
        NOTHING = 0,
        CHECKED = 1,
        ENABLED_OFFLINE = 2,
        ENABLED_ONLINE = 4,
        ENABLED = 6,
        SEPARATOR = 8,
        HIDDEN = 16
    }

    public enum STORAGE_STATE
    {
        TRANSIENT = 0,
        PERSISTENT = 1
    }

    /// <summary>
    /// A single bit, 1; NOTHING (0) is the default.
    /// </summary>
    [Flags]
    public enum TBLOCK_ATTRIBUTES
    {
        NOTHING = 0,
        WAIT_UNTIL_FINISHED = 1
    }

    /// <summary>
    /// ABORTED, CANCELLED and NONE are negative, and WAITING through ZOMBIE are 0 to 3. A sign test
    /// therefore separates the two groups, and WAITING is what an unassigned field holds.
    /// </summary>
    public enum TBLOCK_STATE
    {
        ABORTED = -3,
        CANCELLED = -2,
        NONE = -1,
        WAITING = 0,
        RUNNING = 1,
        FINISHED = 2,
        ZOMBIE = 3
    }

    public enum TRANSACTION_PRIORITY
    {
        HIGHEST = 0,
        HIGH = 1,
        NORMAL = 2,
        LOW = 3,
        LOWEST = 4,
        /// <summary>
        /// COUNT equals the number of members before it, so an array sized (int)COUNT has one slot
        /// per priority, indexed from 0 (HIGHEST) to 4 (LOWEST). COUNT itself is not a valid index.
        /// </summary>
        COUNT = 5
    }

    public enum TRANSACTION_TYPE
    {
        STANDARD = 0,
        DOWNLOAD = 1,
        UPLOAD = 2,
        VALIDATE = 3
    }

    /// <summary>
    /// Values ascend from 0 to 4 in declaration order, so comparing the cast integers follows that
    /// order; for example, (int)USER_LEVEL_OPERATOR &lt; (int)USER_LEVEL_ADMINISTRATOR.
    /// </summary>
    public enum USERLEVEL
    {
        USER_LEVEL_OBSERVER = 0,
        USER_LEVEL_OPERATOR = 1,
        USER_LEVEL_MAINTENENCE = 2,
        USER_LEVEL_PLANNING_ENGINEER = 3,
        USER_LEVEL_ADMINISTRATOR = 4
    }

    /// <summary>
    /// Values are contiguous from 0 to 61, one per member, and notset (0) is the default.
    /// </summary>
    public enum enumFDTClassificationId
    {
        notset = 0,
        flow = 1,
        level = 2,
        pressure = 3,
        temperature = 4,
        valve = 5,
        positioner = 6,
        actuator = 7,
        nc_rc = 8,
        encoder = 9,
        speedDrive = 10,
        hmi = 11,
        analogInput = 12,
        analogOutput = 13,
        digitalInput = 14,
        digitalOutput = 15,
        electrochemicalAnalyser = 16,
        dtmSpecific = 17,
        universal = 18,
        analyser = 19,
        remoteIO = 20,
        analogCombinedIO = 21,
        digitalCombinedIO = 22,
        recorder = 23,
        controller = 24,
        angle = 25,
        limitSwitch = 26,
        converter = 27,
        motor = 28,
        switchboard = 29,
        circuitBreaker = 30,
        powerMonitoring = 31,
        distributionPanel = 32,
        contactor = 33,
        protectionStarter = 34,
        softStarter = 35,
        drive = 36,
        axisControl = 37,
        motorControlCenter = 38,
        controlValve = 39,
        electrical = 40,
        density = 41,
        quality = 42,
        speedOrRotaryFrequency = 43,
        radiation = 44,
        weightMass = 45,
        distanceOrPositionPresence = 46,
        pushButton = 47,
        joystick = 48,
        keypad = 49,
        pilotLight = 50,
        stackLight = 51,
        display = 52,
        combinedButtonsAndLights = 53,
        operatorStation = 54,
        generalInput = 55,
        generalOutput = 56,
        combinedInputOutput = 57,
        relay = 58,
        timer = 59,
        scanner = 60,
        programmableController = 61
    }

    /// <summary>
    /// Hidden is 0, so it is what an unassigned field of this type holds.
    /// </summary>
    public enum enumLicenseStatus
    {
        Hidden = 0,
        OnlineLicense = 1,
        TestLicense = 2,
        DefaultLicense = 3
    }
}
