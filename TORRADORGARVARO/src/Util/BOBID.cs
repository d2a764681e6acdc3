/*
 * String prefixes for image kinds, plus DWImageID, which packs the first four ASCII characters of
 * an ID into a uint in machine byte order.
 */
using System;

namespace TORRADOR.GARVARO.Util
{
    /// <summary>
    /// Summary description for BOBID.
    /// </summary>
    public class BOBID
    {
        public const string BOB_AVI = "AVI_";
        public const string BOB_BMP = "BMP_";
        public const string BOB_DIB = "DIB_";
        public const string BOB_INK = "INK_";
        public const string BOB_JPG = "JPG_";
        public const string BOB_WMF = "WMF_";
        public const string BOB_EMF = "EMF_";
        public const string BOB_PNG = "PNG_";
        public const string BOB_GIF = "GIF_";
        public const string BOB_MEMORYBMP = "MEMORYBMP_";

        /// <summary>
        /// For "PNG_" the bytes are 0x50 0x4E 0x47 0x5F, giving 0x5F474E50 on a little-endian
        /// machine; IDs shorter than four characters make Substring throw.
        /// </summary>
        public static uint DWImageID(string sID)
        {
            return BitConverter.ToUInt32(System.Text.Encoding.ASCII.GetBytes(sID.Substring(0, 4)), 0);
        }
    }
}
