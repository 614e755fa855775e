/*
 * Holds shared constants for the messaging layer: prefixes for two topic families, node-level
 * topic fragments, a map from Sparkplug protobuf datatype numbers to display names, and enums for
 * licensing, logging and measuring states. All fields are static and not readonly, so any code can
 * change them at runtime for the whole process.
 */
using System;
using System.Collections.Generic;

namespace Types
{
    public static class Constants_Enums
    {
        // needed datatype
        public static String lanrefen_protocolversion = "LanreFen1.0/";
        /// <summary>
        /// These are node-level fragments; Device.init builds its device topics from its own
        /// /DBIRTH/, /DDEATH/, /DCMD/ and /DDATA/ literals instead.
        /// </summary>
        public static String sp_stateTopicFragment = "/STATE/";
        public static String sp_controlTopicFragment = "/NCMD/";
        public static String sp_dataTopicFragment = "/NDATA/";
        public static String sp_birthTopicFragment = "/NBIRTH/";
        public static String sp_deathTopicFragment = "/NDEATH/";
        /// <summary>
        /// Both prefixes end with a slash because Device.init appends the group id directly, e.g.
        /// "spBv1.0/" + "G" gives "spBv1.0/G".
        /// </summary>
        public static String sp_topicNamespace = "spBv1.0/";

        public static String productname = "Metrology Communication Interface";
        public static bool IsJsonToBeCompressed = true;
        public static List<Tuple<string, string>> lstCompression = new List<Tuple<string, string>>();
        /// <summary>
        /// Keys are protobuf DataType values cast to int. Float and Double are shown as REAL32 and
        /// REAL64, and the PropertySet name contains a space. Types that are not listed here, such
        /// as Unknown, throw KeyNotFoundException with the indexer, so use TryGetValue for
        /// untrusted numbers.
        /// </summary>
        public static Dictionary<int, String> spTypes = new Dictionary<int, string>()
        {
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Int8,"INT8"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Int16,"INT16"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Int32,"INT32"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Int64,"INT64"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Uint8,"UINT8"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Uint16,"UINT16"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Uint32,"UINT32"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Uint64,"UINT64"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Float,"REAL32"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Double,"REAL64"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Boolean,"BOOLEAN"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.String,"STRING"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.DateTime,"DATETIME"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Text,"TEXT"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.DataSet,"DATASET"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.File,"FILE"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Template,"TEMPLATE"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.PropertySet,"PROPERTY SET"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Int8Array,"INT8_ARRAY"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Int16Array,"INT16_ARRAY"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Int32Array,"INT32_ARRAY"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Int64Array,"INT64_ARRAY"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Uint8Array,"UINT8_ARRAY"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Uint16Array,"UINT16_ARRAY"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Uint32Array,"UINT32_ARRAY"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.Uint64Array,"UINT64_ARRAY"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.FloatArray,"REAL32_ARRAY"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.DoubleArray,"REAL64_ARRAY"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.BooleanArray,"BOOLEAN_ARRAY"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.StringArray,"STRING_ARRAY"},
            {(int)Sparkplug.Protobuf.Payload.Types.DataType.DateTimeArray,"DATETIME_ARRAY"}
        };
        public enum eCmdMessageType
        {
            UNKNWON = 0,
            MOTON = 1,
        }

        /// <summary>
        /// Describes the possible licensing levels
        /// </summary>
        public enum eLicense
        {
            /// <summary>
            /// The values are explicit, so numeric values stored elsewhere keep their meaning if
            /// members are reordered; FakeDevice passes a list of these to the factory to select
            /// licensed entries.
            /// </summary>
            BasicMachineControl = 0,
            AdvancedMachineControl = 1,
            BasicMachineFeedback = 2,
            AdvancedMachineFeedback = 3,
            BasicMeasuringControl = 4,
            BasicPartProgramHandling = 5,
            BasicResultManagement = 6,
            AdvancedMeasuringFeedback = 7,
            BasicMachineState = 8,
            MessageBoxControl = 9,
            CommunicationControl = 10,
            TracefieldControl = 11,
            ErrorHandling = 12
        };

        public enum eLogLevel
        {
            /// <summary>
            /// Implicit values run 0 to 5 in declaration order, so severity can be compared
            /// numerically, e.g. Warn (3) is greater than Info (2).
            /// </summary>
            Trace,
            Debug,
            Info,
            Warn,
            Error,
            Fatal
        };

        public enum eMcMeasuringClientState
        {
            /// <summary>
            /// Values follow declaration order, so InitialValue is 6, not 0, and
            /// default(eMcMeasuringClientState) is Connecting.
            /// </summary>
            Connecting,
            Connected,
            ExitNormal,
            ExitAbnormal,
            LostConnection,
            FailedToConnect,
            InitialValue,
            Starting
        };

        public enum eMcMeasuringResult
        {
            /// <summary>
            /// The default value of this enum is Done_IT (0), while Init is 3.
            /// </summary>
            Done_IT,
            Done_OOT,
            Failed,
            Init
        }

        public enum eMcMeasuringState
        {
            /// <summary>
            /// The default value is Done (0); InitialValue is 3 and Unknown is 6.
            /// </summary>
            Done,
            Active,
            Paused,
            InitialValue,
            Preparing,
            Loaded,
            Unknown
        };

        public enum ePcDmisState
        {
            UNKNOWN,
            PRELOADING,
            PRELOADED,
            COMMAND_RECEIVED,
            EXECUTION_STARTED,
            EXECUTION_TERMINATED
        }

        /// <summary>
        /// spark_mc state machine, Spec-Vers. 3.0  23.08.2019
        /// </summary>
        public enum eSparkState
        { 
            /// <summary>
            /// The number prefix in each name matches its explicit value.
            /// </summary>
            _0_UNKNOWN_OFFLINE = 0,
            _1_ONLINE_CONNECTED = 1,
            _2_MESS_SENT_WAIT_REFLECTION = 2,
            _3_MESS_SENT_WAIT_IDLE = 3
        }
    }
}
