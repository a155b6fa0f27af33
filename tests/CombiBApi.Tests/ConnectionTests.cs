/*
 * Runs the lock jobs end to end: each test builds the API from the factory, finds the cable
 * through Connections, marks the connection as connected, and then calls a job of
 * CombiB30Functions or CombiB30FactoryFunctions. The cable and the lock are played by the SIStub_
 * entry points of the loaded SiUSBXp.dll, whose state these tests change to plug or remove cables,
 * change the master code, or stop answers. That state is shared by every test, so the constructor
 * and Dispose both reset it. Progress reports are gathered in one list that the assertions read
 * after the job has returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Connection.CombiB30Tasks;
using Connection.CombiBTaskInterfaces;
using Connection.Dto;
using Connection.Interfaces;
using Core.ApiInterfaces;
using Symelor.Safelock.Globalization;
using Xunit;

namespace CombiBApi.Tests
{
    /// <summary>
    /// The jobs that talk to the lock, through the real Connections and SiUsbXpConnection and the
    /// stand-in for the cable and the lock (stubs/SiUSBXp).
    /// </summary>
    public class ConnectionTests : IDisposable
    {
        /// <summary>
        /// Puts the cable and the lock back to the state the tests start from, which they take to
        /// be one plugged cable, a lock that answers, and the master code 00123456.
        /// </summary>
        [DllImport("SiUSBXp.dll")]
        private static extern void SIStub_Reset();

        /// <summary>
        /// Sets how many cables the next RefreshConnections finds; 0 removes them all.
        /// </summary>
        [DllImport("SiUSBXp.dll")]
        private static extern void SIStub_SetPlugged(int cables);

        /// <summary>
        /// Nonzero makes the lock stop answering, so requests run into their timeout; 0 makes it
        /// answer again.
        /// </summary>
        [DllImport("SiUSBXp.dll")]
        private static extern void SIStub_SetSilent(int isSilent);

        [DllImport("SiUSBXp.dll")]
        private static extern void SIStub_SetMasterCode(string code);

        private readonly ICombiBApi _api = CombiBApiFactory.GetCombiBApi();
        private readonly IConnections _connections;
        /// <summary>
        /// Percentages from the progress reports of a job, in the order they arrive. Progress locks
        /// the list before adding to it.
        /// </summary>
        private readonly List<int> _progress = new List<int>();

        static ConnectionTests()
        {
            // each test connects anew, and the worker of each connection keeps a pool thread for good:
            // enough threads that a request never waits for one past its timeout
            int workerThreads, completionPortThreads;
            ThreadPool.GetMinThreads(out workerThreads, out completionPortThreads);
            // Math.Max only ever raises the minimum: if the pool starts with a minimum of 8 worker
            // threads, it becomes 64, and a larger minimum is kept as it is. The completion port
            // minimum is left unchanged.
            ThreadPool.SetMinThreads(Math.Max(workerThreads, 64), completionPortThreads);
        }

        /// <summary>
        /// Resetting here as well as in Dispose means a silent lock or a changed master code from
        /// an earlier test cannot leak in. English is set because the assertions compare English
        /// messages.
        /// </summary>
        public ConnectionTests()
        {
            SIStub_Reset();
            TranslationManager.CurrentLanguage = new CultureInfo("en");
            _connections = _api.GetConnections();
        }

        public void Dispose()
        {
            SIStub_Reset();
        }

        /// <summary>
        /// As the start view does: the cable is found, then Connect marks the connection as connected.
        /// </summary>
        private void Connect(string masterPin)
        {
            _connections.RefreshConnections();
            // Set after the refresh, so that CurrentConnection already holds the found cable when
            // MasterPin is assigned on the next line.
            _connections.IsConnected = true;
            _connections.CurrentConnection.MasterPin = masterPin;
        }

        private void Progress(object sender, ProgressChangedEventArgs e)
        {
            lock (_progress)
            {
                _progress.Add(e.ProgressPercentage);
            }
        }

        [Fact]
        public void RefreshFindsThePluggedCableAndReportsItsRemoval()
        {
            var unplugged = 0;
            _connections.UsbDeviceUnplugged += (s, e) => unplugged++;

            // After the reset one cable is plugged, so the first refresh finds exactly one
            // connection and makes it the current one.
            _connections.RefreshConnections();

            var connection = _connections.AvailableConnections.Single();
            Assert.Same(connection, _connections.CurrentConnection);
            // The USB serial number is reported in lower case, while the number for the view is
            // the same text in upper case.
            Assert.Equal("cb30a001", connection.UsbSerialNumber);
            Assert.Equal("CB30A001", connection.ViewSerialNumber);
            Assert.Equal("CombiB programming cable", connection.UsbProductName);

            // A second refresh with the same cable still present adds no duplicate entry.
            _connections.RefreshConnections();
            Assert.Single(_connections.AvailableConnections);

            // a cable plugged in later leaves the one the user chose current
            SIStub_SetPlugged(2);
            _connections.RefreshConnections();
            _connections.CurrentConnection = _connections.AvailableConnections[1];
            SIStub_SetPlugged(3);
            _connections.RefreshConnections();
            // Three cables are listed, and the entry chosen at index 1 stays current even though
            // the list was refreshed.
            Assert.Equal(3, _connections.AvailableConnections.Count);
            Assert.Same(_connections.AvailableConnections[1], _connections.CurrentConnection);

            SIStub_SetPlugged(0);
            _connections.RefreshConnections();

            // Removing all three cables raises UsbDeviceUnplugged once, not once per cable, and
            // clears the current connection.
            Assert.Equal(1, unplugged);
            Assert.Null(_connections.CurrentConnection);
            Assert.Empty(_connections.AvailableConnections);
        }

        [Fact]
        public void LoadLockStateReadsTheStateIntoTheApplicationSettings()
        {
            // Without Connect no connection is marked as connected, so the job reports an error.
            Assert.True(_api.CombiB30Functions.LoadLockState(CancellationToken.None).HasError);

            Connect("");
            var result = _api.CombiB30Functions.LoadLockState(CancellationToken.None);

            Assert.False(result.HasError);
            Assert.Equal("Closed", result.Message);
            Assert.Equal(LockState.Closed, _api.ApplicationSettings.LockState);
        }

        [Fact]
        public void SendMasterPinIsAcceptedOnlyWithTheLocksMasterCode()
        {
            Connect("00123456");
            Assert.True(_api.CombiB30Functions.SendMasterPin(CancellationToken.None));

            SIStub_SetMasterCode("00654321");
            Assert.False(_api.CombiB30Functions.SendMasterPin(CancellationToken.None));

            _connections.CurrentConnection.MasterPin = "00654321";
            Assert.True(_api.CombiB30Functions.SendMasterPin(CancellationToken.None));
        }

        [Fact]
        public void BothFunctionClassesReadTheFactoryState()
        {
            Connect("");

            var standard = _api.CombiB30Functions.GetFactoryState(DeviceType.CombiB30, CancellationToken.None);
            var factory = _api.CombiB30FactoryFunctions.GetFactoryState(DeviceType.Lock, CancellationToken.None);

            Assert.False(standard.HasError);
            Assert.Equal("FF", standard.PayLoad);
            Assert.False(factory.HasError);
            Assert.Equal("FF", factory.PayLoad);
        }

        [Fact]
        public void FactoryReadsFillTheFactorySettings()
        {
            Connect("");
            var settings = _api.GetCombiB30FactorySettings();

            _api.CombiB30FactoryFunctions.LoadFactorySettings(Progress);

            Assert.Equal("FF", settings.FactoryState);
            // IsFactoryModeEnabled is read through the concrete settings type because the object
            // returned by GetCombiB30FactorySettings is cast to reach it.
            Assert.True(((Core.Settings.Dto.CombiB30FactorySettings)settings).IsFactoryModeEnabled);
            Assert.Equal("0012346", settings.WsaNumber);
            Assert.Equal(12, settings.BgrNumberStart);
            Assert.Equal(12, settings.BgrNumber);
            Assert.Equal(2, settings.VersionNumber);
            Assert.Equal("15", settings.ProductionCalendarWeek);
            Assert.Equal(9, settings.ProductionYear);
            Assert.Equal(0x11, settings.SoftwareId);
            Assert.Equal(7, settings.VerifierId);
            // Seven reports, rising by 14 at each step.
            Assert.Equal(new[] { 14, 28, 42, 56, 70, 84, 98 }, _progress);

            _api.CombiB30FactoryFunctions.LoadAnalyzeFactorySettings(Progress);

            var analyze = settings.AnalyzeFactorySettings;
            Assert.Equal("0012346", analyze.WsaNumber);
            // The analyze settings hold the calendar week as the number 15, while the factory
            // settings above hold it as the text "15".
            Assert.Equal(15, analyze.ProductionCalendarWeek);
            Assert.Equal(7, analyze.VerifierId);

            _api.CombiB30FactoryFunctions.GetLockState(CancellationToken.None);
            Assert.Equal("Closed", settings.LockState);
        }

        [Fact]
        public void FactoryJobsReportAReadThatFailsInsteadOfCrashing()
        {
            Connect("");
            var settings = _api.GetCombiB30FactorySettings();
            var progressCalls = 0;

            // the lock stops answering before the verifier id is read
            _api.CombiB30FactoryFunctions.LoadFactorySettings((s, e) => { if (++progressCalls == 6) SIStub_SetSilent(1); });

            Assert.Equal(0x11, settings.SoftwareId);
            // The software id was read before the silence; the verifier id stays 0 and the job
            // returns without throwing.
            Assert.Equal(0, settings.VerifierId);

            SIStub_SetSilent(0);
            _api.CombiB30FactoryFunctions.LoadFactorySettings((s, e) => { });
            // The reload handler does not count, so the counter still holds 6 and has to be reset
            // before the save counts its own reports.
            progressCalls = 0;

            // the lock stops answering before the verifier id is read back
            var saved = _api.CombiB30FactoryFunctions.SaveSettings((s, e) => { if (++progressCalls == 13) SIStub_SetSilent(1); });

            Assert.True(saved.HasError);
            Assert.Equal("FactorySettingsSaveFailed".Translate(), saved.Message);
            SIStub_SetSilent(0);
            // Once answers resume, the same connection serves a new job without error.
            Assert.False(_api.CombiB30Functions.LoadLockState(CancellationToken.None).HasError);
        }

        [Fact]
        public void ReadInfoFlashListsEveryRowOfTheFourSegments()
        {
            Connect("");

            _api.CombiB30FactoryFunctions.ReadInfoFlash(Progress, CancellationToken.None);

            // Splitting with RemoveEmptyEntries drops a trailing empty line. The four segments A
            // to D with rows 0 to 3 give 16 rows, each shown as 16 bytes in 32 hex chars.
            var lines = _api.GetCombiB30FactorySettings().AnalyzeFactorySettings.InfoFlash.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(16, lines.Length);
            Assert.Equal("A0: 000102030405060708090A0B0C0D0E0F", lines[0]);
            Assert.Equal("D3: F0F1F2F3F4F5F6F7F8F9FAFBFCFDFEFF", lines[15]);
            // One progress report for each row read.
            Assert.Equal(16, _progress.Count);
        }

        [Fact]
        public void ALockThatDoesNotAnswerEndsTheJobWithAnError()
        {
            Connect("00123456");
            SIStub_SetSilent(1);

            var lockState = _api.CombiB30Functions.LoadLockState(CancellationToken.None);
            var factoryState = _api.CombiB30FactoryFunctions.GetFactoryState(DeviceType.Lock, CancellationToken.None);

            Assert.True(lockState.HasError);
            Assert.Equal("Error: Could not load lock state!", lockState.Message);
            // After the failed read, the lock state in the application settings is Open.
            Assert.Equal(LockState.Open, _api.ApplicationSettings.LockState);
            Assert.True(factoryState.HasError);
            Assert.Equal("The lock is not in programming mode.", factoryState.Message);

            // the answer to the next request belongs to that request, not to the one that timed out
            SIStub_SetSilent(0);
            Assert.False(_api.CombiB30Functions.LoadLockState(CancellationToken.None).HasError);
        }

        [Fact]
        public void ARequestWhoseProgressReportThrowsFailsAloneAndTheConnectionWorksOn()
        {
            Connect("");
            // The progress handler throws on every call, which is how this test makes one request
            // fail while it runs.
            var tasksDto = new CombiBTasksDto((s, e) => { throw new InvalidOperationException(); }, true, CancellationToken.None);
            tasksDto.Add(new GetLockStateTask());

            ((IExecutionConnection)_connections.CurrentConnection).Add(tasksDto);

            // WaitingTask completes once the queued work has ended; waiting at most 5000 ms keeps
            // the test from hanging if it never does.
            Assert.True(tasksDto.WaitingTask.Wait(5000));
            // An exception in the progress report leaves the task with InterruptBySafelock as its
            // result instead of ending the worker, and the next job on the same connection still
            // succeeds.
            Assert.Equal(Result.InterruptBySafelock, tasksDto.Tasks[0].TaskResult);
            Assert.False(_api.CombiB30Functions.LoadLockState(CancellationToken.None).HasError);
        }
    }
}
