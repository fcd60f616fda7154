/*
 * Computes a 16-bit CRC over a byte range with the CRC-16/MODBUS parameters: start value 0xFFFF,
 * right shifts with the reflected polynomial 0xA001, and no final XOR.
 */
using System;

namespace EIPDIOUtility
{
    public class Crc16
    {
        public ushort Start(Byte[] datas, int beginIdx, int len)
        {
            ushort crcValue = 0xFFFF;

            // Covers len bytes from beginIdx. An empty range returns 0xFFFF.
            for (int i = beginIdx; i < beginIdx + len; i++)
            {
                // Each byte is folded into the low eight bits, then shifted out one bit at a time.
                crcValue = (ushort)(datas[i] ^ crcValue);
                for (int j = 0; j < 8; j++)
                {
                    if ((crcValue & 0x0001) == 1)
                        crcValue = (ushort)((crcValue >> 1) ^ 0xA001);
                    else
                        crcValue >>= 1;
                }
            }
            return crcValue;
        }
    }
}
