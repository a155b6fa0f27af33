/*
 * Asks a USB dongle, through the native MATRIX32 library, whether either of two stored data values
 * equals one. Each check initializes the API, reads one integer at a fixed position using the user
 * code set in the constructor, releases the API, and then checks the read status and the value.
 */
using System.Runtime.InteropServices;
using Common.UIServiceInterfaces;

namespace Common.UIServices
{
    public class MatrixDongleService : IMatrixDongleService
    {
        private int _UcodeMatrix;

        [DllImport("MATRIX32.DLL")]
        private static extern short Init_MatrixAPI();

        [DllImport("MATRIX32.DLL")]
        private static extern unsafe short Dongle_ReadDataEx(int UserCode, int* Data, short Fpos, short Count, short DngNr, short Port);

        [DllImport("MATRIX32.DLL")]
        private static extern short Release_MatrixAPI();

        private short _RetCode = 0;

        private enum DNG_Port : int
        {
            USB = 0x55
        }

        /// <summary>
        /// Builds the user code for every dongle read from a constant: square root, then ten raised
        /// to that result, truncated to int.
        /// </summary>
        public MatrixDongleService() 
        {
            //A(x) function off Matrix
            double a = 43.8851710266869;
            double b = System.Math.Pow(a, 0.5);
            double c = System.Math.Pow(10, b);
            _UcodeMatrix = (int)c;
        }

        public unsafe bool IsC30BitSet()
        {
            short retCode;
            //Read the Dongle C30 bit
            int[] data = new int[1];
            retCode = Init_MatrixAPI();

            // Pins the array so the native call can write the value through a raw pointer.
            fixed (int* ptr = data)
            {
                _RetCode = Dongle_ReadDataEx(_UcodeMatrix, ptr, 6, 1, 1, (short)DNG_Port.USB);
            }

            retCode = Release_MatrixAPI();

            //If Bit C30 is set in dongle
            if ((_RetCode == 1) && (data[0] == 1))
            {
                return true;
            }

            return false;
        }

        public unsafe bool IsC30FactoryBitSet()
        {
            short retCode;

            //Read the Dongle C30 Factory bit
            int[] data = new int[1];
            retCode = Init_MatrixAPI();

            fixed (int* ptr = data)
            {
                // Same read as IsC30BitSet, but at data position 7 instead of 6.
                _RetCode = Dongle_ReadDataEx(_UcodeMatrix, ptr, 7, 1, 1, (short)DNG_Port.USB);
            }

            retCode = Release_MatrixAPI();

            //If Bit C30 is set in dongle
            if ((_RetCode == 1) && (data[0] == 1))
            {
                return true;
            }

            return false;
        }
    }
}
