/*
 * Picks the encoding for reading a text file from at most its first three bytes. A UTF-8, UTF-16
 * little-endian or UTF-16 big-endian byte order mark selects that encoding. Anything else,
 * including an empty file, gives UTF-8 without a mark.
 */
using System;
using System.IO;
using System.Text;

namespace InfraredDistanceToolkit
{
    /// <summary>
    /// 根据文件开头的字节顺序标记判断文本文件的编码
    /// </summary>
    public class EncodingType
    {
        /// <summary>
        /// 获取文件的编码，没有字节顺序标记时按XML默认的UTF-8（不带标记）处理
        /// </summary>
        /// <param name="FileName">文件的路径和文件名</param>
        public static Encoding GetType(string FileName)
        {
            byte[] bom = new byte[3];
            int n;
            using (FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read))
            {
                n = fs.Read(bom, 0, 3);
            }
            // Each test checks n first, so the zero bytes left unread in a file shorter than the
            // mark never match it.
            if (n >= 3 && bom[0] == 0xEF && bom[1] == 0xBB && bom[2] == 0xBF) return new UTF8Encoding(true);
            if (n >= 2 && bom[0] == 0xFF && bom[1] == 0xFE) return Encoding.Unicode;
            if (n >= 2 && bom[0] == 0xFE && bom[1] == 0xFF) return Encoding.BigEndianUnicode;
            return new UTF8Encoding(false);
        }
    }
}
