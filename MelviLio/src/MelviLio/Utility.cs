/*
 * Static helpers that check hex text, convert between three-digit hex strings and signed 12-bit
 * values, join two byte arrays, and turn a string into bytes one char at a time; the two 12-bit
 * conversions reverse each other for -2048 to 2047.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MelviLio
{
    /// <summary>
    /// 定義クラスのためのユーティリティ
    /// </summary>
    public sealed class Utility
    {
        /// <summary>
        /// 16進数のバリデーション
        /// </summary>
        public static bool IsHexDigitString(string Data)
        {
            // An empty string has no chars to reject, so it returns true.
            foreach (var data in Data)
            {
                if (Uri.IsHexDigit(data) == false)
                    return false;
            }

            return true;
        }

        public static short ToSigned12bit(string Data)
        {
            // Longer input returns 0; empty or non-hex input makes Parse throw.
            if (3 < Data.Length)
            {
                return 0;
            }

            ushort u_data = ushort.Parse(Data, NumberStyles.AllowHexSpecifier);

            // Bit 11 is the sign, so "FFF" (0x0FFF) becomes 0xFFFF, which casts to -1.
            if((u_data & 0x800) != 0)
            {
                u_data |= 0xF000;
            }

            return (short)u_data;
        }

        public static string Signed12bitToString(int data)
        {
            if ((data < -2048) || (2047 < data))
            {
                return null;
            }

            // The mask keeps the low 12 bits of two's complement, so -1 gives 0xFFF, written
            // "FFF".
            uint u_data = (uint)(data & 0xFFF);
            return string.Format("{0:X3}", u_data);
        }

        public static byte[] JointByteArray(byte[] array1, byte[] array2)
        {
            // 結合後のバイト配列の生成
            byte[] dest = new byte[array1.Length + array2.Length];

            // 結合
            array1.CopyTo(dest, 0);
            array2.CopyTo(dest, array1.Length);

            return dest;
        }

        public static byte[] StringToByteArray(string str)
        {
            byte[] buf = new byte[str.Length];

            int i = 0;
            foreach (char c in str)
            {
                // Only the char's low byte is kept.
                buf[i] = (byte)c;
                ++i;
            }

            return buf;
        }
    }
}
