/*
 * Runs the FDI converter and the instrument-check writer end to end through files on disk. Each
 * test writes its input into a fresh TestData directory and builds the objects as MainForm does.
 * It then checks lines or cells read back from the generated files. The expected strings show how
 * input values are converted and formatted.
 */
using System;
using System.IO;
using Xunit;

namespace InfraredDistanceToolkit.Tests
{
    /// <summary>
    /// FDI地磁文件转CSV、仪检表
    /// </summary>
    public class FdiAndInstruCheckTests
    {
        [Fact]
        public void Fdi_ConvertsEveryPointToD04AndD05BesideTheInput()
        {
            string dir = TestData.NewDir();
            // Two points are given, P01 with two observation blocks and P02 with one, and each
            // point's header carries the year and month 2015 and 8.
            string input = TestData.Write(dir, "fdi.txt",
                "P01,2015,8,备注\r\n2\r\n1,13\r\n4,54,5,14,-5,30.\r\n4,56,5,16,55,12,54321\r\n" +
                "2,13\r\n6,0,6,20,-5,31\r\n6,2,6,22,55,13,54322\r\n" +
                "P02,2015,8\r\n1\r\n1,14\r\n7,0,7,20,-5,29\r\n7,2,7,22,55,11,54320\r\n");

            // Uses the same 2011.ini that MainForm offers by default, so the D04 codes and
            // instrument columns come from that file.
            clsFDI fdi = MainForm.CreateFDI(Path.Combine(TestData.ExeDir, "2011.ini"));
            Assert.True(fdi.Read(input));
            Assert.True(fdi.Export());

            // The output name is built from the year and month. Both files have two lines before
            // the data, then D04 has one line per point (4 = 2 + 2), and D05 has one line per
            // observation block (5 = 2 + 3).
            string[] d04 = File.ReadAllLines(Path.Combine(dir, "2015_8__D04.csv"));
            Assert.Equal(4, d04.Length);
            Assert.Equal("FDI0000000001,0101,P01,2015/8/13,DI001,F001,1.5", d04[2]);
            // The code's counter goes up by one per point, and each point keeps its own date.
            Assert.Equal("FDI0000000002,0101,P02,2015/8/14,DI001,F001,1.5", d04[3]);
            string[] d05 = File.ReadAllLines(Path.Combine(dir, "2015_8__D05.csv"));
            Assert.Equal(5, d05.Length);
            // Degree-and-minute pairs become decimal degrees, with the degrees' sign applied to
            // the minutes: -5,30. gives -5 − 30/60 = -5.5, and 55,12 gives 55.2. Times are written
            // as hour:minute.
            Assert.Equal("FDI0000000001,1,4:54,5:14,-5.5,4:56,5:16,55.2,54321", d05[2]);
            // With minutes that do not divide evenly the full double text is kept: -5,29 gives
            // -5.48333333333333, and 55,11 gives 55.1833333333333.
            Assert.Equal("FDI0000000002,1,7:0,7:20,-5.48333333333333,7:2,7:22,55.1833333333333,54320", d05[4]);

            // 最后一行没有换行符
            string dir2 = TestData.NewDir();
            // TrimEnd drops the final CRLF, so the last observation line ends at end of file. The
            // D04 output must still match the first run line for line.
            string input2 = TestData.Write(dir2, "fdi.txt", File.ReadAllText(input).TrimEnd());
            Assert.True(fdi.Read(input2));
            Assert.True(fdi.Export());
            Assert.Equal(d04, File.ReadAllLines(Path.Combine(dir2, "2015_8__D04.csv")));
        }

        [Fact]
        public void InstruCheck_AdditionConstant_FillsTheTemplateLabels()
        {
            string dir = TestData.NewDir();
            string input = TestData.Write(dir, "K_123456.xml", "<KConstant><workplace name=\"示例工区\" id=\"W1\" />" +
                "<DateTime DateTime=\"2011-05-01 10:00\" /><Instrument model=\"DI2002\" sn=\"123456\" />" +
                "<group name=\"一组\" id=\"G1\"><obsever name=\"张三\" id=\"1\" /><recorder name=\"李四\" id=\"2\" /></group>" +
                "<observedvalue><value>100.00000</value><value>200.00000</value></observedvalue>" +
                "<CorrectedNum><value>2</value><value>-1</value></CorrectedNum>" +
                "<result K=\"3\" M=\"0.5\" Mk=\"0.3\" SumVV=\"1.2\" /></KConstant>");
            // The instrument-check tests run with the executable's directory as the current
            // directory.
            Environment.CurrentDirectory = TestData.ExeDir;

            clsInstruCheck check = new clsInstruCheck();
            Assert.True(check.Read(input));
            Assert.True(check.Write(dir));

            // The workbook name ends with the instrument serial number taken from the Instrument
            // element.
            string xls = Path.Combine(dir, "测距仪加常数测定表_123456.xls");
            Assert.Equal("观测者：张三", TestData.Cell(xls, "加常数测定表", 2, 2));
            Assert.Equal("DI2002 №123456", TestData.Cell(xls, "加常数测定表", 3, 3));
            // Only the date part of "2011-05-01 10:00" is written, as year, month and day with
            // two-digit month and day.
            Assert.Equal("2011年05月01日", TestData.Cell(xls, "加常数测定表", 3, 5));
            Assert.Equal("200.00000", TestData.Cell(xls, "加常数测定表", 6, 3));
            // The expected values equal observed value plus correction plus K, in millimetres:
            // 100.00000 + 2 mm + 3 mm gives 100.00500, and 200.00000 − 1 mm + 3 mm gives
            // 200.00200.
            Assert.Equal("100.00500", TestData.Cell(xls, "加常数测定表", 18, 3));
            Assert.Equal("200.00200", TestData.Cell(xls, "加常数测定表", 19, 3));
            Assert.Equal("3 mm", TestData.Cell(xls, "加常数测定表", 30, 4));
        }

        [Fact]
        public void InstruCheck_TypeFromTheMiddleNamePart_UnknownNamesRefused()
        {
            string dir = TestData.NewDir();
            string input = TestData.Write(dir, "K202_BarometerVerify_2011.xml", "<BarometerVerify><workplace name=\"w\" id=\"1\" />" +
                "<group name=\"g\" id=\"1\"><obsever name=\"张三\" id=\"1\" /><recorder name=\"李四\" id=\"2\" /></group>" +
                "<DateTime DateTime=\"2011-05-02\" /><ground name=\"示例场地\" code=\"K202\" id=\"1\" latitude=\"39.15\" longitude=\"116.30\" />" +
                "<DryTemp value=\"20.5\" /><Barometer No=\"1001\">850.2,850.5,-0.2,0.3,850.6,0.4</Barometer></BarometerVerify>");
            Environment.CurrentDirectory = TestData.ExeDir;

            clsInstruCheck check = new clsInstruCheck();
            // A name with an unknown middle part gives false without an exception. A check that
            // has read nothing then also refuses to write.
            Assert.False(check.Read(Path.Combine(dir, "Unknown_1.xml")));
            Assert.False(check.Write(dir));
            Assert.True(check.Read(input));
            Assert.True(check.Write(dir));

            // The workbook name keeps the first and last parts of the input name around the table
            // title.
            string xls = Path.Combine(dir, "K202_空盒气压表校核表_2011.xls");
            // The longitude 116.30 is shown as 116 degrees 30 minutes, so the digits after the
            // point are treated as minutes.
            Assert.Equal("116°30′", TestData.Cell(xls, "空盒气压表校核表", 5, 3));
            Assert.Equal("20.5", TestData.Cell(xls, "空盒气压表校核表", 11, 3));
            Assert.Equal("850.6", TestData.Cell(xls, "空盒气压表校核表", 17, 3));
        }
    }
}
