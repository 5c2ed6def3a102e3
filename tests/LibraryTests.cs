/*
 * Exercises the library helpers on their own: clsAtmosphericCorrection loaded from hosmet.xml,
 * from a minimal XML, from a .COR text file or built from counts; clsINI reads and writes; DES
 * round trips; sunrise and sunset; coordinate parsing; area-code conversion; and rounding.
 * Correction lookups for an unknown instrument number, or for a value outside the table range,
 * return double.MinValue instead of throwing. The .COR tests also check that saving and reloading
 * keeps the same results.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace InfraredDistanceToolkit.Tests
{
    /// <summary>
    /// 气象改正表、INI、DES、日出日落、经纬度、区位码和取舍
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void CorrectionTables_FromHosmetXml_InterpolateBarometer_StepThermometer_FlagUnknowns()
        {
            clsAtmosphericCorrection c = new clsAtmosphericCorrection(Path.Combine(TestData.ExeDir, "hosmet.xml"));

            // 850.2位于700(+0.1)与900(0.0)之间：+0.0249，温度改正20.5×(-0.01)，补充改正+0.3
            Assert.Equal(850.3199, c.GetBaroAfterCorrect("1001", 850.2, 20.5), 9);
            Assert.Equal(20.7, c.GetDryTempAfterCorrect("2001", 20.5), 9);
            Assert.Equal(5.4, c.GetWetTempAfterCorrect("2001", 5.5), 9);
            // Unknown number 9999, a pressure of 1200 above the table, 400 below it, and 36℃
            // beyond the thermometer table all give double.MinValue.
            Assert.Equal(double.MinValue, c.GetBaroAfterCorrect("9999", 850.2, 20.5));
            Assert.Equal(double.MinValue, c.GetBaroAfterCorrect("1001", 1200, 20.5));
            Assert.Equal(double.MinValue, c.GetDryTempAfterCorrect("2001", 36));
            Assert.Equal(double.MinValue, c.GetBaroAfterCorrect("1001", 400, 20.5));
        }

        [Fact]
        public void CorrectionTables_XmlThermometerWithOnlyADryTable_Loads()
        {
            // Each value reads as lower bound, upper bound, correction: 5℃ falls in −10 to 10 and
            // gets +0.1, giving 5.1.
            string xml = TestData.Write(TestData.NewDir(), "hosmet.xml", "<VerificationResults><ThermometerVerificationResults>" +
                "<Thermometer ThermometerNo=\"2001\" Name=\"n\" CertificateNo=\"c\" Type=\"t\" Manufacturer=\"m\">" +
                "<DryCorrectValue><value>10,35,0.2</value><value>-10,10,0.1</value></DryCorrectValue></Thermometer>" +
                "</ThermometerVerificationResults></VerificationResults>");

            clsAtmosphericCorrection c = new clsAtmosphericCorrection(xml);
            Assert.Equal(5.1, c.GetDryTempAfterCorrect("2001", 5), 9);
        }

        [Fact]
        public void CorrectionTables_CorFile_InterpolatesOnItsGrid_SavesAndReloads()
        {
            // rows(n) yields n lines "0.0", "0.1", … each ending in CRLF, so row k holds a
            // correction of k × 0.1.
            Func<int, string> rows = n => string.Concat(Enumerable.Range(0, n).Select(k => (k * 0.1).ToString("0.0", CultureInfo.InvariantCulture) + "\r\n"));
            string dir = TestData.NewDir();
            // Header lines give the −0.01 temperature factor, the +0.30 supplement, a line ending
            // in instrument number 123456, and the barometer and thermometer numbers. Then come 40
            // pressure rows and 10 rows each for the dry and wet tables.
            string cor = TestData.Write(dir, "a.COR", "-0.01\r\n+0.30\r\n+1.20000,+2.10000,+0.000,+0.000,123456\r\n1001,2001\r\n" +
                rows(40) + "\r\n" + rows(10) + "\r\n" + rows(10));

            clsAtmosphericCorrection c = new clsAtmosphericCorrection(cor);
            // 725在720(+1.2)与730(+1.3)之间；12℃在10℃(+0.4)与15℃(+0.5)之间
            Assert.Equal(726.35, c.GetBaroAfterCorrect("1001", 725, 20), 9);
            Assert.Equal(12.44, c.GetDryTempAfterCorrect("2001", 12), 9);
            Assert.Equal(double.MinValue, c.GetBaroAfterCorrect("1001", 1000, 20));
            // 表的上限990毫巴（+3.9）和35℃（+0.9）
            Assert.Equal(994.0, c.GetBaroAfterCorrect("1001", 990, 20), 9);
            Assert.Equal(35.9, c.GetDryTempAfterCorrect("2001", 35), 9);
            Assert.Equal(35.9, c.GetWetTempAfterCorrect("2001", 35), 9);

            string saved = Path.Combine(dir, "b.COR");
            // The first save to a new path returns true; saving again to the now-existing file
            // throws.
            Assert.True(c.Save(saved));
            Assert.Throws<Exception>(() => c.Save(saved));
            clsAtmosphericCorrection back = new clsAtmosphericCorrection(saved);
            Assert.Equal(726.35, back.GetBaroAfterCorrect("1001", 725, 20), 9);
            Assert.Equal(12.44, back.GetWetTempAfterCorrect("2001", 12), 9);
            // The instrument number is read back from the last field of the third header line.
            Assert.Equal("123456", back.InstruNumber[0]);
        }

        [Fact]
        public void CorrectionTables_BuiltFromCounts_TwoBarometers_SaveAndReload()
        {
            clsAtmosphericCorrection c = new clsAtmosphericCorrection(1, 2, 2);
            c.InstruNumber[0] = "123456";
            c.BarometerNumber[0] = "1001";
            c.ThermometerNumber[0] = "2001";
            c.BarometerNumber[1] = "1002";
            c.ThermometerNumber[1] = "2002";
            // Barometer 1002 gets 0.4 and 0.6 on adjacent rows, so 725 interpolates to +0.5. No
            // factor or supplement is set, so the result is 725.5, and the untouched 1001 table
            // leaves 725 unchanged.
            c.BarometerCorrectValue[1, 12] = 0.4;
            c.BarometerCorrectValue[1, 13] = 0.6;
            string saved = Path.Combine(TestData.NewDir(), "a.COR");
            Assert.True(c.Save(saved));

            clsAtmosphericCorrection back = new clsAtmosphericCorrection(saved);
            Assert.Equal(2, back.NumofBarometer);
            Assert.Equal(725.5, back.GetBaroAfterCorrect("1002", 725, 20), 9);
            Assert.Equal(725, back.GetBaroAfterCorrect("1001", 725, 20), 9);
        }

        [Fact]
        public void Ini_ReplacesAndAppendsKeys_SkipsComments()
        {
            string ini = Path.Combine(TestData.NewDir(), "2011.ini");
            File.Copy(Path.Combine(TestData.ExeDir, "2011.ini"), ini);
            clsINI cini = new clsINI(ini);

            // Write returns 0 both when it replaces an existing key and when it appends a new one.
            // Writing the same key twice leaves a single line.
            Assert.Equal(0, cini.Write("期数", "2"));
            Assert.Equal(0, cini.Write("新场地", "新场地名称"));
            Assert.Equal(0, cini.Write("公式", "a=b"));
            Assert.Equal(0, cini.Write("公式", "c=d"));
            Assert.Equal("2", cini.Read("期数"));
            Assert.Equal("新场地名称", cini.Read("新场地"));
            Assert.Equal("c=d", cini.Read("公式"));
            Assert.Single(File.ReadAllLines(ini), l => l.StartsWith("公式"));
            Assert.Equal("2011", new clsINI().Read("年度"));
            Assert.Equal("示例场地", cini.Read("K202"));
            // A comment line's text used as a key yields an empty string, not its content.
            Assert.Equal("", cini.Read("# 年度辅助文件：跨断层距离测量程序读取的全部参数"));
            // Reading from a file that does not exist returns null.
            Assert.Null(cini.Read(ini + ".none", "年度"));
        }

        [Fact]
        public void Des_RoundTrips_WithTheHandbookKeyAndAGivenKey()
        {
            // The single-argument overloads use the built-in handbook key. Encode and Decode take
            // the key explicitly.
            string cipher = clsDESHelper.DESEncrypt("跨断层 512.346");
            Assert.NotEqual("跨断层 512.346", cipher);
            Assert.Equal("跨断层 512.346", clsDESHelper.DESDecrypt(cipher));
            Assert.Equal("跨断层 512.346", clsDESHelper.Decode(clsDESHelper.Encode("跨断层 512.346", "12345678"), "12345678"));
            // A five-character key throws.
            Assert.Throws<Exception>(() => clsDESHelper.DESEncrypt("x", "short"));
        }

        [Fact]
        public void SunRiseSet_Beijing_SummerSolstice()
        {
            // The check uses Beijing at 116.4 E, 39.9 N; times are compared on the local clock
            // within a twenty-minute window.
            SunRiseSetTimeResult r = SunRiseSetTimes.GetSunRiseSetTime(new DateTime(2011, 6, 21, 15, 30, 0), 116.4, 39.9);
            Assert.InRange(r.SunriseTime, new DateTime(2011, 6, 21, 4, 35, 0), new DateTime(2011, 6, 21, 4, 55, 0));
            Assert.InRange(r.SunsetTime, new DateTime(2011, 6, 21, 19, 35, 0), new DateTime(2011, 6, 21, 19, 55, 0));
        }

        [Fact]
        public void Coordinates_AreaCodes_Rounding()
        {
            // 26′21.7″ = 26/60 + 21.7/3600 = 0.439361°. Both symbol sets are accepted.
            Assert.Equal(121.439361, LonLatConverter.dfm2d("121°26′21.7″"), 6);
            Assert.Equal(121.439361, LonLatConverter.dfm2d("121o26’21.7”"), 6);
            Assert.Equal(39.25, LonLatConverter.dfm2d("39°15′"), 9);
            // A plain decimal with no degree sign throws.
            Assert.Throws<Exception>(() => LonLatConverter.dfm2d("121.5"));
            // With ':' as the separator, 30/60 + 15.5/3600 gives 116.504306.
            Assert.Equal(116.504306, Misc.ConvertLonLat("116:30:15.5", ':'), 6);

            Assert.Equal("53374093", CharacterAreaCodingConvertHelper.CharacterToCoding("张三"));
            Assert.Equal("李四", CharacterAreaCodingConvertHelper.CodingToCharacter("32784336"));
            // Input that is not digits comes back unchanged, while a code of only three digits
            // throws.
            Assert.Equal("张三", CharacterAreaCodingConvertHelper.CodingToCharacter("张三"));
            Assert.Throws<Exception>(() => CharacterAreaCodingConvertHelper.CodingToCharacter("533"));

            // jw rounds half to even: 2.5 gives 2, 3.5 gives 4, and −0.125 at two places gives
            // −0.12.
            Assert.Equal(2, Misc.jw(2.5, 0));
            Assert.Equal(4, Misc.jw(3.5, 0));
            Assert.Equal(-0.12, Misc.jw(-0.125, 2));
            // The string overload pads to the requested decimals, InttoString left-pads with
            // zeros, and PlusNegativeSign adds '+' to positive values.
            Assert.Equal("0.120", Misc.jw("0.12", 3));
            Assert.Equal("007", Misc.InttoString("7", 3));
            Assert.Equal("+1.5", Misc.PlusNegativeSign(1.5));
        }
    }
}
