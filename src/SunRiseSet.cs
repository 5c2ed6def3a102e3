/*
 * Estimates sunrise and sunset clock times for a longitude, latitude and date, expressed in the
 * time of the 120°E meridian. SunRise uses a cosine approximation of the solar declination and the
 * sunrise hour-angle formula. SunRise2 instead refines an astronomical model (sunLat, sheng,
 * rad2rrad) three times, starting from the days since 2000-01-01, and falls back to SunRise for
 * earlier dates. Sunsets are found by mirroring a sunrise about local solar noon, 12 + (120 −
 * lon)/15 hours. GetSunRiseSetTime feeds SunRise2 into SunSet2 and wraps both times in
 * SunRiseSetTimeResult.
 */
using System;

namespace InfraredDistanceToolkit
{
    /// <summary>
    /// Class SunRiseSetTimes
    /// </summary>
    public class SunRiseSetTimes
    {
        /// <summary>
        /// Arcseconds per radian, about 206264.8; dividing an arcsecond value by it gives radians.
        /// </summary>
        private static double rad = 180 * 60 * 60 / Math.PI;
        public static DateTime SunRise(double lon, double lat, DateTime today)
        {
            DateTime sunrise = today;
            int numOfday = today.DayOfYear;
            double declination;
            double ST;

            //第一步求出与赤道面所成的夹角
            declination = -23.4 * Math.Cos(2 * Math.PI * (numOfday + 9) / 365);
            //第二步：求出地方时间
            ST = Math.Acos(-Math.Tan(declination * Math.PI / 180) * Math.Tan(lat * Math.PI / 180)) * 180 / Math.PI;
            // ST is the sunrise hour angle in degrees, and 300 − lon − ST equals 180 − ST + (120 −
            // lon), the sunrise in degrees of time for the 120°E meridian; lon 120 with a 90° hour
            // angle gives 90°, which becomes 6 h. Where the acos argument passes ±1, ST is NaN and
            // Convert.ToInt16 below throws.
            ST = 300 - lon - ST;                           //国际时间   
            ST = 24 * ST / 360;                              

            sunrise = new DateTime(today.Year, today.Month, today.Day);
            // Convert.ToInt16 rounds to nearest, so the remainder can be negative: 6.7 h adds 7
            // hours, then −0.3 h subtracts 18 minutes, giving 06:42.
            sunrise = sunrise.AddHours(Convert.ToInt16(ST));
            ST = ST - Convert.ToInt16(ST);
            sunrise = sunrise.AddMinutes(ST * 60);
            return sunrise;
        }

        public static DateTime SunSet(double lon, double lat, DateTime today)
        {
            DateTime sunset = today;
            int numOfday = today.DayOfYear;
            double declination;
            double ST;
            //第一步求出与赤道面所成的夹角
            declination = -23.4 * Math.Cos(2 * Math.PI * (numOfday + 9) / 365);
            //第二步：求出地方时间
            ST = Math.Acos(-Math.Tan(declination * Math.PI / 180) * Math.Tan(lat * Math.PI / 180)) * 180 / Math.PI;
             ST = 300 - lon - ST;                           //国际时间   
            ST =  24 * ST / 360;                               
            // Mirrors the sunrise about solar noon, sunset = 2 × noon − sunrise; at lon 120 a
            // 06:00 sunrise gives 18:00.
            ST = 24 * (1 + (120 - lon) / 180) - ST;

            sunset = new DateTime(today.Year, today.Month, today.Day);
            // The hour is truncated here, so the remaining fraction is non-negative for positive
            // ST.
            sunset = sunset.AddHours((int)(ST));
            ST = ST - (int)(ST);
            sunset = sunset.AddMinutes(ST * 60);
            return sunset;
        }

        /// <summary>
        /// 计算地方日落时间
        /// </summary>
        /// <param name="lon">经度</param>
        /// <param name="lat">纬度</param>
        /// <param name="today">当日日期</param>
        /// <returns>计算的日落时间</returns>
        public static DateTime SunSet2(double lon, double lat, DateTime today)
        {
            
            DateTime sunset = today;
            //求出一年中的第几天
            int numOfday = today.DayOfYear;           

            //计算现在与日落时间的时间差    
            double ST;
            // Only the time of day of today is used, taken as the sunrise time.
            ST = today.Hour + (today.Minute / 60.0) + (today.Second / 3600.0);                     
            // At lon 120 a 05:30 input gives 18.5 h; Convert.ToInt16 rounds 18.5 to the even 18,
            // and the 0.5 remainder adds 30 minutes, giving 18:30.
            ST = 24 * (1 + (120 - lon) / 180) - ST;
            
            //构建计算日落日期时间
            sunset = new DateTime(today.Year, today.Month, today.Day);
            //加上小时的时间
            sunset = sunset.AddHours(Convert.ToInt16(ST));
            //计算余下的分钟
            ST = ST - Convert.ToInt16(ST);
            //构建出日落准确的时间
            sunset = sunset.AddMinutes(ST*60);
            return sunset;
        }

        private static double sin(double x)
        {
            return System.Math.Sin(x);
        }

        private static double cos(double x)
        {
            return System.Math.Cos(x);
        }

        private static double rad2rrad(double v)
        {
            // Wraps an angle into (−π, π]; for example 4 rad becomes 4 − 2π ≈ −2.28.
            v %= 2 * Math.PI;
            if (v <= -Math.PI)
                return v + 2 * Math.PI;
            else if (v > Math.PI)
                return v - 2 * Math.PI;
            return v;
        }

        private static double sunLat(double t)
        { // t = 儒略世纪数(J2000起算)
            // Adds (32·(t + 1.8)² − 20) seconds to the Julian-century count t, converted to
            // centuries by dividing by 86400 and 36525.
            t += (32 * (t + 1.8) * (t + 1.8) - 20) / 86400 / 36525;
            // The linear term grows by about 628.33 rad per century, one turn per year, and the
            // cosine terms add periodic corrections; dividing by 10^7 gives radians.
            double L = 48950621.66 + 6283319653.318 * t + 53 * t * t - 994 +
                334166 * cos(4.669257 + 628.307585 * t)
                + 3489 * cos(4.6261 + 1256.61517 * t)
                + 2060.6 * cos(2.67823 + 628.307585 * t) * t;
            return L / 10000000;
        }

        private static double sheng(double jd, double L, double fa, double TZ)
        {
            // TZ is in days (SunRise2 passes 1/3, eight hours); it is removed here and added back
            // on return, so the estimate stays in local days.
            jd -= TZ;

            double t = jd / 36525;
            double B = sunLat(t);
            double sB = sin(B);
            double cB = cos(B);
            double lon = 2 * Math.PI * (0.779057273264 + 1.0027378119113546 * jd)
                    + (0.014506 + 4612.15739966 * t
                    + 1.39667721 * t * t) / rad;
            // Obliquity from 84381.406″ minus a per-century drift, in radians; RA and DEC below
            // convert angle B to equatorial coordinates with zero ecliptic latitude.
            double angle = (84381.406 - 46.836769 * t) / rad;
            double RA = Math.Atan2(sB * cos(angle), cB);
            double DEC = Math.Asin(sin(angle) * sB);
            // Cosine of the hour angle at which the sun's centre is 3000″ (50′) below the horizon;
            // at or beyond ±1 the sun does not cross that altitude.
            double tmp = (sin(-3000.0 / rad) - sin(fa) * sin(DEC)) / (cos(fa) * cos(DEC));
            if (tmp >= 1.0 || tmp <= -1.0)
                return 0;                   // No sun
            double up = -Math.Acos(tmp);
            double ss = lon - L - RA;
            // ss is the sun's local hour angle; its offset from the rising hour angle, wrapped by
            // rad2rrad and divided by 6.28 (about 2π per day), moves jd toward the rising moment.
            return jd - rad2rrad(ss - up) / 6.28 + TZ;
        }

        public static DateTime SunRise2(double lon, double lat, DateTime today)
{
            DateTime sunrise = today;
            double L;
            double fa;
            L = -lon / 180 * Math.PI;      // 天文学中的经度是以西经为正
            fa = lat / 180 * Math.PI;
            double t; int diff = (today - new DateTime(2000, 1, 1)).Days;
            int h, m, s;
            // Dates before 2000-01-01 give a negative day count and use the simpler SunRise
            // instead.
            if (diff < 0) return SunRise(lon, lat, today);
            t = diff;
            // Each call starts from the previous estimate, so three passes converge on the rising
            // moment.
            t = sheng(t, L, fa, 1.0 / 3); t = sheng(t, L, fa, 1.0 / 3); t = sheng(t, L, fa, 1.0 / 3);
            // The model counts days from noon, so adding 0.5 makes the fraction measure time from
            // local midnight.
            t += 0.5;
            t = (t - (int)t) * 24;
            // s may round up to 60, which AddSeconds carries into the next minute.
            h = (int)t; t = (t - h) * 60; m = (int)t; t = (t - m) * 60; s = (int)(t + 0.5);
            // The parts are added to today as given, so a today that carries a time of day shifts
            // the result; GetSunRiseSetTime passes date.Date.
            sunrise = sunrise.AddHours(h);
            sunrise = sunrise.AddMinutes(m);
            sunrise = sunrise.AddSeconds(s);
            return sunrise;
}

        /// <summary>
        /// 计算当日的日出和日落时间
        /// </summary>
        /// <param name="date">观测日期</param>
        /// <param name="lon">经度</param>
        /// <param name="lat">纬度</param>
        /// <returns>日出日落时间</returns>
        public static SunRiseSetTimeResult GetSunRiseSetTime(DateTime date, double lon, double lat)
        {
            // 日出从当日零时起算，日落由日出时刻对称求出
            DateTime sunrise = SunRise2(lon, lat, date.Date);
            return new SunRiseSetTimeResult(sunrise, SunSet2(lon, lat, sunrise));
        }
    }

    /// <summary>
    /// 计算日升和日落结果的类
    /// </summary>
    public class SunRiseSetTimeResult
    {
        /// <summary>
        /// 日升时间
        /// </summary>
        private DateTime sunriseTime;
        /// <summary>
        /// 日落时间
        /// </summary>
        private DateTime sunsetTime;

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="sunrise">日升时间</param>
        /// <param name="sunset">日落时间</param>
        public SunRiseSetTimeResult(DateTime sunrise, DateTime sunset)
        {
            // Both times are fixed here and exposed only through read-only properties.
            this.sunriseTime = sunrise;
            this.sunsetTime = sunset;
        }

        /// <summary>
        /// 日升的时间
        /// </summary>
        public DateTime SunriseTime
        {
            get { return this.sunriseTime; }
        }

        /// <summary>
        /// 日落的时间
        /// </summary>
        public DateTime SunsetTime
        {
            get { return this.sunsetTime; }
        }
    }
}
