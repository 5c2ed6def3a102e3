/*
 * Shared helpers: fresh temp folders, file writing, generators for a .ALL side text and a 2.0 XML
 * handbook, and readers for the sheet names and cells of the SpreadsheetML workbook the exports
 * save. Generated files use CRLF line ends and fixed station, instrument and meteorological
 * values. Several expected results in the other tests are derived from these fixed values.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

// 测试会切换当前目录（模板和hosmet.xml按当前目录查找），不能并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InfraredDistanceToolkit.Tests
{
    /// <summary>
    /// 测试用的观测文件、场地目录和结果读取
    /// </summary>
    static class TestData
    {
        /// <summary>
        /// 程序所在目录，带着2011.ini、hosmet.xml和Templates
        /// </summary>
        public static string ExeDir
        {
            // The tests copy or read 2011.ini, hosmet.xml and the Templates folder from here.
            get { return Path.GetDirectoryName(typeof(clsSide).Assembly.Location); }
        }

        public static string NewDir(params string[] parts)
        {
            // Each call makes a unique idt-<guid> folder under the temp path, with any parts
            // nested beneath it, so tests never share files.
            string dir = Path.Combine(new[] { Path.GetTempPath(), "idt-" + Guid.NewGuid().ToString("N") }.Concat(parts).ToArray());
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Write(string dir, string name, string text)
        {
            string path = Path.Combine(dir, name);
            // Any existing file is overwritten. The full path is returned so it can be passed
            // straight to a constructor.
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// .ALL文本格式的单向观测边
        /// </summary>
        public static string AllSide(string from, string to, string date, string span, string segment,
            string horizontal = "512.24567", string mirror = "M01", string loose = "512.3",
            string readings = "456 457 455 456 458 456 455 457 456 456")
        {
            // Readings are split on single spaces. The first five go on one line and the rest on
            // the next, so ten values are expected.
            string[] r = readings.Split(' ');
            // The layout is positional, line by line: the instrument, barometer and thermometer
            // numbers, then date and span, weather codes, coordinates as ddd.mm.ss, segment,
            // frequencies, stations, mirror, heights, rough distance, four pressure, dry and wet
            // rows, readings, distances, and the two coded names.
            return string.Join("\r\n", new[] {
                " DI to T2 wheelbase (d)      0 ",
                " Instrument: DI2002    No: 123456",
                " (Instrument)  Barometer:    1001    Thermometer:    2001",
                " (Mirror)  Barometer:    1001    Thermometer:    2001",
                " ==============================================================",
                " " + date + "    " + span,
                " 1-E-2    3",
                " 116.30.00    039.15.00",
                " 1    " + segment,
                " 14.985    14.985",
                " Side name:    " + from + "    " + to,
                " Mirror No:    " + mirror,
                " Height: (m)    1200.500    1190.250",
                " Big number (m)    " + loose,
                "   850.2    20.5    15.3", "   850.4    20.7    15.5", "   849.8    19.9    14.9", "   850.0    20.1    15.1",
                " Instrument height    1.500",
                " Mirror height    1.400",
                " " + string.Join("    ", r.Take(5)),
                " " + string.Join("    ", r.Skip(5)),
                " Slant distance:      (m)    512.34567",
                " Horizontal distance: (m)    " + horizontal,
                " G.C.Z: (53374093)",
                " J.L.Z: (32784336)" }) + "\r\n";
        }

        /// <summary>
        /// 2.0版XML观测手簿，des为true时各值按DES加密
        /// </summary>
        public static string Handbook(bool des, string reading = "512.346")
        {
            // When des is true, each value is encrypted with the single-argument DESEncrypt;
            // otherwise it is returned unchanged.
            Func<string, string> v = s => des ? clsDESHelper.DESEncrypt(s) : s;
            // Splits on spaces and wraps each item, encrypted if required, in its own <value>
            // element.
            Func<string, string> values = list => string.Concat(list.Split(' ').Select(x => "<value>" + v(x) + "</value>"));
            // The encryption attribute appears only when des is true. The single reading is
            // repeated ten times.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<handbook>\r\n" +
                "<workplace name=\"示例工区\" id=\"W1\" />\r\n" +
                "<Format " + (des ? "encryption=\"DES\" " : "") + "version=\"2.0\" />\r\n" +
                "<observationInstrument model=\"" + v("DI2002") + "\" sn=\"" + v("123456") + "\" />\r\n" +
                "<InstruBaroTherGroup BarometerNo=\"" + v("1001") + "\" ThermometerNo=\"" + v("2001") + "\" />\r\n" +
                "<MirrorBaroTherGroup BarometerNo=\"" + v("1001") + "\" ThermometerNo=\"" + v("2001") + "\" />\r\n" +
                "<observerDateTime start=\"" + v("2011-05-10 09:10") + "\" end=\"" + v("2011-05-10 09:30") + "\" />\r\n" +
                "<Weather weathercode=\"" + v("1") + "\" winddirectioncode=\"" + v("E") + "\" windscalecode=\"" + v("2") +
                "\" visibilitycode=\"" + v("3") + "\" weatherstring=\"" + v("晴天") + "\" winddirectionstring=\"" + v("东风") +
                "\" windscalestring=\"" + v("2") + "\" />\r\n" +
                "<ground longitude=\"" + v("116.5") + "\" latitude=\"" + v("39.25") + "\">" +
                "<instruStation name=\"" + v("A01") + "\" altitude=\"" + v("1200.500") + "\" />" +
                "<mirrorStation name=\"" + v("B01") + "\" altitude=\"" + v("1190.250") + "\" /></ground>\r\n" +
                "<ObserveMode name=\"" + v("1") + "\" />\r\n<LightSegment code=\"" + v("1") + "\" />\r\n" +
                "<InstruFreq beforeObs=\"" + v("14.985") + "\" afterObs=\"" + v("14.985") + "\" />\r\n" +
                "<Mirror mirrorno=\"" + v("M01") + "\" />\r\n" +
                "<Baro>" + values("850.2 850.4 849.8 850.0") + "</Baro>\r\n" +
                "<DryTemp>" + values("20.5 20.7 19.9 20.1") + "</DryTemp>\r\n" +
                "<WetTemp>" + values("15.3 15.5 14.9 15.1") + "</WetTemp>\r\n" +
                "<InstrumentHeight value=\"" + v("1.500") + "\" />\r\n<MirrorHeight value=\"" + v("1.400") + "\" />\r\n" +
                "<Readings>" + values(string.Join(" ", Enumerable.Repeat(reading, 10))) + "</Readings>\r\n" +
                "<slantDistance value=\"" + v("512.34567") + "\" />\r\n<horizontalDistance value=\"" + v("512.24567") + "\" />\r\n" +
                "<group><obsever id=\"" + v("53374093") + "\" name=\"" + v("张三") + "\" />" +
                "<recorder id=\"" + v("32784336") + "\" name=\"" + v("李四") + "\" /></group>\r\n</handbook>\r\n";
        }

        /// <summary>
        /// Excel替身保存的XML表格中某个单元格的文本，没有时为null
        /// </summary>
        public static string Cell(string xls, string sheet, int row, int col)
        {
            // The workbook is reloaded on every call.
            XmlDocument doc = new XmlDocument();
            doc.Load(xls);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("ss", "urn:schemas-microsoft-com:office:spreadsheet");
            // Rows and cells are matched only by an explicit ss:Index attribute, so a cell written
            // without one is reported as null.
            XmlNode n = doc.SelectSingleNode("/ss:Workbook/ss:Worksheet[@ss:Name='" + sheet + "']/ss:Table/ss:Row[@ss:Index='" + row +
                "']/ss:Cell[@ss:Index='" + col + "']/ss:Data", ns);
            return n == null ? null : n.InnerText;
        }

        public static string[] SheetNames(string xls)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(xls);
            // Returns worksheet names in document order, taken from the Name attribute in the
            // spreadsheet namespace.
            return doc.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "Worksheet")
                .Select(e => e.GetAttribute("Name", "urn:schemas-microsoft-com:office:spreadsheet")).ToArray();
        }
    }
}
