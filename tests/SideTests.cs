/*
 * Round-trips one observed side through clsSide: a plain or DES-encrypted 2.0 XML handbook is
 * read, written as .ALL or XML, and read back, and the meteorological correction runs through
 * CaclResult before Write. Writing an encrypted handbook to XML produces a plain copy with no
 * encryption attribute. The correction tests set the current directory to the executable folder
 * first.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace InfraredDistanceToolkit.Tests
{
    /// <summary>
    /// 边文件转换、气象改正
    /// </summary>
    public class SideTests
    {
        [Fact]
        public void Convert_PlainHandbookToAllText_ReadsBackTheSameSide()
        {
            string dir = TestData.NewDir();
            string xml = TestData.Write(dir, "A01B01.XML", TestData.Handbook(false));
            string all = Path.Combine(dir, "A01B01.ALL");

            // Here Read is called explicitly; the encrypted test reads the properties directly
            // after construction.
            clsSide side = new clsSide(xml);
            Assert.True(side.Read());
            // The handbook stores decimal degrees, 116.5 and 39.25.
            Assert.Equal(116.5, side.Longitude, 9);
            Assert.Equal(39.25, side.Latitude, 9);
            Assert.True(side.Write(all));
            clsSide back = new clsSide(all);
            Assert.Equal("A01─B01", back.SideName);
            // In the .ALL output the handbook's start and end times split into a date and an
            // "hh:mm-hh:mm" span.
            Assert.Equal(new DateTime(2011, 5, 10), back.ObserveDate);
            Assert.Equal("09:10-09:30", back.ObserveTimeSpan);
            Assert.Equal(849.8, back.BarometricValue[2]);
            // Readings holds 346 for the handbook value 512.346, while ReadingsString keeps the
            // full text.
            Assert.Equal(346, back.Readings[9]);
            Assert.Equal(512.24567, back.HorizontalDistance);
            Assert.Equal("张三", back.ObserverName);
            Assert.Equal("李四", back.RecorderName);
        }

        [Fact]
        public void Convert_EncryptedHandbook_DecryptsEveryValue_WritesTheXmlCopy()
        {
            string dir = TestData.NewDir();
            string xml = TestData.Write(dir, "A01B01.XML", TestData.Handbook(true));

            clsSide side = new clsSide(xml);
            Assert.True(side.Encrypted);
            Assert.Equal("A01─B01", side.SideName);
            Assert.Equal("DI2002", side.InstrumentName);
            Assert.Equal(20.1, side.DryTempValue[3]);
            Assert.Equal("512.346", side.ReadingsString[0]);
            Assert.Equal("李四", side.RecorderName);

            string copy = Path.Combine(dir, "copy.XML");
            Assert.True(side.Write(copy));
            XmlDocument doc = new XmlDocument();
            doc.Load(copy);
            Assert.Equal("示例工区", doc.SelectSingleNode("/handbook/workplace/@name").Value);
            Assert.Null(doc.SelectSingleNode("/handbook/Format/@encryption"));
            clsSide back = new clsSide(copy);
            Assert.False(back.Encrypted);
            Assert.Equal("DI2002", back.InstrumentName);
            Assert.Equal(20.1, back.DryTempValue[3]);
            Assert.Equal("512.346", back.ReadingsString[0]);
            Assert.Equal("李四", back.RecorderName);
        }

        [Fact]
        public void MeteorologicalCorrection_RecomputesAndWritesTheDistances()
        {
            string dir = TestData.NewDir();
            string input = TestData.Write(dir, "A01B01.ALL", TestData.AllSide("A01", "B01", "2011-05-10", "09:10-09:30", "1"));
            string output = Path.Combine(dir, "A01B01_改正.ALL");
            // CaclResult needs the correction tables found through the current directory.
            Environment.CurrentDirectory = TestData.ExeDir;

            clsSide side = new clsSide(input);
            side.CaclResult();
            side.Write(output);

            // 512.34562 m，气压改正后约850.2 hPa、干温20.5℃、湿温15.0℃，约+51×10-6，再按高差归算
            Assert.Equal(512.3703, side.SlantDistance, 3);
            Assert.Equal(512.2678, side.HorizontalDistance, 3);
            clsSide back = new clsSide(output);
            // Written distances are rounded to five decimals, so the read-back values equal the
            // rounded values rather than the full doubles.
            Assert.Equal(double.Parse(Misc.DoubletoString(side.SlantDistance, 5)), back.SlantDistance);
            Assert.Equal(double.Parse(Misc.DoubletoString(side.HorizontalDistance, 5)), back.HorizontalDistance);
        }

        [Fact]
        public void MeteorologicalCorrection_HandbookUsesItsFullReadings_SameLengthAsAllText()
        {
            string dir = TestData.NewDir();
            Environment.CurrentDirectory = TestData.ExeDir;
            // All ten .ALL readings are 460 and all ten handbook readings are 512.346. Both must
            // give the same horizontal distance to six places.
            clsSide all = new clsSide(TestData.Write(dir, "a.ALL", TestData.AllSide("A01", "B01", "2011-05-10", "09:10-09:30", "1",
                readings: "460 460 460 460 460 460 460 460 460 460")));
            clsSide xml = new clsSide(TestData.Write(dir, "a.XML", TestData.Handbook(false, "512.346")));

            all.CaclResult();
            xml.CaclResult();
            Assert.Equal(all.HorizontalDistance, xml.HorizontalDistance, 6);
        }
    }
}
