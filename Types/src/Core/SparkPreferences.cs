/*
 * Holds the program's preferences as one root object with nested groups for function modes,
 * logging, general options, device selection, dimension analysis and MQTT connection setup, each
 * created with its defaults when the root is constructed. Every group pairs a public property with
 * a getX(out type) accessor that returns the value boxed together with a type tag such as
 * "Boolean", "Integer", "Double", "String" or "StringArray", so a caller knows how to read the
 * object. Most properties also have a setX(object, out error) that validates through
 * checkFunctions before unboxing and storing, returning false with a message and leaving the old
 * value in place when validation fails. Each group can render its own properties into a single log
 * line through reflection, and the MQTT group masks its connection and credential settings there.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Core
{
    /// <summary>
    /// Root of the preference tree; each nested group is reached through a property that starts
    /// with a new instance, so a freshly constructed object already carries every default without
    /// further setup.
    /// </summary>
    public class SparkPreferences
    {
        /// <summary>
        /// Public field rather than a property, starting empty; the group formatters below reflect
        /// only over their own properties, so this path never appears in their log lines.
        /// </summary>
        public String CommonDataPath = String.Empty;

        /// <summary>
        /// Mode switches; both setters require a value that passes checkTrueOrFalse and is a boxed
        /// bool.
        /// </summary>
        public class FunctionClass
        {
            public bool DistributedMode { get; set; } = true;

            /// <summary>
            /// The bool is boxed on return, so later changes to the property do not alter a value
            /// already handed out.
            /// </summary>
            public Object getDistributedMode(out string type)
            {
                type = "Boolean";
                return DistributedMode;
            }

            public bool setDistributedMode(object value, out string error)
            {
                error = "";
                // Validation runs first and its message flows back through error; on failure the
                // stored mode is left unchanged.
                if(!checkFunctions.checkTrueOrFalse(value, out error))
                    return false;

                // Unboxing succeeds only for a boxed bool; any other runtime type throws
                // InvalidCastException out of this method because nothing here catches it.
                DistributedMode = (bool)value;
                return true;
            }


            public bool SPSMode { get; set; } = false;

            public Object getSPSMode(out string type)
            {
                type = "Boolean";
                return SPSMode;
            }

            public bool setSPSMode(object value, out string error)
            {
                error = "";
                if (!checkFunctions.checkTrueOrFalse(value, out error))
                    return false;

                SPSMode = (bool)value;
                return true;
            }


            /// <summary>
            /// Builds one line such as Preferences
            /// FunctionClass:DistributedMode=True,SPSMode=False, with a trailing comma; bools print
            /// as True or False through String.Format. Property order follows reflection, which
            /// .NET does not guarantee to match declaration order.
            /// </summary>
            public String FormatPreferencesforLog()
            {
                StringBuilder builder = new StringBuilder("Preferences " + GetType().Name + ":");

                // Uses the static type rather than GetType(), so a derived instance would still
                // log only these two properties while its header carries the derived type's name.
                PropertyInfo[] attributes = typeof(FunctionClass).GetProperties();

                foreach (var a in attributes)
                {
                    builder.Append(String.Format("{0}={1},", a.Name, a.GetValue(this)));
                }

                return builder.ToString();
            }


        }

        /// <summary>
        /// Constructed eagerly, so Function is non-null until a caller assigns null through the
        /// public setter.
        /// </summary>
        public FunctionClass Function { get; set; } = new FunctionClass();

        /// <summary>
        /// Log location and rollover limits; the folder and file setters cast inside try so a
        /// non-string becomes an error message instead of an exception.
        /// </summary>
        public class LoggerClass
        {
            public String LogFolder { get; set; } = "Log";

            public Object getLogFolder(out string type)
            {
                type = "String";
                return LogFolder;
            }

            public bool setLogFolder(object newFolder, out string error)
            {
                error = "";
                if (!checkFunctions.checkLogName(newFolder, out error))
                    return false;

                // A non-string raises InvalidCastException, which is caught and returned as error
                // with the folder unchanged; a null passes the cast and is stored if checkLogName
                // allowed it. checkLogName itself runs outside the try.
                try
                {
                    LogFolder = (String)newFolder;
                    return true;
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    return false;
                }
            }

            public String LogFileName { get; set; } = "Log.txt";

            public Object getLogFileName(out string type)
            {
                type = "String";
                return LogFileName;
            }

            public bool setLogFileName(object newFile, out string error)
            {
                error = "";

                // Same order as setLogFolder: checkLogName first, then the cast guarded by try.
                if (!checkFunctions.checkLogName(newFile, out error))
                    return false;
                try
                {
                    LogFileName = (String)newFile;
                    return true;
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    return false;
                }
            }

            /// <summary>
            /// Default keeps up to 10 archived files; it shares checkArchiveSizes with
            /// ArchiveAboveSizeMB.
            /// </summary>
            public int MaxArchivedFiles { get; set; } = 10;

            public object getMaxArchivedFiles(out string type)
            {
                type = "Integer";
                return MaxArchivedFiles;
            }

            public bool setMaxArchivedFiles(object newNumberOfFiles, out string error)
            {
                error = "";
                if (!checkFunctions.checkArchiveSizes(newNumberOfFiles, out error))
                    return false;

                // The (int) unbox accepts only a boxed int, so a boxed long or double throws here
                // with no catch around it.
                MaxArchivedFiles = (int)newNumberOfFiles;
                return true;
            }

            /// <summary>
            /// Default 10; its accessors are named getMaxAboveSizeMB and setMaxAboveSizeMB rather
            /// than after the property.
            /// </summary>
            public int ArchiveAboveSizeMB { get; set; } = 10;

            public Object getMaxAboveSizeMB(out string type)
            {
                type = "Integer";
                return ArchiveAboveSizeMB;
            }

            public bool setMaxAboveSizeMB(object newMaxSize, out string error)
            {
                error = "";
                if (!checkFunctions.checkArchiveSizes(newMaxSize, out error))
                    return false;

                ArchiveAboveSizeMB = (int)newMaxSize;
                return true;
            }
            /// <summary>
            /// Same line format as the other groups, here reflecting on GetType(); an int prints as
            /// digits, e.g. MaxArchivedFiles=10,.
            /// </summary>
            public String FormatPreferencesforLog()
            {
                StringBuilder builder = new StringBuilder("Preferences " + GetType().Name + ":");

                PropertyInfo[] attributes = GetType().GetProperties();

                foreach (var a in attributes)
                {
                    builder.Append(String.Format("{0}={1},", a.Name, a.GetValue(this)));
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Created with Log, Log.txt, 10 and 10 as its starting values.
        /// </summary>
        public LoggerClass Logger { get; set; } = new LoggerClass();

        /// <summary>
        /// General options; NumShownDebugLines defaults to 5 and must pass checkNumDebugLines
        /// before its int unbox.
        /// </summary>
        public class OptionClass
        {
            public int NumShownDebugLines { get; set; } = 5;

            public Object getNumShownDebugLines(out string type)
            {
                type = "Integer";
                return NumShownDebugLines;
            }

            public bool setNumShownDebugLines(object newNumberOfLines, out string error)
            {
                error = "";
                if (!checkFunctions.checkNumDebugLines(newNumberOfLines, out error))
                    return false;

                NumShownDebugLines = (int)newNumberOfLines;
                return true;
            }

            public bool IsDebug { get; set; } = false;

            public Object getIsDebug(out string type)
            {
                type = "Boolean";
                return IsDebug;
            }

            public bool setIsDebug(object newOption, out string error)
            {
                error = "";
                if (!checkFunctions.checkTrueOrFalse(newOption, out error))
                    return false;

                IsDebug = (bool)newOption;
                return true;
            }

            /// <summary>
            /// EnableAutomation defaults to true and IsDebug to false; both use the same boolean
            /// check followed by an uncaught unbox.
            /// </summary>
            public bool EnableAutomation { get; set; } = true;

            public Object getEnableAutomation(out string type)
            {
                type = "Boolean";
                return EnableAutomation;
            }

            public bool setEnableAutomation(object newOption, out string error)
            {
                error = "";
                if (!checkFunctions.checkTrueOrFalse(newOption, out error))
                    return false;

                EnableAutomation = (bool)newOption;
                return true;
            }
            /// <summary>
            /// Starts empty; getLicenseWildcards returns this same list instance, so a caller
            /// adding to it changes the preference without any set call.
            /// </summary>
            public List<string> LicenseWildcards { get; set; } = new List<string>();

            public Object getLicenseWildcards(out string type)
            {
                type = "StringArray";
                return LicenseWildcards;
            }

            /// <summary>
            /// No validation: the object is cast to List&lt;string&gt; and stored by reference, so
            /// the caller's list becomes the preference and its later edits show through. A value
            /// of another type throws InvalidCastException uncaught; null passes the cast and is
            /// stored.
            /// </summary>
            public bool setLicenseWildcards(object newOption, out string error)
            {
                error = string.Empty;
                LicenseWildcards = (List<string>)newOption;
                return true;
            }

            public String FormatPreferencesforLog()
            {
                StringBuilder builder = new StringBuilder("Preferences " + GetType().Name + ":");

                PropertyInfo[] attributes = GetType().GetProperties();

                foreach (var a in attributes)
                {
                    // A List's own ToString gives its type name, so the wildcards are joined
                    // explicitly, e.g. entries A* and B* become LicenseWildcards=[A*,B*].
                    if (a.Name == "LicenseWildcards")
                    {
                        builder.Append(a.Name + "=[" + String.Join(",", LicenseWildcards) + "]");
                    }
                    else
                    {
                        builder.Append(String.Format("{0}={1},", a.Name, a.GetValue(this)));
                    }

                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Created with 5 debug lines, debug off, automation on and no wildcards.
        /// </summary>
        public OptionClass Options { get; set; } = new OptionClass();

        /// <summary>
        /// Devices selected for analysis. The list has a getter for the editor and no setter; it
        /// is written directly.
        /// </summary>
        public class DeviceSelectorClass
        {
            public List<String> UsedDevices { get; set; } = new List<String>();

            /// <summary>
            /// Returns the live list rather than a copy, so edits made through it go straight into
            /// the preferences.
            /// </summary>
            public Object getUsedDevices(out string type)
            {
                type = "StringArray";
                return UsedDevices;
            }

            public String FormatPreferencesforLog()
            {
                StringBuilder builder = new StringBuilder("Preferences " + GetType().Name + ":");

                PropertyInfo[] attributes = GetType().GetProperties();

                foreach (var a in attributes)
                {
                    // Joined explicitly for the same reason as the options group, e.g. devices D1
                    // and D2 log as UsedDevices=[D1,D2].
                    if(a.Name == "UsedDevices")
                    {
                        builder.Append(a.Name + "=[" + String.Join(",", UsedDevices) + "]");
                    }
                    else
                        builder.Append(String.Format("{0}={1},", a.Name, a.GetValue(this)));
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Starts with an empty device list.
        /// </summary>
        public DeviceSelectorClass DevicePreferences { get; set; } = new DeviceSelectorClass();

        public class DimsClass
        {
            /// <summary>
            /// ALL_DIMENSIONS is the default; each member has a display string shared by the two
            /// accessors below.
            /// </summary>
            public enum eAnalysisType { ALL_DIMENSIONS, CRITICAL_DIMENSIONS_ONLY };

            public eAnalysisType AnalysisType { get; set; } = eAnalysisType.ALL_DIMENSIONS;

            /// <summary>
            /// Reports the enum as its display string with a "String" tag; a value outside the two
            /// members, which only a cast can produce, yields UNKNOWN, and setAnalysisType does not
            /// accept that back.
            /// </summary>
            public Object getAnalysisType(out string type)
            {
                type = "String";
                switch (AnalysisType)
                {
                    case eAnalysisType.ALL_DIMENSIONS:
                        return "All Dimensions";
                    case eAnalysisType.CRITICAL_DIMENSIONS_ONLY:
                        return "Critical Dimensions";
                    default:
                        return "UNKNOWN";
                }
            }

            public bool setAnalysisType(object newOption, out string error)
            {
                error = "";

                try
                {
                    // String == is ordinal and case-sensitive, so only the exact strings from
                    // getAnalysisType match; "all dimensions" falls to the error branch. A
                    // non-string throws InvalidCastException, caught below, while null matches
                    // neither string and also reaches the error branch.
                    if ((String)newOption == "All Dimensions")
                    {
                        AnalysisType = eAnalysisType.ALL_DIMENSIONS;
                        return true;
                    }
                    else if ((String)newOption == "Critical Dimensions")
                    {
                        AnalysisType = eAnalysisType.CRITICAL_DIMENSIONS_ONLY;
                        return true;
                    }
                    else
                    {
                        error = "Invalid selection for Automation Type, use Handle Automation, Handle Shell or Do Not Handle";
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    return false;
                }
            }

            /// <summary>
            /// Default 4; the setter keeps both the check and the unbox inside try, so a wrong
            /// runtime type comes back as error rather than as an exception.
            /// </summary>
            public int NumberOfDecimals { get; set; } = 4;

            public Object getNumberOfDecimals(out string type)
            {
                type = "Integer";
                return NumberOfDecimals;
            }

            public bool setNumberOfDecimals(object newNumberODecimals, out string error)
            {
                error = "";
                try
                {
                    if (!checkFunctions.checkNumberOfDecimals(newNumberODecimals, out error))
                        return false;
                    NumberOfDecimals = (int)newNumberODecimals;
                    return true;
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    return false;
                }
            }

            /// <summary>
            /// Enums print by member name, not by display string, e.g.
            /// AnalysisType=ALL_DIMENSIONS,NumberOfDecimals=4,.
            /// </summary>
            public String FormatPreferencesforLog()
            {
                StringBuilder builder = new StringBuilder("Preferences " + GetType().Name + ":");

                PropertyInfo[] attributes = GetType().GetProperties();

                foreach (var a in attributes)
                {
                    builder.Append(String.Format("{0}={1},", a.Name, a.GetValue(this)));
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Created with ALL_DIMENSIONS and 4 decimals.
        /// </summary>
        public DimsClass Dimentions { get; set; } = new DimsClass();
        /*
         * tls Client
         */

        public class MqttSpSetupClass: Utilities.UserDefinedTopicNames
        {
            /// <summary>
            /// Broker host, default localhost; setBrokerAddress stores it only after
            /// checkBrokerAddress accepts it.
            /// </summary>
            public String Broker { get; set; } = "localhost";

            public Object getBrokerAddress(out string type)
            {
                type = "String";
                return Broker;
            }

            public bool setBrokerAddress(object newBrokerAddress, out string error)
            {
                error = "";
                if (!checkFunctions.checkBrokerAddress(newBrokerAddress, out error))
                    return false;

                Broker = (String)newBrokerAddress;
                return true;
            }

            /// <summary>
            /// Default 1883 is the standard unencrypted MQTT port; the setter validates with
            /// checkArchiveSizes before its int unbox.
            /// </summary>
            public int Port { get; set; } = 1883;

            public Object getIPort(out string type)
            {
                type = "Integer";
                return Port;
            }

            public bool setIPort(object newPort, out string error)
            {
                error = "";
                if (!checkFunctions.checkArchiveSizes(newPort, out error))
                    return false;

                Port = (int)newPort;
                return true;
            }

            /// <summary>
            /// The TLS switches from here through VerifyCertificateChain all default to false, each
            /// validated by checkTrueOrFalse and unboxed without a catch.
            /// </summary>
            public bool UseTLS { get; set; } = false;

            public Object getWithTLS(out string type)
            {
                type = "Boolean";
                return UseTLS;
            }

            public bool setWithTLS(object newOption, out string error)
            {
                error = "";
                if (!checkFunctions.checkTrueOrFalse(newOption, out error))
                    return false;

                UseTLS = (bool)newOption;
                return true;
            }

            public bool AllowUntrustedCertificates { get; set; } = false;

            public Object getAllowUntrustedCertificates(out string type)
            {
                type = "Boolean";
                return AllowUntrustedCertificates;
            }

            public bool setAllowUntrustedCertificates(object newOption, out string error)
            {
                error = "";
                if (!checkFunctions.checkTrueOrFalse(newOption, out error))
                    return false;

                AllowUntrustedCertificates = (bool)newOption;
                return true;
            }

            public bool IgnoreCertificateChainErrors { get; set; } = false;

            public Object getIgnoreCertificateChainErrors(out string type)
            {
                type = "Boolean";
                return IgnoreCertificateChainErrors;
            }

            public bool setIgnoreCertificateChainErrors(object newOption, out string error)
            {
                error = "";
                if (!checkFunctions.checkTrueOrFalse(newOption, out error))
                    return false;

                IgnoreCertificateChainErrors = (bool)newOption;
                return true;
            }


            public bool IgnoreCertificateRevocationErrors { get; set; } = false;

            public Object getIgnoreCertificateRevocationErrors(out string type)
            {
                type = "Boolean";
                return IgnoreCertificateRevocationErrors;
            }

            public bool setIgnoreCertificateRevocationErrors(object newOption, out string error)
            {
                error = "";
                if (!checkFunctions.checkTrueOrFalse(newOption, out error))
                    return false;

                IgnoreCertificateRevocationErrors = (bool)newOption;
                return true;
            }

            public bool VerifyCertificateChain { get; set; } = false;

            public Object getVerifyCertificateChain(out string type)
            {
                type = "Boolean";
                return VerifyCertificateChain;
            }

            public bool setVerifyCertificateChain(object newOption, out string error)
            {
                error = "";
                if (!checkFunctions.checkTrueOrFalse(newOption, out error))
                    return false;

                VerifyCertificateChain = (bool)newOption;
                return true;
            }

            /// <summary>
            /// Version kept as text, default "1.2", and accepted only if checkTlsVersion passes it;
            /// nothing here parses it.
            /// </summary>
            public string TlsVersion { get; set; } = "1.2";

            public Object getTlsVersion(out string type)
            {
                type = "String";
                return TlsVersion;
            }

            public bool setTlsVersion(object newOption, out string error)
            {
                error = "";
                if (!checkFunctions.checkTlsVersion(newOption, out error))
                    return false;

                TlsVersion = (string)newOption;
                return true;
            }


            /// <summary>
            /// Empty by default; the stored string is whatever checkCertificatePath accepts.
            /// </summary>
            public string CertificatePath { get; set; } = "";

            public Object getCertificatePath(out string type)
            {
                type = "String";
                return CertificatePath;
            }

            public bool setCertificatePath(object newOption, out string error)
            {
                error = "";
                if (!checkFunctions.checkCertificatePath(newOption, out error))
                    return false;

                CertificatePath = (string)newOption;
                return true;
            }


            /// <summary>
            /// Username and password share checkUserPassword, and both appear only as *** in the
            /// log line.
            /// </summary>
            public string Username { get; set; } = "Spark";

            public Object getUsername(out string type)
            {
                type = "String";
                return Username;
            }

            public bool setUsername(object newOption, out string error)
            {
                error = "";
                if (!checkFunctions.checkUserPassword(newOption, out error))
                    return false;

                Username = (string)newOption;
                return true;
            }


            public string Password { get; set; } = "<password>";

            public Object getPassword(out string type)
            {
                type = "String";
                return Password;
            }

            public bool setPassword(object newOption, out string error)
            {
                error = "";
                if (!checkFunctions.checkUserPassword(newOption, out error))
                    return false;

                Password = (string)newOption;
                return true;
            }


            /// <summary>
            /// These four accessors read topic names inherited from
            /// Utilities.UserDefinedTopicNames; they have no matching set method here, and their
            /// names drop the get prefix.
            /// </summary>
            public Object userDefinedCommandTopic(out string type)
            {
                type = "String";
                return UserDefinedCommandTopic;
            }

            public Object userDefinedDataTopic(out string type)
            {
                type = "String";
                return UserDefinedDataTopic;
            }

            public Object userDefinedBirthTopic(out string type)
            {
                type = "String";
                return UserDefinedBirthTopic;
            }

            public Object userDefinedDeathTopic(out string type)
            {
                type = "String";
                return UserDefinedDeathTopic;
            }


            /// <summary>
            /// Group and machine identifiers share checkGroupMachineId; their defaults are the
            /// literal strings group_id and machine_id.
            /// </summary>
            public String Group_id { get; set; } = "group_id";

            public Object getGroupid(out string type)
            {
                type = "String";
                return Group_id;
            }

            public bool setGroupid(object newOption, out string error)
            {
                error = "";
                if (!checkFunctions.checkGroupMachineId(newOption, out error))
                    return false;

                Group_id = (string)newOption;
                return true;
            }

            public string Machine_id { get; set; } = "machine_id";

            public Object getMachineid(out string type)
            {
                type = "String";
                return Machine_id;
            }

            public bool setMachineid(object newOption, out string error)
            {
                error = "";
                if (!checkFunctions.checkGroupMachineId(newOption, out error))
                    return false;

                Machine_id = (string)newOption;
                return true;
            }

            /// <summary>
            /// Held as a double but tagged "Integer" by its getter; the default is 5000.
            /// </summary>
            public double ConnectionTimeoutMs { get; set; } = 5000;

            public Object getDConnectionTimeoutMs(out string type)
            {
                type = "Integer";
                return ConnectionTimeoutMs;
            }

            public bool setDConnectionTimeoutMs(object newOption, out string error)
            {
                error = "";
                if (!checkFunctions.checkArchiveSizes(newOption, out error))
                    return false;

                // Unboxes an int and widens it, so a boxed 5000 stores 5000.0, while a boxed
                // double throws InvalidCastException here, uncaught. Range checking above uses
                // checkArchiveSizes, the same validator as the log archive limits.
                ConnectionTimeoutMs = (int)newOption;
                return true;
            }

            /// <summary>
            /// This flag and the next two have only getters in the get/set scheme, so they change
            /// only through their property setters; by default standard MQTT is on, with protobuf
            /// and lifesign off.
            /// </summary>
            public bool UseStandardMqtt { get; set; } = true;

            public Object useStandardMqtt(out string type)
            {
                type = "Boolean";
                return UseStandardMqtt;
            }

            public bool UseSparkplugProtobuf { get; set; } = false;

            public Object useSparkplugProtobuf(out string type)
            {
                type = "Boolean";
                return UseSparkplugProtobuf;
            }

            public bool UseLifesign { get; set; } = false;

            public Object useLifesign(out string type)
            {
                type = "Boolean";
                return UseLifesign;
            }

            /// <summary>
            /// Default 600; its getter tags it "Double" and checkLifesignFrequency guards the
            /// setter.
            /// </summary>
            public double LifesignFrequencyInSeconds { get; set; } = 600;

            public Object getLifesignFrequencyInSeconds(out string type)
            {
                type = "Double";
                return LifesignFrequencyInSeconds;
            }

            public bool setLifesignFrequencyInSeconds(object newFrequency, out string error)
            {
                error = "";
                if (!checkFunctions.checkLifesignFrequency(newFrequency, out error))
                    return false;

                // Unboxing demands a boxed double; a boxed int such as 300 throws
                // InvalidCastException here, uncaught, even though the number itself would fit.
                LifesignFrequencyInSeconds = (double)newFrequency;
                return true;
            }

            /// <summary>
            /// The retain flags for birth and data messages both default to false and follow the
            /// boolean check-then-unbox pattern.
            /// </summary>
            public bool RetainBirthMessages { get; set; } = false;

            public Object getRetainBirthMessages(out string type)
            {
                type = "Boolean";
                return RetainBirthMessages;
            }

            public bool setRetainBirthMessages(object newOption, out string error)
            {
                error = "";
                if (!checkFunctions.checkTrueOrFalse(newOption, out error))
                    return false;

                RetainBirthMessages = (bool)newOption;
                return true;
            }

            public bool RetainDataMessages { get; set; } = false;

            public Object getRetainDataMessages(out string type)
            {
                type = "Boolean";
                return RetainDataMessages;
            }

            public bool setRetainDataMessages(object newOption, out string error)
            {
                error = "";
                if (!checkFunctions.checkTrueOrFalse(newOption, out error))
                    return false;

                RetainDataMessages = (bool)newOption;
                return true;
            }

            public bool UseExtendedMetricNames { get; set; } = false;

            public Object getUseExtendedMetricNameds(out string type)
            {
                type = "Boolean";
                return UseExtendedMetricNames;
            }

            public bool setUseExtendedMetricNames(object newOption, out string error)
            {
                error = "";
                if (!checkFunctions.checkTrueOrFalse(newOption, out error))
                    return false;

                UseExtendedMetricNames = (bool)newOption;
                return true;
            }
            public String FormatPreferencesforLog()
            {

                // Properties whose values are replaced with *** in the log: broker endpoint, TLS
                // settings, certificate path and credentials. Lookup is by exact property name, so
                // a renamed property starts being logged in clear unless this list is updated with
                // it.
                List<String> ToNotLog = new List<string> { 
                    "Broker",
                    "Port",
                    "CertificatePath",
                    "UseTLS",
                    "AllowUntrustedCertificates",
                    "IgnoreCertificateChainErrors",
                    "IgnoreCertificateRevocationErrors",
                    "VerifyCertificateChain",
                    "TlsVersion",
                    "CertificatePath",
                    "Username",
                    "Password"
                };

                StringBuilder builder = new StringBuilder("Preferences " + GetType().Name + ":");

                // GetProperties on this type also returns public properties inherited from its
                // base class, so any such properties are logged as well unless they are listed
                // above.
                PropertyInfo[] attributes = typeof(MqttSpSetupClass).GetProperties();

                foreach (var a in attributes)
                {
                    // Every property starts masked and is revealed only when absent from the list,
                    // e.g. Broker=***,Port=***,Group_id=group_id,.
                    String LogValue = "***";
                    if(!ToNotLog.Contains(a.Name))
                    {
                        // ToString is called directly, unlike the String.Format used by the other
                        // groups, so each unmasked property needs a non-null value here.
                        LogValue = a.GetValue(this).ToString();
                    }
                    builder.Append(a.Name + "="+ LogValue + ",");
                }

                return builder.ToString();
            }
        }

         /// <summary>
         /// Created with the defaults above, so a new preferences object starts pointing at
         /// localhost port 1883 without TLS.
         /// </summary>
         public MqttSpSetupClass MqttSetup { get; set; } = new MqttSpSetupClass(); 
    }
}
