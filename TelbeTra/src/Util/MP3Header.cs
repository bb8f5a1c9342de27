using System;
using System.IO;

namespace TelbeTra.Util
{
    /// <summary>
    /// Reads the first MPEG audio frame header of an MP3 file (after an ID3v2 tag, if any)
    /// </summary>
    public class MP3Header
    {
        /// <summary>
        /// Looks for a valid frame header within the start of the file
        /// </summary>
        /// <returns>True if the file holds MPEG audio</returns>
        public bool ReadMP3Information(string strFileName)
        {
            byte[] bytHeader = new byte[64 * 1024];
            int intRead;
            long lngStart = 0;
            using (FileStream fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read))
            {
                intRead = fs.Read(bytHeader, 0, 10);
                if (intRead == 10 && bytHeader[0] == 'I' && bytHeader[1] == 'D' && bytHeader[2] == '3')
                    lngStart = 10 + ((bytHeader[6] & 0x7f) << 21 | (bytHeader[7] & 0x7f) << 14 | (bytHeader[8] & 0x7f) << 7 | (bytHeader[9] & 0x7f));
                fs.Seek(lngStart, SeekOrigin.Begin);
                intRead = fs.Read(bytHeader, 0, bytHeader.Length);
            }

            for (int i = 0; i + 4 <= intRead; i++)
            {
                if (bytHeader[i] != 0xFF || (bytHeader[i + 1] & 0xE0) != 0xE0)
                    continue;
                // version 1 (reserved), layer 0 (reserved), bitrate 0 (free) or 15 (bad) and sampling rate 3 (reserved) are no frame
                int intVersion = (bytHeader[i + 1] >> 3) & 3;
                int intLayer = (bytHeader[i + 1] >> 1) & 3;
                int intBitrateIndex = (bytHeader[i + 2] >> 4) & 15;
                int intRateIndex = (bytHeader[i + 2] >> 2) & 3;
                if (intVersion != 1 && intLayer != 0 && intBitrateIndex != 0 && intBitrateIndex != 15 && intRateIndex != 3)
                    return true;
            }
            return false;
        }
    }
}
