/*
 * Validators for individual preference values, each taking a boxed value and returning pass or
 * fail with a reason in an out message. CheckPreferences calls them through a name-to-function
 * table and appends the message only on failure. Most convert the value with ToString and test it
 * as text; checkAnalysisType, checkClientPopulation and checkLicenseWildcard cast it instead.
 * Several validators accept every input and act as placeholders so that their setting counts as
 * known. checkProgramFolder differs by creating the folder when it is missing, so it changes the
 * file system.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Core
{
    public class checkFunctions
    {
        /// <summary>
        /// Creates the folder if needed and passes only when the folder exists afterwards.
        /// </summary>
        public static bool checkProgramFolder(object programfolderSelection, out string message)
        {
            string folderPath = programfolderSelection.ToString();
            if ((string.IsNullOrEmpty(folderPath)))
            {
                message = "the selected folder shall not be empty, please setup in preferences.";
                return false;
            }


            bool pathIsValid = false;

            //try to get path attributes, in case it exists this will succeed. if not, it creates the folder
            try
            {
                // Path.GetFullPath is called for its exceptions on malformed paths; this block
                // swallows every exception because the second block decides validity.
                string fullPath = Path.GetFullPath(folderPath);
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                    pathIsValid = true;
                }
            }
            catch { }//catch just in case, this is just to create the path if not existing.


            try
            {
                // Re-checks existence so an already existing folder also passes; a malformed path
                // throws one of the listed exceptions and leaves pathIsValid false.
                string fullPath = Path.GetFullPath(folderPath);
                if (Directory.Exists(folderPath))
                    pathIsValid = true;
            }
            catch (ArgumentException) { }
            catch (System.Security.SecurityException) { }
            catch (NotSupportedException) { }
            catch (PathTooLongException) { }

            if (!pathIsValid)
            {
                message = "the selected folder is not valid and could not be created, please setup in preferences.";
                return false;

            }


            message = "";
            return true;
        }

        //mosquitto path: used exclusively in debug mode to make mosquitto client and server compatible with windows on Simulator.
        public static bool checkDebugMosquittoPath(object programfolderSelection, out string message)
        {
            // Checks only that the folder exists, without creating it.
            string folderPath = programfolderSelection.ToString();
            if ((string.IsNullOrEmpty(folderPath)))
            {
                message = "the selected folder shall not be empty, please setup in preferences.";
                return false;
            }


            bool pathIsValid = false;

            try
            {
                string fullPath = Path.GetFullPath(folderPath);
                if (Directory.Exists(folderPath))
                    pathIsValid = true;
            }
            catch (ArgumentException) { }
            catch (System.Security.SecurityException) { }
            catch (NotSupportedException) { }
            catch (PathTooLongException) { }

            if (!pathIsValid)
            {
                message = "the selected folder could not be found, please setup in preferences.";
                return false;

            }


            // Passes while still setting a message, so a caller that shows messages on success
            // gets a warning.
            message = "the path was found but this option is only valid during development and should be removed.";
            return true;
        }

        public static bool checkLogName(object logname, out string message)
        {
            string name = logname.ToString();
            if ((string.IsNullOrEmpty(name)))
            {
                message = "could not be NULL or empty, please setup in preferences.";
                return false;
            }
            message = "";
            return true;
        }

        /// <summary>
        /// Requires a whole number of at least zero; "12" passes, "-3" fails, and "abc" fails on
        /// TryParse, which leaves size_int at 0, so the third test does not change the result.
        /// </summary>
        public static bool checkArchiveSizes(object size, out string message)
        {
            message = "";
            bool modelValue = true;
            string size_str = size.ToString();
            if ((string.IsNullOrEmpty(size_str)))
            {
                message = "must be a number >= 0, please setup in preferences.";
                modelValue = false;
            }
            int size_int;
            if (int.TryParse(size_str, out size_int) != true)
            {
                message = "must be a number >= 0, please setup in preferences.";
                modelValue = false;
            }
            if (size_int < 0)
            {
                message = "must be a number >= 0, please setup in preferences.";
                modelValue = false;
            }
            return modelValue;
        }

        /// <summary>
        /// Same shape as checkArchiveSizes but excludes zero: "0" fails, "1" passes.
        /// </summary>
        public static bool checkNumDebugLines(object size, out string message)
        {
            message = "";
            bool modelValue = true;
            string size_str = size.ToString();
            if ((string.IsNullOrEmpty(size_str)))
            {
                message = "must be a number > 0, please setup in preferences.";
                modelValue = false;
            }
            int size_int;
            if (int.TryParse(size_str, out size_int) != true)
            {
                message = "must be a number > 0, please setup in preferences.";
                modelValue = false;
            }
            if ((size_int > 0) != true)
            {
                message = "must be a number > 0, please setup in preferences.";
                modelValue = false;
            }
            return modelValue;
        }

        /// <summary>
        /// Compares text, so it passes a boxed bool, whose ToString is "True" or "False", but fails
        /// the string "true" in lower case.
        /// </summary>
        public static bool checkTrueOrFalse(object selection, out string message)
        {
            message = "";
            if ((selection.ToString() != "True") && (selection.ToString() != "False"))
            {
                message = "must be either true or false.";
                return false;
            }
            return true;
        }

        public static bool checkClientPopulation(object clientList, out string message)
        {
            message = "";
            bool modelValue = true;
            // The cast requires a List<string>; each entry must match the allowed names exactly,
            // including case.
            List<string> valueList = (List<string>)clientList;
            List<string> allowedClient = new List<string>()
            {
                "PC-DMIS",
                "Blade",
                "Quindos",
                "Simulator",
                "Maestro",
                "Controllino"
            };
            foreach (string value in valueList)
            {
                if (allowedClient.Contains(value) != true)
                {
                    modelValue = false;
                    // Each unsupported entry overwrites the message, so only the last bad entry is
                    // reported though all are checked.
                    message = value + " is not supported PC-DMIS, Blade, Quindos or Simulator are currently available clients, check for misspelling";
                }
            }
            return modelValue;
        }

        public static bool checkAnalysisType(object size, out string message)
        {
            message = "";
            bool modelValue = true;
            string size_str = size.ToString();
            if ((string.IsNullOrEmpty(size_str)))
            {
                message = "only supports 0: AllDimensions, 1: CriticalDimensions.";
                modelValue = false;
            }

            // Casts directly to int rather than parsing, so the value must already be a boxed int;
            // only 0 and 1 pass.
            int size_int = (int)size;
            if (size_int < 0)
            {
                message = "only supports 0: AllDimensions, 1: CriticalDimensions.";
                modelValue = false;
            }
            if (size_int > 1)
            {
                message = "only supports 0: AllDimensions, 1: CriticalDimensions.";
                modelValue = false;
            }
            return modelValue;
        }

        /// <summary>
        /// Accepts whole numbers 1 to 5: "0" and "6" fail, "3" passes.
        /// </summary>
        public static bool checkNumberOfDecimals(object size, out string message)
        {
            message = "";
            bool modelValue = true;
            string size_str = size.ToString();
            if ((string.IsNullOrEmpty(size_str)))
            {
                message = "decimals are selectable from 1 to 5 decimals.";
                modelValue = false;
            }

            int size_int;
            if (int.TryParse(size_str, out size_int) != true)
            {
                message = "decimals are selectable from 1 to 5 decimals.";
                modelValue = false;

            }
            if ((size_int > 0) != true)
            {
                message = "decimals are selectable from 1 to 5 decimals.";
                modelValue = false;

            }
            if (size_int > 5)
            {
                message = "decimals are selectable from 1 to 5 decimals.";
                modelValue = false;
            }
            return modelValue;
        }

        public static bool checkBrokerAddress(object address, out string message)
        {
            message = "";
            bool modelValue = true;
            string size_str = address.ToString();
            // Accepts any address; the string conversion has no effect on the result.
            return modelValue;
        }

        public static bool checkTlsVersion(object version, out string message)
        {
            message = "";
            bool modelValue = true;
            if (string.IsNullOrEmpty(version.ToString()))
            {
                message = "the selected TLS version is not valid, please check preferences.";
                return false;
            }
            return modelValue;
        }

        public static bool checkCertificatePath(object path, out string message)
        {
            message = "";
            bool modelValue = true;
            // An empty path passes, meaning no certificate; a non-empty path must name an existing
            // file.
            if (!string.IsNullOrEmpty(path.ToString()))
            {
                if (!File.Exists(path.ToString()))
                {
                    message = "the selected path is not valid, please check preferences.";
                    return false;
                }
            }
            return modelValue;
        }

        public static bool checkGroupMachineId(object path, out string message)
        {
            message = "";
            bool modelValue = true;
            // Both group and machine id must give non-empty text.
            if (string.IsNullOrEmpty(path.ToString()))
            {
                message = "this parameter may never be empty, please check preferences.";
                return false;
            }
            return modelValue;
        }

        public static bool checkUserPassword(object path, out string message)
        {
            message = "";
            bool modelValue = true;
            //let the user decide what they want.
            return modelValue;
        }

        public static bool checkBladeOuptutFile(object path, out string message)
        {
            message = "";
            bool modelValue = true;
            //this is a path we can't really check, since C:/blade may or may not exist.
            //would be good to check trailing slash, but this is so blade specific it will just become buggy.
            return modelValue;
        }

        /// <summary>
        /// Topics are not checked; any value passes.
        /// </summary>
        public static bool checkUserDefinedTopic(object path, out string message)
        {
            message = "";
            bool modelValue = true;
            return modelValue;
        }

        /// <summary>
        /// Parses as double, so fractions are allowed: "0.5" passes, "0" fails; parsing uses the
        /// current culture's decimal separator.
        /// </summary>
        public static bool checkLifesignFrequency(object frequency, out string message)
        {
            message = "";
            bool modelValue = true;
            string size_str = frequency.ToString();
            if ((string.IsNullOrEmpty(size_str)))
            {
                message = "must be a number > 0, please setup in preferences.";
                modelValue = false;
            }
            double size_int;
            if (double.TryParse(size_str, out size_int) != true)
            {
                message = "must be a number > 0, please setup in preferences.";
                modelValue = false;
            }
            if ((size_int > 0.0) != true)
            {
                message = "must be a number > 0, please setup in preferences.";
                modelValue = false;
            }
            return modelValue;
        }

        public static bool checkLicenseWildcard(object wildcard, out string message)
        {
            bool modelValue = true;
            try
            {
                // Passes only when the value casts to List<string>; the cast exception's message
                // becomes the reason on failure.
                List<string> listofStrings = (List<string>)wildcard;
                message = "";
            }
            catch (Exception ex)
            {
                message = ex.Message;
                modelValue = false;
            }
            return modelValue;
        }


        /// <summary>
        /// Accepts every value; it is not registered in the CheckPreferences table.
        /// </summary>
        public static bool checkUseMiddleware(object wildcard, out string message)
        {
            message = "";
            bool modelValue = true;
            return modelValue;
        }
    }
}
