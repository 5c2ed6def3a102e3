/*
 * Builds a K202 ground folder of five .ALL side files plus one empty file, turns it into a
 * clsGround through MainForm.CreateGround with the year ini, and checks the workbook or text file
 * each export writes into a sibling "out" folder. The table and handbook tests call Calc, then
 * SideSort, then the export. The database test calls BookExport on its own. Expected file names,
 * sheet names and cell texts pin down the output layout. Ground() sets
 * Environment.CurrentDirectory, so these tests rely on the assembly-wide setting that runs tests
 * one at a time.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace InfraredDistanceToolkit.Tests
{
    /// <summary>
    /// 成果表/检查表、观测手簿、入库文件、模板检查：按主窗口的方式构造场地
    /// </summary>
    public class GroundTests
    {
        /// <summary>
        /// CreateGround receives this order unchanged, together with an all-true array of the same
        /// length, so all six files are selected.
        /// </summary>
        private static readonly string[] Files = { "01.ALL", "02.ALL", "03.ALL", "04.ALL", "05.ALL", "空白边.ALL" };

        /// <summary>
        /// 场地K202：第二对跨两天观测（5.8-5.9），第三对含空白边，第一对的返测用另一块棱镜M02，
        /// 05与01为同一条边（01为第1次重测）
        /// </summary>
        private static clsGround Ground(out string outDir)
        {
            // The folder name K202 is what 2011.ini maps to the ground name "示例场地", which then
            // appears in the file and sheet names.
            string baseDir = TestData.NewDir("K202");
            // NewDir("K202") creates <temp>/idt-<guid>/K202, so "out" sits beside K202 inside the
            // same fresh temp folder.
            outDir = Path.Combine(Path.GetDirectoryName(baseDir), "out");
            Directory.CreateDirectory(outDir);
            TestData.Write(baseDir, "01.ALL", TestData.AllSide("A01", "B01", "2011-05-10", "09:10-09:30", "1"));
            // The return leg swaps the stations, uses segment 2, its own horizontal distance and
            // prism M02, which the instrument table lists as a second prism row.
            TestData.Write(baseDir, "02.ALL", TestData.AllSide("B01", "A01", "2011-05-10", "10:10-10:30", "2", "512.24487", "M02"));
            // A01 to C01 is observed on 5.8 and C01 to A01 on 5.9, so this pair spans two days and
            // its date cell becomes "5.8-\n5.9".
            TestData.Write(baseDir, "03.ALL", TestData.AllSide("A01", "C01", "2011-05-08", "16:00-16:20", "1", "845.55210"));
            TestData.Write(baseDir, "04.ALL", TestData.AllSide("C01", "A01", "2011-05-09", "09:00-09:20", "2", "845.55350"));
            // File 05 repeats A01 to B01 on an earlier date. The database file counts it as a
            // rework of that side.
            TestData.Write(baseDir, "05.ALL", TestData.AllSide("A01", "B01", "2011-05-07", "15:10-15:30", "1"));
            // The empty file becomes the blank-side pair, which the results table places last with
            // no date.
            TestData.Write(baseDir, "空白边.ALL", "");
            // Per the assembly-level note, templates and hosmet.xml are found through the current
            // directory, so it must point at the executable folder before CreateGround runs.
            Environment.CurrentDirectory = TestData.ExeDir;
            return MainForm.CreateGround(baseDir, Files, Files.Select(f => true).ToArray(),
                Path.Combine(TestData.ExeDir, "2011.ini"), outDir);
        }

        [Fact]
        public void ResultTables_NameGroundFromFolder_SortTwoDayPairByFirstDate_PlaceholderPairLast()
        {
            string outDir;
            clsGround g = Ground(out outDir);
            g.Calc();
            g.SideSort();
            g.ToExcle();

            string xls = Path.Combine(outDir, "2011成果表(示例场地3).xls");
            Assert.Equal(xls, g.XLSFileName);
            Assert.Equal(new[] { "示例场地成果表", "示例场地检查表" }, TestData.SheetNames(xls));
            // Row 8 is the first data row. A01─C01 comes before A01─B01 because the pair is sorted
            // by its first date, 5.8, which is earlier than 5.10.
            Assert.Equal("A01─C01", TestData.Cell(xls, "示例场地成果表", 8, 1));
            Assert.Equal("5.8-\n5.9", TestData.Cell(xls, "示例场地成果表", 8, 2));
            Assert.Equal("5.10", TestData.Cell(xls, "示例场地成果表", 9, 2));
            Assert.Equal("+0.80", TestData.Cell(xls, "示例场地成果表", 9, 5));
            Assert.Equal("±1.37", TestData.Cell(xls, "示例场地成果表", 9, 6));
            Assert.Equal("良", TestData.Cell(xls, "示例场地检查表", 9, 11));
            // Row 10 belongs to the blank-side placeholder pair, whose date cell is never written,
            // so Cell returns null.
            Assert.Null(TestData.Cell(xls, "示例场地成果表", 10, 2));
        }

        [Fact]
        public void FieldBook_PagesPerPair_ResultNumbersInTimeOrder_InstrumentsOfEveryPair()
        {
            string outDir;
            clsGround g = Ground(out outDir);
            g.Calc();
            g.SideSort();
            g.ToBookExcle();

            string xls = Path.Combine(outDir, "2011观测手簿(示例场地3).xls");
            Assert.Equal(xls, g.XLSFileName);
            // Five fixed sheets come first, then one observation page per pair numbered from 6
            // (three pairs give pages 6 to 8), then the note paper and the back cover.
            Assert.Equal(new[] { "封面", "目录", "仪器记录表", "场地边略图", "观测记录表", "第6页", "第7页", "第8页", "记事用纸", "封底" },
                TestData.SheetNames(xls));
            Assert.Equal("K202-2011-01", TestData.Cell(xls, "封面", 5, 6));
            Assert.Equal("单反棱镜 №M01", TestData.Cell(xls, "仪器记录表", 13, 4));
            Assert.Equal("单反棱镜 №M02", TestData.Cell(xls, "仪器记录表", 14, 4));
            Assert.Equal("A01─C01", TestData.Cell(xls, "第6页", 2, 6));
            // Only the hours are fixed here; the minutes may vary.
            Assert.Matches(@"^05:\d\d\n19:\d\d$", TestData.Cell(xls, "第6页", 6, 8));
            // 成果序号 = 场地观测手簿成果序号(1) + 各边按观测时间的名次
            Assert.Equal("2", TestData.Cell(xls, "第6页", 20, 2));
            Assert.Equal("3", TestData.Cell(xls, "第6页", 41, 2));
            Assert.Equal("5", TestData.Cell(xls, "第7页", 41, 2));
            // The page holding result number 1 carries the void remark in the row below it.
            Assert.Equal("1", TestData.Cell(xls, "第8页", 20, 2));
            Assert.Equal("光段差超限，作废。", TestData.Cell(xls, "第8页", 21, 2));
            // The note paper continues the page count after page 8.
            Assert.Equal("第 9 页", TestData.Cell(xls, "记事用纸", 43, 2));
        }

        [Fact]
        public void DatabaseFile_OneRowPerObservedSide_CountsReworks()
        {
            string outDir;
            clsGround g = Ground(out outDir);
            // BookExport runs without Calc or SideSort beforehand.
            g.BookExport();

            string txt = Path.Combine(outDir, "2011观测手簿_数据库中间文件(示例场地5).txt");
            Assert.Equal(txt, g.XLSFileName);
            string[] rows = File.ReadAllLines(txt);
            // One header line plus five data rows: the five observed sides each give a row, and
            // the empty file gives none.
            Assert.Equal(6, rows.Length);
            Assert.StartsWith("观测单位\t子任务序号\t测距场地名称\t仪器站名\t", rows[0]);
            // The first data row is the repeated A01 to B01 side, with rework count 1 and a rework
            // note.
            Assert.StartsWith("示例测绘单位\t01\t示例场地\tA01\tB01\t1\t1\tA01B01边第1次重测\tTrue\t2011-05-10 09:10\t", rows[1]);
            Assert.StartsWith("示例测绘单位\t01\t示例场地\tA01\tB01\t1\t0\t无\t", rows[5]);
            // The last fields are a value of 5 followed by the observer and recorder names, which
            // the side file stores as area codes.
            Assert.EndsWith("\t5\t张三\t李四", rows[5]);
        }

        [Fact]
        public void TemplateCheck_CopiesTheBookSheetFromTheWorkingFolder()
        {
            string dir = TestData.NewDir();
            Environment.CurrentDirectory = dir;
            // With an empty working folder the template is missing, so the check throws.
            Assert.Throws<Exception>(() => new clsGround().ToExcleForTest());
            // Once the template is copied into the working folder, the same check succeeds, which
            // shows the lookup uses the current directory.
            File.Copy(Path.Combine(TestData.ExeDir, "Templates", "DistanceObservationBook_Template.xls"),
                Path.Combine(dir, "DistanceObservationBook_Template.xls"));
            Assert.True(new clsGround().ToExcleForTest());
        }
    }
}
