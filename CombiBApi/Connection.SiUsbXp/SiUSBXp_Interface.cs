using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Connection.SiUsbXp
{
    /// <summary>
    /// P/Invoke declarations for SiUSBXp.dll; every extern here is resolved from that DLL on first
    /// call.
    /// </summary>
    internal class SiUSBXp
    {
        #region namespace types
        // RETURN CODES
        public enum ReturnCode
        {
            /// <summary>
            /// SI_DEVICE_NOT_FOUND is 0xFF, out of sequence with the other codes, so compare
            /// results by value, never by range or order.
            /// </summary>
            SI_SUCCESS = 0x00,
            SI_DEVICE_NOT_FOUND = 0xFF,
            SI_INVALID_HANDLE = 0x01,
            SI_READ_ERROR = 0x02,
            SI_RX_QUEUE_NOT_READY = 0x03,
            SI_WRITE_ERROR = 0x04,
            SI_RESET_ERROR = 0x05,
            SI_INVALID_PARAMETER = 0x06,
            SI_INVALID_REQUEST_LENGTH = 0x07,
            SI_DEVICE_IO_FAILED = 0x08,
            SI_INVALID_BAUDRATE = 0x09,
            SI_FUNCTION_NOT_SUPPORTED = 0x0A,
            SI_GLOBAL_DATA_ERROR = 0x0B,
            SI_SYSTEM_ERROR_CODE = 0x0C,
            SI_READ_TIMED_OUT = 0x0D,
            SI_WRITE_TIMED_OUT = 0x0E
        };

        /// <summary>
        /// These byte constants mirror ReturnCode so the externs that return int can be compared
        /// without a cast.
        /// </summary>
        public const byte SI_SUCCESS = (byte)ReturnCode.SI_SUCCESS;
        public const byte SI_DEVICE_NOT_FOUND = (byte)ReturnCode.SI_DEVICE_NOT_FOUND;
        public const byte SI_INVALID_HANDLE = (byte)ReturnCode.SI_INVALID_HANDLE;
        public const byte SI_READ_ERROR = (byte)ReturnCode.SI_READ_ERROR;
        public const byte SI_RX_QUEUE_NOT_READY = (byte)ReturnCode.SI_RX_QUEUE_NOT_READY;
        public const byte SI_WRITE_ERROR = (byte)ReturnCode.SI_WRITE_ERROR;
        public const byte SI_RESET_ERROR = (byte)ReturnCode.SI_RESET_ERROR;
        public const byte SI_INVALID_PARAMETER = (byte)ReturnCode.SI_INVALID_PARAMETER;
        public const byte SI_INVALID_REQUEST_LENGTH = (byte)ReturnCode.SI_INVALID_REQUEST_LENGTH;
        public const byte SI_DEVICE_IO_FAILED = (byte)ReturnCode.SI_DEVICE_IO_FAILED;
        public const byte SI_INVALID_BAUDRATE = (byte)ReturnCode.SI_INVALID_BAUDRATE;
        public const byte SI_FUNCTION_NOT_SUPPORTED = (byte)ReturnCode.SI_FUNCTION_NOT_SUPPORTED;
        public const byte SI_GLOBAL_DATA_ERROR = (byte)ReturnCode.SI_GLOBAL_DATA_ERROR;
        public const byte SI_SYSTEM_ERROR_CODE = (byte)ReturnCode.SI_SYSTEM_ERROR_CODE;
        public const byte SI_READ_TIMED_OUT = (byte)ReturnCode.SI_READ_TIMED_OUT;
        public const byte SI_WRITE_TIMED_OUT = (byte)ReturnCode.SI_WRITE_TIMED_OUT;
        /// <summary>
        /// SI_IO_PENDING has no ReturnCode member, so casting a result of 15 to ReturnCode gives an
        /// unnamed value.
        /// </summary>
        public const byte SI_IO_PENDING = 15;


        // RETURN NUMBER of DEVICES VALUES 
        public const byte SI_RETURN_SERIAL_NUMBER = 0x00;
        public const byte SI_RETURN_DESCRIPTION = 0x01;
        public const byte SI_RETURN_LINK_NAME = 0x02;
        public const byte SI_RETURN_VID = 0x03;
        public const byte SI_RETURN_PID = 0x04;

        // RECEIVE QUEUE STATUS RETURN VALUES
        public const byte SI_RX_NO_OVERRUN = 0x00;
        /// <summary>
        /// SI_RX_EMPTY and SI_RX_NO_OVERRUN are both 0, so a zero queue status cannot tell them
        /// apart. Test the 0x01 overrun bit and the 0x02 ready bit separately.
        /// </summary>
        public const byte SI_RX_EMPTY = 0x00;
        public const byte SI_RX_OVERRUN = 0x01;
        public const byte SI_RX_READY = 0x02;

        // Max String Size
        public const int SI_MAX_DEVICE_STRLEN = 256;

        // Max Read / Write Size
        public const int SI_MAX_READ_SIZE = 4096 * 16;
        /// <summary>
        /// A single read may request 65536 bytes (4096 * 16), sixteen times the 4096-byte write
        /// size.
        /// </summary>
        public const int SI_MAX_WRITE_SIZE = 4096;

        // CONTROL VALUES
        public const byte SI_HELD_INACTIVE = 0x00;
        public const byte SI_HELD_ACTIVE = 0x01;
        public const byte SI_FIRMWARE_CONTROLLED = 0x02;
        /// <summary>
        /// SI_FIRMWARE_CONTROLLED and SI_RECEIVE_FLOW_CONTROL are both 2. Which meaning applies
        /// depends on which mask argument of SI_SetFlowControl receives the value.
        /// </summary>
        public const byte SI_RECEIVE_FLOW_CONTROL = 0x02;
        public const byte SI_TRANSMIT_ACTIVE_SIGNAL = 0x03;

        // Get Modem Status Mask
        public const byte SI_STATUS_INPUT = 0x00;
        public const byte SI_HANDSHAKE_LINE = 0x01;

        // Latch Mask/State Values
        public const byte SI_GPIO_0 = 0x01;
        /// <summary>
        /// Each GPIO value is a single bit, so masks combine with OR: SI_GPIO_0 | SI_GPIO_2 gives
        /// 0x05.
        /// </summary>
        public const byte SI_GPIO_1 = 0x02;
        public const byte SI_GPIO_2 = 0x04;
        public const byte SI_GPIO_3 = 0x08;

        // Part Number Return Values
        public const byte SI_CP2101_VERSION = 0x01;
        public const byte SI_CP2102_VERSION = 0x02;
        public const byte SI_CP2103_VERSION = 0x03;
        public const byte SI_CP2104_VERSION = 0x04;
        #endregion
        #region namespace variables
        /// <summary>
        /// readonly fixes only the array reference. The 256 chars stay writable and are shared by
        /// every caller of this class.
        /// </summary>
        public static readonly char[] SI_DEVICE_STRING = new char[SI_MAX_DEVICE_STRLEN];
        /// <summary>
        /// A single static status field shared across all callers and threads.
        /// </summary>
        public static int SI_STATUS;

        /// <summary>
        /// The DLL name has no path, so Windows searches its usual load order, such as the
        /// executable's folder. A missing DLL surfaces as DllNotFoundException at the first extern
        /// call, not at startup.
        /// </summary>
        const string DLL_Filename = "SiUSBXp.dll";

        /// <summary>
        /// SI_GetNumDevices and SI_GetProductString return ReturnCode, while the other externs
        /// return int. Results from the int externs must be compared against the byte constants
        /// instead.
        /// </summary>
        [DllImport(DLL_Filename, EntryPoint = "SI_GetNumDevices")]
        public static extern ReturnCode SI_GetNumDevices([In, Out] ref uint numDevices);

        /// <summary>
        /// DllImport defaults to CharSet.Ansi here, so the string is marshalled as ANSI. The
        /// marshaller passes native code a buffer sized by the StringBuilder's capacity, so create
        /// the StringBuilder with a capacity of at least SI_MAX_DEVICE_STRLEN.
        /// </summary>
        [DllImport(DLL_Filename, EntryPoint = "SI_GetProductString")]
        public static extern ReturnCode SI_GetProductString(UInt32 dwDeviceNum, StringBuilder lpvDeviceString,
                                                      UInt32 dwFlags);

        #endregion
        #region namespace Functions
        /*
         * DLL Function: SI_Open
         * Purpose: Open the device specified by 'Device' and initialize 'cyHandle' as a 
         *          handle to the device
         */
        [DllImport(DLL_Filename, EntryPoint = "SI_Open")]
        public static extern int SI_Open(UInt32 dwDevice, ref IntPtr cyHandle);


        /*
         * DLL Function: SI_Close
         * Purpose: Close the device specified by 'cyHandle', where 'cyHandle' is a 
         *          pointer to a handle returned by SP_Open
         */

        [DllImport(DLL_Filename, EntryPoint = "SI_Close")]
        public static extern int SI_Close(IntPtr cyHandle);


        /*
         * DLL Function: SI_Read
         * Purpose: Read a number of bytes from the device and store the data in 
         *          'lpBuffer'
         */

        [DllImport(DLL_Filename, EntryPoint = "SI_Read")]
        public static extern int SI_Read(IntPtr cyHandle,
                                    byte[] lpBuffer,
                                    UInt32 dwBytesToRead,
                                    ref UInt32 lpdwBytesReturned,
                                        IntPtr o);


        /*
         * DLL Function: SI_Write
         * Purpose: Write 'dwBytesToWrite' bytes to the device from the data in 
         *          'lpBuffer'
         */

        [DllImport(DLL_Filename, EntryPoint = "SI_Write")]
        public static extern int SI_Write(IntPtr cyHandle,
                                    byte[] lpBuffer,
                                    UInt32 dwBytesToWrite,
                                    ref UInt32 lpdwBytesWritten,
                                        IntPtr o);


        /*
         * DLL Function: SI_DeviceIOControl
         * Purpose: Send I/O control data to the device
         */

        [DllImport(DLL_Filename, EntryPoint = "SI_DeviceIOControl")]
        public static extern int SI_DeviceIOControl(IntPtr cyHandle,
                                        UInt32 dwIoControlCode,
                                        byte[] lpInBuffer,
                                        UInt32 dwBytesToRead,
                                        byte[] lpOutBuffer,
                                        UInt32 dwBytesToWrite,
                                        ref UInt32 lpdwBytesSucceeded);


        /*
         * DLL Function: SI_FlushBuffers
         * Purpose:      This function flushed the TX and RX Driver buffers.
         *
         */
        [DllImport(DLL_Filename, EntryPoint = "SI_FlushBuffers")]
        public static extern int SI_FlushBuffers(IntPtr cyHandle,
                                        byte FlushTransmit,
                                        byte FlushReceive);


        /*
         * DLL Function: SI_SetTimeouts
         * Purpose: This function sets the read and write timeouts to the requested
         *          values.
         */
        [DllImport(DLL_Filename, EntryPoint = "SI_SetTimeouts")]
        public static extern int SI_SetTimeouts(UInt32 dwReadTimeout,
                                        UInt32 dwWriteTimeout);


        /*
         * DLL Function: SI_GetTimeouts
         * Purpose: This function gets the currently set read and write timeout values.
         */
        [DllImport(DLL_Filename, EntryPoint = "SI_GetTimeouts")]
        public static extern int SI_GetTimeouts(ref UInt32 lpdwReadTimeout,
                                        ref UInt32 lpdwWriteTimeout);


        /*
         * DLL Function: SI_CheckRXQueue
         * Purpose:      This function check the RX Receive Queue status for the number
         *               of bytes currently stored in the queue and if a receive overrun
         *               error has occurred.
         */
        [DllImport(DLL_Filename, EntryPoint = "SI_CheckRXQueue")]
        public static extern int SI_CheckRXQueue(IntPtr cyHandle,
                                        ref UInt32 lpdwNumBytesInQueue,
                                        ref UInt32 lpdwQueueStatus);


        /*
        * DLL Function: SI_SetBaudRate
        * Purpose:      This function sets baud rate of the CP210x interface
        */
        [DllImport(DLL_Filename, EntryPoint = "SI_SetBaudRate")]
        public static extern int SI_SetBaudRate(IntPtr cyHandle,
                                        UInt32 dwBaudRate);


        /*
        * DLL Function: SI_SetBaudDivisor
        * Purpose:      This function sets a custom baud rate divisor of the CP210x interface
        */
        [DllImport(DLL_Filename, EntryPoint = "SI_SetBaudDivisor")]
        public static extern int SI_SetBaudDivisor(IntPtr cyHandle,
                                        UInt16 wBaudDivisor);


        /*
        * DLL Function: SI_SetLineControl
        * Purpose:      This function sets the data format of the CP210x interface
        */
        [DllImport(DLL_Filename, EntryPoint = "SI_SetLineControl")]
        public static extern int SI_SetLineControl(IntPtr cyHandle,
                                        UInt16 wLineControl);


        /*
        * DLL Function: SI_SetFlowControl
        * Purpose:      This function controls the CP210x RS-232 flow control/handshaking
        */
        [DllImport(DLL_Filename, EntryPoint = "SI_SetFlowControl")]
        public static extern int SI_SetFlowControl(IntPtr cyHandle,
                                        byte bCTS_MaskCode,
                                        byte bRTS_MaskCode,
                                        byte bDTR_MaskCode,
                                        byte bDSR_MaskCode,
                                        byte bDCD_MaskCode,
                                        bool bFlowXonXoff);


        /*
        * DLL Function: SI_GetModemStatus
        * Purpose:      This function gets the modem status register of the CP210x RS-232 flow control/handshaking
        */
        [DllImport(DLL_Filename, EntryPoint = "SI_GetModemStatus")]
        public static extern int SI_GetModemStatus(IntPtr cyHandle,
                                        ref byte ModemStatus);


        /*
        * DLL Function: SI_SetBreak
        * Purpose:      This function sets the CP210x RS-232 line break status
        */
        [DllImport(DLL_Filename, EntryPoint = "SI_SetBreak")]
        public static extern int SI_SetBreak(IntPtr cyHandle,
                                        UInt16 wBreakState);


        /*
        * DLL Function: SI_ReadLatch
        * Purpose:      This function reads the state of the latch on the GPIO
        *               pins of the external CP210x chip
        */
        [DllImport(DLL_Filename, EntryPoint = "SI_ReadLatch")]
        public static extern int SI_ReadLatch(IntPtr cyHandle,
                                        ref byte lpbLatch);


        /*
        * DLL Function: SI_WriteLatch
        * Purpose:      This function writes the specified latch value and bit mask to
        *               the latch on the GPIO pins of the external CP210x chip
        */
        [DllImport(DLL_Filename, EntryPoint = "SI_WriteLatch")]
        public static extern int SI_WriteLatch(IntPtr cyHandle,
                                        byte bMask,
                                        byte bLatch);


        /*
        * DLL Function: SI_GetPartNumber
        * Purpose:      This functions returns a number indicating which CP210x
        *               device is attached.
        */

        [DllImport(DLL_Filename, EntryPoint = "SI_GetPartNumber")]
        public static extern int SI_GetPartNumber(IntPtr cyHandle,
                                        ref byte lpbPartNum);


        /*
        * DLL Function: SI_GetDeviceProductString
        * Purpose:      This function retrieves the USB String Descriptor currently 
        *               programmed into the CP210x device
        */
        [DllImport(DLL_Filename, EntryPoint = "SI_GetDeviceProductString")]
        public static extern int SI_GetDeviceProductString(IntPtr cyHandle,
                                            byte[] lpProduct,
                                        ref byte lpbLength,
                                            bool bConvertToASCII);

        /*
        * DLL Function: SI_GetDLLVersion
        * Purpose:      This function returns the version of the DLL requested
        */
        [DllImport(DLL_Filename, EntryPoint = "SI_GetDLLVersion")]
        public static extern int SI_GetDLLVersion(ref UInt32 HighVersion,
                                        ref UInt32 LowVersion);

        /*
        * DLL Function: SI_GetDriverVersion
        * Purpose:      This function returns the version of the device driver
        *               being accessed
        */
        [DllImport(DLL_Filename, EntryPoint = "SI_GetDriverVersion")]
        public static extern int SI_GetDriverVersion(ref UInt32 HighVersion,
                                        ref UInt32 LowVersion);

        #endregion
    }
}
