/*
 * Connects a table of named preference entries to the getter and setter methods of a
 * SparkPreferences object, and validates those preferences. The dictionary and its descriptive
 * texts are filled when an instance is constructed. addressPreferences must then run once with the
 * preferences object and its manager: it stores both in private fields and hands entries their
 * read and write callbacks. After that, updateValues calls get on every entry.
 * developmentFunctionPreferenceCorrection runs the manager's overall check and, only when that
 * fails, a series of per-setting checks whose failures are sent through the OnLogMessage delegate.
 */
using System;
using System.Collections.Generic;
using Types;
using System.Diagnostics;
using Core;
using static Types.Constants_Enums;

namespace Core
{
    /// <summary>
    /// There is no explicit constructor, so a new instance has a filled dictionary but null
    /// references, and has handed no callbacks to its entries until addressPreferences runs.
    /// </summary>
    public class UserInterfaceInterceptor
    {

        /// <summary>
        /// Receives every message from Log as source, message and level, where the source is always
        /// the same fixed literal. If no handler is attached, messages are dropped without error.
        /// </summary>
        public Types.dlg_Void_StringStringEloglevel OnLogMessage = null;
        /// <summary>
        /// The keys are the names addressPreferences looks up with the indexer, so renaming a key
        /// here without renaming it there throws KeyNotFoundException when addressPreferences runs.
        /// In four entries (Broker, UseTls, Group_Id, Machine_Id) the first string passed to
        /// EntryAttitudes differs from the key, and lookups in this class go by the key only. The
        /// collection initializer calls Add for each pair, so a repeated key would throw
        /// ArgumentException during construction. There are 37 entries.
        /// </summary>
        public Dictionary<string, EntryAttitudes> PreferencesInterfaceObject = new Dictionary<string, EntryAttitudes>
        {
            //Function
            { "DistributedMode", new EntryAttitudes("DistributedMode","Setup", "DistributedMode","Selects if devices use their own topics, or every data is collected under nodes topics." ) },
            { "SPSMode", new EntryAttitudes("SPSMode", "Setup", "SPSMode", "Is used to add additional topic for selectable properties addable with the add-control in the node.") },

            //Logging
            { "Logfolder", new EntryAttitudes("Logfolder","Logging", "Logfolder","This selection contains the location where the application stores its logs." )},
            { "Logfilename", new EntryAttitudes("Logfilename","Logging", "Logfilename","Determines the name of the Logfile." )},
            { "MaxArchivedFiles", new EntryAttitudes("MaxArchivedFiles", "Logging","Number of Logfiles", "Determines the maximal number of created logfiles.")},
            { "ArchiveAboveSizeMB", new EntryAttitudes("ArchiveAboveSizeMB", "Logging","Maximal Logfile Size(MB)", "Once a logfile reaches the value ob MB selected, the Logfile will be archived.")},

            //Options
            { "NumShownDebugLines", new EntryAttitudes("NumShownDebugLines","Debug","Enable Debug", "This selection enables or disables debugging mode shall be removed on release." )},
            { "IsDebug", new EntryAttitudes("IsDebug", "Debug","Enable Debug", "This selection enables or disables debugging mode shall be removed on release.")},
            { "EnableAutomation", new EntryAttitudes("EnableAutomation", "EnableAutomation", "Enable Automation", "This selection enables or disables any command that is addressed to a device.")},
            { "LicenseWildcards", new EntryAttitudes("LicenseWildcards", "LicenseWildcards", "License Wildcards",
                "This selection allows input of up to 3 license wildcards.[\"WC1\", \"WC2\", \"WC3\"] It is possible to use long or short naming scheme. If the WC is related to Device it must be added with /Device. E.g.: \"NCon/Home/Maestro\"")},
            { "UsedDevices", new EntryAttitudes("UsedDevices", "UsedDevices", "Used Devices",
                "This selection allows input of used measuringclients.[\"CLI1\", \"CLI2\", \"CLI3\"] Supported are Simulator, PC-DMIS. E.g.: [\"PC-DMIS\", \"Simulator\", \"Maestro\"]")},

            //Dimentions
            { "Analysistype", new EntryAttitudes("Analysistype","Measuring Software", "Analysis Type","Inform about all dimensions or only critical." )},
            { "NumberOfDecimals", new EntryAttitudes("NumberOfDecimals", "Measuring Software","Dimension Decimals", "Select the number of decimals used for the dimensions here.")},

            //MqttSetup
            { "Broker", new EntryAttitudes("BrokerAddress", "MCI Connection", "MQTT Broker", "Enter the server address of the MQTT broker here.") },
            { "Port", new EntryAttitudes("Port", "MCI Connection", "Port", "Enter the server port here typical MQTT standard is 1883 or 8883 with TLS, But could also be different.") },
            { "UseTls", new EntryAttitudes("WithTls", "MCI Connection", "Enable TLS", "Security feature, the need for a certificate will come up and the connection setup is more complex.") },
            { "AllowUntrustedCertificates", new EntryAttitudes("AllowUntrustedCertificates", "MCI Connection", "Allow Untrusted Certificates ", "If true self signed certificates are allowed.") },
            { "IgnoreCertificateChainErrors", new EntryAttitudes("IgnoreCertificateChainErrors", "MCI Connection", "Ignore Certificate Chain Errors", "If true certificate chain errors are ignored") },
            { "IgnoreCertificateRevocationErrors", new EntryAttitudes("IgnoreCertificateRevocationErrors", "MCI Connection", "Ignore Certificate Revocation Errors", "If true revocation errors are ignored") },
            { "VerifyCertificateChain", new EntryAttitudes("VerifyCertificateChain", "MCI Connection", "Verify Certificate Chain", "Security feature, the need for a certificate will come up and the connection setup is more complex.") },
            { "TlsVersion", new EntryAttitudes("TlsVersion", "MCI Connection", "TLS Version", "Security feature, needs to match server/broker (versions 1,1.1,1.2,1.3).") },
            { "CertificatePath", new EntryAttitudes("CertificatePath", "MCI Connection", "Certificate", "Location of the server certificate.") },
            { "Username", new EntryAttitudes("Username", "MCI Connection", "Username", "Some MQTT setup may have the need for a Username.") },
            { "Password", new EntryAttitudes("Password", "MCI Connection", "Password", "Some MQTT setup may have the need for a Password.") },
            { "UserDefinedCommandTopic", new EntryAttitudes("UserDefinedCommandTopic", "MCI Connection", "User Defined Command Topic", "Is used to define a user topic. If left blank (\"\"), the node structure is LanreFen1.0/Group_Id/NCMD/Machine_Id for UseStandardMqtt=true, and spBv1.0/Group_Id/NCMD/Machine_Id for UseSparkplugProtobuf=true") },
            { "UserDefinedDataTopic", new EntryAttitudes("UserDefinedDataTopic", "MCI Connection", "User Defined Data Topic", "Is used to define a user topic. If left blank (\"\"), the node structure is LanreFen1.0/Group_Id/NDATA/Machine_Id for UseStandardMqtt=true, and spBv1.0/Group_Id/NDATA/Machine_Id for UseSparkplugProtobuf=true") },
            { "UserDefinedBirthTopic", new EntryAttitudes("UserDefinedBirthTopic", "MCI Connection", "User Defined Birth Topic", "Is used to define a user topic. If left blank (\"\"), the node structure is LanreFen1.0/Group_Id/NBIRTH/Machine_Id for UseStandardMqtt=true, and spBv1.0/Group_Id/NBIRTH/Machine_Id for UseSparkplugProtobuf=true") },
            { "UserDefinedDeathTopic", new EntryAttitudes("UserDefinedDeathTopic", "MCI Connection", "User Defined Death Topic", "Is used to define a user topic. If left blank (\"\"), the node structure is LanreFen1.0/Group_Id/NDEATH/Machine_Id for UseStandardMqtt=true, and spBv1.0/Group_Id/NDEATHMachine_Id for UseSparkplugProtobuf=true") },
            { "Group_Id", new EntryAttitudes("GroupId", "MCI Connection", "Group Id", "Is a custom selectable id for the application's location in the environment.") },
            { "Machine_Id", new EntryAttitudes("MachineId", "MCI Connection", "Machine Id", "Is a custom selectable id for the application but must be unique.") },
            { "ConnectionTimeoutMs", new EntryAttitudes("ConnectionTimeoutMs", "MCI Connection", "Connection Timeout", "Connection timeout for broker connection.") },
            { "UseStandardMqtt", new EntryAttitudes("UseStandardMqtt", "Use Standard Mqtt", "Machine Id", "If true, plain JSON-encoding is used for transmission. NOTE: Its not recommended to enable UseStandardMqtt and UseSparkplugProtobuf at the same time") },
            { "UseSparkplugProtobuf", new EntryAttitudes("UseSparkplugProtobuf", "Use Sparkplug Protobuf", "Machine Id", "If true, google protobuffering with sparkplug.proto is used for transmission. NOTE: Its not recommended to enable UseStandardMqtt and UseSparkplugProtobuf at the same time") },
            { "LifesignFrequencyInSeconds", new EntryAttitudes("LifesignFrequencyInSeconds", "MCI Connection", "LifesignFrequencyInSeconds", "Update timer.") },
            { "RetainBirthMessages", new EntryAttitudes("RetainBirthMessages", "MQTT Parameter", "RetainBirthMessages", "Retain Birth Messages") },
            { "RetainDataMessages", new EntryAttitudes("RetainDataMessages", "MQTT Parameter", "RetainDataMessages", "Retain Data Messages") },
            { "UseExtendedMetricNames", new EntryAttitudes("UseExtendedMetricNames", "MQTT Parameter", "UseExtendedMetricNames", "Use Extended Metric Names") },


        };

        /// <summary>
        /// Set by addressPreferences and used only for the overall CheckPreferences call in
        /// developmentFunctionPreferenceCorrection. It stays null until addressPreferences runs, so
        /// calling that method earlier throws NullReferenceException.
        /// </summary>
        private PreferencesManager m_preferenceManager = null;
        /// <summary>
        /// The preferences object whose section getters and setters the entries are bound to.
        /// Validation also reads its section fields directly, not through the entries.
        /// </summary>
        private SparkPreferences m_preferences = null;

        /// <summary>
        /// Every message goes out with the same source tag. Because of the null-conditional invoke,
        /// logging does nothing when OnLogMessage is unset.
        /// </summary>
        private void Log(string message, eLogLevel level)
        {
            OnLogMessage?.Invoke("preferecnes", message, level);
        }

        /// <summary>
        /// Stores both references first, so a later developmentFunctionPreferenceCorrection call
        /// validates this preferences object through this manager. It then hands callbacks to
        /// entries by key. Every key used here exists in the initializer above, so none of these
        /// lookups throws as long as the two lists stay in step. Calling the method again with a
        /// different preferences object passes new callbacks bound to that object. Whether they
        /// replace the earlier ones is decided by initGetCallback and initSetCallback.
        /// </summary>
        public void addressPreferences(SparkPreferences preferences, PreferencesManager preferencesManager)
        {
            m_preferenceManager = preferencesManager;
            m_preferences = preferences;

            // Each argument expression such as preferences.Function.getDistributedMode is
            // evaluated now. The entry is therefore tied to whatever section object preferences
            // holds at this moment, not to a section object assigned later. Read callbacks reach
            // 27 of the 37 entries. The four user-defined topic entries, UseStandardMqtt and
            // UseSparkplugProtobuf get no callback in this method.
            PreferencesInterfaceObject["DistributedMode"].initGetCallback(preferences.Function.getDistributedMode);
            PreferencesInterfaceObject["SPSMode"].initGetCallback(preferences.Function.getSPSMode);
            PreferencesInterfaceObject["Logfilename"].initGetCallback(preferences.Logger.getLogFileName);
            PreferencesInterfaceObject["Logfolder"].initGetCallback(preferences.Logger.getLogFolder);
            PreferencesInterfaceObject["IsDebug"].initGetCallback(preferences.Options.getIsDebug);
            PreferencesInterfaceObject["EnableAutomation"].initGetCallback(preferences.Options.getEnableAutomation);
            PreferencesInterfaceObject["LicenseWildcards"].initGetCallback(preferences.Options.getLicenseWildcards);
            PreferencesInterfaceObject["NumShownDebugLines"].initGetCallback(preferences.Options.getNumShownDebugLines);
            PreferencesInterfaceObject["MaxArchivedFiles"].initGetCallback(preferences.Logger.getMaxArchivedFiles);
            PreferencesInterfaceObject["ArchiveAboveSizeMB"].initGetCallback(preferences.Logger.getMaxAboveSizeMB);
            // UsedDevices receives a read callback here but no write callback in the second pass
            // below.
            PreferencesInterfaceObject["UsedDevices"].initGetCallback(preferences.DevicePreferences.getUsedDevices);
            PreferencesInterfaceObject["Analysistype"].initGetCallback(preferences.Dimentions.getAnalysisType);
            PreferencesInterfaceObject["NumberOfDecimals"].initGetCallback(preferences.Dimentions.getNumberOfDecimals);
            //MqttSetup
            PreferencesInterfaceObject["Broker"].initGetCallback(preferences.MqttSetup.getBrokerAddress);
            PreferencesInterfaceObject["Port"].initGetCallback(preferences.MqttSetup.getIPort);
            PreferencesInterfaceObject["ConnectionTimeoutMs"].initGetCallback(preferences.MqttSetup.getDConnectionTimeoutMs);
            PreferencesInterfaceObject["UseTls"].initGetCallback(preferences.MqttSetup.getWithTLS);
            PreferencesInterfaceObject["VerifyCertificateChain"].initGetCallback(preferences.MqttSetup.getVerifyCertificateChain);
            PreferencesInterfaceObject["TlsVersion"].initGetCallback(preferences.MqttSetup.getTlsVersion);
            PreferencesInterfaceObject["AllowUntrustedCertificates"].initGetCallback(preferences.MqttSetup.getAllowUntrustedCertificates);
            PreferencesInterfaceObject["IgnoreCertificateChainErrors"].initGetCallback(preferences.MqttSetup.getIgnoreCertificateChainErrors);
            PreferencesInterfaceObject["IgnoreCertificateRevocationErrors"].initGetCallback(preferences.MqttSetup.getIgnoreCertificateRevocationErrors);
            PreferencesInterfaceObject["CertificatePath"].initGetCallback(preferences.MqttSetup.getCertificatePath);
            PreferencesInterfaceObject["Username"].initGetCallback(preferences.MqttSetup.getUsername);
            PreferencesInterfaceObject["Password"].initGetCallback(preferences.MqttSetup.getPassword);
            PreferencesInterfaceObject["Group_Id"].initGetCallback(preferences.MqttSetup.getGroupid);
            PreferencesInterfaceObject["Machine_Id"].initGetCallback(preferences.MqttSetup.getMachineid);

            // Write callbacks are handed out in a second pass over 30 keys. Apart from
            // UsedDevices, this covers every key wired for reading above, plus four more at the
            // end.
            PreferencesInterfaceObject["DistributedMode"].initSetCallback(preferences.Function.setDistributedMode);
            PreferencesInterfaceObject["SPSMode"].initSetCallback(preferences.Function.setSPSMode);
            PreferencesInterfaceObject["Logfilename"].initSetCallback(preferences.Logger.setLogFileName);
            PreferencesInterfaceObject["Logfolder"].initSetCallback(preferences.Logger.setLogFolder);
            PreferencesInterfaceObject["IsDebug"].initSetCallback(preferences.Options.setIsDebug);
            PreferencesInterfaceObject["EnableAutomation"].initSetCallback(preferences.Options.setEnableAutomation);
            PreferencesInterfaceObject["LicenseWildcards"].initSetCallback(preferences.Options.setLicenseWildcards);
            PreferencesInterfaceObject["NumShownDebugLines"].initSetCallback(preferences.Options.setNumShownDebugLines);
            PreferencesInterfaceObject["MaxArchivedFiles"].initSetCallback(preferences.Logger.setMaxArchivedFiles);
            PreferencesInterfaceObject["ArchiveAboveSizeMB"].initSetCallback(preferences.Logger.setMaxAboveSizeMB);
            PreferencesInterfaceObject["Analysistype"].initSetCallback(preferences.Dimentions.setAnalysisType);
            PreferencesInterfaceObject["NumberOfDecimals"].initSetCallback(preferences.Dimentions.setNumberOfDecimals);
            //MqttSetup
            PreferencesInterfaceObject["Broker"].initSetCallback(preferences.MqttSetup.setBrokerAddress);
            PreferencesInterfaceObject["Port"].initSetCallback(preferences.MqttSetup.setIPort);
            PreferencesInterfaceObject["ConnectionTimeoutMs"].initSetCallback(preferences.MqttSetup.setDConnectionTimeoutMs);
            PreferencesInterfaceObject["UseTls"].initSetCallback(preferences.MqttSetup.setWithTLS);
            PreferencesInterfaceObject["VerifyCertificateChain"].initSetCallback(preferences.MqttSetup.setVerifyCertificateChain);
            PreferencesInterfaceObject["TlsVersion"].initSetCallback(preferences.MqttSetup.setTlsVersion);
            PreferencesInterfaceObject["AllowUntrustedCertificates"].initSetCallback(preferences.MqttSetup.setAllowUntrustedCertificates);
            PreferencesInterfaceObject["IgnoreCertificateChainErrors"].initSetCallback(preferences.MqttSetup.setIgnoreCertificateChainErrors);
            PreferencesInterfaceObject["IgnoreCertificateRevocationErrors"].initSetCallback(preferences.MqttSetup.setIgnoreCertificateRevocationErrors);
            PreferencesInterfaceObject["CertificatePath"].initSetCallback(preferences.MqttSetup.setCertificatePath);
            PreferencesInterfaceObject["Username"].initSetCallback(preferences.MqttSetup.setUsername);
            PreferencesInterfaceObject["Password"].initSetCallback(preferences.MqttSetup.setPassword);
            PreferencesInterfaceObject["Group_Id"].initSetCallback(preferences.MqttSetup.setGroupid);
            PreferencesInterfaceObject["Machine_Id"].initSetCallback(preferences.MqttSetup.setMachineid);
            // These last four entries, LifesignFrequencyInSeconds through UseExtendedMetricNames,
            // receive a write callback but no read callback in this method.
            PreferencesInterfaceObject["LifesignFrequencyInSeconds"].initSetCallback(preferences.MqttSetup.setLifesignFrequencyInSeconds);
            PreferencesInterfaceObject["RetainBirthMessages"].initSetCallback(preferences.MqttSetup.setRetainBirthMessages);
            PreferencesInterfaceObject["RetainDataMessages"].initSetCallback(preferences.MqttSetup.setRetainDataMessages);
            PreferencesInterfaceObject["UseExtendedMetricNames"].initSetCallback(preferences.MqttSetup.setUseExtendedMetricNames);





        }

        /// <summary>
        /// Calls get on every one of the 37 entries in dictionary enumeration order, including
        /// entries that addressPreferences never gave a read callback. Any value get returns is
        /// discarded, so whatever get does with its stored callback is the method's only effect.
        /// </summary>
        public void updateValues()
        {
            foreach (var kvp in PreferencesInterfaceObject)
            {
                // The result of get is not kept, so callers cannot see the values read here.
                kvp.Value.get();
            }
        }
        public void parseAndAssignValues(string jsonString)
        {

        }


        /// <summary>
        /// Validates the whole configuration through the preferences manager. When that fails, it
        /// logs which logging, debug, automation, dimension and broker connection settings are
        /// rejected, once, and returns.
        /// </summary>
        public void developmentFunctionPreferenceCorrection()
        {
            // The empty string is never read. CheckPreferences assigns errMsg through its out
            // parameter before anything looks at it.
            string errMsg = "";
            // When CheckPreferences on the manager fails for the stored preferences, every
            // individual check below runs and each one that fails is logged.
            if (!m_preferenceManager.CheckPreferences(m_preferences, out errMsg))
            {
                // errMsg is an out argument, so every check overwrites it. Clearing it here keeps
                // the manager's message out of the first check's result.
                errMsg = "";
                // The same checkLogName rule validates both the log folder and the log file name.
                // Both failures log a fixed text, so the reason checkLogName puts into errMsg is
                // not reported for either. Like every check in this block, it only reads
                // m_preferences and changes nothing.
                if (!checkFunctions.checkLogName(m_preferences.Logger.LogFolder, out errMsg))
                {
                    Log("Logfolder is not present, plaese edit configuration file.", eLogLevel.Error);
                }
                if (!checkFunctions.checkLogName(m_preferences.Logger.LogFileName, out errMsg))
                {
                    Log("Logfilename is not present, plaese edit configuration file.", eLogLevel.Error);
                }
                // IsDebug and EnableAutomation also log fixed texts when checkTrueOrFalse fails.
                // From the licence wildcard check on, each failure logs the errMsg returned by its
                // check function, so checkFunctions decides the wording of those log lines.
                if (!checkFunctions.checkTrueOrFalse(m_preferences.Options.IsDebug, out errMsg))
                {
                    Log("IsDebug could only be true or false, plaese edit configuration file.", eLogLevel.Error);
                }
                if (!checkFunctions.checkTrueOrFalse(m_preferences.Options.EnableAutomation, out errMsg))
                {
                    Log("EnableAutomation could only be true or false, plaese edit configuration file.", eLogLevel.Error);
                }

                // errMsg is logged as the check returned it. If a check fails and leaves errMsg
                // empty, an empty error line is still logged.
                if (!checkFunctions.checkLicenseWildcard(m_preferences.Options.LicenseWildcards, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                if (!checkFunctions.checkNumDebugLines(m_preferences.Options.NumShownDebugLines, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                // checkArchiveSizes validates MaxArchivedFiles here, and below also
                // ArchiveAboveSizeMB, Port and ConnectionTimeoutMs. Any rule it enforces applies
                // to all four values, so changing it also changes how the broker port and timeout
                // are accepted.
                if (!checkFunctions.checkArchiveSizes(m_preferences.Logger.MaxArchivedFiles, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                if (!checkFunctions.checkArchiveSizes(m_preferences.Logger.ArchiveAboveSizeMB, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                // The two dimension settings each have their own check function, matching the
                // Analysistype and NumberOfDecimals entries in the table.
                if (!checkFunctions.checkAnalysisType(m_preferences.Dimentions.AnalysisType, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                if (!checkFunctions.checkNumberOfDecimals(m_preferences.Dimentions.NumberOfDecimals, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                // The broker connection checks read MqttSetup fields directly (Broker, Port,
                // UseTLS and so on) rather than going through the entry callbacks. For example, if
                // only the broker address and port fail, exactly two error lines are logged: the
                // texts returned by checkBrokerAddress and checkArchiveSizes, in that order.
                if (!checkFunctions.checkBrokerAddress(m_preferences.MqttSetup.Broker, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                if (!checkFunctions.checkArchiveSizes(m_preferences.MqttSetup.Port, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                if (!checkFunctions.checkArchiveSizes(m_preferences.MqttSetup.ConnectionTimeoutMs, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                // UseTLS and VerifyCertificateChain go through the same true-or-false rule as
                // IsDebug and EnableAutomation. Here, though, the check's own message is logged
                // instead of a fixed text.
                if (!checkFunctions.checkTrueOrFalse(m_preferences.MqttSetup.UseTLS, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                if (!checkFunctions.checkTrueOrFalse(m_preferences.MqttSetup.VerifyCertificateChain, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                // The TLS version and certificate path have dedicated checks. Their failure texts
                // come entirely from checkTlsVersion and checkCertificatePath.
                if (!checkFunctions.checkTlsVersion(m_preferences.MqttSetup.TlsVersion, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                if (!checkFunctions.checkCertificatePath(m_preferences.MqttSetup.CertificatePath, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                // Username and Password share checkUserPassword, so one rule governs both values.
                // The same message text may appear twice when both fail.
                if (!checkFunctions.checkUserPassword(m_preferences.MqttSetup.Username, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                if (!checkFunctions.checkUserPassword(m_preferences.MqttSetup.Password, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                // Group and machine ids share checkGroupMachineId in the same way, so both ids
                // must satisfy one rule.
                if (!checkFunctions.checkGroupMachineId(m_preferences.MqttSetup.Group_id, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                if (!checkFunctions.checkGroupMachineId(m_preferences.MqttSetup.Machine_id, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                // The lifesign frequency has its own check. It and the three true-or-false checks
                // after it validate settings that addressPreferences wires for writing only.
                if (!checkFunctions.checkLifesignFrequency(m_preferences.MqttSetup.LifesignFrequencyInSeconds, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                // None of the checks returns early, so a single call can log up to 25 errors, one
                // per failed check, in the fixed order of this block. Nothing is logged at all
                // when CheckPreferences succeeds.
                if (!checkFunctions.checkTrueOrFalse(m_preferences.MqttSetup.RetainBirthMessages, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                if (!checkFunctions.checkTrueOrFalse(m_preferences.MqttSetup.RetainDataMessages, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
                if (!checkFunctions.checkTrueOrFalse(m_preferences.MqttSetup.UseExtendedMetricNames, out errMsg))
                {
                    Log(errMsg, eLogLevel.Error);
                }
            }
        }

    }
}
