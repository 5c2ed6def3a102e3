/*
 * Parses a degree-minute-second string into decimal degrees. Lookalike marks from various input
 * methods are first folded into °, ′ and ″. The number before each mark is then parsed, and the
 * three are combined as degrees + minutes/60 + seconds/3600.
 */
using System;

namespace InfraredDistanceToolkit
{
   /// <summary>
    /// 转换基本经纬度字符串
    /// </summary>
    public class LonLatConverter
    {
        /// <summary>
        /// 度分秒 转换到度的格式
        /// </summary>
        /// <param name="dfm">格式如121°26′21.7″</param>
        /// <returns>Double</returns>
        public static double dfm2d(string dfm)
        {
            dfm = dfm.Replace("′", "′");
            dfm = dfm.Replace("︐", "′");
            dfm = dfm.Replace("\uE78D", "′");
            dfm = dfm.Replace("´", "′");
            dfm = dfm.Replace("’", "′");
            dfm = dfm.Replace("‵", "′");
            dfm = dfm.Replace("｀", "′");
            dfm = dfm.Replace("\"", "″");            
            dfm = dfm.Replace("〞", "″");
            dfm = dfm.Replace("＂", "″");
            dfm = dfm.Replace("”", "″");
            // A lowercase letter o is read as the degree sign.
            dfm = dfm.Replace("o", "°");

            double d, f, m, dfm2d;
            int ii = dfm.IndexOf("°");
            int ff = dfm.IndexOf("′");
            int mm = dfm.IndexOf("″");

            if (ii == -1)
            {
                d = 0;
                throw new Exception("经纬度格式有错误，没有找到°符号。");
            }
            else
            {
                // Double.Parse follows the current culture's number format.
                d = Double.Parse(dfm.Substring(0, ii));
            }

            if (ii == -1 || ff == -1)
            {
                f = 0;
            }
            else
            {
                f = Double.Parse(dfm.Substring(ii + 1, ff - ii - 1));
            }

            // Seconds count only when both the minute and second marks are present, so seconds
            // given without minutes are ignored.
            if (ff == -1 || mm == -1)
            {
                m = 0;
            }
            else
            {
                m = Double.Parse(dfm.Substring(ff + 1, mm - ff - 1));
            }

            // Example: 121°26′21.7″ gives 121 + 26/60 + 21.7/3600 ≈ 121.43936.
            dfm2d = d + f / 60.0 + m / 3600.0;

            return dfm2d;

        }
    }
}
