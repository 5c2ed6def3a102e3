/*
 * Parses a comma-separated text file of survey-point observations and writes two CSV tables beside
 * it. clsFDI holds run settings passed to its constructor. Read fills a private clsPoint array,
 * each point holding clsObsValue rows, and Export turns that array into one row per point in a
 * _D04 file and one row per observation in a _D05 file, so Read must succeed before Export. In the
 * input, each point is a header line (point ID, year, month, optional memo), a line with its
 * observation count n, then n groups of three lines. Read counts points in one pass and parses
 * them in a second.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace InfraredDistanceToolkit
{
    /// <summary>
    /// One observation of a point, kept as the strings written to the _D05 file; Read fills every
    /// field.
    /// </summary>
    public class clsObsValue
    {
        /// <summary>
        /// 观测序号
        /// </summary>
        public string OBSERVE_NO;
        /// <summary>
        /// DI点观测开始时间
        /// </summary>
        public string DI_START_TIME;
        /// <summary>
        /// DI点观测结束时间
        /// </summary>
        public string DI_END_TIME;
        /// <summary>
        /// DI点磁偏角
        /// </summary>
        public string DI_DECLINATION;
        /// <summary>
        /// F点观测开始时间
        /// </summary>
        public string F_START_TIME;
        /// <summary>
        /// F点观测结束时间
        /// </summary>
        public string F_END_TIME;
        /// <summary>
        /// DI点磁倾角
        /// </summary>
        public string DI_INCLINATION;
        /// <summary>
        /// F点总场强度
        /// </summary>
        public string F_MGTI;
        /// <summary>
        /// 观测日期
        /// </summary>
        public string OBSERVE_YMD;
    }

    /// <summary>
    /// One survey point as parsed by Read; Values has exactly Num entries, in file order.
    /// </summary>
    public class clsPoint
    {
        /// <summary>
        /// 三分量地磁手簿编码
        /// </summary>
        public string DC_FDI_BOOKS_CODE;
        /// <summary>
        /// 测点编码
        /// </summary>
        public string pointID;
        /// <summary>
        /// 观测日期
        /// </summary>
        public string OBSERVE_YM;
        /// <summary>
        /// 子任务编码
        /// </summary>
        public string SUB_TASK_CODE;
        /// <summary>
        /// 测点仪器ID（D，I）
        /// </summary>
        public string DI_INSTRID;
        /// <summary>
        /// 测点仪器ID（F）
        /// </summary>
        public string F_INSTRID;
        /// <summary>
        /// 探头高度（D，I）
        /// </summary>
        public string SONDE_H;
        public clsObsValue[] Values;
        /// <summary>
        /// Fourth header field when present, otherwise empty; Export does not write it.
        /// </summary>
        public string memo1;
        public int Num=0;
    }

    public class clsFDI
    {
        public string DC_FDI_BOOKS_CODE_Prefix;//三分量地磁手簿编码前缀
        /// <summary>
        /// Must hold an integer by the time Read runs, because each point's book code is computed
        /// from it; the empty default makes int.Parse throw.
        /// </summary>
        public string DC_FDI_BOOKS_CODE_Start="";//三分量地磁手簿编码起始
        public string SUB_TASK_CODE;//子任务编码
        public string DI_INSTRID;//测点仪器ID（D，I）
        public string F_INSTRID;//测点仪器ID（F）
        public string SONDE_H;//探头高度（D，I）
        public string memo1;

        /// <summary>
        /// Filled by Read; Num is the point count from its first pass, and Export loops up to Num.
        /// </summary>
        private clsPoint[] Points;
        private int Num=0;

        public string BaseDir;

        /// <summary>
        /// Set by Read to the input file's directory with a trailing backslash; Export writes its
        /// CSV files there.
        /// </summary>
        private string FilePath;
        private string FileName;

        public clsFDI() { }
        /// <summary>
        /// Returns the hour text unchanged, so times are written as they appear in the file.
        /// </summary>
        private string getBeiJingTimeHour(string h){
            return h;
        }

        public clsFDI(string bookCodePrefix,
        string bookCodeStart,//三分量地磁手簿编码起始
        string subTaskCode,//子任务编码
        string di_instrid,//测点仪器ID（D，I）
        string f_instrid,//测点仪器ID（F）
        string sonde_h//探头高度（D，I）
        )
        {
            DC_FDI_BOOKS_CODE_Prefix = bookCodePrefix;
            DC_FDI_BOOKS_CODE_Start = bookCodeStart;
            SUB_TASK_CODE = subTaskCode;
            DI_INSTRID = di_instrid;
            F_INSTRID = f_instrid;
            SONDE_H = sonde_h;
        }

        /// <summary>
        /// 读取原始文件
        /// 如果成功返回true
        /// 如果失败抛出异常，并提示错误内容
        /// </summary>
        /// <param name="PathFileName"></param>
        /// <returns></returns>
        public bool Read(string PathFileName)
        {
            bool res=false;
            StreamReader sr = null;

            try
            {
                string[] sa = null;
                int m = 0;
                FilePath = Path.GetDirectoryName(PathFileName) + "\\";
                FileName = Path.GetFileName(PathFileName);

                //打开文件
                sr = new StreamReader(FilePath + FileName);
                //读取
                string text = sr.ReadToEnd();
                sr.Close();

                //文本分行
                text = text.Replace("\r\n", "\n");
                // CRLF is folded to LF first, so the split works with either line ending.
                string[] lines = text.Split(new char[] { '\n' });
                if (lines.Length < 2)
                {
                    throw new Exception("文件内容不完整。");
                }
                //分析文本行数，确认点位数量，并定位每个点位数据的起始位置
                m = 0;
                // The second line is the first point's observation count; each point spans 2 + 3n
                // lines.
                int numForPoint=int.Parse(lines[1]);//第一个点位的数据行数
                Num = 0;
                while (true)
                {
                    // For one point with n=2 and a trailing newline, lines has 9 entries: m
                    // becomes 8, and m + 1 == 9 ends the count at Num = 1. Otherwise the next
                    // block's count line is read and the point is counted.
                    m = m+2+numForPoint*3;
                    //最后一行有换行符时其后多一个空行，没有时m正好等于行数
                    if (m + 1 == lines.Length || m == lines.Length)
                    {
                        Num++;
                        break;
                    }
                    // A final block that would run past the end of the text is not counted.
                    if (m + 1 > lines.Length) break;
                    numForPoint = int.Parse(lines[m + 1]);//第n个点位的数据行数
                    Num++;
                }
                if (Num < 1)
                {
                    throw new Exception("文件内容不完整,点位数量太少。");
                }
                Points = new clsPoint[Num];

                //分析每个点位的数据
                m = 0;
                numForPoint = 0;
                // The second pass walks the same block layout; numForPoint now serves as the index
                // into Points.
                while (m + 1 < lines.Length)
                {
                    int i = m;
                    clsPoint p = new clsPoint();

                    p.Num =int.Parse(lines[m+1]);
                    m = m + 2 + p.Num * 3;

                    // The book code is the start number plus the point index, zero-padded to 10
                    // digits: start "5" and index 2 give "0000000007".
                    p.DC_FDI_BOOKS_CODE = (int.Parse(DC_FDI_BOOKS_CODE_Start) + numForPoint).ToString().PadLeft(10, '0');
                    //2	K202	2015,8,13	1
                    sa = lines[i].Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
                    p.pointID=sa[0];
                    // Year and month from the header give e.g. "2015/8/", and each observation's
                    // day is appended to it.
                    p.OBSERVE_YM=sa[1] + "/" + sa[2] + "/";
                    if (sa.Length == 4) p.memo1 = sa[3];
                    else p.memo1 = "";

                    i += 2;

                    p.Values = new clsObsValue[p.Num];

                    //1	2015/8/13	04:54 	05:14 	21	28	45	76	37	265880
                    for (int j = 0; j < p.Num; j++)
                    {
                        p.Values[j] = new clsObsValue();

                        // First line of a group: observation number and day.
                        sa = lines[i].Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
                        p.Values[j].OBSERVE_NO = sa[0];
                        p.Values[j].OBSERVE_YMD = p.OBSERVE_YM + sa[1];
                        // Second line: start hour and minute, end hour and minute, then
                        // declination degrees and minutes.
                        sa = lines[i + 1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        p.Values[j].DI_START_TIME = getBeiJingTimeHour(sa[0])+":"+sa[1];
                        p.Values[j].DI_END_TIME = getBeiJingTimeHour(sa[2]) + ":" + sa[3];
                        // A trailing point on the declination minutes, as in "28.", is removed
                        // before parsing.
                        if (sa[5].Substring(sa[5].Length - 1).Equals("."))
                        {
                            sa[5] = sa[5].Substring(0, sa[5].Length - 1);
                        }
                        // Degrees plus minutes/60, with the sign taken from the degrees: -3 and 30
                        // give -3.5.
                        double dg = Math.Abs(double.Parse(sa[4])) + double.Parse(sa[5]) / 60.0;
                        if (double.Parse(sa[4]) < 0) dg *= -1;
                        p.Values[j].DI_DECLINATION = dg.ToString();
                        // Third line: F start and end times, inclination degrees and minutes, and
                        // total field intensity in the seventh field.
                        sa = lines[i + 2].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        p.Values[j].F_START_TIME = getBeiJingTimeHour(sa[0]) + ":" + sa[1];
                        p.Values[j].F_END_TIME = getBeiJingTimeHour(sa[2]) + ":" + sa[3];
                        dg=Math.Abs(double.Parse(sa[4])) + double.Parse(sa[5]) / 60.0;
                        if (double.Parse(sa[4]) < 0) dg *= -1;
                        p.Values[j].DI_INCLINATION = dg.ToString();
                        p.Values[j].F_MGTI = sa[6];

                        i = i + 3;
                    }
                    Points[numForPoint] = p;
                    numForPoint++;
                }
                sa = null;
                res = true;
            }
            catch (Exception error)
            {
                // Errors are rethrown with the original exception's full text, stack trace
                // included, as the message; Read therefore never returns false.
                throw new Exception(error.ToString());
            }
            finally
            {
                // Closes the reader if the exception happened before the close that follows
                // ReadToEnd.
                if (sr!=null) sr.Close();
            }
            return res;
        }

        /// <summary>
        /// 导出到两个文件
        /// </summary>
        /// <returns></returns>
        public bool Export()
        {
            StreamWriter sw = null;
            try
            {
                string outTxt1 = "";
                string outTxt2 = "";

                // Each table begins with two header rows: Chinese column titles, then the field
                // names.
                outTxt1 += "三分量地磁手簿编码,观测序号,DI点观测开始时间,DI点观测结束时间,DI点磁偏角,F点观测开始时间,F点观测结束时间,DI点磁倾角,F点总场强度\r\n";
                outTxt1 += "DC_FDI_BOOKS_CODE,OBSERVE_NO,DI_START_TIME,DI_END_TIME,DI_DECLINATION,F_START_TIME,F_END_TIME,DI_INCLINATION,F_MGTI\r\n";

                outTxt2 += "三分量地磁手簿编码,子任务编码,测点编码,观测日期,测点仪器ID（D，I）,测点仪器ID（F）,探头高度（D，I）\r\n";
                outTxt2 += "DC_FDI_BOOKS_CODE,SUB_TASK_CODE,pointID,OBSERVE_YMD,DI_INSTRID,F_INSTRID,SONDE_H\r\n";

                for (int i = 0; i < Num; i++)
                {
                    // Point row; its date comes from the point's first observation, so each point
                    // needs at least one.
                    outTxt2 += DC_FDI_BOOKS_CODE_Prefix + Points[i].DC_FDI_BOOKS_CODE +  ",";
                    outTxt2 += SUB_TASK_CODE +  ",";
                    outTxt2 += Points[i].pointID + ",";
                    outTxt2 += Points[i].Values[0].OBSERVE_YMD + ",";
                    outTxt2 += DI_INSTRID + ",";
                    outTxt2 += F_INSTRID + ",";
                    outTxt2 += SONDE_H;
                    outTxt2 += "\r\n";
                    for(int j=0;j<Points[i].Values.Length;j++)
                    {
                        // Each observation row repeats the point's prefixed book code, which links
                        // it to the point table.
                        outTxt1 += DC_FDI_BOOKS_CODE_Prefix + Points[i].DC_FDI_BOOKS_CODE + ",";
                        outTxt1 += Points[i].Values[j].OBSERVE_NO + ",";
                        outTxt1 += Points[i].Values[j].DI_START_TIME + ",";
                        outTxt1 += Points[i].Values[j].DI_END_TIME + ",";
                        outTxt1 += Points[i].Values[j].DI_DECLINATION + ",";
                        outTxt1 += Points[i].Values[j].F_START_TIME + ",";
                        outTxt1 += Points[i].Values[j].F_END_TIME + ",";
                        outTxt1 += Points[i].Values[j].DI_INCLINATION + ",";
                        outTxt1 += Points[i].Values[j].F_MGTI;
                        outTxt1 += "\r\n";
                    }
                }

                // File names come from the first point's year and month: "2015/8/" gives
                // "2015_8__D04.csv" and "2015_8__D05.csv" in the input file's directory, and
                // existing files are overwritten.
                string dat = Points[0].OBSERVE_YM.Replace('/', '_');
                string pathFileName = dat + "_D04.csv";
                pathFileName = Path.Combine(FilePath, pathFileName);
                FileStream outputFileStream1 = File.Open(pathFileName, FileMode.Create, FileAccess.Write);
                // The point table goes to the _D04 file and the observation table to _D05.
                sw = new StreamWriter(outputFileStream1,Encoding.Default);
                sw.Write(outTxt2);
                sw.Close();

                pathFileName = dat + "_D05.csv";
                pathFileName = Path.Combine(FilePath, pathFileName);
                FileStream outputFileStream2 = File.Open(pathFileName, FileMode.Create, FileAccess.Write);
                sw = new StreamWriter(outputFileStream2,Encoding.Default);
                sw.Write(outTxt1);
                sw.Close();

                outTxt2 = null;

                return true;
            }
            catch (Exception error)
            {
                // Failures surface as exceptions, so the method only ever returns true.
                throw new Exception(error.ToString());
            }
        }
    }
}
