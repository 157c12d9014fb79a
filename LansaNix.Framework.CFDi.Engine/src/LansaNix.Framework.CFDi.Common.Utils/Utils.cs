using System;

namespace LansaNix.Framework.CFDi.Common.Utils
{
    public static class Utils
    {
        /// <summary>Hexadecimal text of the bytes, two upper-case digits each: {0x0A, 0xFF} gives "0AFF".</summary>
        public static string ByteArrayToString(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }
    }
}
