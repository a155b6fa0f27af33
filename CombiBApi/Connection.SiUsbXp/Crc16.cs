namespace Connection.SiUsbXp
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Hold Functions to calculate the Crc16
    /// </summary>
    public static class Crc16
    {
        /// <summary>
        /// Calculates the crc.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>
        /// CRC Value in ASCII
        /// </returns>
        public static List<byte> CalculateCrc(List<byte> data)
        {
            ushort temp;
            ushort crcWord = 0; // 0 gives ccittKermit, 0xFFFF standard

            // Null data throws at Count(); an empty list leaves crcWord at 0 and returns the four
            // ASCII bytes "0000".
            for (var i = 0; i < data.Count(); i++)
            {
                temp = (ushort)(data[i] ^ (crcWord >> 8));
                // temp holds at most eight bits here, so after these three folds bit 0 is the
                // parity of those eight bits.
                temp ^= (ushort)(temp >> 4);
                temp ^= (ushort)(temp >> 2);
                temp ^= (ushort)(temp >> 1);
                // The cast drops bits shifted past bit 15, keeping the register sixteen bits wide.
                crcWord = (ushort)((crcWord << 8) ^ (temp << 15) ^ (temp << 2) ^ temp);
            }

            // X4 pads to four uppercase hex digits, so 0x0A3F becomes "0A3F" and the result always
            // has four bytes.
            var crcAsciiString = crcWord.ToString("X4");

            var crcAsciiBytes = Encoding.ASCII.GetBytes(crcAsciiString.ToCharArray()).ToList();

            return crcAsciiBytes;
        }
    }

    public enum Crc16Mode : ushort
    {
        Standard = 0xA001,
        CcittKermit = 0x8408
    }
}
