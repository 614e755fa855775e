/*
 * Loads, saves, deletes and validates one JSON preferences file, "Node.json" inside a folder given
 * at construction. ReadPreferences and WritePreferences convert between that file and a
 * SparkPreferences object with Newtonsoft.Json. CheckPreferences walks the object by reflection:
 * each public property of SparkPreferences is a group object, and each property of a group is one
 * setting. Each setting is matched by upper-cased name to a validator in checkFunctions. Every
 * error is collected into one message instead of stopping at the first failure. All file
 * operations go through the shared configfile path, so the folder must be right when the manager
 * is created.
 */
using Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Core
{
    /// <summary>
    /// The preference class, handling all the reading and writing to preference files.
    /// Primary goal is with a given "folder" path, file is always "Node.json"
    /// </summary>
    public class PreferencesManager
    {
        /// <summary>
        /// Holds the file path used by every read, write and delete; the only constructor replaces
        /// this bare file name with the folder-qualified path.
        /// </summary>
        string configfile = "Node.json";

        /// <summary>
        /// Constructor, will create the full path to the preferences file.
        /// </summary>
        /// <param name="pathToPreferencesFile">selected folder containing Node.json</param>
        public PreferencesManager(string pathToPreferencesFile)
        {
            // Path.Combine keeps the file name fixed, so the argument must be the containing
            // folder, not the file itself.
            configfile = Path.Combine(pathToPreferencesFile, "Node.json");
        }

        /// <summary>
        /// Checks the Preferences are valid. By checking that there are no key missing, and no invalid values. Reports in @strError
        /// </summary>
        /// <param name="prefs"></param>
        /// <param name="strError"></param>
        /// <returns></returns>
        public bool CheckPreferences(SparkPreferences prefs, out string strError)
        {
            strError = string.Empty;
            bool result = true;

            // Settings that must appear somewhere in the groups; each one found is removed below,
            // and any left over is reported as missing. Keys such as TLSVERSION or USELIFESIGN
            // have validators but are absent here, so they are checked when present but never
            // required.
            List<string> propsToFind = new List<string>()
            { "DISTRIBUTEDMODE", "SPSMODE" ,"LOGFOLDER","LOGFILENAME","MAXARCHIVEDFILES","ARCHIVEABOVESIZEMB", "ISDEBUG","NUMSHOWNDEBUGLINES","ENABLEAUTOMATION","LICENSEWILDCARDS","USEDDEVICES",
                "ANALYSISTYPE","NUMBEROFDECIMALS","BROKER","PORT","CONNECTIONTIMEOUTMS","USETLS","ALLOWUNTRUSTEDCERTIFICATES","IGNORECERTIFICATECHAINERRORS","IGNORECERTIFICATEREVOCATIONERRORS",
                "CERTIFICATEPATH","GROUP_ID","MACHINE_ID","USERNAME","PASSWORD",
                "VERIFYCERTIFICATECHAIN",
                "RETAINBIRTHMESSAGES","RETAINDATAMESSAGES",
                "USEEXTENDEDMETRICNAMES"

            };

            // Maps each upper-cased setting name to its validator; Dictionary.Add throws on a
            // repeated key, so registering a name twice makes every call fail. PORT and
            // CONNECTIONTIMEOUTMS reuse the non-negative integer check of checkArchiveSizes.
            Dictionary<string, Types.dlg_Bool_Object_OutString_Preference_Handler> checkFunctionDictionary = new Dictionary<string, Types.dlg_Bool_Object_OutString_Preference_Handler>();
            checkFunctionDictionary.Add("DISTRIBUTEDMODE", checkFunctions.checkTrueOrFalse);
            checkFunctionDictionary.Add("SPSMODE", checkFunctions.checkTrueOrFalse);
            checkFunctionDictionary.Add("LOGFOLDER", checkFunctions.checkLogName);
            checkFunctionDictionary.Add("LOGFILENAME", checkFunctions.checkLogName);
            checkFunctionDictionary.Add("MAXARCHIVEDFILES", checkFunctions.checkArchiveSizes);
            checkFunctionDictionary.Add("ARCHIVEABOVESIZEMB", checkFunctions.checkArchiveSizes);
            checkFunctionDictionary.Add("NUMSHOWNDEBUGLINES", checkFunctions.checkNumDebugLines);
            checkFunctionDictionary.Add("ISDEBUG", checkFunctions.checkTrueOrFalse);
            checkFunctionDictionary.Add("ENABLEAUTOMATION", checkFunctions.checkTrueOrFalse);
            checkFunctionDictionary.Add("LICENSEWILDCARDS", checkFunctions.checkLicenseWildcard);
            checkFunctionDictionary.Add("USEDDEVICES", checkFunctions.checkClientPopulation);
            checkFunctionDictionary.Add("ANALYSISTYPE", checkFunctions.checkAnalysisType);
            checkFunctionDictionary.Add("NUMBEROFDECIMALS", checkFunctions.checkNumberOfDecimals);
            checkFunctionDictionary.Add("BROKER", checkFunctions.checkBrokerAddress);
            checkFunctionDictionary.Add("PORT", checkFunctions.checkArchiveSizes);
            checkFunctionDictionary.Add("CONNECTIONTIMEOUTMS", checkFunctions.checkArchiveSizes);
            checkFunctionDictionary.Add("USETLS", checkFunctions.checkTrueOrFalse);
            checkFunctionDictionary.Add("ALLOWUNTRUSTEDCERTIFICATES", checkFunctions.checkTrueOrFalse);
            checkFunctionDictionary.Add("IGNORECERTIFICATECHAINERRORS", checkFunctions.checkTrueOrFalse);
            checkFunctionDictionary.Add("IGNORECERTIFICATEREVOCATIONERRORS", checkFunctions.checkTrueOrFalse);
            checkFunctionDictionary.Add("VERIFYCERTIFICATECHAIN", checkFunctions.checkTrueOrFalse);
            checkFunctionDictionary.Add("TLSVERSION", checkFunctions.checkTlsVersion);
            checkFunctionDictionary.Add("CERTIFICATEPATH", checkFunctions.checkCertificatePath);
            checkFunctionDictionary.Add("GROUP_ID", checkFunctions.checkGroupMachineId);
            checkFunctionDictionary.Add("MACHINE_ID", checkFunctions.checkGroupMachineId);
            checkFunctionDictionary.Add("USERNAME", checkFunctions.checkUserPassword);
            checkFunctionDictionary.Add("PASSWORD", checkFunctions.checkUserPassword);
            checkFunctionDictionary.Add("USESTANDARDMQTT", checkFunctions.checkTrueOrFalse);
            checkFunctionDictionary.Add("USESPARKPLUGPROTOBUF", checkFunctions.checkTrueOrFalse);
            checkFunctionDictionary.Add("USERDEFINEDCOMMANDTOPIC", checkFunctions.checkUserDefinedTopic);
            checkFunctionDictionary.Add("USERDEFINEDDATATOPIC", checkFunctions.checkUserDefinedTopic);
            checkFunctionDictionary.Add("USERDEFINEDDEATHTOPIC", checkFunctions.checkUserDefinedTopic);
            checkFunctionDictionary.Add("USERDEFINEDBIRTHTOPIC", checkFunctions.checkUserDefinedTopic);
            checkFunctionDictionary.Add("USELIFESIGN", checkFunctions.checkTrueOrFalse);
            checkFunctionDictionary.Add("LIFESIGNFREQUENCYINSECONDS", checkFunctions.checkLifesignFrequency);
            checkFunctionDictionary.Add("RETAINBIRTHMESSAGES", checkFunctions.checkTrueOrFalse);
            checkFunctionDictionary.Add("RETAINDATAMESSAGES", checkFunctions.checkTrueOrFalse);
            checkFunctionDictionary.Add("USEEXTENDEDMETRICNAMES", checkFunctions.checkTrueOrFalse);

            //check if something is missing from preference file.
            IEnumerable<PropertyInfo> properties = typeof(SparkPreferences).GetProperties();
            strError = string.Empty;
            // Outer loop visits the groups of SparkPreferences; the inner loop reads each group's
            // own public properties as the individual settings.
            foreach (PropertyInfo property in properties)
            {
                object propValue = property.GetValue(prefs);
                // The runtime type of the group value is used, so settings declared on a derived
                // group type are checked too.
                var subProperties = propValue.GetType().GetProperties();

                foreach (var subItem in subProperties)
                {
                    object subItemValue = subItem.GetValue(propValue);
                    // A setting with no validator is not skipped but counted as an error, so every
                    // new setting needs a dictionary entry.
                    if (!checkFunctionDictionary.ContainsKey(subItem.Name.ToUpper()))
                    {
                        strError = strError + subItem.Name + " is not a valid option.\n";
                        result = false;
                    }
                    else
                    {
                        string retMessage = "";
                        // Validators receive the raw boxed value; for example a group property
                        // Port holding -1 maps to PORT, fails checkArchiveSizes, and adds "Port
                        // must be a number >= 0, please setup in preferences." to the error text.
                        bool checkResult = checkFunctionDictionary[subItem.Name.ToUpper()](subItemValue, out retMessage);
                        if (checkResult != true)
                        {
                            strError = strError + subItem.Name + " " + retMessage + "\n";
                            result = false;
                        }
                        // Removing an absent name does nothing, so a setting that appears in two
                        // groups is validated twice but cannot cause an error here.
                        propsToFind.Remove(subItem.Name.ToUpper());
                    }
                }
            }
            // Leftover names are appended as one comma-separated line after the per-setting
            // errors.
            if (propsToFind.Count != 0)
            {
                strError = strError + "Error: the following properties have not been found in the relevant file: " + string.Join(",", propsToFind);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Deletes the current preferences file (path must have been set when opening.
        /// </summary>
        public void removeConfigurationFile()
        {
            // The existence check means a missing file is a silent no-op rather than an error.
            if (File.Exists(configfile))
            {
                File.Delete(configfile);
            }
        }

        /// <summary>
        /// Returns the full path to the used configuration file.
        /// </summary>
        /// <returns></returns>
        public string getConfigurationFile()
        {
            return configfile;
        }

        /// <summary>
        /// Serializes the whole object as indented JSON; any exception is turned into a false
        /// return with its message in strError.
        /// </summary>
        public bool WritePreferences(out string strError, SparkPreferences prefs)
        {
            string jsonFormattedString;
            try
            {
                jsonFormattedString = JsonConvert.SerializeObject(prefs, Formatting.Indented);
                // StreamWriter with a path creates the file or replaces its contents, so the
                // previous file is fully overwritten; the folder must already exist.
                using (StreamWriter outputFile = new StreamWriter(configfile))
                {
                    outputFile.Write(jsonFormattedString);
                }
                strError = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                strError = "MainNode Write preferences: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Has three outcomes: a deserialized object with empty strError, a default
        /// SparkPreferences plus an error when the file is missing, or null plus an error when
        /// reading or parsing throws.
        /// </summary>
        public SparkPreferences ReadPreferences(out string strError)
        {
            try
            {
                strError = string.Empty;

                if (!File.Exists(configfile))
                {
                    strError = "MainNode File " + configfile + " not found";
                    // A missing file yields default values instead of null, so callers must look
                    // at strError to tell defaults from a loaded file.
                    return new SparkPreferences();
                }
                string json;
                using (StreamReader sr = new StreamReader(configfile))
                {
                    json = sr.ReadToEnd();
                }
                return Newtonsoft.Json.JsonConvert.DeserializeObject<SparkPreferences>(json);
            }
            catch (Exception ex)
            {
                strError = "ReadPreferences exc:" + ex.Message;
                // Unlike the missing-file case, failures here return null, so callers must
                // null-check before using the result.
                return null;
            }
        }
    }
}
