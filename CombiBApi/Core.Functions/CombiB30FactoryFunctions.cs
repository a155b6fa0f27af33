/*
 * Reads, writes and verifies a device's factory identification values (WSA number, BGR number,
 * version number, production week and year, software id and verifier id) over the current
 * connection, and keeps them in the settings object resolved from the container. Each value has a
 * private Get or Set method that queues one task on the current connection inside a CombiBTasksDto
 * and waits briefly for it. The Load methods first require a readable factory state and then fill
 * the settings object one value at a time, reporting progress after each read. SaveSettings writes
 * every value, reads them all back and compares them with the settings. Only when all of them
 * match does it exit factory mode, append a record to an XML file and advance the BGR number for
 * the next device.
 */
using Connection.Dto;
using Connection.CombiB30FactoryTasks;
using Core.ApiInterfaces;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using Unity;
using Connection.CombiB30Tasks.AuditTasks;
using System.Xml.Linq;
using System.IO;
using System.Configuration;
using System.Windows;
using Connection.CombiB30Tasks;
using Symelor.Safelock.Globalization;

namespace Core.Functions
{
    /// <summary>
    /// The settings object is both the source for every write and the destination for every read,
    /// so callers see device values by reading it after a Load or Save call returns.
    /// </summary>
    public class CombiB30FactoryFunctions : ICombiB30FactoryFunctions
    {
        /// <summary>
        /// Every device call goes through CurrentConnection. Each method checks it for null and
        /// then does nothing, leaving the settings or the default error result in place.
        /// </summary>
        private readonly IConnections _connections;
        /// <summary>
        /// Shared settings instance taken from the container. Other holders of the same
        /// registration see the values this class writes into it.
        /// </summary>
        private readonly ICombiB30FactorySettings _combiB30FactorySettings;
        /// <summary>
        /// Helper built on the same connections, used here only to read the version number.
        /// </summary>
        private CombiB30CommonFunctions _combiB30CommonFunctions;

        public CombiB30FactoryFunctions(IUnityContainer container)
        {
            // Both dependencies must be registered in the container before this class is built,
            // otherwise Resolve throws here.
            _connections = container.Resolve<IConnections>();
            _combiB30FactorySettings = container.Resolve<ICombiB30FactorySettings>();
            // The helper is given the same IConnections instance, so version reads go through the
            // same CurrentConnection as every other call.
            _combiB30CommonFunctions = new CombiB30CommonFunctions(_connections);
        }

        /// <summary>
        /// Fills the separate AnalyzeFactorySettings object, using that object's own Device rather
        /// than the main settings' Device. If the factory state cannot be read, the settings stay
        /// cleared and no progress is reported.
        /// </summary>
        public void LoadAnalyzeFactorySettings(ProgressChangedEventHandler progressChangedEventHandler)
        {
            var cancellationTokenSource = new CancellationTokenSource();

            // Integer division gives 100 / 7 = 14, so the seven reports below send 14, 28, 42, 56,
            // 70, 84 and finally 98.
            var counter = 7;

            if (_combiB30FactorySettings.AnalyzeFactorySettings.Device == DeviceType.CB50)
            {
                counter = 7;
            }

            // Cleared before the factory-state check, so a failed check leaves empty values rather
            // than those from a previous device.
            _combiB30FactorySettings.AnalyzeFactorySettings.ClearSettings();

            // A null connection also produces an error result here, which skips every read below.
            var deviceTaskResult = GetFactoryState(_combiB30FactorySettings.AnalyzeFactorySettings.Device, cancellationTokenSource.Token);

            if (deviceTaskResult.HasError)
            {
            }
            else
            {
                // The payload is the accepted state string, one of the two values GetFactoryState
                // treats as success.
                _combiB30FactorySettings.AnalyzeFactorySettings.FactoryState = (string)deviceTaskResult.PayLoad;

                var wsaNumberTaskResult = GetWsaNumber(_combiB30FactorySettings.AnalyzeFactorySettings.Device, cancellationTokenSource.Token);

                // On a failed read the payload stays null, so the WSA number becomes null. On
                // success it is the seven-digit padded string.
                _combiB30FactorySettings.AnalyzeFactorySettings.WsaNumber = (string)wsaNumberTaskResult.PayLoad;
                progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter, null));

                var bgrNumberTaskResult = GetBgrNumber(_combiB30FactorySettings.AnalyzeFactorySettings.Device, cancellationTokenSource.Token);

                // A null payload from a failed read is replaced by 0 before unboxing, because
                // unboxing null to int would throw.
                _combiB30FactorySettings.AnalyzeFactorySettings.BgrNumber = (int)(bgrNumberTaskResult.PayLoad ?? 0);
                progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 2, null));

                // Version is read through the common helper. A failed read leaves the payload
                // null, which becomes 0L.
                var versionNumberTaskResult = _combiB30CommonFunctions.GetVersionNumber(_combiB30FactorySettings.AnalyzeFactorySettings.Device, cancellationTokenSource.Token);

                // The fallback must be 0L, not 0, because a boxed int cannot be unboxed as long.
                _combiB30FactorySettings.AnalyzeFactorySettings.VersionNumber = (long)(versionNumberTaskResult.PayLoad ?? 0L);
                progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 3, null));

                var productionCalendarWeekTaskResult = GetProductionCalendarWeek(_combiB30FactorySettings.AnalyzeFactorySettings.Device, cancellationTokenSource.Token);

                // Kept as an int here, while LoadFactorySettings stores the same reading as a
                // string.
                _combiB30FactorySettings.AnalyzeFactorySettings.ProductionCalendarWeek = (int)(productionCalendarWeekTaskResult.PayLoad ?? 0);
                progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 4, null));

                var productionYearTaskResult = GetProductionYear(_combiB30FactorySettings.AnalyzeFactorySettings.Device, cancellationTokenSource.Token);

                _combiB30FactorySettings.AnalyzeFactorySettings.ProductionYear = (int)(productionYearTaskResult.PayLoad ?? 0);
                progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 5, null));

                var softwareIdTaskResult = GetSoftwareId(_combiB30FactorySettings.AnalyzeFactorySettings.Device, cancellationTokenSource.Token);

                _combiB30FactorySettings.AnalyzeFactorySettings.SoftwareId = (int)(softwareIdTaskResult.PayLoad ?? 0);
                progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 6, null));

                var verifierIdTaskResult = GetVerifierId(_combiB30FactorySettings.AnalyzeFactorySettings.Device, cancellationTokenSource.Token);

                // Last read. It reports 98, not 100, because of the integer division of 100 by
                // seven.
                _combiB30FactorySettings.AnalyzeFactorySettings.VerifierId = (int)(verifierIdTaskResult.PayLoad ?? 0);
                progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 7, null));
            }
        }

        /// <summary>
        /// Same read sequence as LoadAnalyzeFactorySettings, but it targets the main settings
        /// object and its Device. These are the values SaveSettings later writes back.
        /// </summary>
        public void LoadFactorySettings(ProgressChangedEventHandler progressChangedEventHandler)
        {
            var cancellationTokenSource = new CancellationTokenSource();

            var counter = 7;

            // Cleared first, so a failed factory-state check leaves cleared values rather than
            // stale ones.
            _combiB30FactorySettings.ClearSettings();

            // Only the accepted factory-state strings let the reads below run. Any other state, or
            // no answer within five seconds, stops here silently.
            var deviceTaskResult = GetFactoryState(_combiB30FactorySettings.Device, cancellationTokenSource.Token);

            if (deviceTaskResult.HasError)
            {
            }
            else
            {
                _combiB30FactorySettings.FactoryState = (string)deviceTaskResult.PayLoad;

                var wsaNumberTaskResult = GetWsaNumber(_combiB30FactorySettings.Device, cancellationTokenSource.Token);
                // A failed read stores null. SaveSettings later parses this string, so such a
                // value needs replacing before saving.
                _combiB30FactorySettings.WsaNumber = (string)wsaNumberTaskResult.PayLoad;
                progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter, null));

                var bgrNumberTaskResult = GetBgrNumber(_combiB30FactorySettings.Device, cancellationTokenSource.Token);
                // The read BGR number goes to BgrNumberStart. SaveSettings writes and compares
                // BgrNumber.
                _combiB30FactorySettings.BgrNumberStart = (int)(bgrNumberTaskResult.PayLoad ?? 0);
                progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 2, null));

                var versionNumberTaskResult = _combiB30CommonFunctions.GetVersionNumber(_combiB30FactorySettings.Device, cancellationTokenSource.Token);
                // 0L is needed because the payload is boxed as long.
                _combiB30FactorySettings.VersionNumber = (long)(versionNumberTaskResult.PayLoad ?? 0L);
                progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 3, null));

                var productionCalendarWeekTaskResult = GetProductionCalendarWeek(_combiB30FactorySettings.Device, cancellationTokenSource.Token);
                // Stored as text. A failed read gives "0", and SaveSettings and
                // SetProductionCalendarWeek later parse it back with int.Parse.
                _combiB30FactorySettings.ProductionCalendarWeek = (productionCalendarWeekTaskResult.PayLoad ?? 0).ToString();
                progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 4, null));

                var productionYearTaskResult = GetProductionYear(_combiB30FactorySettings.Device, cancellationTokenSource.Token);
                _combiB30FactorySettings.ProductionYear = (int)(productionYearTaskResult.PayLoad ?? 0);
                progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 5, null));

                var softwareIdTaskResult = GetSoftwareId(_combiB30FactorySettings.Device, cancellationTokenSource.Token);
                _combiB30FactorySettings.SoftwareId = (int)(softwareIdTaskResult.PayLoad ?? 0);
                progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 6, null));

                var verifierIdTaskResult = GetVerifierId(_combiB30FactorySettings.Device, cancellationTokenSource.Token);
                // Progress follows the same 14-step sequence as the analyze load, ending at 98.
                _combiB30FactorySettings.VerifierId = (int)(verifierIdTaskResult.PayLoad ?? 0);
                progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 7, null));
            }
        }

        /// <summary>
        /// The order is: write all values, read them back, compare, exit factory mode, save to
        /// file, advance BgrNumber. The write outcomes themselves are not checked. A failed write
        /// shows up only as a mismatch in the read-back comparison, except for the inhibition
        /// factor, which is not read back.
        /// </summary>
        public ITaskResult SaveSettings(ProgressChangedEventHandler progressChangedEventHandler)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

            // Fifteen steps: 100 / 15 = 6, so progress runs 6, 12 … 84. For CB50 the divisor is
            // 14, giving 7, 14 … 98.
            var counter = 15;

            if (_combiB30FactorySettings.Device == DeviceType.CB50)
            {
                counter = 14;
            }

            // Runs first, and its int.Parse of the WSA string throws on non-numeric text or values
            // beyond int range, so nothing has been written to the device if that happens.
            SetWsaNumber(cancellationTokenSource.Token);  // Write wsa number
            progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter, null));

            // Writes BgrNumber, the value compared after read-back and incremented at the end of a
            // successful save.
            SetBgrNumber(cancellationTokenSource.Token);  // Write bgr number
            progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 2, null));

            SetVersionNumber(cancellationTokenSource.Token); // Write version number
            progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 3, null));

            // Parses ProductionCalendarWeek with int.Parse, so a non-numeric string throws here
            // after the WSA, BGR and version writes have already been sent.
            SetProductionCalendarWeek(cancellationTokenSource.Token); // Write production calendar week
            progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 4, null));

            SetProductionYear(cancellationTokenSource.Token); // WriteProduction year
            progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 5, null));

            SetSoftwareId(cancellationTokenSource.Token); // Write software Id
            progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 6, null));

            SetVerifierId(cancellationTokenSource.Token); // Write verifier Id
            progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 7, null));

            // Only CB70 devices get the inhibition factor written. For CB70 the handler receives
            // 100 here before the read-back steps report 48 onward.
            if (_combiB30FactorySettings.Device == DeviceType.CB70)
            {
                SetInhibitionFactor(cancellationTokenSource.Token);  // Write the inhibition factor
                progressChangedEventHandler(this, new ProgressChangedEventArgs(100, null));
            }

            // Read-back phase: each value is fetched again from the device so it can be compared
            // with what was just written.
            var wsaNumberTaskResult = GetWsaNumber(_combiB30FactorySettings.Device, cancellationTokenSource.Token);
            progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 8, null));

            var bgrNumberTaskResult = GetBgrNumber(_combiB30FactorySettings.Device, cancellationTokenSource.Token);
            progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 9, null));

            // Version is read back through the common helper, as in the Load methods.
            var versionNumberTaskResult = _combiB30CommonFunctions.GetVersionNumber(_combiB30FactorySettings.Device, cancellationTokenSource.Token);
            progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 10, null));

            var productionCalendarWeekTaskResult = GetProductionCalendarWeek(_combiB30FactorySettings.Device, cancellationTokenSource.Token);
            progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 11, null));

            var productionYearTaskResult = GetProductionYear(_combiB30FactorySettings.Device, cancellationTokenSource.Token);
            progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 12, null));

            var softwareIdTaskResult = GetSoftwareId(_combiB30FactorySettings.Device, cancellationTokenSource.Token);
            progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 13, null));

            var verifierIdTaskResult = GetVerifierId(_combiB30FactorySettings.Device, cancellationTokenSource.Token);
            // Seventh read-back. With the default divisor this reports 6 × 14 = 84.
            progressChangedEventHandler(this, new ProgressChangedEventArgs(100 / counter * 14, null));

            // One entry per read-back value, each true only if the read succeeded and matches the
            // settings.
            var results = new System.Collections.Generic.List<bool>();

            // Both sides are parsed as long, so padding does not matter: a setting of "42" matches
            // the read-back "0000042". The && stops before parsing when the read failed and the
            // payload is null.
            results.Add(!wsaNumberTaskResult.HasError && long.Parse(_combiB30FactorySettings.WsaNumber) == long.Parse((string)wsaNumberTaskResult.PayLoad));
            // The HasError check comes first so the cast never unboxes a null payload from a
            // failed read.
            results.Add(!verifierIdTaskResult.HasError && _combiB30FactorySettings.VerifierId == (int)verifierIdTaskResult.PayLoad);
            results.Add(!versionNumberTaskResult.HasError && _combiB30FactorySettings.VersionNumber == (long)versionNumberTaskResult.PayLoad);
            results.Add(!softwareIdTaskResult.HasError && _combiB30FactorySettings.SoftwareId == (int)softwareIdTaskResult.PayLoad);
            // The stored week string is parsed and compared with the boxed int read from the
            // device. For example, "7" matches a payload of 7.
            results.Add(!productionCalendarWeekTaskResult.HasError && int.Parse(_combiB30FactorySettings.ProductionCalendarWeek) == (int)productionCalendarWeekTaskResult.PayLoad);
            results.Add(!productionYearTaskResult.HasError && _combiB30FactorySettings.ProductionYear == (int)productionYearTaskResult.PayLoad);
            // Compares BgrNumber, the value written above, not BgrNumberStart from
            // LoadFactorySettings.
            results.Add(!bgrNumberTaskResult.HasError && _combiB30FactorySettings.BgrNumber == (int)bgrNumberTaskResult.PayLoad);

            // Starts as success. It is replaced if any comparison fails, and the exit result takes
            // its place if leaving factory mode fails.
            var taskResult = new TaskResult
            {
                HasError = false,
                Message = TranslationManager.Translate("FactorySettingsSaveSuccessful")
            };

            //Check write result
            if (results.Where(result => !result).Count() > 0)
            {
                // Any single mismatch ends the save here. The device stays in factory mode and
                // neither the file nor BgrNumber changes.
                taskResult.HasError = true;
                taskResult.Message = TranslationManager.Translate("FactorySettingsSaveFailed");
                return taskResult;
            }

            // Factory mode is left only after every value has been verified, so a device is not
            // left out of factory mode with unverified values.
            var exitResult = ExitFactoryModeInternal(cancellationTokenSource.Token);

            //Save settings into file
            if (!exitResult.HasError)
                SaveFactorySettingsIntoFile();
            else
                return exitResult;

            // Runs only after a successful exit. For example, after saving BGR 1000 the settings
            // hold 1001 for the next device. A file write error is shown in a message box and does
            // not stop this increment.
            _combiB30FactorySettings.BgrNumber++;

            return taskResult;
        }

        /// <summary>
        /// Reads sixteen info-flash rows, segments A to D with rows 0 to 3 each, as one batch, and
        /// stores them as text in AnalyzeFactorySettings.InfoFlash. With no connection, InfoFlash
        /// keeps its previous value.
        /// </summary>
        public void ReadInfoFlash(ProgressChangedEventHandler progressChangedEventHandler, CancellationToken cancellationToken)
        {
            if (_connections.CurrentConnection != null)
            {
                var infoFlashString = new StringBuilder();
                var currentConnection = _connections.CurrentConnection;
                // This batch is the only one in the class built with the progress handler and the
                // extra flag, so progress for this read comes from the connection side.
                var combiBTasksDto = new CombiBTasksDto(progressChangedEventHandler, true, cancellationToken);

                // Tasks are added in segment-then-row order, and this order is the line order of
                // the resulting text.
                combiBTasksDto.Add(new GetInfoFlashSegmentTask("A", 0));
                combiBTasksDto.Add(new GetInfoFlashSegmentTask("A", 1));
                combiBTasksDto.Add(new GetInfoFlashSegmentTask("A", 2));
                combiBTasksDto.Add(new GetInfoFlashSegmentTask("A", 3));
                combiBTasksDto.Add(new GetInfoFlashSegmentTask("B", 0));
                combiBTasksDto.Add(new GetInfoFlashSegmentTask("B", 1));
                combiBTasksDto.Add(new GetInfoFlashSegmentTask("B", 2));
                combiBTasksDto.Add(new GetInfoFlashSegmentTask("B", 3));
                combiBTasksDto.Add(new GetInfoFlashSegmentTask("C", 0));
                combiBTasksDto.Add(new GetInfoFlashSegmentTask("C", 1));
                combiBTasksDto.Add(new GetInfoFlashSegmentTask("C", 2));
                combiBTasksDto.Add(new GetInfoFlashSegmentTask("C", 3));
                combiBTasksDto.Add(new GetInfoFlashSegmentTask("D", 0));
                combiBTasksDto.Add(new GetInfoFlashSegmentTask("D", 1));
                combiBTasksDto.Add(new GetInfoFlashSegmentTask("D", 2));
                combiBTasksDto.Add(new GetInfoFlashSegmentTask("D", 3));
                // Handing the batch to the connection queues it, and WaitingTask is then awaited
                // for completion.
                currentConnection.Add(combiBTasksDto);
                // The timeout scales with the batch: 16 tasks × 30 seconds gives a wait of at most
                // 480 seconds. The Wait result is ignored, and each task's own result decides the
                // outcome.
                combiBTasksDto.WaitingTask.Wait(new TimeSpan(0, 0, combiBTasksDto.Tasks.Count * 30)); //30 sec per call          

                // All sixteen tasks must report Successful. A single failure or unfinished task
                // replaces the whole listing with "Error".
                if (combiBTasksDto.Tasks.Count(w => w.TaskResult == Connection.CombiBTaskInterfaces.Result.Successful) == combiBTasksDto.Tasks.Count)
                {
                    foreach (var task in combiBTasksDto.Tasks)
                    {
                        if (task is GetInfoFlashSegmentTask)
                        {
                            var t = (GetInfoFlashSegmentTask)task;

                            // Each line has the form segment, row, colon, value, for example "B2:
                            // " followed by the row's value.
                            infoFlashString.AppendLine(string.Format("{0}{1}: {2}", t.Segment, t.SegmentRow, t.ResultValue));
                        }
                    }
                }
                else
                {
                    infoFlashString.AppendLine("Error");
                }

                // Overwritten on every call with a connection, so a failed read replaces earlier
                // content with "Error".
                _combiB30FactorySettings.AnalyzeFactorySettings.InfoFlash = infoFlashString.ToString();
            }
        }

        /// <summary>
        /// Reads the lock state with a one-second wait and stores its translated text. On failure
        /// or timeout, LockState keeps its previous value.
        /// </summary>
        public void GetLockState(CancellationToken cancellationToken)
        {
            if (_connections.CurrentConnection != null)
            {
                var currentConnection = _connections.CurrentConnection;
                var getLockState = new GetLockStateTask();
                var combiBTasksDto = new CombiBTasksDto(cancellationToken);

                combiBTasksDto.Add(getLockState);
                currentConnection.Add(combiBTasksDto);
                combiBTasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

                if (getLockState.TaskResult == Connection.CombiBTaskInterfaces.Result.Successful)
                {
                    // The raw result value's text is used as a translation key, so each possible
                    // lock state needs a matching entry in the translations.
                    _combiB30FactorySettings.LockState = TranslationManager.Translate(getLockState.ResultValue.ToString());
                }
            }
        }

        #region Private methods

        /// <summary>
        /// Succeeds only when the device answers with one of exactly two state strings. Any other
        /// answer, a null value, a failure or a timeout gives an error result with a translated
        /// message.
        /// </summary>
        public ITaskResult GetFactoryState(DeviceType device, CancellationToken cancellationToken)
        {
            // Starts as an error so that a missing connection returns this message without
            // contacting the device.
            var taskResult = new TaskResult { HasError = true, Message = TranslationManager.Translate("NotReadableFactoryState") };

            if (_connections.CurrentConnection != null)
            {
                var currentConnection = _connections.CurrentConnection;
                var getFactoryStateTask = new GetFactoryStateTask((byte)device);

                // Set to Failure before queueing, so a task still unfinished when the five-second
                // wait ends is treated as failed below.
                getFactoryStateTask.TaskResult = Connection.CombiBTaskInterfaces.Result.Failure;
                var combiBTasksDto = new CombiBTasksDto(cancellationToken);

                combiBTasksDto.Add(getFactoryStateTask);
                currentConnection.Add(combiBTasksDto);
                // Waits up to five seconds, longer than the one second used by the other
                // single-value reads.
                combiBTasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 5));

                if (getFactoryStateTask.TaskResult == Connection.CombiBTaskInterfaces.Result.Successful)
                {
                    if (getFactoryStateTask.ResultValue != null)
                    {
                        // The payload is set even for an unrecognized state, but HasError then
                        // marks it unusable and the Load methods stop.
                        taskResult.PayLoad = getFactoryStateTask.ResultValue;

                        // Exact, case-sensitive string comparison, so only these two spellings are
                        // accepted.
                        if (getFactoryStateTask.ResultValue == "FF" || getFactoryStateTask.ResultValue == "1A")
                        {
                            taskResult.HasError = false;
                            taskResult.Message = "Get factory mode successful!";
                        }
                        else
                        {
                            taskResult.HasError = true;
                            taskResult.Message = TranslationManager.Translate("UnknownFactoryState");
                            getFactoryStateTask = null;
                        }
                    }
                    else
                    {
                        // A successful task with no value is reported the same way as a failed
                        // task.
                        taskResult.HasError = true;
                        taskResult.Message = TranslationManager.Translate("NoProgrammingMode");
                        getFactoryStateTask = null;
                    }
                }
                else
                {
                    taskResult.HasError = true;
                    taskResult.Message = TranslationManager.Translate("NoProgrammingMode");
                    getFactoryStateTask = null;
                }
            }
            return taskResult;
        }

        /// <summary>
        /// Public way to leave factory mode without writing values. The settings file is appended
        /// only if leaving succeeds, and BgrNumber is not advanced here, unlike SaveSettings.
        /// </summary>
        public ITaskResult ExitFactoryMode()
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            // Uses the main settings' Device for the exit command, whatever device the caller last
            // analyzed.
            var exitResult = ExitFactoryModeInternal(cancellationTokenSource.Token);

            //Save settings into file
            if (!exitResult.HasError)
                SaveFactorySettingsIntoFile();

            return exitResult;
        }

        /// <summary>
        /// Appends one Setting record per call to FactorySettings.xml in the configured folder,
        /// creating the folder and file when absent, so the file collects every save over time.
        /// </summary>
        private void SaveFactorySettingsIntoFile()
        {
            // Reads the folder from the application configuration key FactoryFilePath. Directory
            // creation runs outside the try block, so errors from it propagate to the caller.
            string filePath = ConfigurationManager.AppSettings["FactoryFilePath"];
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            var path = Path.Combine(filePath, "FactorySettings.xml");
            try
            {
                XDocument doc = new XDocument();
                XElement root;
                XElement setting;
                if (File.Exists(path))
                {
                    // An existing file is loaded, so earlier Setting records are kept and the new
                    // one is added after them.
                    doc = XDocument.Load(path);
                }
                else
                {
                    // A new document gets an empty FactorySettings root, which the lookup below
                    // then finds.
                    var factorySettingsNode = new XElement("FactorySettings");
                    doc.Add(factorySettingsNode);
                }

                // Takes the first FactorySettings element anywhere in the document. If a loaded
                // file has none, no record is added, but the document is still saved.
                root = doc.Descendants("FactorySettings").FirstOrDefault();
                setting = new XElement("Setting");

                if (root != null)
                {
                    root.Add(setting);
                    // Records which UI culture was active, because the DateTime value below is
                    // formatted with that culture.
                    setting.Add(new XElement("CultureName", TranslationManager.CurrentLanguage.Name));
                    // Local time formatted for the current UI language, so the text of this
                    // element differs between cultures.
                    setting.Add(new XElement("DateTime", DateTime.Now.ToString(TranslationManager.CurrentLanguage)));
                    setting.Add(new XElement("Device", _combiB30FactorySettings.Device.ToString()));
                    // Parsing and reformatting drops padding, so "0000042" is stored as "42".
                    // int.Parse throws on text beyond int range, and the catch below shows that
                    // message.
                    setting.Add(new XElement("WsaNumber", int.Parse(_combiB30FactorySettings.WsaNumber).ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    setting.Add(new XElement("VerifierId", _combiB30FactorySettings.VerifierId.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    setting.Add(new XElement("VersionNumber", _combiB30FactorySettings.VersionNumber.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    setting.Add(new XElement("SoftwareId", _combiB30FactorySettings.SoftwareId.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    // Written as the stored string without reformatting, unlike the numeric fields
                    // around it.
                    setting.Add(new XElement("ProductionCalendarWeek", _combiB30FactorySettings.ProductionCalendarWeek));
                    setting.Add(new XElement("ProductionYear", _combiB30FactorySettings.ProductionYear.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    setting.Add(new XElement("BgrNumber", _combiB30FactorySettings.BgrNumber.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    // Both inhibition values are recorded for every device, although only CB70
                    // devices have the factor written by SaveSettings.
                    setting.Add(new XElement("InhibitionSeconds", _combiB30FactorySettings.InhibitionTime.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    setting.Add(new XElement("InhibitionFactor", _combiB30FactorySettings.InhibitionFactor.ToString(System.Globalization.CultureInfo.InvariantCulture)));

                }
                // Saves the whole document back to the same path, rewriting the file with the old
                // records plus the new one.
                doc.Save(path);
            }
            catch (Exception e)
            {
                // File and XML errors are shown to the user and swallowed, so callers still treat
                // the save as successful.
                MessageBox.Show(e.Message);
            }

        }

        /// <summary>
        /// Writes the inhibition factor with a one-second wait. The outcome is neither returned nor
        /// read back, so SaveSettings cannot detect a failure of this write.
        /// </summary>
        private void SetInhibitionFactor(CancellationToken cancellationToken)
        {
            if (_connections.CurrentConnection != null)
            {
                var currentConnection = _connections.CurrentConnection;

                var setInhibitionFactor = new SetInhibitionFactorTask(_combiB30FactorySettings.InhibitionFactor);
                var combiBTasksDto = new CombiBTasksDto(cancellationToken);

                combiBTasksDto.Add(setInhibitionFactor);
                currentConnection.Add(combiBTasksDto);
                combiBTasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

                if (setInhibitionFactor.TaskResult == Connection.CombiBTaskInterfaces.Result.Successful)
                {
                }
            }
        }

        /// <summary>
        /// Sends the set-factory-state command for the main settings' Device. It reports success
        /// only when that task completes successfully within one second, and reports an error
        /// otherwise, including when there is no connection.
        /// </summary>
        private ITaskResult ExitFactoryModeInternal(CancellationToken cancellationToken)
        {
            // Default error result, returned unchanged when there is no connection or the task
            // does not succeed within one second.
            var taskResult = new TaskResult { HasError = true, Message = "An error has occurred" };

            if (_connections.CurrentConnection != null)
            {
                var currentConnection = _connections.CurrentConnection;

                var setFactoryStateTask = new SetFactoryStateTask((byte)_combiB30FactorySettings.Device);
                var combiBTasksDto = new CombiBTasksDto(cancellationToken);

                combiBTasksDto.Add(setFactoryStateTask);
                currentConnection.Add(combiBTasksDto);
                combiBTasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

                if (setFactoryStateTask.TaskResult == Connection.CombiBTaskInterfaces.Result.Successful)
                {
                    taskResult.HasError = false;
                    taskResult.Message = "Exit factory mode successful";
                }
            }
            return taskResult;
        }

        /// <summary>
        /// Writes VerifierId for the main settings' Device. Like every Set method here, the outcome
        /// is not returned, so SaveSettings relies on the later read-back.
        /// </summary>
        private void SetVerifierId(CancellationToken cancellationToken)
        {
            if (_connections.CurrentConnection != null)
            {
                var currentConnection = _connections.CurrentConnection;

                var setVerifierIdTask = new SetVerifierIdTask(_combiB30FactorySettings.VerifierId, (byte)_combiB30FactorySettings.Device);
                var combiBTasksDto = new CombiBTasksDto(cancellationToken);

                combiBTasksDto.Add(setVerifierIdTask);
                currentConnection.Add(combiBTasksDto);
                combiBTasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

                if (setVerifierIdTask.TaskResult == Connection.CombiBTaskInterfaces.Result.Successful)
                {
                }
            }
        }

        /// <summary>
        /// Single-value read: the payload is the task's raw result value on success and stays null
        /// otherwise, which is why callers guard with ?? or HasError.
        /// </summary>
        private ITaskResult GetVerifierId(DeviceType device, CancellationToken cancellationToken)
        {
            var taskResult = new TaskResult { HasError = true, Message = "Error" };

            if (_connections.CurrentConnection != null)
            {
                var currentConnection = _connections.CurrentConnection;
                var getVerifierIdTask = new GetVerifierIdTask((byte)device);
                var combiBTasksDto = new CombiBTasksDto(cancellationToken);

                combiBTasksDto.Add(getVerifierIdTask);
                currentConnection.Add(combiBTasksDto);
                // One second is the only wait. A device that answers later leaves the task
                // unsuccessful here, so the result reports an error.
                combiBTasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

                if (getVerifierIdTask.TaskResult == Connection.CombiBTaskInterfaces.Result.Successful)
                {
                    taskResult.HasError = false;
                    taskResult.Message = "Successful";
                    taskResult.PayLoad = getVerifierIdTask.ResultValue;
                }
            }
            return taskResult;
        }

        /// <summary>
        /// Writes SoftwareId for the main settings' Device. It is checked only through the
        /// read-back in SaveSettings.
        /// </summary>
        private void SetSoftwareId(CancellationToken cancellationToken)
        {
            if (_connections.CurrentConnection != null)
            {
                var currentConnection = _connections.CurrentConnection;

                var setSoftwareIdTask = new SetSoftwareIdTask(_combiB30FactorySettings.SoftwareId, (byte)_combiB30FactorySettings.Device);
                var combiBTasksDto = new CombiBTasksDto(cancellationToken);

                combiBTasksDto.Add(setSoftwareIdTask);
                currentConnection.Add(combiBTasksDto);
                combiBTasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

                if (setSoftwareIdTask.TaskResult == Connection.CombiBTaskInterfaces.Result.Successful)
                {
                }
            }
        }

        /// <summary>
        /// Same pattern as GetVerifierId. The boxed payload is unboxed as int by the callers.
        /// </summary>
        private ITaskResult GetSoftwareId(DeviceType device, CancellationToken cancellationToken)
        {
            var taskResult = new TaskResult { HasError = true, Message = "Error" };

            if (_connections.CurrentConnection != null)
            {
                var currentConnection = _connections.CurrentConnection;
                var getSoftwareIdTask = new GetSoftwareIdTask((byte)device);
                var combiBTasksDto = new CombiBTasksDto(cancellationToken);

                combiBTasksDto.Add(getSoftwareIdTask);
                currentConnection.Add(combiBTasksDto);
                combiBTasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

                if (getSoftwareIdTask.TaskResult == Connection.CombiBTaskInterfaces.Result.Successful)
                {
                    taskResult.HasError = false;
                    taskResult.Message = "Successful";
                    taskResult.PayLoad = getSoftwareIdTask.ResultValue;
                }
            }
            return taskResult;
        }

        /// <summary>
        /// Writes ProductionYear as the int held in the settings.
        /// </summary>
        private void SetProductionYear(CancellationToken cancellationToken)
        {
            if (_connections.CurrentConnection != null)
            {
                var currentConnection = _connections.CurrentConnection;

                var setProductionYearTask = new SetProductionYearTask(_combiB30FactorySettings.ProductionYear, (byte)_combiB30FactorySettings.Device);
                var combiBTasksDto = new CombiBTasksDto(cancellationToken);

                combiBTasksDto.Add(setProductionYearTask);
                currentConnection.Add(combiBTasksDto);
                combiBTasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

                if (setProductionYearTask.TaskResult == Connection.CombiBTaskInterfaces.Result.Successful)
                {
                }
            }
        }

        /// <summary>
        /// On success the payload is unboxed as int by both Load methods and by the comparison in
        /// SaveSettings.
        /// </summary>
        private ITaskResult GetProductionYear(DeviceType device, CancellationToken cancellationToken)
        {
            var taskResult = new TaskResult { HasError = true, Message = "Error" };

            if (_connections.CurrentConnection != null)
            {
                var currentConnection = _connections.CurrentConnection;
                var getProductionYearTask = new GetProductionYearTask((byte)device);
                var combiBTasksDto = new CombiBTasksDto(cancellationToken);

                combiBTasksDto.Add(getProductionYearTask);
                currentConnection.Add(combiBTasksDto);
                combiBTasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

                if (getProductionYearTask.TaskResult == Connection.CombiBTaskInterfaces.Result.Successful)
                {
                    taskResult.HasError = false;
                    taskResult.Message = "Successful";
                    taskResult.PayLoad = getProductionYearTask.ResultValue;
                }
            }
            return taskResult;
        }

        private void SetProductionCalendarWeek(CancellationToken cancellationToken)
        {
            if (_connections.CurrentConnection != null)
            {
                var currentConnection = _connections.CurrentConnection;

                // The week is kept as a string in the settings and converted here. Text that is
                // not an int throws FormatException before anything is queued.
                var setProductionCalendarWeekTask = new SetProductionCalendarWeekTask(int.Parse(_combiB30FactorySettings.ProductionCalendarWeek), (byte)_combiB30FactorySettings.Device);
                var combiBTasksDto = new CombiBTasksDto(cancellationToken);

                combiBTasksDto.Add(setProductionCalendarWeekTask);
                currentConnection.Add(combiBTasksDto);
                combiBTasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

                if (setProductionCalendarWeekTask.TaskResult == Connection.CombiBTaskInterfaces.Result.Successful)
                {
                }
            }
        }

        /// <summary>
        /// Unlike most getters, the failure branch sets its own message. Failure also covers a null
        /// connection, which leaves the default "Error".
        /// </summary>
        private ITaskResult GetProductionCalendarWeek(DeviceType device, CancellationToken cancellationToken)
        {
            var taskResult = new TaskResult { HasError = true, Message = "Error" };

            if (_connections.CurrentConnection != null)
            {
                var currentConnection = _connections.CurrentConnection;
                var getProductionCalendarWeekTask = new GetProductionCalendarWeekTask((byte)device);
                var combiBTasksDto = new CombiBTasksDto(cancellationToken);

                combiBTasksDto.Add(getProductionCalendarWeekTask);
                currentConnection.Add(combiBTasksDto);
                combiBTasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

                if (getProductionCalendarWeekTask.TaskResult == Connection.CombiBTaskInterfaces.Result.Successful)
                {
                    taskResult.HasError = false;
                    taskResult.Message = "Successful";
                    taskResult.PayLoad = getProductionCalendarWeekTask.ResultValue;
                }
                else
                {
                    taskResult.HasError = true;
                    taskResult.Message = "Get production calendar week failed!";
                }

            }
            return taskResult;
        }

        /// <summary>
        /// Writes the long VersionNumber. Reads go through the common helper, not through this
        /// class.
        /// </summary>
        private void SetVersionNumber(CancellationToken cancellationToken)
        {
            if (_connections.CurrentConnection != null)
            {
                var currentConnection = _connections.CurrentConnection;

                var setVersionNumberTask = new SetVersionNumberTask(_combiB30FactorySettings.VersionNumber, (byte)_combiB30FactorySettings.Device);
                var combiBTasksDto = new CombiBTasksDto(cancellationToken);

                combiBTasksDto.Add(setVersionNumberTask);
                currentConnection.Add(combiBTasksDto);
                combiBTasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

                if (setVersionNumberTask.TaskResult == Connection.CombiBTaskInterfaces.Result.Successful)
                {
                }
            }
        }

        private void SetBgrNumber(CancellationToken cancellationToken)
        {
            if (_connections.CurrentConnection != null)
            {
                var currentConnection = _connections.CurrentConnection;

                // Writes BgrNumber, the value that SaveSettings increments after a successful exit
                // from factory mode.
                var setBgrNumberTask = new SetBgrNumberTask(_combiB30FactorySettings.BgrNumber, (byte)_combiB30FactorySettings.Device);
                var combiBTasksDto = new CombiBTasksDto(cancellationToken);

                combiBTasksDto.Add(setBgrNumberTask);
                currentConnection.Add(combiBTasksDto);
                combiBTasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

                if (setBgrNumberTask.TaskResult == Connection.CombiBTaskInterfaces.Result.Successful)
                {
                }
            }
        }

        /// <summary>
        /// The payload is the raw result value and is unboxed as int by callers.
        /// </summary>
        private ITaskResult GetBgrNumber(DeviceType device, CancellationToken cancellationToken)
        {
            var taskResult = new TaskResult { HasError = true, Message = "Error" };

            if (_connections.CurrentConnection != null)
            {
                var currentConnection = _connections.CurrentConnection;
                var getBgrNumberTask = new GetBgrNumberTask((byte)device);
                var combiBTasksDto = new CombiBTasksDto(cancellationToken);

                combiBTasksDto.Add(getBgrNumberTask);
                currentConnection.Add(combiBTasksDto);
                combiBTasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

                if (getBgrNumberTask.TaskResult == Connection.CombiBTaskInterfaces.Result.Successful)
                {
                    taskResult.HasError = false;
                    taskResult.Message = "Successful";
                    taskResult.PayLoad = getBgrNumberTask.ResultValue;
                }
            }
            return taskResult;
        }

        /// <summary>
        /// Writes the WSA number after converting the settings string to an int.
        /// </summary>
        private void SetWsaNumber(CancellationToken cancellationToken)
        {
            if (_connections.CurrentConnection != null)
            {
                var currentConnection = _connections.CurrentConnection;

                // int.Parse accepts padded text such as "0000042" and sends 42. Non-numeric or
                // out-of-range text throws before the task is queued.
                var setWsaNumberTask = new SetWsaNumberTask(int.Parse(_combiB30FactorySettings.WsaNumber),
                    (byte)_combiB30FactorySettings.Device);
                var combiBTasksDto = new CombiBTasksDto(cancellationToken);

                combiBTasksDto.Add(setWsaNumberTask);
                currentConnection.Add(combiBTasksDto);
                combiBTasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

                if (setWsaNumberTask.TaskResult == Connection.CombiBTaskInterfaces.Result.Successful)
                {
                }
            }
        }

        private ITaskResult GetWsaNumber(DeviceType device, CancellationToken cancellationToken)
        {
            var taskResult = new TaskResult { HasError = true, Message = "Error" };

            if (_connections.CurrentConnection != null)
            {
                var currentConnection = _connections.CurrentConnection;
                var getWsaNumberTask = new GetWsaNumberTask((byte)device);
                var combiBTasksDto = new CombiBTasksDto(cancellationToken);

                combiBTasksDto.Add(getWsaNumberTask);
                currentConnection.Add(combiBTasksDto);
                combiBTasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

                if (getWsaNumberTask.TaskResult == Connection.CombiBTaskInterfaces.Result.Successful)
                {
                    taskResult.HasError = false;
                    taskResult.Message = "Successful";
                    // Formats with at least seven digits, for example 42 becomes "0000042". Longer
                    // numbers are not cut, so 12345678 stays eight digits.
                    taskResult.PayLoad = getWsaNumberTask.ResultValue.ToString("D7");
                }
                else
                {
                    // The failure message replaces the generic default, but the payload stays
                    // null, and LoadFactorySettings then stores null as the WSA number.
                    taskResult.HasError = true;
                    taskResult.Message = "Get wsa number failed!";
                }
            }
            return taskResult;
        }

        #endregion
    }
}
