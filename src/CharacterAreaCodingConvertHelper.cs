/*
 * Converts between Chinese characters and their GB2312 area-position codes, with four decimal
 * digits per character. CharacterToCoding encodes each character to its two GB2312 bytes and
 * subtracts 160 from each to get a two-digit row and cell. CodingToCharacter reverses this by
 * reading four digits at a time and adding 160 back. Input containing any non-ASCII character is
 * treated as already decoded and returned unchanged.
 */
using System;
using System.Text;

namespace InfraredDistanceToolkit
{
    /// <summary>
    /// 字符与区位码转换帮助类
    /// </summary>
    public class CharacterAreaCodingConvertHelper
    {
        /// <summary>
        /// 检查字符是否为中文
        /// </summary>
        /// <param name="text">要检查的文本</param>
        /// <returns>含有非ASCII字符时为true</returns>
        private static bool isChineseChar(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] > 127) return true;
            }
            return false;
        }


        /// <summary>
        /// 汉字转区位码
        /// </summary>
        public static string CharacterToCoding(string character)
        {
            string result = string.Empty;
            for (int i = 0; i < character.Length; i++)
            {
                // Each character is encoded alone; a character that yields a single byte, such as
                // an ASCII letter, leaves bytes[1] out of range and throws.
                byte[] bytes = Encoding.GetEncoding("GB2312").GetBytes(character.Substring(i, 1));

                // Example: bytes 176 and 161 give 16 and 1, padded to "16" and "01", so the code
                // is "1601".
                string l_string = Convert.ToString(bytes[0] - 160, 10);

                if (l_string.Length == 1)
                    l_string = "0" + l_string;

                string w_string = Convert.ToString(bytes[1] - 160, 10);

                if (w_string.Length == 1)
                    w_string = "0" + w_string;
                result += l_string + w_string;
            }
            return result;
        }



        /// <summary>
        /// 区位码转汉字
        /// </summary>
        public static string CodingToCharacter(string coding)
        {
            string t_result = string.Empty;
            if (isChineseChar(coding)) return coding;

            // An empty string passes this check and yields an empty result; any length that is not
            // a multiple of four throws.
            if (coding.Length % 4 != 0)
            {
                throw new Exception("区位码编码格式不正确");
            }

            for (int i = 0; i < coding.Length / 4; i++)
            {
                byte[] bytes = new byte[2];
                int j = i * 4;

                //第一位
                string l_string = coding.Substring(j, 2);
                bytes[0] = Convert.ToByte(l_string, 10);
                // Reversing the example: "16" gives 16 + 160 = 176 and "01" gives 161, the two
                // GB2312 bytes decoded below.
                bytes[0] += 160;

                //第二位
                string w_string = coding.Substring(j + 2, 2);
                bytes[1] = Convert.ToByte(w_string, 10);
                bytes[1] += 160;

                //解析小代码             
                string str = Encoding.GetEncoding("GB2312").GetString(bytes);
                t_result += str;
            }


            return t_result;
        }
    }
}
