/*
 * Static helpers for number formatting and small list tasks: rounding with half-to-even ties,
 * cutting or zero-padding decimal text, converting degree-minute-second text, and turning doubles
 * and ints into plain fixed-digit strings without scientific notation. Most string overloads parse
 * their input and hand off to the numeric version, and several return the input unchanged when
 * parsing fails. jw(string) chains jw(double) into DoubletoString, and DoubletoInt builds on
 * DoubletoString.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace InfraredDistanceToolkit
{
    class Misc
    {
        /// <summary>
        /// 对 x 实施 ROUND_HALF_EVEN 算法
        /// x 精度截取到 y 位
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static double jw(double x, int y)
        {
            double res;
            // Works on the magnitude and puts the sign back at the end, so negative inputs round
            // the same way as positive ones.
            double fabs = Math.Abs(x);
            double n = fabs * Math.Pow(10, y);
            int i = (int)n;
            int mod;
            double decPart;
            decPart = n - i;
            mod = i % 2;
            // A fraction within about 1e-8 of one half counts as a tie, which absorbs binary
            // error: 2.345 with y=2 scales to roughly 234.5, i=234 is even, so the result is 2.34.
            // Odd ties go to the else branch and round up to the even neighbour, e.g. 3.5 with y=0
            // gives 4.
            if (decPart >= 0.49999999 && decPart < 0.50000001 && mod == 0)
            {
                res = i * Math.Pow(10, -y);
            }
            else
            {
                // Non-ties round half up by adding just over 0.5 and truncating, e.g. 2.7 with y=0
                // gives (int)3.20000001 = 3.
                res = (int)(fabs * Math.Pow(10, y) + 0.50000001) / Math.Pow(10, y);
            }
            if (x < 0) { res = 0.0 - res; }
            return res;
        }

        /// <summary>
        /// 对 x 实施 ROUND_HALF_EVEN 算法
        /// x 精度截取到 y 位
        /// 返回值与y位数对齐，不允许使用科学计数
        /// 返回string类型值
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static string jw(string x, int y)
        {
            // Throws on text that double.Parse rejects; the rounded value is then formatted to
            // exactly y decimals, so "2.5" with y=2 comes back as "2.50".
            double res = double.Parse(x);
            res = jw(res, y);
            return DoubletoString(res.ToString(), y);
        }

        public static string round(double x, int y)
        {
            // Works on the text of x, so digits past y are cut off, not rounded: 3.14159 with y=2
            // gives "3.14".
            string res = x.ToString();

            if (y < 0) return x.ToString();

            int decIndex = x.ToString().IndexOf(".");
            // With no decimal point, a point and y zeros are appended, e.g. 5 with y=2 gives
            // "5.00"; with y=0 the trailing point stays, giving "5.".
            if (decIndex<0) {
                string xx=x.ToString();
                xx += ".";
                xx=xx.PadRight(xx.Length + y, ' ').Replace(' ', '0');
                return xx;
            }
            if (y == 0)
            {
                // y=0 keeps only the integer digits and drops the point: 3.7 gives "3".
                res = res.Substring(0, decIndex);
            }
            else if ((decIndex+1 + y) > x.ToString().Length)
            {
                // With fewer than y decimals the text is padded with zeros: 3.7 with y=3 has
                // decIndex 1, needs 1+1+3-3 = 2 zeros, and gives "3.700".
                for (int i = 0; i < (decIndex + 1 + y - x.ToString().Length); i++)
                    res += "0";
            }
            else
            {
                res = res.Substring(0, decIndex+1 + y);
            }
            return res;
        }

        /// <summary>
        /// 经纬度转换
        /// </summary>
        /// <param name="latlon"></param>
        /// <param name="splitchar"></param>
        /// <returns></returns>
        public static double ConvertLonLat(string latlon, char splitchar)
        {
            // Expects degrees, minutes and seconds in that order. Empty pieces from repeated
            // separators are dropped, degrees and minutes must be integers, and seconds may be
            // fractional. Fewer than three pieces throws. "30:15:36" with ':' gives 30 + 15/60 +
            // 36/3600 = 30.26.
            string[] sa = latlon.Split(new char[] { splitchar }, StringSplitOptions.RemoveEmptyEntries);
            double res = int.Parse(sa[0]);
            res += int.Parse(sa[1]) / 60.0;
            res += double.Parse(sa[2]) / 3600.0;
            return res;
        }

        /// <summary>
        /// 解决double转换字符串的时候显示科学计数的问题
        /// </summary>
        /// <param name="v"></param>
        /// <param name="declen">小数位数</param>
        /// <returns></returns>
        public static string DoubletoString(double v, int declen)
        {
            string r = "";
            // The N format never uses scientific notation. Asking for one extra decimal and then
            // dropping the last character leaves declen decimals: 1234.5678 with declen 2 formats
            // as "1,234.568", becomes "1,234.56", then "1234.56" once group commas are removed.
            // With declen 0 the point remains, as in "12.".
            r = string.Format("{0:N" + (declen + 1).ToString() + "}", v);
            return r.Substring(0, r.Length - 1).Replace(",", "");
        }

        public static string DoubletoString(string v, int declen)
        {
            try
            {
                // Text that cannot be converted is returned unchanged instead of throwing.
                double dv = Convert.ToDouble(v);
                return DoubletoString(dv, declen);
            }
            catch (Exception e) { return v; }
        }

        /// <summary>
        /// 解决double转换int的问题
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static int DoubletoInt(double v)
        {
            string r = "";
            // With 0 decimals DoubletoString gives "12." for 12.94 and "13." for 12.96, since N1
            // rounds that to "13.0". After the point is removed, the result is the value rounded
            // to one decimal and then truncated.
            r = DoubletoString(v, 0).Replace(".", "");
            return int.Parse(r);
        }

        /// <summary>
        /// 解决int转换字符串的时候显示科学技术问题
        /// </summary>
        /// <param name="v"></param>
        /// <param name="intlen">整数长度</param>
        /// <returns></returns>
        public static string InttoString(int v, int intlen)
        {
            string r = "";
            // D pads with leading zeros to at least intlen digits: 42 with intlen 5 gives "00042",
            // and longer numbers are not cut.
            r = string.Format("{0:D" + intlen.ToString() + "}", v);
            return r.Replace(",", "");
        }

        public static string InttoString(string v, int intlen)
        {
            try
            {
                // Text that is not an int is returned unchanged.
                int dv = Convert.ToInt32(v);
                return InttoString(dv, intlen);
            }
            catch (Exception e) { return v; }
        }

        public static string PlusNegativeSign(string v)
        {
            try
            {
                double dv = Convert.ToDouble(v);
                // Only strictly positive values get a leading "+"; zero stays as it is, and
                // negatives already carry their own sign.
                return (dv > 0 ? "+" : "") + v;
            }
            catch (Exception e) { return v; }
        }

        public static string PlusNegativeSign(double v)
        {
            return PlusNegativeSign(v.ToString());
        }

        /// <summary>
        /// 删除string数组中的重复值
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static string[] RemoveDuplicate(string[] array)
        {
            // Keeps the first occurrence of each string in input order and skips empty strings;
            // List.Contains makes this quadratic in the input size.
            List<string> result = new List<string>();
            foreach (string s in array)
            {
                if (s.Equals(""))
                    continue;

                if (!result.Contains(s))
                    result.Add(s);
            }
            return result.ToArray();
        }
        
        /// <summary>
        /// 删除List<string>中的重复值
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static List<string> RemoveDuplicate(List<string> list)
        {
            // Same rule as the array overload; returns a new list and leaves the input untouched.
            List<string> result = new List<string>();
            foreach (string s in list)
            {
                if (s.Equals(""))
                    continue;

                if (!result.Contains(s))
                    result.Add(s);
            }
            return result;
        }
    }

    
}
