/*
 * Checks the preferences layer against a fresh temporary folder. A PreferencesManager reads,
 * writes and validates SparkPreferences there. The section setters and the masked log line are
 * tested directly on a SparkPreferences object. A UserInterfaceInterceptor is bound to the same
 * preferences, and its named entries are read and set. Its correction routine is run while its log
 * callback is captured.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Core;
using Xunit;

namespace MCI.Tests
{
    public class PreferencesTests : IDisposable
    {
        /// <summary>
        /// CreateTempSubdirectory makes a uniquely named folder. xUnit builds a new instance for
        /// each test, so each test gets its own folder and configuration file.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            // Recursive delete, so the configuration file a test wrote does not stop the folder
            // from being removed.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ReadAndWritePreferences()
        {
            PreferencesManager manager = new PreferencesManager(folder);
            // With no file yet, the read does not fail. It returns defaults (Port 1883) and puts a
            // "not found" text in error.
            SparkPreferences defaults = manager.ReadPreferences(out string error);
            Assert.Equal(1883, defaults.MqttSetup.Port);
            Assert.Contains("not found", error);

            defaults.MqttSetup.Machine_id = "written";
            // A write followed by a read round-trips the changed Machine_id. A successful read
            // sets error to an empty string, not null.
            Assert.True(manager.WritePreferences(out error, defaults));
            Assert.Equal("written", manager.ReadPreferences(out error).MqttSetup.Machine_id);
            Assert.Equal(string.Empty, error);

            // Malformed JSON at the path from getConfigurationFile makes the read return null,
            // with an error prefixed "ReadPreferences exc:".
            File.WriteAllText(manager.getConfigurationFile(), "{ not json");
            Assert.Null(manager.ReadPreferences(out error));
            Assert.StartsWith("ReadPreferences exc:", error);
        }

        [Fact]
        public void CheckPreferencesReportsEveryBadValue()
        {
            PreferencesManager manager = new PreferencesManager(folder);
            SparkPreferences preferences = new SparkPreferences();
            // Defaults pass. The error is passed as the assertion message so a failure shows what
            // was rejected.
            Assert.True(manager.CheckPreferences(preferences, out string error), error);

            preferences.Logger.LogFolder = "";
            preferences.Dimentions.NumberOfDecimals = 9;
            preferences.DevicePreferences.UsedDevices.Add("Unknown");
            preferences.MqttSetup.Group_id = "";
            // Four bad values are set at once. The loop expects each setting name followed by a
            // space in one error text, so the check goes on past the first failure.
            Assert.False(manager.CheckPreferences(preferences, out error));
            foreach (string name in new[] { "LogFolder", "NumberOfDecimals", "UsedDevices", "Group_id" })
            {
                Assert.Contains(name + " ", error);
            }
        }

        [Fact]
        public void SettersRefuseWhatTheirCheckRefusesAndTheLogMasksSecrets()
        {
            SparkPreferences preferences = new SparkPreferences();
            // A refused setter leaves the value untouched: 9 is rejected and NumberOfDecimals
            // stays at its default of 4.
            Assert.False(preferences.Dimentions.setNumberOfDecimals(9, out string error));
            Assert.Equal(4, preferences.Dimentions.NumberOfDecimals);
            Assert.False(preferences.MqttSetup.setMachineid("", out error));
            Assert.True(preferences.MqttSetup.setMachineid("new", out error));
            Assert.Equal("new", preferences.MqttSetup.Machine_id);

            preferences.MqttSetup.Password = "topsecret";
            // The log line replaces Password and Broker with *** and never contains the password
            // text.
            string line = preferences.MqttSetup.FormatPreferencesforLog();
            Assert.Contains("Password=***,", line);
            Assert.Contains("Broker=***,", line);
            Assert.DoesNotContain("topsecret", line);
        }

        [Fact]
        public void InterceptorEntriesReadAndWriteThePreferences()
        {
            SparkPreferences preferences = new SparkPreferences();
            preferences.DevicePreferences.UsedDevices.Add("Simulator");
            UserInterfaceInterceptor interceptor = new UserInterfaceInterceptor();
            interceptor.addressPreferences(preferences, new PreferencesManager(folder));
            // updateValues is called before the entries are read, so the UsedDevices entry shows
            // the "Simulator" just added, typed "StringArray".
            interceptor.updateValues();

            Assert.Equal(new List<string> { "Simulator" }, interceptor.PreferencesInterfaceObject["UsedDevices"].value);
            Assert.Equal("StringArray", interceptor.PreferencesInterfaceObject["UsedDevices"].type);
            // Setting through an entry writes through to the preferences object. An empty group id
            // is refused here as it is by the setter.
            Assert.True(interceptor.PreferencesInterfaceObject["Port"].set(1884, out string error));
            Assert.Equal(1884, preferences.MqttSetup.Port);
            Assert.False(interceptor.PreferencesInterfaceObject["Group_Id"].set("", out error));
        }

        [Fact]
        public void CorrectionLogsEachFailingSettingOnceAndReturns()
        {
            SparkPreferences preferences = new SparkPreferences();
            preferences.Logger.LogFileName = "";
            preferences.MqttSetup.Machine_id = "";
            UserInterfaceInterceptor interceptor = new UserInterfaceInterceptor();
            interceptor.addressPreferences(preferences, new PreferencesManager(folder));
            List<string> logged = new List<string>();
            interceptor.OnLogMessage = (sender, message, level) => logged.Add(message);

            // Runs the correction routine on a worker with a 5-second bound, so the test also
            // fails if the routine never returns.
            Assert.True(System.Threading.Tasks.Task.Run(interceptor.developmentFunctionPreferenceCorrection).Wait(5000));

            // Exactly two messages are logged, one per broken setting, in this order and with this
            // exact wording.
            Assert.Equal(new[] { "Logfilename is not present, plaese edit configuration file.", "this parameter may never be empty, please check preferences." }, logged);
        }
    }
}
