/*
 * Turns a directory of distance observation files for one ground into round-trip pairs, and then
 * into three outputs: an Excel results and check workbook, an Excel field book filled from a
 * template, and a tab-separated text file for database import. A constructor reads the ground's
 * constants and header text from an INI file and names the ground after the last folder of the
 * data directory. It hands the file list to dispatch, which pairs consecutive files into the
 * TripSides array. Calc asks each pair to compute its results, and SideSort can reorder the pairs
 * by date; the Excel writers then walk TripSides in its current order and read each pair's
 * computed values. ToExcle and ToBookExcle drive Excel through COM, save into the result
 * directory, quit and kill the Excel process, and leave the saved path in XLSFileName. BookExport
 * reads AllSide instead of TripSides and reports its text file's path through XLSFileName as well.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.Office.Interop.Excel;

namespace InfraredDistanceToolkit
{
    /// <summary>
    /// The constructors fill the INI-derived fields. UnitName, UnitAddr, UnitTelNum, UnitPostCode,
    /// FieldBookNum, FieldBookResultNum and SubTaskSeqNo stay at their defaults unless they are set
    /// from outside before ToBookExcle or BookExport.
    /// </summary>
    public class clsGround
    {
        public string GroundChineseName;                //场地名称
        /// <summary>
        /// Set by ToExcle, ToBookExcle and BookExport to the file each one wrote, including
        /// BookExport's .txt file. A failure in any of them sets it to an empty string.
        /// </summary>
        public string XLSFileName;                        //生成Excle文件的文件名带路径
        /// <summary>
        /// The last folder name of the data directory, upper-cased. It is the INI key for the
        /// ground name and the map line, and it names the sketch picture file.
        /// </summary>
        private string GroundAbbreviation;                //场地缩写
        /// <summary>
        /// The number of data files given to the constructor. BookExport resets it to the size of
        /// AllSide after it drops blank sides.
        /// </summary>
        private int CountofSides = 0;                    //边数
        private double AddConstofFrontMeasure;            //加常数测前
        private double AddConstofBackMeasure;            //加常数测后
        private double MultiConstofFrontMeasure;        //乘常数测前
        private double MultiConstofBackMeasure;            //乘常数测后
        private string PeriodsNumber;                    //期数
        /// <summary>
        /// An empty value makes the sheet writers take the instrument name and number from the
        /// pairs instead.
        /// </summary>
        private string InstrTypeinIniFile;                //初始化文件中的仪器型号
        private string year;                            //年度
        /// <summary>
        /// Filled by dispatch with one pair for every two consecutive files. Calc, SideSort and the
        /// Excel writers all walk this array in its current order.
        /// </summary>
        private clsRoundTripSide[] TripSides;            //往返边对类型的数组
        private string basedir;                            //观测数据的目录
        private string resultdir;                        //成果和手簿图片的目录
        private string Compiler;                        //编算者
        private string Checker;                            //校算者
        private string CompileDate;                        //编算日期
        private string CheckDate;                        //校算日期
        public string FieldBookNum;                        //场地观测手簿编号,从年辅助文件中获取
        /// <summary>
        /// A base number added to each side's result number. It stays 0 unless it is set from
        /// outside.
        /// </summary>
        public int FieldBookResultNum;                    //场地观测手簿成果序号,从年辅助文件中获取
        public string UnitName;                            //实施单位的名称
        public string UnitAddr;                            //实施单位的地址
        public string UnitTelNum;                        //实施单位的电话
        public string UnitPostCode;                        //实施单位的邮编
        public string PrintDate;                        //打印日期
        /// <summary>
        /// Holds one clsSide per input file and is built only by the constructor that takes a
        /// validity array. These objects are created apart from the sides held inside TripSides, so
        /// changes to one set don't reach the other.
        /// </summary>
        public clsSide[] AllSide;                        //所有观测边sides的数组
        /// <summary>
        /// MapNum, LongString and LatiString are filled from the INI map line only when that line
        /// has exactly three tokens.
        /// </summary>
        public string MapNum;                            //图幅
        public string LongString;                        //场地边略图的经度
        public string LatiString;                        //场地边略图的纬度
        public string SubTaskSeqNo;                        //子任务序号
        public bool[] AllSideIsValid;                    //所有观测边的有效性
        /// <summary>
        /// Used by excelKill to turn Excel's main window handle into its process id.
        /// </summary>
        [DllImportAttribute("User32.dll")]
        private static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);

        /// <summary>
        /// Leaves TripSides and AllSide null, so the methods that walk them need one of the
        /// constructors that take a file list.
        /// </summary>
        public clsGround()
        {
        }

        /// <summary>
        /// 根据“场地缩写-数据日期.dat”格式的文件名同时检查所有文件名的有效性,构造测区对象
        /// 基本构造函数，未打叉的既为有效边
        /// </summary>
        /// <param name="BaseDir">观测数据目录</param>
        /// <param name="files">文件名数组</param>
        /// <param name="INIPathFile">ini配置文件名</param>
        /// <param name="ResultDir">此次运行成果存放目录</param>
        public clsGround(string BaseDir, string[] files, string INIPathFile, string ResultDir, bool UseInstrTypeinIniFile = true)
        {
            //构造部分参数
            CountofSides = files.Count();
            // Reads every setting from the INI file and then pairs the files. The four constants
            // go through double.Parse, so an entry that isn't a number makes the constructor
            // throw. This form never builds AllSide, so BookExport needs the other constructor.
            this.basedir = BaseDir;
            this.resultdir = ResultDir;
            //构造读ini文件的对象
            clsINI cini = new clsINI(INIPathFile);

            //从INI配置文件读取相应字段供使用
            int i = BaseDir.LastIndexOf(Path.DirectorySeparatorChar);
            // LastIndexOf gives -1 when BaseDir has no separator, and Substring(0) then keeps the
            // whole string. A directory ending in ...\abc gives ABC, and a trailing separator
            // gives an empty abbreviation.
            this.GroundAbbreviation = BaseDir.Substring(i + 1).ToUpper();
            // The display name is stored in the INI under the abbreviation itself as the key.
            this.GroundChineseName = cini.Read(this.GroundAbbreviation);
            this.AddConstofFrontMeasure = double.Parse(cini.Read("测前加常数"));
            this.AddConstofBackMeasure = double.Parse(cini.Read("测后加常数"));
            this.MultiConstofFrontMeasure = double.Parse(cini.Read("测前乘常数"));
            this.MultiConstofBackMeasure = double.Parse(cini.Read("测后乘常数"));
            this.year = cini.Read("年度");
            this.PeriodsNumber = cini.Read("期数");
            this.Compiler = cini.Read("编算者");
            this.Checker = cini.Read("校算者");
            this.CompileDate = cini.Read("编算日期");
            this.CheckDate = cini.Read("校算日期");
            // The map line is keyed by the abbreviation plus 图幅. It must hold exactly three
            // space-separated tokens, read as longitude, latitude and map sheet; any other count
            // leaves all three fields null.
            string t = cini.Read(GroundAbbreviation + "图幅");
            if (t != "")
            {
                string[] l = t.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (l.Length == 3)
                {
                    LongString = l[0];
                    LatiString = l[1];
                    MapNum = l[2];
                }
            }
            //初始化文件中如果有相应的内容，就使用初始化文件中的内容，否则使用输入文件中的内容
            if (UseInstrTypeinIniFile == true)
            {
                this.InstrTypeinIniFile = cini.Read("仪器型号");
            }
            else
            {
                // The empty string is the marker that the sheet writers test for; with it they
                // fall back to the instrument named in the pairs' own data.
                this.InstrTypeinIniFile = "";
            }


            //全部测边归类到已构造好的间约边数组中
            this.dispatch(BaseDir, files);
        }

        /// <summary>
        /// 根据“场地缩写-数据日期.dat”格式的文件名同时检查所有文件名的有效性,构造测区对象
        /// 基本构造函数，带有效性数组
        /// </summary>
        /// <param name="BaseDir">观测数据目录</param>
        /// <param name="files">文件名数组</param>
        /// <param name="valid">有效性数组</param>
        /// <param name="INIPathFile">ini配置文件名</param>
        /// <param name="ResultDir">此次运行成果存放目录</param>
        public clsGround(string BaseDir, string[] files, bool[] valid, string INIPathFile, string ResultDir, bool UseInstrTypeinIniFile = true)
        {
            //构造部分参数
            this.basedir = BaseDir;
            // Reads the INI exactly like the other constructor, then pairs the files with their
            // validity flags and builds AllSide. It then ranks the non-blank sides by observation
            // start time, so each pair's sides receive a chronological ResultNo.
            this.resultdir = ResultDir;
            //构造读ini文件的对象
            clsINI cini = new clsINI(INIPathFile);

            //从INI配置文件读取相应字段供使用
            int i = BaseDir.LastIndexOf(Path.DirectorySeparatorChar);
            this.GroundAbbreviation = BaseDir.Substring(i + 1).ToUpper();
            this.GroundChineseName = cini.Read(this.GroundAbbreviation);
            this.AddConstofFrontMeasure = double.Parse(cini.Read("测前加常数"));
            this.AddConstofBackMeasure = double.Parse(cini.Read("测后加常数"));
            this.MultiConstofFrontMeasure = double.Parse(cini.Read("测前乘常数"));
            this.MultiConstofBackMeasure = double.Parse(cini.Read("测后乘常数"));
            this.year = cini.Read("年度");
            this.PeriodsNumber = cini.Read("期数");
            this.Compiler = cini.Read("编算者");
            this.Checker = cini.Read("校算者");
            this.CompileDate = cini.Read("编算日期");
            this.CheckDate = cini.Read("校算日期");
            string t = cini.Read(GroundAbbreviation + "图幅");
            if (t != "")
            {
                string[] l = t.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (l.Length == 3)
                {
                    LongString = l[0];
                    LatiString = l[1];
                    MapNum = l[2];
                }
            }
            //初始化文件中如果有相应的内容，就使用初始化文件中的内容，否则使用输入文件中的内容
            if (UseInstrTypeinIniFile == true)
            {
                this.InstrTypeinIniFile = cini.Read("仪器型号");
            }
            else
            {
                this.InstrTypeinIniFile = "";
            }


            // 全部测边归类到已构造好的间约边数组中
            this.dispatch(BaseDir, files, valid);

            // Counts the files whose base name isn't the blank-side marker. Only these files get a
            // time entry and a rank below.
            int ValidCount = 0;
            for (i = 0; i < files.Count(); i++)
            {
                // The test looks at the name without its extension, so the marker name with any
                // extension counts as blank.
                if (!Path.GetFileNameWithoutExtension(files[i]).Equals(clsSide.INVALID_FILE_NAME))
                {
                    ValidCount++;
                }
            }
            // AllSide keeps one entry per file, blank ones included, in file order, so AllSide[i]
            // lines up with files[i] and valid[i]. The valid array must be at least as long as
            // files.
            this.AllSide = new clsSide[files.Count()];
            try
            {
                this.CountofSides = files.Count();
                for (int k = 0; k < files.Count(); k++)
                {
                    // Each clsSide is built from the full path, separately from the pair that
                    // dispatch built for the same file.
                    this.AllSide[k] = new clsSide(Path.Combine(this.basedir, files[k]));
                    this.AllSide[k].IsValid = valid[k];
                }
            }
            catch (Exception er)//构造边sides类出错
            {
                // Rethrows the original exception's full text, including its type and stack trace,
                // as the message of a plain Exception.
                throw new Exception(er.ToString());
            }
            string[] timeFiles = new string[ValidCount];
            int validIndex = 0;
            for (i = 0; i < files.Count(); i++)
            {
                if (!Path.GetFileNameWithoutExtension(files[i]).Equals(clsSide.INVALID_FILE_NAME))
                {
                    // The start time is the part of ObserveTimeSpan before the first '-'. An empty
                    // span leaves the split array empty, so a[0] throws.
                    string[] a = this.AllSide[i].ObserveTimeSpan.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                    string time = this.AllSide[i].ObserveDateString + " " + a[0];
                    // Each entry has the form date, space, start time, tab, file name. The sort
                    // key reads the first 16 characters, so that prefix must be at least 16
                    // characters long and must parse as a date-time.
                    timeFiles[validIndex] = (time + "\t" + this.AllSide[i].FileName);
                    validIndex++;
                }
            }

            // OrderBy is a stable sort, so sides with the same start time keep their file order.
            string[] sortedTimeFiles = timeFiles.OrderBy((a) => Convert.ToDateTime(a.Substring(0, 16))).ToArray();
            // Pairs each file name with its 0-based rank: the earliest observation gets "0" and
            // the next one "1".
            string[,] ResultNo = new string[ValidCount, 2];
            int rank = 0;
            while (rank < sortedTimeFiles.Count())
            {
                string[] s = sortedTimeFiles[rank].Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // s[1] is the file name. The rank is stored as text so that it can sit beside the
                // name in one string array.
                ResultNo[rank, 0] = s[1];
                ResultNo[rank, 1] = rank.ToString();
                rank++;
            }
            // Each pair's sides look up their rank by FileName. A side that isn't found, such as a
            // blank one, gets "0", the same rank as the earliest side.
            for (int pair = 0; pair < this.TripSides.Count(); pair++)
            {
                this.TripSides[pair].sideA.ResultNo = FindResutlNo(ResultNo, this.TripSides[pair].sideA.FileName);
                this.TripSides[pair].sideB.ResultNo = FindResutlNo(ResultNo, this.TripSides[pair].sideB.FileName);
            }
        }

        public clsGround(string BaseDir, string files)
        {
        }

        ~clsGround()
        {
        }


        /// <summary>
        /// A linear search over column 0 that returns the first match's rank from column 1, or "0"
        /// when the name isn't present.
        /// </summary>
        private string FindResutlNo(string[,] ResultNo, string filename)
        {
            for (int i = 0; i < ResultNo.GetLength(0); i++)
            {
                if (filename.Equals(ResultNo[i, 0]))
                {
                    return ResultNo[i, 1];
                }
            }
            return "0";
        }

        /// <summary>
        /// 根据就传入只包含正确文件名的列表，根据对间约边的判断定义来进行判定，最简单的是按次序两两配对
        /// 判定过程的数据初步计算过程也放在这里
        /// </summary>
        /// <param name="BaseDir">测区数据目录</param>
        /// <param name="files">测区边的数据文件名列表</param>
        /// <returns></returns>
        public bool dispatch(string BaseDir, string[] files)
        {
            // Pairs files[0] with files[1], files[2] with files[3], and so on, each as a full path
            // under BaseDir. Integer division drops a last odd file, so five files give two pairs
            // and the fifth file is never read. The method returns true or throws; it never
            // returns false.
            bool b = false;
            try
            {
                int pairs = files.Count() / 2;
                this.TripSides = new clsRoundTripSide[pairs];
                for (int i = 0; i < pairs; i++) //现在的版本采取最简单的算法，只是顺序的作为往返配对
                {
                    this.TripSides[i] = new clsRoundTripSide(this.AddConstofFrontMeasure, this.AddConstofBackMeasure,
                        this.MultiConstofFrontMeasure, this.MultiConstofBackMeasure,
                        Path.Combine(BaseDir, files[2 * i]),
                        Path.Combine(BaseDir, files[2 * i + 1]));
                }
                b = true;
            }
            catch (Exception er)
            {
                throw new Exception(er.ToString());
            }
            return b;
        }

        /// <summary>
        /// 根据就传入只包含正确文件名的列表，根据对间约边的判断定义来进行判定，最简单的是按次序两两配对
        /// 判定过程的数据初步计算过程也放在这里
        /// </summary>
        /// <param name="BaseDir">测区数据目录</param>
        /// <param name="files">测区边的数据文件名列表</param>
        /// <returns></returns>
        public bool dispatch(string BaseDir, string[] files, bool[] valid)
        {
            // Uses the same consecutive pairing and also passes each file's validity flag to its
            // pair, so valid needs an entry for every paired file.
            bool b = false;
            try
            {
                int pairs = files.Count() / 2;
                this.TripSides = new clsRoundTripSide[pairs];
                for (int i = 0; i < pairs; i++) //现在的版本采取最简单的算法，只是顺序的作为往返配对
                {
                    this.TripSides[i] = new clsRoundTripSide(this.AddConstofFrontMeasure, this.AddConstofBackMeasure,
                        this.MultiConstofFrontMeasure, this.MultiConstofBackMeasure,
                        Path.Combine(BaseDir, files[2 * i]),
                        Path.Combine(BaseDir, files[2 * i + 1]),
                        valid[2 * i],
                        valid[2 * i + 1]);
                }
                b = true;
            }
            catch (Exception er)
            {
                throw new Exception(er.ToString());
            }
            return b;
        }


        /// <summary>
        /// 计算测区中所有边计算结果
        /// </summary>
        /// <returns></returns>
        public bool Calc()
        {
            // Asks every pair to compute its results, in array order. The first pair that throws
            // stops the loop and leaves the later pairs uncomputed, and the error is rethrown as a
            // plain Exception.
            bool b = false;
            try
            {
                int j = this.TripSides.Count();
                for (int i = 0; i < j; i++)
                {
                    this.TripSides[i].CalcuteResult();
                }
                b = true;
            }
            catch (Exception er)
            {
                throw new Exception(er.ToString());
            }
            return b;
        }

        /// <summary>
        /// Reorders TripSides in place. Any later ToExcle or ToBookExcle writes its rows and pages
        /// in the new order.
        /// </summary>
        public bool SideSort()
        {
            bool b = false;
            try
            {
                int j = this.TripSides.Count();
                for (int i = 0; i < j; i++)
                {
                    // Selection-style sort by trip date, earliest first: a pair observed on two
                    // days sorts by its first date, and a pair without a date (空白边) goes last.
                    for (int k = i; k < j; k++)
                    {
                        // Both dates are read again on every step because a swap replaces
                        // TripSides[i]. A Date that isn't null but doesn't parse throws and leaves
                        // the array partly sorted.
                        DateTime DateValue1 = TripSides[i].Date == null ? DateTime.MaxValue : DateTime.Parse(TripSides[i].Date.Split('-')[0]);
                        DateTime DateValue2 = TripSides[k].Date == null ? DateTime.MaxValue : DateTime.Parse(TripSides[k].Date.Split('-')[0]);
                        if (DateValue1 > DateValue2)
                        {
                            clsRoundTripSide m = TripSides[i];
                            TripSides[i] = TripSides[k];
                            TripSides[k] = m;
                        }
                    }
                }
                b = true;
            }
            catch (Exception er)
            {
                throw new Exception(er.ToString());
            }
            return b;
        }

        /// <summary>
        /// 结果在Excel中显示输出
        /// </summary>
        public bool ToExcle()
        {
            // Builds a two-sheet workbook and saves it in the result directory as year, then 成果表(,
            // then the name, then the pair count, then ).xls; for a ground ABC with 4 pairs the
            // name part reads 成果表(ABC4).xls. It then quits Excel and kills its process.
            try
            {
                //动态加载EXCEL模块
                Microsoft.Office.Interop.Excel.Application excel;
                excel = new Microsoft.Office.Interop.Excel.Application();
                if (excel == null)
                {
                    Console.WriteLine("EXCEL could not be started. Check that your office installation and project references are correct.");
                    return false;
                }
                excel.Visible = true;

                //添加新的工作簿
                Microsoft.Office.Interop.Excel.Workbook wb = excel.Workbooks.Add(Microsoft.Office.Interop.Excel.XlWBATemplate.xlWBATWorksheet);
                // A workbook created from xlWBATWorksheet starts with a single sheet, and that
                // sheet becomes the check table with the quality column K.
                Microsoft.Office.Interop.Excel.Worksheet ws = (Worksheet)wb.Worksheets[1];
                if (ws == null)
                {
                    Console.WriteLine("Worksheet could not be created. Check that your office installation and project references are correct.");
                }

                // Select the Excel cells, in the range c1 to c7 in the worksheet.
                Microsoft.Office.Interop.Excel.Range oRng = ws.get_Range("C1", "C7");
                if (oRng == null)
                {
                    Console.WriteLine("Could not get a range. Check to be sure you have the correct versions of the office DLLs.");
                }
                if (ws != null)
                {
                    // The sheet name falls back to the abbreviation only when the Chinese name is
                    // null; an empty name gives just 检查表.
                    ws.Name = ((GroundChineseName == null) ? GroundAbbreviation : GroundChineseName) + "检查表";
                    FillResultExcleTab(ws, "K");
                    ws.PageSetup.CenterHorizontally = true;
                }

                // Worksheets.Add with no position inserts the new sheet before the active one, so
                // the result table ends up ahead of the check table. It is filled without column
                // K.
                ws = (Worksheet)wb.Worksheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                if (ws != null)
                {
                    ws.Name = ((GroundChineseName == null) ? GroundAbbreviation : GroundChineseName) + "成果表";
                    FillResultExcleTab(ws, "J");
                    ws.PageSetup.CenterHorizontally = true;
                    ws.PageSetup.CenterVertically = true;
                }

                // Turned off so that Excel shows no confirmation dialogs while saving and
                // quitting.
                excel.DisplayAlerts = false;

                // This file name falls back to the abbreviation when the Chinese name is null or
                // empty.
                String filename = year + "成果表(" + ((GroundChineseName != null && GroundChineseName != "") ? GroundChineseName : GroundAbbreviation) + TripSides.Count() + ").xls";
                string NoPathXLSFileName = Path.Combine(resultdir, filename);
                SaveAsExcelFile(wb, NoPathXLSFileName);
                excel.Quit();
                // Quit can leave the EXCEL process alive while COM references remain, so excelKill
                // ends it by process id.
                excelKill(excel);
                excel = null;
                this.XLSFileName = NoPathXLSFileName;
                return true;
            }
            catch (Exception er)
            {
                // Clearing XLSFileName before rethrowing tells the caller that no file was
                // produced.
                XLSFileName = "";
                throw new Exception(er.ToString());
            }
        }

        /// <summary>
        /// Lays out one results sheet: title and header text in rows 1 to 4, column headings in
        /// rows 5 to 7, one row per pair from row 8, then a remark with the overall precision. "K"
        /// adds the quality grade column and its tally rows, and "J" adds a closing dash row. Any
        /// other letter returns before anything is written.
        /// </summary>
        private void FillResultExcleTab(Worksheet ws, string lastletter)
        {
            lastletter = lastletter.ToUpper();
            if (lastletter != "K" && lastletter != "J") return;

            int i, j;
            string ss;
            // Merging A1 through the last column lets the title span the whole table width.
            Microsoft.Office.Interop.Excel.Range rng = ws.get_Range("A1", lastletter + "1");
            rng.Merge(0);
            ws.Cells[1, 1] = "跨断层距离测量成果及精度统计表";
            rng.Font.Size = 15;
            rng.Font.Name = "黑体";
            rng.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            rng.EntireColumn.AutoFit();
            rng.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            rng.VerticalAlignment = XlHAlign.xlHAlignCenter;

            ss = "";
            rng = ws.get_Range("A2", lastletter + "2");
            rng.Merge(0);
            rng.Font.Size = 10;
            i = 2; j = 1;
            ss = "场地名称：" + (GroundChineseName != null ? GroundChineseName : GroundAbbreviation);
            ss += "\t     施测年份：" + year;
            ss += "\t     期次：第" + PeriodsNumber + "期";
            // With one pair or more and no INI instrument, the first pair's side A name is used,
            // or side B when A has none.
            if (TripSides.Length >= 1 && InstrTypeinIniFile == "")
                if (TripSides[0].sideA.InstrumentName != null) ss += "\t     测距仪型号：" + TripSides[0].sideA.InstrumentName + " №" + TripSides[0].sideA.InstrumnetNo;
                else ss += "\t     测距仪型号：" + TripSides[0].sideB.InstrumentName + " №" + TripSides[0].sideB.InstrumnetNo;
            else ss += "\t     测距仪型号：" + InstrTypeinIniFile;
            // All header parts go into the first cell of the merged row, with tabs spacing them
            // inside that one cell.
            ws.Cells[i, j] = ss;


            ss = "";
            rng = ws.get_Range("A3", lastletter + "3");
            rng.Merge(0);
            rng.Font.Size = 10;
            i = 3; j = 1;
            ss = "测距仪加常数Ｋ：测前：" + Misc.DoubletoString(AddConstofFrontMeasure, 2) + "mm";
            ss += " 测后：" + Misc.DoubletoString(AddConstofBackMeasure, 2) + "mm";
            ss += "\t   测距仪乘常数R：测前：" + Misc.DoubletoString(MultiConstofFrontMeasure, 2) + "×10-6";
            // Records the 1-based character positions of "-6" in "×10-6". The next two lines use
            // them to superscript the exponent in the merged cell.
            int firstExponent = ss.Length - 1;
            ss += " 测后：" + Misc.DoubletoString(MultiConstofBackMeasure, 2) + "×10-6";
            int secondExponent = ss.Length - 1;
            ws.Cells[i, j] = ss;
            rng.Characters[firstExponent, 2].Font.Superscript = true;
            rng.Characters[secondExponent, 2].Font.Superscript = true;

            ss = "";
            rng = ws.get_Range("A4", lastletter + "4");
            rng.Merge(0);
            rng.Font.Size = 10;
            i = 4; j = 1;
            ss = "编算者：" + Compiler + "       编算日期：" + CompileDate + "       校算者：" + Checker + "      校算日期：" + CheckDate;
            ws.Cells[i, j] = ss;

            ss = "";

            // i is still 4 here, so this autofits columns A through the last letter after the four
            // header rows are written and before the headings exist.
            rng = ws.get_Range("A1", lastletter + i);
            rng.EntireColumn.AutoFit();


            // Rows 5 to 7 form a three-level heading. Columns A and B each span all three rows,
            // while column pairs C-D, E-F, G-H and I-J share a group title in row 5 above their
            // own names in row 6 and units in row 7.
            rng = ws.get_Range("A5", "A7");
            rng.Merge(0);
            i = 5; j = 1;
            ws.Cells[i, j] = "观测\n边名";
            rng.HorizontalAlignment = XlHAlign.xlHAlignCenter;

            rng = ws.get_Range("B5", "B7");
            rng.Merge(0);
            i = 5; j = 2;
            ws.Cells[i, j] = "观测\n日期";
            rng.HorizontalAlignment = XlHAlign.xlHAlignCenter;

            rng = ws.get_Range("C5", "D5");
            rng.Merge(0);
            i = 5; j = 3;
            ws.Cells[i, j] = "观测距离";
            rng.HorizontalAlignment = XlHAlign.xlHAlignCenter;

            i = 6; j = 3;
            ws.Cells[i, j] = "光段Ⅰ";
            i = 6; j = 4;
            ws.Cells[i, j] = "光段Ⅱ";

            i = 7; j = 3;
            ws.Cells[i, j] = "(m)";
            i = 7; j = 4;
            ws.Cells[i, j] = "(m)";

            rng = ws.get_Range("E5", "F5");
            rng.Merge(0);
            i = 5; j = 5;
            ws.Cells[i, j] = "光段差";
            rng.HorizontalAlignment = XlHAlign.xlHAlignCenter;

            i = 6; j = 5;
            ws.Cells[i, j] = "实测值";
            i = 6; j = 6;
            ws.Cells[i, j] = "允许值";

            i = 7; j = 5;
            ws.Cells[i, j] = "(mm)";
            i = 7; j = 6;
            ws.Cells[i, j] = "(mm)";


            rng = ws.get_Range("G5", "H5");
            rng.Merge(0);
            i = 5; j = 7;
            ws.Cells[i, j] = "边长计算";
            rng.HorizontalAlignment = XlHAlign.xlHAlignCenter;

            i = 6; j = 7;
            ws.Cells[i, j] = "光段中数";
            i = 6; j = 8;
            ws.Cells[i, j] = "加K:R改正后";

            i = 7; j = 7;
            ws.Cells[i, j] = "(m)";
            i = 7; j = 8;
            ws.Cells[i, j] = "水平距离(m)";

            rng = ws.get_Range("I5", "J5");
            rng.Merge(0);
            i = 5; j = 9;
            ws.Cells[i, j] = "观测精度";
            rng.HorizontalAlignment = XlHAlign.xlHAlignCenter;

            i = 6; j = 9;
            ws.Cells[i, j] = "观测中误差";
            i = 6; j = 10;
            ws.Cells[i, j] = "相对中误差";

            i = 7; j = 9;
            ws.Cells[i, j] = "(mm)";
            i = 7; j = 10;
            ws.Cells[i, j] = "(１/万)";

            // Only the check sheet gets the quality heading in K5:K7.
            if (lastletter == "K")
            {
                rng = ws.get_Range("K5", "K7");
                rng.Merge(0);
                i = 5; j = 11;
                ws.Cells[i, j] = "成\n果\n质\n量";
            }

            i = 8; //从第八行开始填充数据
            // MDD holds each pair's Δ²/D term, indexed by data row minus 8, which is the pair's
            // position in TripSides.
            double[] MDD = new double[TripSides.Count()];

            // Tallies of the four grades, written only on the K sheet.
            int count_one = 0;
            int count_Two = 0;
            int count_Three = 0;
            int count_overlimits = 0;

            foreach (clsRoundTripSide l in TripSides)
            {
                j = 1;
                ws.Cells[i, j++] = l.sideA.SideName;
                ws.Cells[i, j++] = l.Date;
                // A leading apostrophe makes Excel store the value as text, so the rounded figures
                // keep their trailing zeros and are not reformatted.
                ws.Cells[i, j++] = "'" + Misc.round(l.LightSegmentA, 5);
                ws.Cells[i, j++] = "'" + Misc.round(l.LightSegmentB, 5);
                // Positive differences get an explicit '+'. Zero and negative values are written
                // as they round.
                if (l.MeasuredValue > 0)
                    ws.Cells[i, j++] = "'+" + Misc.round(l.MeasuredValue, 2);
                else
                    ws.Cells[i, j++] = "'" + Misc.round(l.MeasuredValue, 2);
                ws.Cells[i, j++] = "±" + Misc.round(l.PermissibleValue, 2);
                ws.Cells[i, j++] = "'" + Misc.round(l.LightSegmentMidNumber, 5);
                ws.Cells[i, j++] = "'" + Misc.round(l.CorrectedDistance, 5);
                ws.Cells[i, j++] = "±" + Misc.round(l.ObservationError, 3);
                // RelativeError is written after "1/", so a value of 12 reads 1/12 under the (1/万)
                // heading.
                ws.Cells[i, j++] = "'1/" + l.RelativeError;
                if (lastletter == "K")
                {
                    // The ratio |Δ|/allowed picks the grade. With an allowed value of 2, a Δ of
                    // 0.5 gives 0.25, which is 优; 1.2 gives 0.6, which is 良; 1.8 gives 0.9, which
                    // is 可; anything above 1 is 超限. A zero allowed value gives infinity or NaN,
                    // and both fall through to 超限.
                    double x = Math.Abs(l.MeasuredValue / l.PermissibleValue);
                    if (x <= 1.0 / 3)
                    {
                        ws.Cells[i, j++] = "优";
                        count_one++;
                    }
                    else if (x > 1.0 / 3 && x <= 3.0 / 4)
                    {
                        ws.Cells[i, j++] = "良";
                        count_Two++;
                    }
                    else if (x > 3.0 / 4 && x <= 1.0)
                    {
                        ws.Cells[i, j++] = "可";
                        count_Three++;
                    }
                    else
                    {
                        ws.Cells[i, j++] = "超限";
                        count_overlimits++;
                    }
                }
                // D is the segment mean in metres, converted to kilometres with a floor of 300 m.
                // For Δ = 2 mm, a 150 m side gives 4/0.3 = 13.33 and a 600 m side gives 4/0.6 =
                // 6.67.
                MDD[i - 8] = Math.Pow(l.MeasuredValue, 2) / ((l.LightSegmentMidNumber < 300 ? 300 : l.LightSegmentMidNumber) / 1000);
                i++;
            }

            double Sumofarray = MDD.Sum();
            // M = sqrt(ΣΔ²/D ÷ 4n). For n = 2 and Σ = 26.67, the quotient is 26.67/8 = 3.334, and
            // its root is 1.8258.
            double the_middle = Sumofarray / (4 * TripSides.Count());
            // Adding 0.5 before the int cast rounds half up to two decimals for positive values:
            // 1.8258 becomes 182.58 + 0.5 = 183.08, then 183, then 1.83.
            double the_m = (int)(Math.Sqrt(the_middle) * 100 + 0.5) / 100.0;
            // M/D in units of 10⁴ is 100/M: M=1.83 gives 1:55万. M=0 makes the division infinite.
            int relativePrecision = (int)Misc.jw(1.0 / the_m * 100, 0);
            // The remark row is fixed at row 30 on the K sheet and row 32 on the J sheet, while
            // data fills rows downward from 8. The data stays clear of the remark only for up to
            // 22 pairs on K and 24 on J.
            if (lastletter == "K")
            {
                i = 30; //备注填充部分
            }
            else
            {
                i = 32; //备注填充部分
            }
            ws.Cells[i, 1] = "备  注";
            // The remark text goes into one merged cell spanning B to J.
            rng = ws.get_Range("B" + i.ToString(), "J" + i.ToString());
            rng.Merge(0);


            j = 2;
            ws.Cells[i, j] = "用光段差进行精度估算：";
            ss = "用光段差进行精度估算：";
            ss += "n=" + TripSides.Count();
            ss += " M=±" + Misc.round(the_m, 2) + "mm";
            ss += " M/D=1:" + relativePrecision + "万";
            ws.Cells[i, j] = ss;

            // The K sheet adds a row of grade captions with n and ΣΔ²/D beside them in G to J.
            // Below it, the four counts sit in B to E under their captions.
            if (lastletter == "K")
            {
                i++; j = 1;
                ws.Cells[i, j++] = "成果质量";
                ws.Cells[i, j++] = "优(个)";
                ws.Cells[i, j++] = "良(个)";
                ws.Cells[i, j++] = "可(个)";
                ws.Cells[i, j++] = "超限(个)";
                j++;
                ws.Cells[i, j++] = "n=";
                ws.Cells[i, j++] = TripSides.Count();
                ws.Cells[i, j++] = "Δ*Δ/D=";
                ws.Cells[i, j++] = Sumofarray;
                i++; j = 2;
                ws.Cells[i, j++] = count_one;
                ws.Cells[i, j++] = count_Two;
                ws.Cells[i, j++] = count_Three;
                ws.Cells[i, j++] = count_overlimits;
            }


            if (lastletter == "J")
            {
                // On the J sheet, row 33 closes the table right after the remark. i ends at 33 on
                // J and at 32 on K, and that last row bounds the framed block below.
                i = 33;
                rng = ws.get_Range("A" + i, "J" + i);
                rng.Merge(0);
                ws.Cells[i, 1] = "－  －";
            }


            rng = ws.get_Range("A2", lastletter + "4");
            rng.Font.Size = 10;
            rng.RowHeight = 22;

            // Every row from the headings down to the last row written gets font size 10, row
            // height 22, centring and grid borders.
            rng = ws.get_Range("A5", lastletter + i);
            rng.Font.Size = 10;
            rng.RowHeight = 22;
            rng.EntireColumn.AutoFit();
            rng.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            rng.VerticalAlignment = XlHAlign.xlHAlignCenter;
            rng.Borders.LineStyle = XlLineStyle.xlContinuous;

            rng.EntireColumn.AutoFit();
            rng.BorderAround(XlLineStyle.xlContinuous, XlBorderWeight.xlThin, XlColorIndex.xlColorIndexAutomatic, System.Drawing.Color.Black.ToArgb());
        }

        /// <summary>
        /// 保存成xls或者xlsx格式文件
        /// </summary>
        /// <param name="wb">excel工作薄对象引用</param>
        /// <param name="xlsFileName">文件名（带路径）</param>
        /// <param name="blDelOriginalFile">是否删除原始文件  默认删除</param>
        /// <param name="FileType">文档类型 1成果表或检查表 2 观测手簿</param>
        public void SaveAsExcelFile(Workbook wb, string xlsFileName, bool blDelOriginalFile = true, int FileType = 1)
        {

            //如果文件已经存在
            FileInfo fi = new FileInfo(xlsFileName);
            // Deletes an existing file of the same name first unless blDelOriginalFile is false,
            // then stamps the title, author, company and comment properties. It saves by
            // extension: .xls through SaveAs in the xlWorkbookNormal format, and .xlsx through
            // SaveCopyAs. Any other extension saves nothing and raises no error.
            if (blDelOriginalFile && fi.Exists)
            {
                fi.Delete();
            }
            string Message = "";
            // FileType 1 labels the document as a result or check table and 2 as a field book.
            // Other values leave the label empty in the title and the comment.
            switch (FileType)
            {
                case 1:
                    Message = "成果表/检查表";
                    break;
                case 2:
                    Message = "观测手簿";
                    break;
                default:
                    break;
            }
            string client = "";
            string vender = "";
            client = "跨断层距离测量辅助程序 Ver0.5";
            vender = "示例测绘单位";
            // Year Y and period P give the title Y年第P期跨断层距离测量- followed by the label.
            wb.BuiltinDocumentProperties["Title"].Value = year + "年第" + PeriodsNumber + "期跨断层距离测量-" + Message;
            wb.BuiltinDocumentProperties["Author"].Value = client;//创建者
            wb.BuiltinDocumentProperties["Company"].Value = vender;//公司名
            wb.BuiltinDocumentProperties["Comments"].Value = "由" + client + "自动生成的" + Message;
            wb.BuiltinDocumentProperties["Application Name"].Value = client;//应用程序
            wb.BuiltinDocumentProperties["Last Author"].Value = vender;//最后保存者

            // Lower-casing the extension lets .XLS and .xls take the same branch.
            if (Path.GetExtension(xlsFileName).ToLower() == ".xls")
            {
                object missing = Type.Missing;
                wb.SaveAs(xlsFileName, Microsoft.Office.Interop.Excel.XlFileFormat.xlWorkbookNormal,
                      missing, missing, missing, missing, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange,
                       missing, missing, missing, missing, missing);
            }
            else if (Path.GetExtension(xlsFileName).ToLower() == ".xlsx")
            {
                // SaveCopyAs writes a copy under the new name, while the open workbook keeps its
                // own path.
                wb.SaveCopyAs(xlsFileName);
            }
        }

        /// <summary>
        /// 按名称查找当前工作簿中相应的表格
        /// </summary>
        /// <param name="wb"></param>
        /// <param name="sheetName"></param>
        /// <returns></returns>
        public Worksheet excelFindSheet(Microsoft.Office.Interop.Excel.Workbook wb, string sheetName)
        {
            // Returns the first sheet whose name matches exactly, case included, or null. Callers
            // use the null to skip sheets that a template lacks.
            foreach (Worksheet s in wb.Worksheets)
            {
                if (s.Name.Equals(sheetName))
                {
                    return s;
                }
            }

            return null;
        }

        /// <summary>
        /// 将图片插入的制定的单元格中
        /// </summary>
        /// <param name="sh">工作表</param>
        /// <param name="RangeName">对应区域</param>
        /// <param name="PicturePath">图片的绝对路径</param>
        private void excelInsertPicture(Worksheet sh, string RangeName, string PicturePath)
        {
            // Inserts the picture at its natural size, then centres it on the range. For a range
            // at top 100 with height 200, a picture 150 high gets Top = 100 + (200 − 150)/2 = 125.
            // A picture larger than the range overhangs it equally on both sides.
            object oMissing = System.Reflection.Missing.Value;
            sh.Activate();
            Microsoft.Office.Interop.Excel.Range range = sh.get_Range(RangeName, oMissing);
            range.Select();
            Microsoft.Office.Interop.Excel.Pictures pictures = (Microsoft.Office.Interop.Excel.Pictures)sh.Pictures(oMissing);
            Microsoft.Office.Interop.Excel.Picture p = pictures.Insert(PicturePath, oMissing);
            p.Top = (double)range.Top + (double)(range.Height - p.Height) / 2;
            p.Left = (double)range.Left + (double)(range.Width - p.Width) / 2;
        }

        /// <summary>
        /// 在指定表格中插入图片，并设置图片的宽度和高度
        /// </summary>
        /// <param name="sh">工作表</param>
        /// <param name="RangeName">对应区域</param>
        /// <param name="PicturePath">图片的绝对路径</param>
        /// <param name="PictureWidth">图片宽度</param>
        /// <param name="PictureHeight">图片高度</param>
        public void excelInsertPicture(Worksheet sh, string RangeName, string PicturePath, float PictureWidth = 0, float PictureHeight = 0)
        {
            // A zero width or height replaces both with the image's pixel size, which is read from
            // the file before the stream is released. AddPicture then puts the picture's top-left
            // corner on the range's top-left corner, embedded rather than linked, using those
            // pixel counts as point sizes.
            if (PictureWidth == 0 || PictureHeight == 0)
            {
                // With a zero size, the image's own pixel size is used.
                using (FileStream fs = new FileStream(PicturePath, FileMode.Open, FileAccess.Read))
                using (Image img = Image.FromStream(fs))
                {
                    PictureWidth = img.Width;
                    PictureHeight = img.Height;
                }
            }

            object oMissing = System.Reflection.Missing.Value;
            Microsoft.Office.Interop.Excel.Range range = sh.get_Range(RangeName, oMissing);
            range.Select();
            float left = Convert.ToSingle(range.Left);
            float top = Convert.ToSingle(range.Top);
            sh.Shapes.AddPicture(PicturePath, Microsoft.Office.Core.MsoTriState.msoFalse,
                Microsoft.Office.Core.MsoTriState.msoTrue, left, top, PictureWidth, PictureHeight);
        }

        /// <summary>
        /// 将二维数组填充到指定的表格中
        /// </summary>
        /// <param name="sh">指定的表格</param>
        /// <param name="StartCell">开始的单元格</param>
        /// <param name="dataArray">数据集，填充的数据</param>
        private void excelDataTableToSheet(Worksheet sh, string StartCell, object[,] dataArray)
        {
            // Writes the whole array in one Value2 assignment instead of one COM call per cell.
            // The end cell is the start cell offset by the array size, so 5 rows by 8 columns from
            // A44 end at row 48, column 8 (H). A null or empty array writes nothing.
            if (dataArray == null) return;
            //获取行数及列数
            int row = dataArray.GetLength(0);
            int column = dataArray.GetLength(1);
            if (row < 1 || column < 1) return;

            //开始的单元格
            Microsoft.Office.Interop.Excel.Range start = sh.get_Range(StartCell);
            row += start.Row - 1;
            column += start.Column - 1;
            //结束的单元格
            Microsoft.Office.Interop.Excel.Range range = sh.get_Range(StartCell, sh.Cells[row, column]);
            range.Value2 = dataArray;
        }

        /// <summary>
        /// Reads the window handle from the Application, asks Windows for the process that owns it,
        /// and kills that process. Anything unsaved in that Excel instance is lost.
        /// </summary>
        public void excelKill(Microsoft.Office.Interop.Excel.Application excel)
        {
            IntPtr t = new IntPtr(excel.Hwnd);
            int k = 0;
            GetWindowThreadProcessId(t, out k);
            System.Diagnostics.Process p = System.Diagnostics.Process.GetProcessById(k);
            p.Kill();
        }

        /// <summary>
        /// 导出Excle版本的观测手簿文件
        /// </summary>
        /// <returns></returns>
        public bool ToBookExcle()
        {
            //动态加载EXCEL模块
            Microsoft.Office.Interop.Excel.Application excel = null;
            // Fills the field-book template in page order: cover, contents, instrument record,
            // site sketch, observation list, one page per pair from page 6, notes page and back
            // cover. It then deletes the 'book' template sheet and saves the result as year plus
            // 观测手簿(name pairs).xls. Each block is timed with UIMisc and its time is printed to the
            // console, and a sheet the template lacks is skipped without error.
            try
            {
                UIMisc misc = new UIMisc();
                string lastcontent = "";
                excel = new Microsoft.Office.Interop.Excel.Application();
                if (excel == null)
                {
                    Console.WriteLine("EXCEL could not be started. Check that your office installation and project references are correct.");
                    return false;
                }
                excel.Visible = true;
                excel.DisplayAlerts = false;
                // The template is looked up in a Templates folder under the current working
                // directory, so the process has to start in the directory that holds that folder.
                string exceltemplate = @"Templates\" + "DistanceObservationBook_Template.xls";
                exceltemplate = Path.Combine(Environment.CurrentDirectory, exceltemplate);
                FileInfo fi = new FileInfo(exceltemplate);
                if (!fi.Exists)
                {
                    throw new Exception("红外测距观测手簿模板文件" + exceltemplate + "不存在。");
                }
                //添加新的工作簿
                Microsoft.Office.Interop.Excel.Workbook wb = excel.Workbooks.Open(exceltemplate);
                excel.ActiveWindow.View = Microsoft.Office.Interop.Excel.XlWindowView.xlPageBreakPreview;

                Worksheet ws;
                int i;
                misc.StopWatchStart();
                if ((ws = excelFindSheet(wb, "封面")) != null)
                {
                    ws.Activate();
                    // The cover takes the ground name, book number, year and unit name, and the
                    // unit name is padded with two spaces on each side.
                    i = 4; ws.Cells[i, "E"] = this.GroundChineseName;
                    i = 5; ws.Cells[i, "F"] = this.FieldBookNum;
                    i = 6; ws.Cells[i, "E"] = this.year;
                    i = 8; ws.Cells[i, "C"] = "  " + UnitName + "  ";

                }
                lastcontent = "封面，耗时:" + misc.StopWatchStop().ToString() + "毫秒";
                UIMisc.ConsoleWriteLine(lastcontent);

                misc.StopWatchStart();
                // Pair pages start at page 6, so n pairs fill pages 6 to 5+n and the next page is
                // 6+n. One pair gives "6" and "7", and three pairs give "6-8" and "9".
                if ((ws = excelFindSheet(wb, "目录")) != null)
                {
                    ws.Activate();
                    if (TripSides.Count() == 1)
                    {
                        i = 10; ws.Cells[i, "D"] = "6";
                        i = 11; ws.Cells[i, "D"] = "7";
                    }
                    else
                    {
                        i = 10; ws.Cells[i, "D"] = "6-" + (5 + TripSides.Count()).ToString();
                        i = 11; ws.Cells[i, "D"] = (6 + TripSides.Count()).ToString();
                    }
                }
                lastcontent = "目录，耗时:" + misc.StopWatchStop().ToString() + "毫秒";
                UIMisc.ConsoleWriteLine(lastcontent);

                misc.StopWatchStart();
                if ((ws = excelFindSheet(wb, "仪器记录表")) != null)
                {
                    ws.Activate();
                    string outstring = "";
                    i = 5;
                    // Uses the same instrument choice as the results sheet: the INI value if there
                    // is one, otherwise the first pair's side A name and number, or side B's when
                    // side A has no name.
                    if (TripSides.Length >= 1 && InstrTypeinIniFile == "")
                        if (TripSides[0].sideA.InstrumentName != null) outstring = TripSides[0].sideA.InstrumentName + " №" + TripSides[0].sideA.InstrumnetNo;
                        else outstring = TripSides[0].sideB.InstrumentName + " №" + TripSides[0].sideB.InstrumnetNo;
                    else outstring = InstrTypeinIniFile;
                    ws.Cells[i, "D"] = outstring;                                                                                            //仪器类型
                    i = 6;
                    // The manufacturer cell is filled only for the two model strings tested here;
                    // other models leave the cell as the template has it.
                    if (outstring.IndexOf("TC2003") >= 0 || (outstring.IndexOf("DI2002") >= 0))
                        ws.Cells[i, "D"] = "瑞士莱卡厂";
                    i = 7;
                    ws.Cells[i, "E"] = Misc.DoubletoString(this.AddConstofFrontMeasure, 2);     //加常数测前
                    ws.Cells[i, "H"] = Misc.DoubletoString(this.AddConstofBackMeasure, 2);       //加常数测后
                    i = 8;
                    ws.Cells[i, "E"] = Misc.DoubletoString(this.MultiConstofFrontMeasure, 2);    //乘常数测前
                    ws.Cells[i, "H"] = Misc.DoubletoString(this.MultiConstofBackMeasure, 2);     //乘常数测后
                    i = 9;
                    // The front and back constants are averaged, then rounded by Misc.jw to two
                    // places before formatting.
                    ws.Cells[i, "D"] = Misc.DoubletoString(Misc.jw((this.AddConstofFrontMeasure + this.AddConstofBackMeasure) / 2, 2), 2);  //加常数平均
                    i = 10;
                    ws.Cells[i, "D"] = Misc.DoubletoString(Misc.jw((this.MultiConstofFrontMeasure + this.MultiConstofBackMeasure) / 2, 2), 2);//乘常数平均

                    // Prism numbers are gathered from both sides of every pair, skipping empty
                    // ones and ignoring read errors, and then de-duplicated by
                    // Misc.RemoveDuplicate.
                    List<string> MirrorNo = new List<string>();
                    for (int j = 0; j < TripSides.Length; j++)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(this.TripSides[j].sideA.MirrorNo)) MirrorNo.Add(this.TripSides[j].sideA.MirrorNo);
                        }
                        catch (Exception) { }
                        try
                        {
                            if (!string.IsNullOrEmpty(this.TripSides[j].sideB.MirrorNo)) MirrorNo.Add(this.TripSides[j].sideB.MirrorNo);
                        }
                        catch (Exception) { }
                    }

                    MirrorNo = Misc.RemoveDuplicate(MirrorNo);
                    // The break comes after the write, so at most four prisms fill rows 13 to 16.
                    for (int j = 0; j < MirrorNo.Count(); j++)
                    {
                        i = 13 + j;
                        ws.Cells[i, "D"] = "单反棱镜 №" + MirrorNo[j];
                        if (j >= 3) break;
                    }
                    i = 17;
                    ws.Cells[i, "D"] = "良好";

                    // Thermometer numbers come from both the instrument and mirror stations of
                    // both sides in each pair.
                    List<string> SensorNo = new List<string>();    //温度表
                    for (int j = 0; j < TripSides.Length; j++)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(this.TripSides[j].sideA.InstruThermometerNo)) SensorNo.Add(this.TripSides[j].sideA.InstruThermometerNo);
                        }
                        catch (Exception) { }
                        try
                        {
                            if (!string.IsNullOrEmpty(this.TripSides[j].sideA.MirrorThermometerNo)) SensorNo.Add(this.TripSides[j].sideA.MirrorThermometerNo);
                        }
                        catch (Exception) { }
                        try
                        {
                            if (!string.IsNullOrEmpty(this.TripSides[j].sideB.InstruThermometerNo)) SensorNo.Add(this.TripSides[j].sideB.InstruThermometerNo);
                        }
                        catch (Exception) { }
                        try
                        {
                            if (!string.IsNullOrEmpty(this.TripSides[j].sideB.MirrorThermometerNo)) SensorNo.Add(this.TripSides[j].sideB.MirrorThermometerNo);
                        }
                        catch (Exception) { }
                    }
                    SensorNo = Misc.RemoveDuplicate(SensorNo);
                    // The break after the write limits the list to six thermometers in rows 19 to
                    // 24.
                    for (int j = 0; j < SensorNo.Count(); j++)
                    {
                        i = 19 + j;
                        ws.Cells[i, "D"] = "通风干湿温度表  №" + SensorNo[j];
                        if (j >= 5) break;
                    }
                    i = 25;
                    ws.Cells[i, "D"] = "良好";  //温度表良好状态

                    // Barometer numbers are gathered the same way as thermometers and fill at most
                    // six rows, 27 to 32.
                    SensorNo = new List<string>();    //气压表
                    for (int j = 0; j < TripSides.Length; j++)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(this.TripSides[j].sideA.InstruBarometerNo)) SensorNo.Add(this.TripSides[j].sideA.InstruBarometerNo);
                        }
                        catch (Exception) { }
                        try
                        {
                            if (!string.IsNullOrEmpty(this.TripSides[j].sideA.MirrorBarometerNo)) SensorNo.Add(this.TripSides[j].sideA.MirrorBarometerNo);
                        }
                        catch (Exception) { }
                        try
                        {
                            if (!string.IsNullOrEmpty(this.TripSides[j].sideB.InstruBarometerNo)) SensorNo.Add(this.TripSides[j].sideB.InstruBarometerNo);
                        }
                        catch (Exception) { }
                        try
                        {
                            if (!string.IsNullOrEmpty(this.TripSides[j].sideB.MirrorBarometerNo)) SensorNo.Add(this.TripSides[j].sideB.MirrorBarometerNo);
                        }
                        catch (Exception) { }
                    }
                    SensorNo = Misc.RemoveDuplicate(SensorNo);
                    for (int j = 0; j < SensorNo.Count(); j++)
                    {
                        i = 27 + j;
                        ws.Cells[i, "D"] = "高原空盒气压表  №" + SensorNo[j];
                        if (j >= 5) break;
                    }
                    i = 33;
                    ws.Cells[i, "D"] = "良好";  //气压表良好状态

                    // The observer and recorder come from the first pair's side A, and only when
                    // there is more than one pair. A single pair leaves both cells blank.
                    if (TripSides.Length > 1)
                    {
                        i = 35;
                        ws.Cells[i, "D"] = TripSides[0].sideA.ObserverName;
                        i = 36;
                        ws.Cells[i, "D"] = TripSides[0].sideA.RecorderName;
                    }
                    else
                    {
                        i = 35;
                        ws.Cells[i, "D"] = "";  //没搞到观测者数据用的空白代替
                        i = 36;
                        ws.Cells[i, "D"] = "";  //没搞到记录者数据用的空白代替
                    }
                }
                lastcontent = "仪器记录表，耗时:" + misc.StopWatchStop().ToString() + "毫秒";
                UIMisc.ConsoleWriteLine(lastcontent);

                misc.StopWatchStart();
                if ((ws = excelFindSheet(wb, "场地边略图")) != null)
                {
                    ws.Activate();
                    i = 4;
                    ws.Cells[i, "C"] = this.GroundChineseName;
                    ws.Cells[i, "E"] = this.MapNum;
                    i = 5;
                    ws.Cells[i, "C"] = this.LongString;
                    ws.Cells[i, "E"] = this.LatiString;

                    // The sketch is the abbreviation plus .png, in the 场地边略图 folder under the
                    // current directory. When it is missing, a console message is printed and the
                    // sheet keeps only its text.
                    string picturePath = @"场地边略图\" + GroundAbbreviation + ".png";
                    picturePath = Path.Combine(Environment.CurrentDirectory, picturePath);
                    fi = new FileInfo(picturePath);
                    if (fi.Exists)
                    {
                        excel.Visible = true;
                        // With three arguments, C# picks the three-parameter overload over the one
                        // that would need its optional sizes filled in, so the sketch is centred
                        // on B6 rather than placed at its corner.
                        excelInsertPicture(ws, "B6", picturePath);
                    }
                    else
                    {
                        UIMisc.ConsoleWriteLine("没有找到场地边略图文件。");
                    }
                }
                lastcontent = "场地边略图，耗时:" + misc.StopWatchStop().ToString() + "毫秒";
                UIMisc.ConsoleWriteLine(lastcontent);

                misc.StopWatchStart();
                int CountofRes = TripSides.Count();
                // Lists each pair in rows from 5 with its serial number, both side names seven
                // spaces apart, and its page number 6+j. A blank side leaves seven spaces in its
                // place.
                if ((ws = excelFindSheet(wb, "观测记录表")) != null)
                {
                    ws.Activate();
                    i = 5;
                    for (int j = 0; j < CountofRes; j++)
                    {
                        string ss = "";
                        if (TripSides[j].sideA.SideName != clsSide.INVALID_FILE_NAME) ss += TripSides[j].sideA.SideName;
                        else ss += "       ";
                        if (TripSides[j].sideB.SideName != clsSide.INVALID_FILE_NAME) ss += "       " + TripSides[j].sideB.SideName;
                        else ss += "       ";
                        // The leading apostrophe keeps the serial and page numbers as text.
                        ws.Cells[i + j, 2] = "'" + (j + 1).ToString();
                        ws.Cells[i + j, 3] = ss;
                        ws.Cells[i + j, 4] = "'" + (j + 6).ToString();
                    }


                    i = 41;
                }
                lastcontent = "观测记录表，耗时:" + misc.StopWatchStop().ToString() + "毫秒";
                UIMisc.ConsoleWriteLine(lastcontent);

                CountofRes = TripSides.Count();
                // For each pair, the 'book' sheet is activated and a new sheet is added. Excel
                // inserts it before the active sheet, so the pair pages line up in order ahead of
                // 'book'. Without a 'book' sheet no pair pages are made, while the contents and
                // back cover still count n pages for them.
                for (int j = 0; j < CountofRes; j++)
                {
                    misc.StopWatchStart();
                    if ((ws = excelFindSheet(wb, "book")) != null)
                    {
                        ws.Activate();
                        // Pauses one second per pair, so a ground with n pairs spends at least n
                        // seconds in this loop.
                        System.Threading.Thread.Sleep(1000);
                        ws = (Worksheet)wb.Worksheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                        if (ws == null)
                        {
                            Console.WriteLine("Worksheet could not be created. Check that your office installation and project references are correct.");
                            return false;
                        }
                        Microsoft.Office.Interop.Excel.Range oRng = ws.get_Range("A1", "C1");
                        if (oRng == null)
                        {
                            Console.WriteLine("Could not get a range. Check to be sure you have the correct versions of the office DLLs.");
                            return false;
                        }
                        excel.ActiveWindow.View = Microsoft.Office.Interop.Excel.XlWindowView.xlPageBreakPreview;
                        excel.ActiveWindow.Zoom = 70;
                        // Page number 6+j matches the numbers given in the contents and the
                        // observation list.
                        FillBookExcleSheet(ws, TripSides[j], 6 + j);
                    }
                    lastcontent = "内容第" + j + "个，耗时:" + misc.StopWatchStop().ToString() + "毫秒";
                    UIMisc.ConsoleWriteLine(lastcontent);

                }


                misc.StopWatchStart();
                if ((ws = excelFindSheet(wb, "记事用纸")) != null)
                {
                    ws.Activate();
                    i = 43;
                    Microsoft.Office.Interop.Excel.Range r1 = ws.get_Range("B" + i, "B" + i);

                    // The notes page is page n+6. Even pages align left and odd pages right, the
                    // same rule that the pair pages use in their footers.
                    if ((CountofRes + 6) % 2 == 0) r1.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                    else r1.HorizontalAlignment = XlHAlign.xlHAlignRight;
                    ws.Cells[i, "B"] = "第 " + (CountofRes + 6).ToString() + " 页";
                }
                misc.StopWatchStart();
                if ((ws = excelFindSheet(wb, "封底")) != null)
                {
                    ws.Activate();
                    i = 3;
                    // The back cover gives the total page count n+6. The apostrophes below keep
                    // leading zeros in the postcode and phone number.
                    ws.Cells[i, "C"] = (CountofRes + 6).ToString();
                    i = 9;
                    ws.Cells[i, "D"] = UnitAddr;
                    i = 10;
                    ws.Cells[i, "D"] = "'" + UnitPostCode;
                    i = 11;
                    ws.Cells[i, "D"] = "'" + UnitTelNum;

                }
                lastcontent = "封底，耗时:" + misc.StopWatchStop().ToString() + "毫秒";
                UIMisc.ConsoleWriteLine(lastcontent);

                //删除剩余的模板sheet
                if ((ws = excelFindSheet(wb, "book")) != null)
                {
                    // Deleting a sheet normally asks for confirmation; DisplayAlerts is already
                    // off, so the deletion goes through silently.
                    ws.Delete();
                }

                misc.StopWatchStart();
                if ((ws = excelFindSheet(wb, "封面")) != null)
                {
                    // Activating the cover before saving makes the saved book open on its cover.
                    ws.Activate();
                }
                excel.DisplayAlerts = false;

                // The name falls back to the abbreviation when the Chinese name is null or empty,
                // and it ends with the pair count.
                String filename = year + "观测手簿(" + ((GroundChineseName != null && GroundChineseName != "") ? GroundChineseName : GroundAbbreviation) + TripSides.Count() + ").xls";
                string NoPathXLSFileName = Path.Combine(resultdir, filename);
                SaveAsExcelFile(wb, NoPathXLSFileName, true, 2);
                excel.Quit();
                excelKill(excel);
                excel = null;
                this.XLSFileName = NoPathXLSFileName;
                return true;
            }
            catch (Exception er)
            {
                // On failure, XLSFileName is cleared and Excel is quit and killed if it was
                // started, then the error is rethrown as a plain Exception.
                XLSFileName = "";
                //出错时关闭已启动的Excel
                if (excel != null)
                {
                    excel.Quit();
                    excelKill(excel);
                }
                throw new Exception(er.ToString());
            }

        }

        /// <summary>
        /// 打开手簿模板并复制book表格，供调试使用
        /// </summary>
        /// <returns></returns>
        public bool ToExcleForTest()
        {
            //动态加载EXCEL模块
            Microsoft.Office.Interop.Excel.Application excel;
            // Opens the field-book template from the current directory itself, not its Templates
            // folder, and makes two copies of the 'book' sheet in front of it. It returns true
            // with Excel still open and nothing saved.
            string exceltemplate;
            FileInfo fi;
            UIMisc misc;
            string lastcontent;
            Worksheet ws;

            try
            {
                misc = new UIMisc();
                lastcontent = "";
                excel = new Microsoft.Office.Interop.Excel.Application();
                if (excel == null)
                {
                    Console.WriteLine("EXCEL could not be started. Check that your office installation and project references are correct.");
                    return false;
                }
                excel.Visible = true;
                exceltemplate = "DistanceObservationBook_Template.xls";
                exceltemplate = Path.Combine(Environment.CurrentDirectory, exceltemplate);
                fi = new FileInfo(exceltemplate);
                if (!fi.Exists)
                {
                    throw new Exception("红外测距观测手簿模板文件" + exceltemplate + "不存在。");
                }

                //添加新的工作簿
                Microsoft.Office.Interop.Excel.Workbook wb = excel.Workbooks.Open(exceltemplate);

                //复制一遍
                if ((ws = excelFindSheet(wb, "book")) != null)
                {
                    ws.Activate();
                    ws.Copy(ws, Type.Missing);
                    ws.Copy(ws, Type.Missing);
                }

                excel.DisplayAlerts = false;

                // Release the Excel References for proper cleanup.
                excel = null;
                return true;
            }
            catch (Exception er)
            {
                XLSFileName = "";
                throw new Exception(er.ToString());
            }
        }

        /// <summary>
        /// Builds the observation list page on the given sheet: fixed column widths, a title in row
        /// 2, headings in row 4, numbered rows, borders over A4:C41, one row per pair in TripSides
        /// with its page number, and the label 第 5 页 in row 41, which also names the sheet.
        /// </summary>
        private void FillObeserveRecordExcleSheet(Worksheet ws, clsRoundTripSide[] tripsides)
        {
            int i;

            string j = "C";
            (ws.Columns["A", Type.Missing] as Microsoft.Office.Interop.Excel.Range).ColumnWidth = 16.38;
            ws.Columns[2, Type.Missing].ColumnWidth = 47.13;
            ws.Columns[3, Type.Missing].ColumnWidth = 12.63;


            i = 2;
            Microsoft.Office.Interop.Excel.Range rng = ws.get_Range("A" + i, j + i);
            rng.Merge(0); ws.Rows[i, Type.Missing].RowHeight = 40.5;
            ws.Cells[i, 1] = "观 测 记 录 表";
            rng.Font.Size = 14;
            rng.Font.Name = "华文中宋";
            rng.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            rng.NumberFormatLocal = "@";
            rng.EntireColumn.AutoFit();

            rng.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            rng.VerticalAlignment = XlHAlign.xlHAlignCenter;
            i = 1; ws.Rows[i, Type.Missing].RowHeight = 11.25;
            i = 3; ws.Rows[i, Type.Missing].RowHeight = 8;
            i = 4; ws.Rows[i, Type.Missing].RowHeight = 35.25;


            ws.Cells[i, 1] = "序号";
            ws.Cells[i, 2] = "观   测   记   录";
            ws.Cells[i, 3] = "页数";


            // Rows 5 to 41 get height 15, and only the first 35 of them, rows 5 to 39, get serial
            // numbers.
            for (int k = 1; k < 38; k++)
            {
                ws.Rows[k + 4, Type.Missing].RowHeight = 15;
                if (k <= 35)
                    ws.Cells[k + 4, 1] = k.ToString();
            }
            rng = ws.get_Range("A4", "C41");
            rng.VerticalAlignment = XlHAlign.xlHAlignCenter;
            rng.Borders.LineStyle = XlLineStyle.xlContinuous;
            rng.BorderAround(XlLineStyle.xlContinuous, XlBorderWeight.xlThin, XlColorIndex.xlColorIndexAutomatic, System.Drawing.Color.Black.ToArgb());

            i = 5;

            int count = TripSides.Count();
            for (int k = 0; k < count; k++)
            {
                string dd = "";
                if (TripSides[k].sideA.SideName != clsSide.INVALID_FILE_NAME)
                    dd += TripSides[k].sideA.SideName;
                if (TripSides[k].sideB.SideName != clsSide.INVALID_FILE_NAME)
                    dd = dd + "       " + TripSides[k].sideB.SideName;

                // When one side is blank, the seven-space separator is removed so the remaining
                // name stands alone. A blank side A with side B named CD gives "CD", not seven
                // spaces followed by CD.
                if (TripSides[k].sideA.SideName == clsSide.INVALID_FILE_NAME || TripSides[k].sideB.SideName == clsSide.INVALID_FILE_NAME)
                    dd = dd.Replace("       ", "");
                ws.Cells[i + k, 2] = dd;
                ws.Cells[i + k, 3] = (k + 6).ToString();
            }

            i = 41;
            ws.Cells[i, 3] = "第 5 页";
            rng = ws.get_Range("A" + i, "C" + i);
            rng.Merge(0);
            rng.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            ws.Cells[i, "A"] = "第 5 页";
            ws.Name = "第5页";
        }

        /// <summary>
        /// Lays out one pair's book page: two side tables starting at rows 2 and 23, a summary in
        /// rows 44 to 48 when both sides are usable, and a footer at row 49 that also names the
        /// sheet. The side with the lower or equal light segment number goes in the upper table.
        /// </summary>
        private void FillBookExcleSheet(Worksheet ws, clsRoundTripSide tripside, int no = 6)
        {
            UIMisc misc = new UIMisc();
            string lastcontent = "";
            // A pair with a blank side becomes a single-side page, and FillBookTab then writes the
            // over-limit void remark for the side that remains.
            bool reTest = false;
            if (tripside.sideA.SideName == clsSide.INVALID_FILE_NAME || tripside.sideB.SideName == clsSide.INVALID_FILE_NAME)
                reTest = true;
            // ObserveLightSegment must hold an integer on both sides, blank ones included, or
            // int.Parse throws before anything is written.
            int segmentA = int.Parse(tripside.sideA.ObserveLightSegment);
            int segmentB = int.Parse(tripside.sideB.ObserveLightSegment);
            misc.StopWatchStart();
            ws.Columns["A", Type.Missing].ColumnWidth = 11.5;
            ws.Columns[2, Type.Missing].ColumnWidth = 7;
            ws.Columns[3, Type.Missing].ColumnWidth = 12.63;
            ws.Columns[4, Type.Missing].ColumnWidth = 9;
            ws.Columns[5, Type.Missing].ColumnWidth = 11.5;
            ws.Columns[6, Type.Missing].ColumnWidth = 12;
            ws.Columns[7, Type.Missing].ColumnWidth = 8.88;
            ws.Columns[8, Type.Missing].ColumnWidth = 9;
            ws.Columns[9, Type.Missing].ColumnWidth = 9;
            lastcontent = "设置列宽，耗时:" + misc.StopWatchStop().ToString() + "毫秒";
            UIMisc.ConsoleWriteLine(lastcontent);
            misc.StopWatchStart();
            int stopno = 49;
            Microsoft.Office.Interop.Excel.Range rng = ws.get_Range(ws.Cells[1, 1], ws.Cells[stopno, 8]);
            rng.Font.Size = 11;
            // The text format '@' on A1:H49 keeps the strings written below, such as "0.00" or
            // "1.23456", exactly as given.
            rng.NumberFormatLocal = "@";
            rng.EntireColumn.AutoFit();
            rng.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            rng.VerticalAlignment = XlHAlign.xlHAlignCenter;
            lastcontent = "设置各列格式，耗时:" + misc.StopWatchStop().ToString() + "毫秒";
            UIMisc.ConsoleWriteLine(lastcontent);

            if (segmentA <= segmentB)
            {
                misc.StopWatchStart();
                FillBookTab(ws, 2, tripside.sideA, (no - 1) * 2, reTest);
                lastcontent = "第1个表格，耗时:" + misc.StopWatchStop().ToString() + "毫秒";
                UIMisc.ConsoleWriteLine(lastcontent);
                misc.StopWatchStart();
                FillBookTab(ws, 23, tripside.sideB, (no - 1) * 2 - 1, reTest);
                lastcontent = "第2个表格，耗时:" + misc.StopWatchStop().ToString() + "毫秒";
                UIMisc.ConsoleWriteLine(lastcontent);
            }
            else
            {
                misc.StopWatchStart();
                FillBookTab(ws, 2, tripside.sideB, (no - 1) * 2, reTest);
                lastcontent = "第3个表格，耗时:" + misc.StopWatchStop().ToString() + "毫秒";
                UIMisc.ConsoleWriteLine(lastcontent);
                misc.StopWatchStart();
                FillBookTab(ws, 23, tripside.sideA, (no - 1) * 2 - 1, reTest);
                lastcontent = "第4个表格，耗时:" + misc.StopWatchStop().ToString() + "毫秒";
                UIMisc.ConsoleWriteLine(lastcontent);
            }


            misc.StopWatchStart();
            int endLine = 49;
            rng = ws.get_Range("A" + endLine, "H" + endLine);
            rng.Merge(0);
            // Even pages align the footer left and odd pages right.
            if (no % 2 == 0) rng.HorizontalAlignment = XlHAlign.xlHAlignLeft;
            else rng.HorizontalAlignment = XlHAlign.xlHAlignRight;
            ws.Cells[endLine, "A"] = "第 " + no.ToString() + " 页";
            ws.Name = "第" + no.ToString() + "页";

            //往返边均有效时填写小结
            if (tripside.sideA.SideName == clsSide.INVALID_FILE_NAME || tripside.sideB.SideName == clsSide.INVALID_FILE_NAME) return;
            if (!tripside.sideA.IsValid || !tripside.sideB.IsValid) return;

            int startLine = 44;
            rng = ws.get_Range("A" + startLine.ToString(), "H" + (startLine + 4).ToString());
            rng.Borders.LineStyle = XlLineStyle.xlContinuous;
            rng.BorderAround(XlLineStyle.xlContinuous, XlBorderWeight.xlThin,
                             XlColorIndex.xlColorIndexAutomatic, System.Drawing.Color.Black.ToArgb());
            // The summary is a 5-by-8 string array whose row index is the sheet row minus 44. It
            // is written at A44 in one call, and entries that are never set stay null.
            string[,] summary = new string[5, 8];

            int i = startLine;
            rng = ws.get_Range("A" + i, "H" + i); rng.Merge(0);
            summary[i - startLine, 0] = "小              结";

            i++;
            rng = ws.get_Range("A" + i, "B" + i); rng.Merge(0);
            rng = ws.get_Range("C" + i, "E" + i); rng.Merge(0);
            rng = ws.get_Range("F" + i, "H" + i); rng.Merge(0);
            summary[i - startLine, 0] = "观测光段";
            summary[i - startLine, 2] = "测边平距（m）";
            summary[i - startLine, 5] = "测边中数（m）";

            i++;
            rng = ws.get_Range("A" + i, "B" + i); rng.Merge(0);
            rng = ws.get_Range("C" + i, "E" + i); rng.Merge(0);
            summary[i - startLine, 0] = "光段1";
            // Segment 1 shows side A's distance only when side A's segment number is strictly
            // smaller. On a tie, side B's distance appears here, even though side A sits in the
            // upper table.
            if (segmentA < segmentB)
                summary[i - startLine, 2] = Misc.DoubletoString(tripside.sideA.HorizontalDistance, 5);
            else
                summary[i - startLine, 2] = Misc.DoubletoString(tripside.sideB.HorizontalDistance, 5);

            i++;
            rng = ws.get_Range("A" + i, "B" + i); rng.Merge(0);
            rng = ws.get_Range("C" + i, "E" + i); rng.Merge(0);
            // F46:H47 is merged into one cell, and the segment mean goes into its top-left entry
            // at row 46.
            rng = ws.get_Range("F" + (i - 1), "H" + i); rng.Merge(0);
            summary[i - startLine, 0] = "光段2";
            if (segmentA < segmentB)
                summary[i - startLine, 2] = Misc.DoubletoString(tripside.sideB.HorizontalDistance, 5);
            else
                summary[i - startLine, 2] = Misc.DoubletoString(tripside.sideA.HorizontalDistance, 5);
            summary[i - startLine - 1, 5] = Misc.DoubletoString(tripside.LightSegmentMidNumber, 5);

            i++;
            rng = ws.get_Range("A" + i, "B" + i); rng.Merge(0);
            rng = ws.get_Range("C" + i, "D" + i); rng.Merge(0);
            rng = ws.get_Range("E" + i, "F" + i); rng.Merge(0);
            rng = ws.get_Range("G" + i, "H" + i); rng.Merge(0);
            summary[i - startLine, 0] = "光段差";
            // The difference is in millimetres, rounded to two places by Misc.jw, and its sign
            // flips when side A has the higher segment number. For example, LightSegmentA
            // 123.45678 m and LightSegmentB 123.45512 m give +1.66 mm, or −1.66 mm with side A on
            // segment 2 and side B on segment 1.
            double diff = Misc.jw((tripside.LightSegmentA - tripside.LightSegmentB) * 1000, 2);
            if (segmentA > segmentB)
                diff = -diff;
            summary[i - startLine, 2] = Misc.PlusNegativeSign(Misc.DoubletoString(diff, 2)) + "（mm）";
            summary[i - startLine, 4] = "允许光段差";
            summary[i - startLine, 6] = "±" + Misc.DoubletoString(tripside.PermissibleValue, 2) + "（mm）";

            excelDataTableToSheet(ws, "A" + startLine, summary);
            lastcontent = "小结部分，耗时:" + misc.StopWatchStop().ToString() + "毫秒";
            UIMisc.ConsoleWriteLine(lastcontent);
        }

        /// <summary>
        /// Writes one side's 20-row table from startLineNo. It fills a 20-by-8 string array row by
        /// row, merging cells as it goes, and writes the array in one call at the end. A blank side
        /// returns right after setting row 1's height, which leaves its table area empty. The
        /// array's column indexes are 0-based, so index 5 lands in column F.
        /// </summary>
        private void FillBookTab(Worksheet ws, int startLineNo, clsSide side, int no, bool isSingleSide)
        {
            UIMisc misc = new UIMisc();
            string lastcontent = "";
            misc.StopWatchStart();
            string[,] result;
            int i;
            string crow = "H";
            result = new string[20, 8];
            i = 1;
            ws.Rows[i, Type.Missing].RowHeight = 3.75;

            if (side.SideName == clsSide.INVALID_FILE_NAME) return;

            misc.StopWatchStart();
            // Borders cover the rows from the station heading row (start+3) to the last row
            // (start+19); the three header lines above stay unframed.
            Microsoft.Office.Interop.Excel.Range window = ws.get_Range("A" + (startLineNo + 3).ToString(), crow + (startLineNo + 19).ToString());
            window.Borders.LineStyle = XlLineStyle.xlContinuous;
            window.BorderAround(XlLineStyle.xlContinuous, XlBorderWeight.xlThin,
                                XlColorIndex.xlColorIndexAutomatic, System.Drawing.Color.Black.ToArgb());
            lastcontent = "第2个部分，耗时:" + misc.StopWatchStop().ToString() + "毫秒";
            UIMisc.ConsoleWriteLine(lastcontent);

            misc.StopWatchStart();

            i = startLineNo; //预填充1
            Microsoft.Office.Interop.Excel.Range rng = ws.get_Range("B" + i, "D" + i);
            rng.Merge(0);
            rng.HorizontalAlignment = XlHAlign.xlHAlignLeft;

            rng = ws.get_Range("F" + i, "H" + i);
            rng.Merge(0);
            rng.HorizontalAlignment = XlHAlign.xlHAlignLeft;

            result[i - startLineNo, 0 + 0] = "场地名称:";
            result[i - startLineNo, 0 + 1] = (GroundChineseName != null && GroundChineseName != "") ? GroundChineseName : GroundAbbreviation;
            result[i - startLineNo, 0 + 4] = "观测边名:";
            result[i - startLineNo, 0 + 5] = side.SideName;

            i++; //预填充2
            rng = ws.get_Range("B" + i, "D" + i);
            rng.Merge(0);
            rng.HorizontalAlignment = XlHAlign.xlHAlignLeft;

            rng = ws.get_Range("F" + i, "H" + i);
            rng.Merge(0);
            rng.HorizontalAlignment = XlHAlign.xlHAlignLeft;

            result[i - startLineNo, 0 + 0] = "仪器型号:";
            // Unlike the sheet headers, each side shows its own instrument name and number when
            // the INI gives none.
            if (TripSides.Count() >= 1 && InstrTypeinIniFile == "")
                result[i - startLineNo, 0 + 1] = side.InstrumentName + " №" + side.InstrumnetNo;
            else result[i - startLineNo, 0 + 1] = InstrTypeinIniFile;
            result[i - startLineNo, 0 + 4] = "棱镜型号:";
            result[i - startLineNo, 0 + 5] = "单反棱镜 №" + side.MirrorNo;

            i++; //预填充3
            rng = ws.get_Range("B" + i, "D" + i);
            rng.Merge(0);
            rng.HorizontalAlignment = XlHAlign.xlHAlignLeft;

            rng = ws.get_Range("F" + i, "H" + i);
            rng.Merge(0);
            rng.HorizontalAlignment = XlHAlign.xlHAlignLeft;

            result[i - startLineNo, 0 + 0] = "场地经度:";
            // Coordinates are stored as degrees and minutes separated at the first '.', so
            // "102.35" becomes 102°35′. A value without a '.' makes IndexOf return -1, and
            // Substring then throws.
            int IndexOfdot = side.GroundLongitude.IndexOf(".");
            result[i - startLineNo, 0 + 1] = side.GroundLongitude.Substring(0, IndexOfdot) + "°" + side.GroundLongitude.Substring(IndexOfdot + 1) + "′";

            result[i - startLineNo, 0 + 4] = "场地纬度:";
            IndexOfdot = side.GroundLatitude.IndexOf(".");
            result[i - startLineNo, 0 + 5] = side.GroundLatitude.Substring(0, IndexOfdot) + "°" + side.GroundLatitude.Substring(IndexOfdot + 1) + "′";

            i++; //观测光段、日期、时间
            rng = ws.get_Range("D" + i, "E" + i);
            rng.Merge(0);

            rng = ws.get_Range("G" + i, "H" + i);
            rng.Merge(0);

            result[i - startLineNo, 0 + 0] = "观测光段";
            result[i - startLineNo, 0 + 1] = side.ObserveLightSegment;
            result[i - startLineNo, 0 + 2] = "观测日期";
            result[i - startLineNo, 0 + 3] = side.ObserveDateString;
            result[i - startLineNo, 0 + 5] = "观测时间";
            result[i - startLineNo, 0 + 6] = side.ObserveTimeSpan;

            i++; //天气、风向风力、能见度、日出日没
            ws.Rows[i, Type.Missing].RowHeight = 30;

            result[i - startLineNo, 0 + 0] = "天气";
            result[i - startLineNo, 0 + 1] = side.WeatherString;
            result[i - startLineNo, 0 + 2] = "风向风力";
            result[i - startLineNo, 0 + 3] = side.WindDirection + side.WindScaleCode + "级";
            result[i - startLineNo, 0 + 4] = "成像\n能见度";
            result[i - startLineNo, 0 + 5] = side.Visibility;
            result[i - startLineNo, 0 + 6] = "日出时刻\n日没时刻";
            IndexOfdot = side.GroundLongitude.IndexOf(".");
            // The sunrise and sunset times use the same degree-minute strings, converted by
            // LonLatConverter.dfm2d, together with the side's observation date.
            double pLongitude = LonLatConverter.dfm2d(side.GroundLongitude.Substring(0, IndexOfdot) + "°" + side.GroundLongitude.Substring(IndexOfdot + 1) + "′");
            IndexOfdot = side.GroundLatitude.IndexOf(".");
            double pLatitude = LonLatConverter.dfm2d(side.GroundLatitude.Substring(0, IndexOfdot) + "°" + side.GroundLatitude.Substring(IndexOfdot + 1) + "′");
            SunRiseSetTimeResult Result = SunRiseSetTimes.GetSunRiseSetTime(side.ObserveDate, pLongitude, pLatitude);
            // ToShortTimeString follows the current culture's short time pattern.
            result[i - startLineNo, 0 + 7] = Result.SunriseTime.ToShortTimeString() + "\n" + Result.SunsetTime.ToShortTimeString();

            i++; //测站、镜站标题
            rng = ws.get_Range("A" + i, "D" + i);
            rng.Merge(0);

            rng = ws.get_Range("E" + i, "H" + i);
            rng.Merge(0);

            result[i - startLineNo, 0 + 0] = "测         站";
            result[i - startLineNo, 0 + 4] = " 镜           站";

            i++; //气压表型号
            rng = ws.get_Range("B" + i, "D" + i);
            rng.Merge(0);

            rng = ws.get_Range("F" + i, "H" + i);
            rng.Merge(0);

            result[i - startLineNo, 0 + 0] = "气压表型号";
            result[i - startLineNo, 0 + 1] = "高原空盒气压表  №" + side.InstruBarometerNo;
            result[i - startLineNo, 0 + 4] = "气压表型号";
            result[i - startLineNo, 0 + 5] = "高原空盒气压表  №" + side.MirrorBarometerNo;

            i++;//温度表型号
            rng = ws.get_Range("B" + i, "D" + i);
            rng.Merge(0);

            rng = ws.get_Range("F" + i, "H" + i);
            rng.Merge(0);

            result[i - startLineNo, 0 + 0] = "温度表型号";
            result[i - startLineNo, 0 + 1] = "通风干湿温度表  №" + side.InstruThermometerNo;
            result[i - startLineNo, 0 + 4] = "温度表型号";
            result[i - startLineNo, 0 + 5] = "通风干湿温度表  №" + side.MirrorThermometerNo;

            i++;//测站、镜站高程
            rng = ws.get_Range("B" + i, "C" + i); rng.Merge(0);
            rng = ws.get_Range("F" + i, "G" + i); rng.Merge(0);
            result[i - startLineNo, 0 + 0] = "测站高程";
            result[i - startLineNo, 0 + 1] = Misc.DoubletoString(side.InstruStationHeight, 5);
            result[i - startLineNo, 0 + 3] = "（m）";
            result[i - startLineNo, 0 + 4] = "镜站高程";
            result[i - startLineNo, 0 + 5] = Misc.DoubletoString(side.MirroStationHeight, 5);
            result[i - startLineNo, 0 + 7] = "（m）";

            i++; //仪器、棱镜高度
            rng = ws.get_Range("B" + i, "C" + i); rng.Merge(0);
            rng = ws.get_Range("F" + i, "G" + i); rng.Merge(0);
            result[i - startLineNo, 0 + 0] = "仪器高度";
            result[i - startLineNo, 0 + 1] = side.InstruHeight;
            result[i - startLineNo, 0 + 3] = "（m）";
            result[i - startLineNo, 0 + 4] = "棱镜高度";
            result[i - startLineNo, 0 + 5] = side.MirroHeight;
            result[i - startLineNo, 0 + 7] = "（m）";
            lastcontent = "第3个部分，耗时:" + misc.StopWatchStop().ToString() + "毫秒";
            UIMisc.ConsoleWriteLine(lastcontent);
            misc.StopWatchStart();

            i++; //预置乘常数、棱镜常数
            rng = ws.get_Range("B" + i, "C" + i); rng.Merge(0);
            rng = ws.get_Range("F" + i, "G" + i); rng.Merge(0);
            result[i - startLineNo, 0 + 0] = "预置乘常数";
            // The preset multiplication constant and the prism constant are always written as
            // "0.00", whatever the INI constants hold.
            result[i - startLineNo, 0 + 1] = "0.00";
            result[i - startLineNo, 0 + 3] = "（mm/km）";
            result[i - startLineNo, 0 + 4] = "棱镜常数";
            result[i - startLineNo, 0 + 5] = "0.00";
            result[i - startLineNo, 0 + 7] = "（mm）";

            i++; //干温
            rng = ws.get_Range("B" + i, "C" + i); rng.Merge(0);
            rng = ws.get_Range("F" + i, "G" + i); rng.Merge(0);
            result[i - startLineNo, 0 + 0] = "测站干温";
            // DryTempValue needs four readings: 0 and 1 for the instrument station, 2 and 3 for
            // the mirror station. Fewer than four throws, and the wet and pressure rows below
            // index the same way.
            result[i - startLineNo, 0 + 1] = Misc.PlusNegativeSign(Misc.DoubletoString(side.DryTempValue[0], 1)) + " " +
                Misc.PlusNegativeSign(Misc.DoubletoString(side.DryTempValue[1], 1));

            result[i - startLineNo, 0 + 3] = "（℃）";
            result[i - startLineNo, 0 + 4] = "镜站干温";
            result[i - startLineNo, 0 + 5] = Misc.PlusNegativeSign(Misc.DoubletoString(side.DryTempValue[2], 1)) + " " +
                Misc.PlusNegativeSign(Misc.DoubletoString(side.DryTempValue[3], 1));

            result[i - startLineNo, 0 + 7] = "（℃）";

            i++; //湿温
            rng = ws.get_Range("B" + i, "C" + i); rng.Merge(0);
            rng = ws.get_Range("F" + i, "G" + i); rng.Merge(0);
            result[i - startLineNo, 0 + 0] = "测站湿温";
            result[i - startLineNo, 0 + 1] = Misc.PlusNegativeSign(Misc.DoubletoString(side.WetTempValue[0], 1)) + " " +
                Misc.PlusNegativeSign(Misc.DoubletoString(side.WetTempValue[1], 1));

            result[i - startLineNo, 0 + 3] = "（℃）";
            result[i - startLineNo, 0 + 4] = "镜站湿温";
            result[i - startLineNo, 0 + 5] = Misc.PlusNegativeSign(Misc.DoubletoString(side.WetTempValue[2], 1)) + " " +
                Misc.PlusNegativeSign(Misc.DoubletoString(side.WetTempValue[3], 1));
            result[i - startLineNo, 0 + 7] = "（℃）";

            i++; //气压
            rng = ws.get_Range("B" + i, "C" + i); rng.Merge(0);
            rng = ws.get_Range("F" + i, "G" + i); rng.Merge(0);
            result[i - startLineNo, 0 + 0] = "测站气压";
            result[i - startLineNo, 0 + 1] = Misc.DoubletoString(side.BarometricValue[0], 1) + " " +
                Misc.DoubletoString(side.BarometricValue[1], 1);

            result[i - startLineNo, 0 + 3] = "（hPa）";
            result[i - startLineNo, 0 + 4] = "镜站气压";
            result[i - startLineNo, 0 + 5] = Misc.DoubletoString(side.BarometricValue[2], 1) + " " +
                Misc.DoubletoString(side.BarometricValue[3], 1);
            result[i - startLineNo, 0 + 7] = "（hPa）";

            i++; //工作频率
            rng = ws.get_Range("B" + i, "C" + i); rng.Merge(0);
            rng = ws.get_Range("F" + i, "G" + i); rng.Merge(0);
            result[i - startLineNo, 0 + 0] = "工作频率";
            result[i - startLineNo, 0 + 1] = Misc.DoubletoString(side.InstruFrequency, 2);
            result[i - startLineNo, 0 + 3] = "（kHz）";
            result[i - startLineNo, 0 + 4] = "工作频率";
            result[i - startLineNo, 0 + 5] = Misc.DoubletoString(side.MirroFrequency, 2);
            result[i - startLineNo, 0 + 7] = "（kHz）";

            i++; //粗测边长、测量模式
            rng = ws.get_Range("B" + i, "C" + i); rng.Merge(0);
            rng = ws.get_Range("F" + i, "G" + i); rng.Merge(0);
            result[i - startLineNo, 0 + 0] = "粗测边长";
            result[i - startLineNo, 0 + 1] = Misc.DoubletoString(side.LooseMeasureSideLength, 2);
            result[i - startLineNo, 0 + 3] = "（m）";
            result[i - startLineNo, 0 + 4] = "测量模式";
            result[i - startLineNo, 0 + 5] = side.ObserveMode;
            result[i - startLineNo, 0 + 7] = "";

            i++; //观测读数
            rng = ws.get_Range("B" + i, "H" + i); rng.Merge(0);
            result[i - startLineNo, 0 + 0] = "观测读数";
            string readings = string.Empty;
            foreach (double t in side.Readings)
            {
                // Convert.ToInt32 rounds each reading to the nearest integer, with halves going to
                // even (2.5 gives 2), before Misc.InttoString formats it with the argument 3.
                readings = readings + Misc.InttoString(Convert.ToInt32(t), 3) + " ";
            }
            result[i - startLineNo, 0 + 1] = readings;

            i++; //斜距、平距
            rng = ws.get_Range("B" + i, "C" + i); rng.Merge(0);
            rng = ws.get_Range("F" + i, "G" + i); rng.Merge(0);
            result[i - startLineNo, 0 + 0] = "标志间斜距";
            result[i - startLineNo, 0 + 1] = Misc.DoubletoString(side.SlantDistance, 5);
            result[i - startLineNo, 0 + 3] = "（m）";
            result[i - startLineNo, 0 + 4] = "标志间平距";
            result[i - startLineNo, 0 + 5] = Misc.DoubletoString(side.HorizontalDistance, 5);
            result[i - startLineNo, 0 + 7] = "（m）";

            i++; //成果序号、观测者、记录者
            rng = ws.get_Range("C" + i, "D" + i); rng.Merge(0);
            rng = ws.get_Range("F" + i, "G" + i); rng.Merge(0);
            result[i - startLineNo, 0 + 0] = "成果序号";
            // The result number is FieldBookResultNum plus the side's ResultNo, which must parse
            // as an integer. A base of 120 and a constructor rank of 3 give 123.
            result[i - startLineNo, 0 + 1] = "'" + (FieldBookResultNum + int.Parse(side.ResultNo)).ToString();
            result[i - startLineNo, 0 + 2] = "观测者";
            result[i - startLineNo, 0 + 4] = side.ObserverName;
            result[i - startLineNo, 0 + 5] = "记录者";
            result[i - startLineNo, 0 + 7] = side.RecorderName;

            i++; //备注
            rng = ws.get_Range("B" + i, "H" + i); rng.Merge(0);
            rng.HorizontalAlignment = XlHAlign.xlHAlignLeft;
            result[i - startLineNo, 0 + 0] = "备注";
            // A single-side page marks its side void because the segment difference is over the
            // limit. Otherwise only a side whose IsValid is false is marked void, and a valid side
            // leaves the remark empty.
            if (isSingleSide)
            {
                result[i - startLineNo, 0 + 1] = "光段差超限，作废。";
            }
            else
            {
                if (!side.IsValid)
                {
                    result[i - startLineNo, 0 + 1] = "本成果作废。";
                }
            }

            // The 20 rows fill startLineNo to startLineNo+19: rows 2 to 21 for the upper table and
            // 23 to 42 for the lower one, leaving row 43 free before the summary at 44.
            excelDataTableToSheet(ws, "A" + startLineNo, result);
            lastcontent = "第4个部分，耗时:" + misc.StopWatchStop().ToString() + "毫秒";
            UIMisc.ConsoleWriteLine(lastcontent);
        }

        /// <summary>
        /// 导出供入库的数据文件
        /// </summary>
        /// <returns></returns>
        public bool BookExport()
        {
            // Writes a caption line and then one tab-separated line per non-blank side to a text
            // file in the result directory. Before writing, each side gets a rework number and
            // reason, the averaged constants and a result number. It reads AllSide, which only the
            // constructor with a validity array builds.
            StreamWriter dmpout = null;
            try
            {
                // 空白边没有观测时间，不参加导出
                this.AllSide = this.AllSide.Where(side => side.SideName != clsSide.INVALID_FILE_NAME).ToArray();
                this.CountofSides = this.AllSide.Length;
                //将所有观测边按照日期时间的先后顺序排序
                string content = "";
                string[] pairNames;
                string[] entries = new string[this.CountofSides];
                int[] reworkCounts = new int[this.CountofSides];
                int i;

                for (i = 0; i < CountofSides; i++)
                {
                    // The start time is taken the same way as in the constructor, so an empty
                    // ObserveTimeSpan throws here too.
                    string[] a = this.AllSide[i].ObserveTimeSpan.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                    string time = this.AllSide[i].ObserveDateString + " " + a[0];
                    // Each entry holds the date and start time, the station pair, and the file
                    // name, separated by tabs. The station pair joins the instrument and mirror
                    // station names, so stations A and B give "AB".
                    entries[i] = (time + "\t" + this.AllSide[i].InstrStationName + this.AllSide[i].MirroStationName + "\t" + this.AllSide[i].FileName);
                    reworkCounts[i] = 0;
                }

                // Rework counting: after sorting by start time, each entry is reduced to its
                // station-pair name, and reworkCounts[i] counts how many earlier entries share
                // that pair. The first observation of a pair gets 0 and the third gets 2.
                // reworkCounts is indexed by sorted position, not by AllSide order.
                pairNames = entries.OrderBy((a) => Convert.ToDateTime(a.Substring(0, 16))).ToArray();
                for (i = 0; i < CountofSides; i++)
                {
                    string[] parts = pairNames[i].Split('\t');
                    pairNames[i] = parts[1];
                    for (int k = 0; k < i; k++)
                    {
                        if (pairNames[i] == pairNames[k]) reworkCounts[i]++;
                    }
                }
                pairNames = null;

                // entries is sorted again with the same key, so its positions line up with
                // reworkCounts. It is then reduced to file names so FindReworkNo can map a file
                // name to its sorted position. The two sorts must use the same key, or the counts
                // end up on the wrong files.
                entries = entries.OrderBy((a) => Convert.ToDateTime(a.Substring(0, 16))).ToArray();
                for (i = 0; i < CountofSides; i++)
                {
                    string[] parts = entries[i].Split('\t');
                    entries[i] = parts[2];
                }

                // These averages use the same Misc.jw rounding as the instrument record in the
                // book.
                string AddConstM = Misc.jw((AddConstofFrontMeasure + AddConstofBackMeasure) / 2, 2).ToString();
                string MultConstM = Misc.jw((MultiConstofFrontMeasure + MultiConstofBackMeasure) / 2, 2).ToString();
                for (int j = 0; j < CountofSides; j++)
                {
                    AllSide[j].ReworkNo = FindReworkNo(entries, AllSide[j].FileName, reworkCounts).ToString();
                    // A rework number of 2 for stations A and B gives the reason AB边第2次重测.
                    if (AllSide[j].ReworkNo == "0") AllSide[j].ReworkResion = "无";
                    else AllSide[j].ReworkResion = AllSide[j].InstrStationName + AllSide[j].MirroStationName + "边第" + AllSide[j].ReworkNo + "次重测";

                    AllSide[j].AddConst = AddConstM;
                    AllSide[j].MultConst = MultConstM;
                    // Result numbers here count up from FieldBookResultNum in AllSide's file
                    // order, not in the time ranking used by the book. They are set on AllSide's
                    // own clsSide objects, so the book pages are unaffected.
                    AllSide[j].ResultNo = (FieldBookResultNum + j).ToString();
                    // The caption line comes from the first side's ExportCaption, so with no sides
                    // the file is written empty.
                    if (j == 0)
                    {
                        content += "观测单位\t子任务序号\t测距场地名称\t";
                        content += AllSide[j].ExportCaption("\t") + "\r\n";
                    }
                    // A null UnitName or SubTaskSeqNo is concatenated as empty text.
                    content += (UnitName) + "\t" +
                        (SubTaskSeqNo) + "\t" +
                        (GroundChineseName) + "\t" +
                        AllSide[j].ExportContent("\t") + "\r\n";
                }
                // 写入数据库的中间文件txt
                string DataBase = year + "观测手簿_数据库中间文件(" + ((GroundChineseName != null && GroundChineseName != "") ? GroundChineseName : GroundAbbreviation) + CountofSides + ").txt";
                DataBase = Path.Combine(this.resultdir, DataBase);
                // A StreamWriter opened on a path creates or overwrites the file and writes UTF-8.
                dmpout = new StreamWriter(DataBase);
                dmpout.Write(content);
                dmpout.Close();
                content = null;
                // XLSFileName receives the text file's path even though the file isn't a workbook.
                this.XLSFileName = DataBase;
                return true;
            }
            catch (Exception er)
            {
                XLSFileName = "";
                throw new Exception(er.ToString());
            }
        }

        /// <summary>
        /// Returns the count stored at the position where key first appears in Content, or -1 when
        /// key isn't there. Content and ReworkNo must be in the same order for the count to belong
        /// to the right file.
        /// </summary>
        private int FindReworkNo(string[] Content, string key, int[] ReworkNo)
        {
            int i;
            for (i = 0; i < Content.Length; i++)
            {
                if (Content[i] == key) break;
            }
            if (i >= Content.Length) return -1;
            else return ReworkNo[i];
        }
    }
}
