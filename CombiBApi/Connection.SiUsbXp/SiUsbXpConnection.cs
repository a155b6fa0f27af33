/*
 * Runs batches of device tasks over a SiUSBXp USB link, one batch at a time on a single background
 * worker. Add queues a batch and starts or wakes the worker. The worker opens the device whose
 * serial matches UsbSerialNumber and sends each task as a framed request. It hands each reply to
 * its task and reports progress, then closes the device and starts the batch's WaitingTask so the
 * caller can continue. A reset event parks the worker while the queue is empty, and the indexer
 * validates MasterPin for bound views.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Connection.CombiBTaskInterfaces;
using Connection.Dto;
using Connection.Interfaces;
using Core.ApiInterfaces;
using Symelor.Safelock.Globalization;
using Microsoft.Practices.Prism.ViewModel;

// ReSharper disable PossibleNullReferenceException

namespace Connection.SiUsbXp
{
    public class SiUsbXpConnection : NotificationObject, IConnection, IExecutionConnection, IDataErrorInfo
    {
        /// <summary>
        /// Created by the first Add and non-null afterwards, so later calls to Add only wake the
        /// worker.
        /// </summary>
        private Task _executingTask;
        private const int WaitBeforeReading = 10;
        /// <summary>
        /// Used both as the driver read/write timeout and as how long each task's send-and-analyse
        /// step may run before it is cancelled.
        /// </summary>
        private const int SendTimeoutInMilliseconds = 1500; //WaitForMeasureTimout+ 100ms
        private string _masterPin;
        private string _viewSerialNumber;

        /// <summary>
        /// Starts signalled; the worker resets it after each batch and blocks on it when the queue
        /// is empty, and Add sets it to wake the worker.
        /// </summary>
        private readonly ManualResetEvent _taskManualResetEvent = new ManualResetEvent(true);
        private readonly BlockingCollection<CombiBTasksDto> _combiBTasksDtos = new BlockingCollection<CombiBTasksDto>();

        /// <summary>
        /// Handle of the currently open device, replaced on every batch by OpenConnection and read
        /// by Send and CloseConnection.
        /// </summary>
        private IntPtr _cyHandle { get; set; }
        public string UsbSerialNumber { get; set; }

        public string ViewSerialNumber
        {
            // Requires UsbSerialNumber to be set; a null serial throws here.
            get { return UsbSerialNumber.ToUpper(); }
        }

        public string UsbProductName { get; set; }

        public string MasterPin
        {
            get { return _masterPin; }
            set
            {
                _masterPin = value;
                RaisePropertyChanged(() => MasterPin);
            }
        }

        public string Error
        {
            get { return null; }
        }

        public string this[string name]
        {
            get
            {
                string result = null;
                switch (name)
                {
                    case "MasterPin":

                        // More than 8 characters gives the too-long message; 2 or more characters
                        // not starting with "00" gives the user-id message. For example, "12345"
                        // fails the second rule, "0012" passes, and a single character passes
                        // both.
                        if (MasterPin != null)
                        {
                            if (MasterPin.ToString(CultureInfo.InvariantCulture).Count() > 8)
                            {
                                result = TranslationManager.Translate("MasterPinToLongValidationMessage");
                            }
                            else if (MasterPin.ToString(CultureInfo.InvariantCulture).Count() > 1 && MasterPin.ToString(CultureInfo.InvariantCulture).Substring(0, 2) != "00")
                            {
                                result = TranslationManager.Translate("MasterPinUserIdValidationMessage");
                            }
                        }  
                        break;
                }

                return result;
            }
        }

        public void Add(CombiBTasksDto combiBTasksDto)
        {
            // WaitingTask is created unstarted; the worker starts it once the batch is done or
            // cancelled, so a caller waiting on it resumes only then.
            combiBTasksDto.WaitingTask = new Task<string>(() => "Finish");
            combiBTasksDto.Result = Result.PollingFinish;
            _combiBTasksDtos.Add(combiBTasksDto);

            // The first batch starts the worker; later ones wake it only if it is parked on the
            // reset event.
            if (_executingTask == null)
            {
                Execute();
            }
            else if (_taskManualResetEvent.WaitOne(0) == false)
            {
                _taskManualResetEvent.Set();
            }
        }

        private void Execute()
        {
            _executingTask = Task.Factory.StartNew(() => { ExecuteTasks(); });
        }

        private void ExecuteTasks()
        {
            try
            {
                // will finish when adding complete and queue is empty
                while (!_combiBTasksDtos.IsCompleted)
                {
                    CombiBTasksDto combiBTasksDto = null;
                    try
                    {
                        // Waits up to 20 ms and leaves the reference null on timeout, so the loop
                        // falls through to the parking step below.
                        _combiBTasksDtos.TryTake(out combiBTasksDto, 20);
                    }
                    catch (InvalidOperationException)
                    {
                        break;
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }

                    // A batch whose token is already cancelled is never sent; it is marked
                    // TaskCanceled and its WaitingTask is still started.
                    if (combiBTasksDto != null && combiBTasksDto.CancellationToken.IsCancellationRequested == false)
                    {
                        // The device is opened per batch and closed in the finally block, even if
                        // a task throws.
                        _cyHandle = OpenConnection();
                        try
                        {
                            for (int i = 0; i < combiBTasksDto.Tasks.Count; i++)
                            {
                                var task = combiBTasksDto.Tasks[i];
                                var frame = BuildFrame(task);
                                var cancellationTokenSource = new CancellationTokenSource();
                                var cancellationToken = cancellationTokenSource.Token;

                                // Copies the loop index so the progress closure sees this task's
                                // position rather than a later value of i.
                                var taskIndex = i;

                                // measure an wait measure timout + 100ms
                                var responseTask = Task.Factory.StartNew(() =>
                                {
                                    var data = Send(_cyHandle, frame, cancellationToken);
                                    if (cancellationToken.IsCancellationRequested == false)
                                    {
                                        task.AnalyzeCompleteFrame(data.ToList());

                                        if (combiBTasksDto.CalculateProgressSteps)
                                        {
                                            // Progress is an integer percent of tasks done: with 4
                                            // tasks the second reports 100*2/4 = 50, and with 3
                                            // tasks the first reports 33.
                                            combiBTasksDto.ProgressChangedEventHandler(this, new ProgressChangedEventArgs(
                                                (100 * (taskIndex + 1) / combiBTasksDto.Tasks.Count), ""));
                                        }
                                    }
                                }, cancellationTokenSource.Token);

                                try
                                {
                                    responseTask.Wait(SendTimeoutInMilliseconds);
                                }
                                catch (AggregateException)
                                {
                                    // the analysis or the progress report failed: the request counts as not answered
                                }
                                // A task still running after the timeout, or one that faulted, is
                                // marked InterruptBySafelock. Cancelling makes Send return null at
                                // its next check instead of reading on.
                                if (responseTask.Status != TaskStatus.RanToCompletion)
                                {
                                    cancellationTokenSource.Cancel();
                                    task.TaskResult = Result.InterruptBySafelock;
                                }
                            }

                            // The batch counts as TaskSucceed once every task has been tried;
                            // per-task interruptions show only in each task's TaskResult.
                            combiBTasksDto.Result = Result.TaskSucceed;
                        }
                        finally
                        {
                            CloseConnection();
                        }
                        combiBTasksDto.WaitingTask.Start();
                    }
                    else if (combiBTasksDto != null)
                    {
                        combiBTasksDto.Result = Result.TaskCanceled;
                        combiBTasksDto.WaitingTask.Start();
                    }

                    // Resetting before checking Count means an Add that arrives after the check
                    // sets the event, so the wait returns at once.
                    _taskManualResetEvent.Reset();
                    if (_combiBTasksDtos.Count == 0) _taskManualResetEvent.WaitOne();
                }
            }
            catch (Exception ex)
            {
                // An exception escaping the loop ends the worker after being written to the
                // console.
                Console.WriteLine(ex);
            }
        }

        private void CloseConnection()
        {
            SiUSBXp.SI_STATUS = SiUSBXp.SI_Close(_cyHandle);
        }

        private void SetSiUsbXpTimeouts()
        {
            // Timeouts are set through a call that takes no handle, before the device is opened.
            uint readTimeout = SendTimeoutInMilliseconds;
            uint writeTimeout = SendTimeoutInMilliseconds;
            SiUSBXp.SI_SetTimeouts(readTimeout, writeTimeout);
        }

        private IntPtr OpenConnection()
        {
            SetSiUsbXpTimeouts();

            var index = GetCurrentDeviceNumber();
            IntPtr cyHandle = new IntPtr();
            SiUSBXp.SI_STATUS = SiUSBXp.SI_Open(index, ref cyHandle);
            // Each open sets 19200 baud and a fixed line-control value before the handle is used.
            uint baudrate = 19200;
            SiUSBXp.SI_SetBaudRate(cyHandle, baudrate);
            ushort lineControl = 0x800 | 1;
            SiUSBXp.SI_SetLineControl(cyHandle, lineControl);

            return cyHandle;
        }

        private uint GetCurrentDeviceNumber()
        {
            uint numOfDevices = 0;

            SiUSBXp.SI_GetNumDevices(ref numOfDevices);

            // Returns the last index whose serial matches UsbSerialNumber, or 0 when none matches,
            // including when no device is present.
            uint currentIndex = 0;
            for (uint index = 0; index < numOfDevices; index++)
            {
                var productString = new StringBuilder(SiUSBXp.SI_MAX_DEVICE_STRLEN);

                if (SiUSBXp.SI_GetProductString(index, productString, SiUSBXp.SI_RETURN_SERIAL_NUMBER) == SiUSBXp.ReturnCode.SI_SUCCESS &&
                    UsbSerialNumber == productString.ToString())
                {
                    currentIndex = index;
                }
            }
            return currentIndex;
        }
        private byte[] Send(IntPtr cyHandle, List<byte> frame, CancellationToken cancellationToken)
        {
            uint numBytesWritten = 0;
            // Sends the whole frame at once, then polls the receive queue every WaitBeforeReading
            // ms until at least 6 bytes are waiting.
            SiUSBXp.SI_Write(cyHandle, frame.ToArray(), (uint)frame.Count(), ref numBytesWritten,
                                              IntPtr.Zero);

            uint numBytesAvailable = 0;
            do
            {
                // Each cancellation check returns null; the caller re-checks the token before
                // analysing, so a null reply is never parsed.
                if (cancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                Thread.Sleep(WaitBeforeReading);
                uint queueStatus = 0;
                SiUSBXp.SI_CheckRXQueue(cyHandle, ref numBytesAvailable, ref queueStatus);
            } while (numBytesAvailable < 6);

            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            var byteVal = new byte[1024];
            uint numBytesRead = 0;
            // Reads at most the 1024-byte buffer's worth of what is queued.
            uint bytesToRead = Math.Min(numBytesAvailable, (uint)byteVal.Length);
            SiUSBXp.SI_Read(cyHandle, byteVal, bytesToRead, ref numBytesRead, IntPtr.Zero);

            // the answer arrives over the line a piece at a time: read on until its closing CR
            while (numBytesRead < byteVal.Length && (numBytesRead == 0 || byteVal[numBytesRead - 1] != 13))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                Thread.Sleep(WaitBeforeReading);
                uint queueStatus = 0;
                SiUSBXp.SI_CheckRXQueue(cyHandle, ref numBytesAvailable, ref queueStatus);
                // Each pass reads only what is queued and still fits, so byteVal is never
                // overfilled; with nothing queued, the pass reads nothing and polls again.
                var rest = new byte[Math.Min(numBytesAvailable, (uint)byteVal.Length - numBytesRead)];
                uint numRestRead = 0;
                if (rest.Length > 0)
                    SiUSBXp.SI_Read(cyHandle, rest, (uint)rest.Length, ref numRestRead, IntPtr.Zero);
                Array.Copy(rest, 0, byteVal, numBytesRead, numRestRead);
                numBytesRead += numRestRead;
            }

            // Trims the buffer to the bytes actually read, closing CR included.
            var returnValue = new byte[Math.Min(numBytesRead, (uint)byteVal.Length)];
            Array.Copy(byteVal, returnValue, returnValue.Length);

            return returnValue;
        }

        private List<byte> BuildFrame(ICombiBTask task)
        {
            var frame = new List<byte>();
            // The frame is '$', the four ASCII hex digits of the CRC, the task payload, then CR
            // (13). The CRC covers only the payload: a payload "AB" gives '$', 4 CRC characters,
            // 'A', 'B', 13.
            frame.Add(Encoding.ASCII.GetBytes("$")[0]);
            var frameWithoutCrc = new List<byte>();
            frameWithoutCrc.AddRange(task.GetCompleteFrameWithoutCrc());
            var crc16 = Crc16.CalculateCrc(frameWithoutCrc);
            frame.AddRange(crc16);
            frame.AddRange(frameWithoutCrc);
            frame.Add(13);

            return frame;
        }
    }
}
