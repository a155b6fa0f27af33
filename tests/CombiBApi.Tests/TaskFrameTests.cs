/*
 * Checks each family of lock tasks on its own, without a connection: a task is built, its request
 * frame without CRC is compared as ASCII text, and hand-built answer frames are passed to
 * AnalyzeCompleteFrame to see how the task reads them. Answer wraps an answer the way the lock
 * frames it, with the fixed text 0000 where the CRC goes, so the tests show how each task treats a
 * good answer, a wrong function char, and one that is too short. The kind of failure differs by
 * family: some give Error, header and factory reads give Timeout, and some acknowledgements give
 * Ok where others give Successful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Connection.CombiB30FactoryTasks;
using Connection.CombiB30Tasks;
using Connection.CombiB30Tasks.AuditTasks;
using Connection.CombiBTaskInterfaces;
using Connection.Dto;
using Connection.SiUsbXp;
using Core.ApiInterfaces;
using Xunit;

namespace CombiBApi.Tests
{
    /// <summary>
    /// How each family of tasks builds its request and reads a good and a bad answer.
    /// </summary>
    public class TaskFrameTests
    {
        private const byte Lock = (byte)DeviceType.Lock;

        /// <summary>
        /// An answer frame: $, four CRC chars, the source char, the answer, CR.
        /// </summary>
        private static List<byte> Answer(string answer)
        {
            // Example: Answer("UO") gives the bytes of "$0000BUO" followed by CR.
            return Encoding.ASCII.GetBytes("$0000B" + answer + "\r").ToList();
        }

        private static string Request(ICombiBTask task)
        {
            return Encoding.ASCII.GetString(task.GetCompleteFrameWithoutCrc().ToArray());
        }

        /// <summary>
        /// Returns the same task so that the assertion can read ResultValue or TaskResult from it
        /// directly.
        /// </summary>
        private static T Analyze<T>(T task, string answer) where T : ICombiBTask
        {
            task.AnalyzeCompleteFrame(Answer(answer));
            return task;
        }

        [Fact]
        public void CrcIsTheSixteenBitCheckOfThePayloadInHex()
        {
            // The check is written as four upper-case ASCII hex chars: "123456789" gives FEE8, and
            // an empty payload gives 0000.
            Assert.Equal("FEE8", Encoding.ASCII.GetString(Crc16.CalculateCrc(Encoding.ASCII.GetBytes("123456789").ToList()).ToArray()));
            Assert.Equal("0000", Encoding.ASCII.GetString(Crc16.CalculateCrc(new List<byte>()).ToArray()));
        }

        [Fact]
        public void LockSettingReadsParseTheirFixedAnswers()
        {
            Assert.Equal("RBU", Request(new GetLockStateTask()));
            // The answer is the function char U followed by one state char: O is Open and K is
            // WaitingForDualCode.
            Assert.Equal(LockState.Open, Analyze(new GetLockStateTask(), "UO").ResultValue);
            Assert.Equal(LockState.WaitingForDualCode, Analyze(new GetLockStateTask(), "UK").ResultValue);
            Assert.Equal(Result.Error, Analyze(new GetLockStateTask(), "UX").TaskResult);
            // An unknown state char or a missing state char both give Error.
            Assert.Equal(Result.Error, Analyze(new GetLockStateTask(), "U").TaskResult);

            Assert.Equal("RBL", Request(new GetTimeDelayAndConfirmationWindow()));
            // Two two-digit numbers follow L: "0510" gives 5 and 10, and a non-digit gives Error.
            Assert.Equal(new[] { 5, 10 }, Analyze(new GetTimeDelayAndConfirmationWindow(), "L0510").ResultValue);
            Assert.Equal(Result.Error, Analyze(new GetTimeDelayAndConfirmationWindow(), "L05x0").TaskResult);

            Assert.True(Analyze(new GetSilentAlarmTask(), "K2").ResultValue);
            Assert.Equal(Result.Ok, Analyze(new GetSilentAlarmTask(), "K0").TaskResult);
            // K2 reads as true and K0 is accepted, while K1 is an Error.
            Assert.Equal(Result.Error, Analyze(new GetSilentAlarmTask(), "K1").TaskResult);

            Assert.Equal((byte)ExternalInputType.RemoteOverride, Analyze(new GetExternalInputConfigurationTask(), "R04").ResultValue);
            Assert.Equal(Result.Error, Analyze(new GetExternalInputConfigurationTask(), "A04").TaskResult);

            Assert.True(Analyze(new GetDualModeTask(), "J1").ResultValue);
            Assert.False(Analyze(new GetDualModeTask(), "J0").ResultValue);

            // The second char names the device: InputUnit sends A, where the other reads in this
            // file send B.
            Assert.Equal("RAH", Request(new GetFactoryStateTask((byte)DeviceType.InputUnit)));
            Assert.Equal("FF", Analyze(new GetFactoryStateTask(Lock), "HFF").ResultValue);
            Assert.Equal(Result.Error, Analyze(new GetFactoryStateTask(Lock), "UFF").TaskResult);
        }

        [Fact]
        public void HeaderReadsParseTheirValueAndTreatAllFAsUnset()
        {
            Assert.Equal("RBA", Request(new GetWsaNumberTask(Lock)));
            // The value is six hex digits: 01E240 is 123456.
            Assert.Equal(123456, Analyze(new GetWsaNumberTask(Lock), "A01E240").ResultValue);
            var unset = Analyze(new GetWsaNumberTask(Lock), "AFFFFFF");
            // All F marks an unset value, which is read as success with the value 0.
            Assert.Equal(Result.Successful, unset.TaskResult);
            Assert.Equal(0, unset.ResultValue);
            // A wrong function char gives Timeout here, not Error.
            Assert.Equal(Result.Timeout, Analyze(new GetWsaNumberTask(Lock), "B01E240").TaskResult);

            // BGR digits are read as decimal, 0042 giving 42, while the opening counter is hex,
            // 00000141 giving 321, and the audit count is decimal, 017 giving 17.
            Assert.Equal(42, Analyze(new GetBgrNumberTask(Lock), "B0042").ResultValue);
            Assert.Equal(321, Analyze(new GetOpeningCounterTask(), "M00000141").ResultValue);
            Assert.Equal("BDE000000042", Analyze(new GetBdeSerialNumberTask(), "QBDE000000042").ResultValue);
            // An all-F BDE serial number reads as null.
            Assert.Null(Analyze(new GetBdeSerialNumberTask(), "QFFFFFFFFFFFF").ResultValue);
            Assert.Equal(17, Analyze(new GetNumberOfAuditEntries(), "O017").ResultValue);
            Assert.Equal(Result.Timeout, Analyze(new GetNumberOfAuditEntries(), "O1x7").TaskResult);

            // The entry index is sent as three digits, 7 becoming 007.
            Assert.Equal("RBN007", Request(new GetAuditEntryTask(7)));
            var entry = Analyze(new GetAuditEntryTask(7), "N0310200403050050012");
            // The raw bytes after the function char N are returned as they are; an answer that is
            // too short gives Timeout.
            Assert.Equal("0310200403050050012", Encoding.ASCII.GetString(entry.ResultValue.ToArray()));
            Assert.Equal(Result.Timeout, Analyze(new GetAuditEntryTask(7), "N03").TaskResult);
        }

        [Fact]
        public void CodeAndProgrammingStepsSendTheirCommandAndCheckTheAcknowledgement()
        {
            Assert.Equal("AP00123456", Request(new SendMasterPinTask("00123456")));
            Assert.Equal(Result.Successful, Analyze(new SendMasterPinTask("00123456"), "C").TaskResult);
            // Both C and WC are accepted as the acknowledgement of the master pin, while E gives
            // Timeout.
            Assert.Equal(Result.Successful, Analyze(new SendMasterPinTask("00123456"), "WC").TaskResult);
            Assert.Equal(Result.Timeout, Analyze(new SendMasterPinTask("00123456"), "E").TaskResult);

            Assert.Equal(new[] { "AP", "AP2", "AP3", "AP6", "C", "FAx" },
                new ICombiBTask[] { new ApTask(), new Ap2Task(), new Ap3Task(), new Ap6Task(), new SendCancelTask(), new DisconnectTask() }.Select(Request));
            Assert.Equal(Result.Ok, Analyze(new Ap2Task(), "C").TaskResult);
            // Each step accepts its own char: Ap2 needs C and rejects L, while Ap6 and SendCancel
            // accept L and Disconnect accepts D.
            Assert.Equal(Result.Error, Analyze(new Ap2Task(), "L").TaskResult);
            Assert.Equal(Result.Ok, Analyze(new Ap6Task(), "L").TaskResult);
            Assert.Equal(Result.Ok, Analyze(new SendCancelTask(), "L").TaskResult);
            Assert.Equal(Result.Ok, Analyze(new DisconnectTask(), "D").TaskResult);

            // The new pin is padded to eight digits, 1234567 becoming 01234567.
            Assert.Equal("A01234567", Request(new SetNewPinTask(1234567)));
            Assert.Equal(Result.Ok, Analyze(new SetNewPinTask(1234567), "A").TaskResult);

            Assert.Equal("A05", Request(new GetUserCodeStateTask(5)));
            // The user number is sent as two digits; the answers I, J and K mean Deleted, Disabled
            // and Active, and any other char is an Error.
            Assert.Equal(ResultValueUserCodeState.Deleted, Analyze(new GetUserCodeStateTask(5), "I").ResultValue);
            Assert.Equal(ResultValueUserCodeState.Disabled, Analyze(new GetUserCodeStateTask(5), "J").ResultValue);
            Assert.Equal(ResultValueUserCodeState.Active, Analyze(new GetUserCodeStateTask(5), "K").ResultValue);
            Assert.Equal(Result.Error, Analyze(new GetUserCodeStateTask(5), "X").TaskResult);
        }

        [Fact]
        public void SettingWritesSendTheValueInTheFormTheLockReadsBack()
        {
            Assert.Equal("A0510", Request(new SetTimeDelayAndConfirmationWindowTask(5, 10)));
            // Time, then date: 10:20:30 on 4 March 2018 is sent as 102030 04032018 after WBP.
            Assert.Equal("WBP10203004032018", Request(new SetLockDateTimeTask(new DateTime(2018, 3, 4, 10, 20, 30))));
            Assert.Equal(Result.Successful, Analyze(new SetLockDateTimeTask(DateTime.Now), "A").TaskResult);
            Assert.Equal(Result.Timeout, Analyze(new SetLockDateTimeTask(DateTime.Now), "E").TaskResult);

            Assert.Equal("WBR04", Request(new SetExternalInputConfigurationTask((byte)ExternalInputType.RemoteOverride)));

            var authorization = new AuthorizationDto { ManagerIsAvailable = false, ManagerCanAdjustDualCode = true, ManagerCanChangeTimeDelay = false };
            var written = Request(new SetAuthorizationTask(authorization));
            Assert.Equal("WBW05", written);
            // The read gets W plus the two chars the write sent after WBW, so the round trip
            // checks that each flag comes back as it was set.
            var read = Analyze(new GetAuthorizationTask(), "W" + written.Substring(3)).ResultValue;
            Assert.False(read.ManagerIsAvailable);
            Assert.True(read.ManagerCanAdjustDualCode);
            Assert.False(read.ManagerCanChangeTimeDelay);
        }

        [Fact]
        public void FactoryWritesSendWhatTheirReadsReadBack()
        {
            var pairs = new List<Tuple<SetFactoryValueTask, Func<string, object>>>
            {
                Tuple.Create<SetFactoryValueTask, Func<string, object>>(new SetWsaNumberTask(1234567, Lock), v => Analyze(new GetWsaNumberTask(Lock), v).ResultValue),
                Tuple.Create<SetFactoryValueTask, Func<string, object>>(new SetBgrNumberTask(987, Lock), v => Analyze(new GetBgrNumberTask(Lock), v).ResultValue),
                Tuple.Create<SetFactoryValueTask, Func<string, object>>(new SetVersionNumberTask(70000L, Lock), v => Analyze(new GetVersionNumberTask(Lock), v).ResultValue),
                Tuple.Create<SetFactoryValueTask, Func<string, object>>(new SetProductionCalendarWeekTask(52, Lock), v => Analyze(new GetProductionCalendarWeekTask(Lock), v).ResultValue),
                Tuple.Create<SetFactoryValueTask, Func<string, object>>(new SetProductionYearTask(9, Lock), v => Analyze(new GetProductionYearTask(Lock), v).ResultValue),
                Tuple.Create<SetFactoryValueTask, Func<string, object>>(new SetSoftwareIdTask(171, Lock), v => Analyze(new GetSoftwareIdTask(Lock), v).ResultValue),
                Tuple.Create<SetFactoryValueTask, Func<string, object>>(new SetVerifierIdTask(42, Lock), v => Analyze(new GetVerifierIdTask(Lock), v).ResultValue),
                Tuple.Create<SetFactoryValueTask, Func<string, object>>(new SetFactoryStateTask(Lock), v => Analyze(new GetFactoryStateTask(Lock), v).ResultValue),
            };
            // Assert.Equal on objects compares the boxed values, so a long such as 1234567L only
            // matches a long result; the types here are part of the check.
            var expected = new object[] { 1234567L, 987, 70000L, 52, 9, 171, 42, "1A" };

            for (var i = 0; i < pairs.Count; i++)
            {
                var request = Request(pairs[i].Item1);
                Assert.Equal("WB", request.Substring(0, 2));
                // the answer of a read is the function char and the value, as the write sent them
                Assert.Equal(expected[i], pairs[i].Item2(request.Substring(2)));
            }

            // -1 is sent as the 32-bit two's complement in hex, FFFFFFFF.
            Assert.Equal("WBZFFFFFFFF", Request(new SetInhibitionFactorTask(-1)));
            Assert.Equal(Result.Successful, Analyze(new SetVerifierIdTask(1, Lock), "A").TaskResult);
            Assert.Equal(Result.Timeout, Analyze(new SetVerifierIdTask(1, Lock), "E").TaskResult);

            // The request names the segment letter and the row digit, C and 2.
            Assert.Equal("RBIC2", Request(new GetInfoFlashSegmentTask("C", 2)));
            var row = new string('0', 30) + "AB";
            Assert.Equal(row, Analyze(new GetInfoFlashSegmentTask("C", 2), "I" + row).ResultValue);
            Assert.Equal(Result.Timeout, Analyze(new GetInfoFlashSegmentTask("C", 2), "I00").TaskResult);
        }
    }
}
