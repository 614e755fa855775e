/*
 * Holds static lookup tables that turn a metric alias into the label used for that metric, in a
 * short or a long form. Each table maps an alias string to an inner dictionary keyed by a bool:
 * false gives the short label with an abbreviated prefix such as "DCon/", "Prop/" or "NCon/", and
 * true gives the long label with a prefix such as "Device Control/", "Properties/" or "Node
 * Control/". A caller picks the table for its node or device kind, indexes it by alias, then
 * indexes the result by the short-or-long choice. For example,
 * PCDMIS_Metrics["ControlStartMeasure"][false] yields "DCon/Start" and the same lookup with true
 * yields "Device Control/StartMeasuring". The tables are public, static and not readonly, so they
 * are built once when the class is first touched, and any change a caller makes to them is seen by
 * every other reader in the process.
 */
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// This class summarizes node metric dictionaries on their own, where each dictionary item consists of an alias and a label to fill in.
    /// The boolean determines if the short label should be used. 
    /// The alias is within the <c>Nodes.cs</c> and the label is the fully qualified Properties or Commands entry. 
    /// </summary>
    public static class Names
    {
        /// <summary>
        /// Abstraction for details from wibu container.
        /// </summary>
        public static bool isExtended = false;

        /// <summary>
        /// Table for the measuring-software device: ten command aliases with the "DCon" / "Device
        /// Control" prefix come first, followed by property aliases with the "Prop" / "Properties"
        /// prefix. Looking up an alias that is not listed here throws KeyNotFoundException from the
        /// dictionary indexer, so callers that are unsure should use TryGetValue or ContainsKey.
        /// Three machine aliases also appear in Maestro_Metrics, but only PropMachStateHomed has
        /// the same labels in both. PropMachPosMove maps to short "Prop/Mov" here and "Prop/Move"
        /// there. PropMachPosPosition maps to "Prop/Pos" / "Properties/Position" here and
        /// "Prop/ActPos" / "Properties/ActualPosition" there. The result therefore depends on which
        /// table is indexed, not on the alias alone.
        /// </summary>
        public static Dictionary<string, Dictionary<bool, string>> PCDMIS_Metrics = new Dictionary<string, Dictionary<bool, string>>()
        {
            {
                "ControlStartMeasure", new Dictionary<bool, string>
                {
                    { false, "DCon/Start" }, { true, "Device Control/StartMeasuring" },
                }
            },
            {
                "ControlLoadPartProgram", new Dictionary<bool, string>
                {
                    { false, "DCon/LoadPP" }, { true, "Device Control/LoadPartProgram" },
                }
            },
            {
                "ControlStopMeasure", new Dictionary<bool, string>
                {
                    { false, "DCon/Stop" }, { true, "Device Control/StopMeasuring" },
                }
            },
            {
                "ControlPauseMeasure", new Dictionary<bool, string>
                {
                    { false, "DCon/Pause" }, { true, "Device Control/PauseMeasuring" },
                }
            },
            {
                "ControlResumeMeasure", new Dictionary<bool, string>
                {
                    { false, "DCon/Resume" }, { true, "Device Control/ResumeMeasuring" },
                }
            },
            {
                "ControlAskPcdRestart", new Dictionary<bool, string>
                {
                    { false, "DCon/ResMC" }, { true, "Device Control/RestartMeasuringClient" },
                }
            },
            {
                "ControlMsgButton", new Dictionary<bool, string>
                {
                    { false, "DCon/MsgButton" }, { true, "Device Control/PressButton" },
                }
            },
            {
                "ControlInBoxData", new Dictionary<bool, string>
                {
                    { false, "DCon/InBoxData" }, { true, "Device Control/InputBoxData" },
                }
            },
            {
                "ControlTraceIn", new Dictionary<bool, string>
                {
                    { false, "DCon/TraceIn" }, { true, "Device Control/TraceInField" },
                }
            },
            {
                "ControlTraceOut", new Dictionary<bool, string>
                {
                    { false, "DCon/TraceOut" }, { true, "Device Control/TraceOutField" },
                }
            },
            {
                "PropMeasState", new Dictionary<bool, string>
                {
                    { false, "Prop/State" }, { true, "Properties/State" },
                }
            },
            {
                "PropMeasProg", new Dictionary<bool, string>
                {
                    { false, "Prop/Prog" }, { true, "Properties/ActiveProgram" },
                }
            },
            {
                "PropMeasResult", new Dictionary<bool, string>
                {
                    { false, "Prop/Result" }, { true, "Properties/Result" },
                }
            },
            {
                "PropMeasReport", new Dictionary<bool, string>
                {
                    { false, "Prop/Report" }, { true, "Properties/Report" },
                }
            },
            {
                "PropNewDim", new Dictionary<bool, string>
                {
                    { false, "Prop/Dim" }, { true, "Properties/Dimension" },
                }
            },
            {
                "PropReportPath", new Dictionary<bool, string>
                {
                    { false, "Prop/RepPath" }, { true, "Properties/ReportPath" },
                }
            },
            {
                "PropTraceIn", new Dictionary<bool, string>
                {
                    { false, "Prop/TraceIn" }, { true, "Properties/TraceIn" },
                }
            },
            {
                "PropTraceOut", new Dictionary<bool, string>
                {
                    { false, "Prop/TraceOut" }, { true, "Properties/TraceOut" },
                }
            },
            {
                "PropMsgBoxContent", new Dictionary<bool, string>
                {
                    { false, "Prop/MsgB" }, { true, "Properties/MessageBox" },
                }
            },
            {
                "PropInputBoxContent", new Dictionary<bool, string>
                {
                    { false, "Prop/InBox" }, { true, "Properties/InputBox" },
                }
            },
            {
                "PropTool", new Dictionary<bool, string>
                {
                    { false, "Prop/Tool" }, { true, "Properties/Tool" },
                }
            },
            {
                "PropCommand", new Dictionary<bool, string>
                {
                    { false, "Prop/Cmd" }, { true, "Properties/Command" },
                }
            },
            {
                "PropSoftware", new Dictionary<bool, string>
                {
                    { false, "Prop/Sft" }, { true, "Properties/Software" },
                }
            },
            {
                "PropMeasuringClientState", new Dictionary<bool, string>
                {
                    { false, "Prop/McState" }, { true, "Properties/MeasuringClientState" },
                }
            },
            {
                "PropMeasProgs", new Dictionary<bool, string>
                {
                    { false, "Prop/Progs" }, { true, "Properties/ProgramList" },
                }
            },
            {
                "PropMeasKeySwitch", new Dictionary<bool, string>
                {
                    { false, "Prop/KeySw" }, { true, "Properties/KeySwitch" },
                }
            },
            {
                "PropMachStateHomed", new Dictionary<bool, string>
                {
                    { false, "Prop/Homed" }, { true, "Properties/IsHomed" },
                }
            },
            {
                "PropMachPosPosition", new Dictionary<bool, string>
                {
                    { false, "Prop/Pos" }, { true, "Properties/Position" },
                }
            },
            {
                "PropMachPosMove", new Dictionary<bool, string>
                {
                    { false, "Prop/Mov" }, { true, "Properties/IsMoving" },
                }
            },
        };

        /// <summary>
        /// Table for the node itself rather than an attached device. Five control aliases use the
        /// "NCon" / "Node Control" prefix, and the other five entries use "Prop" / "Properties".
        /// ControlSystemLifesign is one of those five despite its Control-style alias: it resolves
        /// to "Prop/Life" or "Properties/Lifesign". A caller that builds a topic or metric name
        /// from this entry therefore lands under the property branch, not the node-control branch.
        /// </summary>
        public static Dictionary<string, Dictionary<bool, string>> Node_Metrics = new Dictionary<string, Dictionary<bool, string>>()
        {
            {
                "ControlSystemEcho", new Dictionary<bool, string>
                {
                    { false, "NCon/Echo" }, { true, "Node Control/Echo" },
                }
            },
            {
                "ControlSystemReset", new Dictionary<bool, string>
                {
                    { false, "NCon/ResErr" }, { true, "Node Control/ResetError" },
                }
            },
            {
                "ControlSystemRebirth", new Dictionary<bool, string>
                {
                    { false, "NCon/Rebirth" }, { true, "Node Control/Rebirth" },
                }
            },
            {
                "ControlSystemReboot", new Dictionary<bool, string>
                {
                    { false, "NCon/Reboot" }, { true, "Node Control/Reboot" },
                }
            },
            {
                "ControlSystemAdd", new Dictionary<bool, string>
                {
                    { false, "NCon/Add" }, { true, "Node Control/AddProperty" },
                }
            },
            {
                "PropRecSeq", new Dictionary<bool, string>
                {
                    { false, "Prop/RecSeq" }, { true, "Properties/ReceiveSequence" },
                }
            },
            {
                "PropIsOk", new Dictionary<bool, string>
                {
                    { false, "Prop/IsOk" }, { true, "Properties/StateIsOk" },
                }
            },
            {
                "ControlSystemLifesign", new Dictionary<bool, string>
                {
                    { false, "Prop/Life" }, { true, "Properties/Lifesign" },
                }
            },
            {
                "ApplicationVersion", new Dictionary<bool, string>
                {
                    { false, "Prop/AppVer" }, { true, "Properties/ApplicationVersion" },
                }
            },
            {
                "ErrorDescription", new Dictionary<bool, string>
                {
                    { false, "Prop/ErrDesc" }, { true, "Properties/ErrorDescription" },
                }
            },
        };

        /// <summary>
        /// Table for the machine-control device. The first six aliases map to "DCon" / "Device
        /// Control" labels; SetFrequency is among them even though its alias lacks the Control
        /// prefix. The remaining ten entries map to "Prop" / "Properties" labels. Some aliases
        /// match keys in PCDMIS_Metrics, such as PropMachPosPosition, yet give different labels
        /// here ("Prop/ActPos", "Properties/ActualPosition"). Changing one table therefore does not
        /// keep the other in step.
        /// </summary>
        public static Dictionary<string, Dictionary<bool, string>> Maestro_Metrics = new Dictionary<string, Dictionary<bool, string>>()
        {
            {
                "ControlMachineClearErrors", new Dictionary<bool, string>
                {
                    { false, "DCon/ClrErr" }, { true, "Device Control/ClearError" },
                }
            },
            {
                "ControlPosition", new Dictionary<bool, string>
                {
                    { false, "DCon/Pos" }, { true, "Device Control/Position" },
                }
            },
            {
                "ControlPark", new Dictionary<bool, string>
                {
                    { false, "DCon/Park" }, { true, "Device Control/Park" },
                }
            },
            {
                "ControlHome", new Dictionary<bool, string>
                {
                    { false, "DCon/Home" }, { true, "Device Control/Home" },
                }
            },
            {
                "ControlUpdate", new Dictionary<bool, string>
                {
                    { false, "DCon/Update" }, { true, "Device Control/Update" },
                }
            },
            {
                "SetFrequency", new Dictionary<bool, string>
                {
                    { false, "DCon/Freq" }, { true, "Device Control/SetFrequency" },
                }
            },
            {
                "PropMachStateMotorsOn", new Dictionary<bool, string>
                {
                    { false, "Prop/MotorsOn" }, { true, "Properties/MotorsOn" },
                }
            },
            {
                "PropMachPosMove", new Dictionary<bool, string>
                {
                    { false, "Prop/Move" }, { true, "Properties/IsMoving" },
                }
            },
            {
                "PropMachPosPosition", new Dictionary<bool, string>
                {
                    { false, "Prop/ActPos" }, { true, "Properties/ActualPosition" },
                }
            },
            {
                "PropMachStateKeyswitch", new Dictionary<bool, string>
                {
                    { false, "Prop/Keyswitch" }, { true, "Properties/Keyswitch" },
                }
            },
            {
                "PropMachCmmConnectionState", new Dictionary<bool, string>
                {
                    { false, "Prop/CmmConnect" }, { true, "Properties/CmmConnected" },
                }
            },
            {
                "PropMachStateCmmState", new Dictionary<bool, string>
                {
                    { false, "Prop/CmmState" }, { true, "Properties/CmmState" },
                }
            },
            {
                "PropMachStateHomed", new Dictionary<bool, string>
                {
                    { false, "Prop/Homed" }, { true, "Properties/IsHomed" },
                }
            },
            {
                "PropMachStateParked", new Dictionary<bool, string>
                {
                    { false, "Prop/Parked" }, { true, "Properties/Parked" },
                }
            },
            {
                "PropMachStateFeedrate", new Dictionary<bool, string>
                {
                    { false, "Prop/Feed" }, { true, "Properties/Feedrate" },
                }
            },
            {
                "PropCommandOperations", new Dictionary<bool, string>
                {
                    { false, "Prop/Ops" }, { true, "Properties/CmdOperating" },
                }
            },
        };

        /// <summary>
        /// Three entries whose labels have three path segments instead of two, for example
        /// "NCon/External/LoaderParked". The long forms begin with "NodeControl/" without a space,
        /// unlike the "Node Control/" prefix in Node_Metrics. Code that matches labels by prefix
        /// will treat these two spellings as different strings.
        /// </summary>
        public static Dictionary<string, Dictionary<bool, string>> Open_Needsredefinitio = new Dictionary<string, Dictionary<bool, string>>()
        {
            {
                "ControlLoaderParked", new Dictionary<bool, string>
                {
                    { false, "NCon/External/LoaderParked" }, { true, "NodeControl/ExternalLoading/LoaderParked" },
                }
            },
            {
                "ControlUpdateProgs", new Dictionary<bool, string>
                {
                    { false, "NCon/Meas/UpdateProgs" }, { true, "NodeControl/Measuring/UpdatePrograms" },
                }
            },
            {
                "PropExtLoaderParked", new Dictionary<bool, string>
                {
                    { false, "Prop/External/LoaderParked" }, { true, "Properties/ExternalLoading/LoaderParked" },
                }
            },
        };

        /// <summary>
        /// Every one of its eight aliases also exists in PCDMIS_Metrics with identical short and
        /// long labels. This table is thus a property-only subset of that one, with no control
        /// entries. If a label is edited in one of the two tables, the matching entry in the other
        /// must be edited too, or the two will resolve the same alias differently.
        /// </summary>
        public static Dictionary<string, Dictionary<bool, string>> Blade_Metrics = new Dictionary<string, Dictionary<bool, string>>()
        {
            {
                "PropMeasState", new Dictionary<bool, string>
                {
                    { false, "Prop/State" }, { true, "Properties/State" },
                }
            },
            {
                "PropMeasProg", new Dictionary<bool, string>
                {
                    { false, "Prop/Prog" }, { true, "Properties/ActiveProgram" },
                }
            },
            {
                "PropMeasResult", new Dictionary<bool, string>
                {
                    { false, "Prop/Result" }, { true, "Properties/Result" },
                }
            },
            {
                "PropMeasReport", new Dictionary<bool, string>
                {
                    { false, "Prop/Report" }, { true, "Properties/Report" },
                }
            },
            {
                "PropNewDim", new Dictionary<bool, string>
                {
                    { false, "Prop/Dim" }, { true, "Properties/Dimension" },
                }
            },
            {
                "PropSoftware", new Dictionary<bool, string>
                {
                    { false, "Prop/Sft" }, { true, "Properties/Software" },
                }
            },
            {
                "PropMeasuringClientState", new Dictionary<bool, string>
                {
                    { false, "Prop/McState" }, { true, "Properties/MeasuringClientState" },
                }
            },
            {
                "PropReportPath", new Dictionary<bool, string>
                {
                    { false, "Prop/RepPath" }, { true, "Properties/ReportPath" },
                }
            },
        };

        /// <summary>
        /// Smallest table: one control alias, "DCon/SetOut" or "Device Control/SetOutputs", and one
        /// property alias, "Prop/In" or "Properties/Inputs". Any other alias indexed here throws
        /// KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, Dictionary<bool, string>> Controllino_Metrics = new Dictionary<string, Dictionary<bool, string>>()
        {
            {
                "ControlSetOutputs", new Dictionary<bool, string>
                {
                    { false, "DCon/SetOut" }, { true, "Device Control/SetOutputs" },
                }
            },
            {
                "PropInputs", new Dictionary<bool, string>
                {
                    { false, "Prop/In" }, { true, "Properties/Inputs" },
                }
            },
        };
    }
}
