/*
 * Loads calibration data for barometers, thermometers and instruments from an XML verification
 * file or a comma-separated .COR text file, and uses it to correct pressure and dry and wet
 * temperature readings. The string constructor picks the format by file extension. The XML path
 * builds one record per device, with its correction table sorted by Orderby. The .COR path fills
 * parallel arrays indexed by device position, plus fixed-step tables. The count constructor
 * allocates empty .COR arrays for the caller to fill, and Save writes .COR-shaped data back in the
 * layout the reader expects; the isXML flag set at construction decides which data the three
 * Get...AfterCorrect methods read, and they return double.MinValue for an unknown device number or
 * a reading outside the table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;
using System.Xml;

namespace InfraredDistanceToolkit
{
    /// <summary>
    /// Each constructor fills only one of two field sets, either the XML records in
    /// BarometerVerifications and ThermometerVerifications or the .COR arrays, and isXML records
    /// which one.
    /// </summary>
    public class clsAtmosphericCorrection
    {
        #region 私有变量
        /// <summary>
        /// Only the constructors read it, to choose the format from its extension and, for the
        /// string constructor, to open the file.
        /// </summary>
        private string FilePathName = null; //文件路径名
        /// <summary>
        /// Set only by the constructors. An extension that is neither .XML nor .COR leaves it false
        /// with the .COR arrays null, so the Get methods take the .COR branch and fail inside their
        /// catch blocks.
        /// </summary>
        private bool isXML = false;
        #endregion

        #region 公有变量
        /// <summary>
        /// Filled from the field count of the first .COR line or from the count constructor; it
        /// always equals NumofThermometer, because both constructors reject differing counts.
        /// </summary>
        public int NumofBarometer = 0; //气压表的数量
        public int NumofThermometer = 0; //温度计的数量
        /// <summary>
        /// Counted from the run of consecutive five-field .COR lines that starts at the third line.
        /// </summary>
        public int NumofInstrument = 0; //测距仪的数量
        /// <summary>
        /// Index b lines up with BarometerNumber[b]. GetBaroAfterCorrect multiplies the dry
        /// temperature it is given by this value and then adds SuppleCorrect[b].
        /// </summary>
        public double[] TemperatureCorrect = null; //气压表的温度改正数，已经去掉开尔文的温度简化符号"t"
        public double[] SuppleCorrect = null; //气压表的补充改正
        /// <summary>
        /// Indexed by instrument: .COR instrument row i supplies AddConst[i], MultiConst[i],
        /// DItoT2Wheelbase[i], FrequenyDiffence[i] and InstruNumber[i], in that field order, and
        /// Save writes them back in the same order.
        /// </summary>
        public double[] AddConst = null; //测距仪的加常数
        public double[] MultiConst = null; //测距仪的乘常数
        public double[] DItoT2Wheelbase = null; //主机中心与经纬仪横轴中心的距离
        public double[] FrequenyDiffence = null; //测距的采用与标称频率之差
        public string[] InstruNumber = null; //测距仪的编号
        /// <summary>
        /// BarometerNumber[b] and ThermometerNumber[b] come from the same .COR line, which pairs
        /// devices by position; the Get methods find a device by exact, case-sensitive string
        /// match.
        /// </summary>
        public string[] BarometerNumber = null; //气压表的编号
        public string[] ThermometerNumber = null; //温度计的编号
        /// <summary>
        /// Laid out as [barometer, step], where step s holds the correction at 600 + 10*s mbar, s =
        /// 0..39; the file stores the transpose, one line per step.
        /// </summary>
        public double[,] BarometerCorrectValue = null; //气压表读数的改正值
        /// <summary>
        /// Laid out as [thermometer, step], where step s holds the correction at -10 + 5*s degrees,
        /// s = 0..9.
        /// </summary>
        public double[,] DryTempCorrectValue = null; //干温度计对应Ｔ３值的改正值
        public double[,] WetTempCorrectValue = null; //湿温度计对应Tw值的改正值
        /// <summary>
        /// Filled only on the XML path, one entry per Barometer element in document order; null
        /// when the file has none.
        /// </summary>
        public clsBaroVeri[] BarometerVerifications = null; //气压表校验表
        public clsTherVeri[] ThermometerVerifications = null; //温度表校验表
        #endregion

        /// <summary>
        /// 函数名：Orderby
        /// 功能：特定二维的数组的排序
        /// </summary>
        /// <param name="values">二维数组</param>
        /// <param name="orderColumnsIndexs">要排序的列数组下标</param>
        /// <param name="type">0升序；1降序</param>
        /// <returns></returns>
        #region 二维数组排序
        public static double[,] Orderby(double[,] values, int[] orderColumnsIndexs, int type)
        {
            // 没有该改正表（如只有干温表或只有湿温表）时原样返回null
            if (values == null) return null;
            // An exchange sort in place: for each row i, every later row j is compared with it and
            // swapped up when it should come first, so after pass i row i holds the extreme
            // remaining row. Example, ascending on column 0 with [3, 1, 2]: i=0 swaps in 1, i=1
            // swaps 2 before 3, giving [1, 2, 3]. The caller's array itself is reordered and
            // returned.
            double[] temp;
            int i, j;
            for (i = 0; i < values.GetLength(0); i++)
            {
                for (j = i + 1; j < values.GetLength(0); j++)
                {
                    // Any type other than 1 sorts ascending.
                    if (type.Equals(1))
                    {
                        // Compares the listed columns in order; a tie on one column falls through
                        // to the next, and the first non-tie decides the pair.
                        for (int k = 0; k < orderColumnsIndexs.Length; k++)
                        {
                            // GetValue boxes the doubles, so Comparer.Default falls back to
                            // Double.CompareTo, which yields -1, 0 or 1; the check against 1
                            // relies on that. Each comparison copies both whole rows.
                            int c = System.Collections.Comparer.Default.Compare(GetRowByID(values, j).GetValue(orderColumnsIndexs[k]), GetRowByID(values, i).GetValue(orderColumnsIndexs[k]));
                            if (c.Equals(1))
                            {
                                // temp must be taken before the copy below, because the copy
                                // overwrites row i.
                                temp = GetRowByID(values, i);
                                // Array.Copy treats a two-dimensional array as one flat row-major
                                // sequence, so offset j * columns is the start of row j; this
                                // moves row j over row i, and CopyToRow then puts the saved row i
                                // into slot j.
                                Array.Copy(values, j * values.GetLength(1), values, i * values.GetLength(1), values.GetLength(1));
                                CopyToRow(values, j, temp);
                            }
                            // Only a tie on this column lets the next order column be compared.
                            if (c != 0)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Same as the descending branch, but it swaps when row j compares lower
                        // than row i.
                        for (int k = 0; k < orderColumnsIndexs.Length; k++)
                        {
                            int c = System.Collections.Comparer.Default.Compare(GetRowByID(values, j).GetValue(orderColumnsIndexs[k]), GetRowByID(values, i).GetValue(orderColumnsIndexs[k]));
                            if (c.Equals(-1))
                            {
                                temp = GetRowByID(values, i);
                                Array.Copy(values, j * values.GetLength(1), values, i * values.GetLength(1), values.GetLength(1));
                                CopyToRow(values, j, temp);
                            }
                            if (c != 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return values;
        }
        #endregion

        #region 二维数组中的GetRowByID功能
        /// <summary>
        /// Returns a new array holding a copy of one row, so the caller can change it without
        /// touching values.
        /// </summary>
        private static double[] GetRowByID(double[,] values, int rowID)
        {
            // Checks only the upper bound; a negative rowID fails at the array access instead.
            if (rowID > values.GetLength(0) - 1)
                throw new Exception("rowID超出最大的行索引号!");

            double[] row = new double[values.GetLength(1)];
            for (int i = 0; i < values.GetLength(1); i++)
            {
                row[i] = values[rowID, i];
            }
            return row;
        }
        #endregion
        #region 二维数组中的CopyToRow功能
        /// <summary>
        /// Writes row into row rowID from column 0 onward; when row is shorter than a full row, the
        /// columns after it keep their old values.
        /// </summary>
        private static void CopyToRow(double[,] values, int rowID, double[] row)
        {
            if (rowID > values.GetLength(0) - 1)
                throw new Exception("rowID超出最大的行索引号!");

            if (row.Length > values.GetLength(1))
                throw new Exception("row行数据列数超过二维数组的列数!");

            for (int i = 0; i < row.Length; i++)
                values[rowID, i] = row[i];
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 函数名：clsAtmosphericCorrection（构造函数）
        /// 功能：通过给定的气象改正数据文件检索相应数据
        /// </summary>
        /// <param name="sFileName">存放气象改正数据的文件</param>
        public clsAtmosphericCorrection(string sFileName)
        {
            FilePathName = sFileName;
            // The extension test ignores case, so .xml and .Xml also select the XML path.
            if (Path.GetExtension(FilePathName).ToUpper().Equals(".XML"))
            {
                isXML = true;
                try
                {
                    //打开XML文件
                    UserXmlReader xmlReader = new UserXmlReader(FilePathName);
                    // Each Barometer element needs the BarometerNo, Name, CertificateNo, Type and
                    // Manufacturer attributes; a missing one yields a null attribute, and reading
                    // its Value throws, which the catch at the end reports.
                    string path = "/VerificationResults/BarometerVerificationResults/Barometer";
                    XmlNode node;
                    XmlNodeList nodelist = xmlReader.GetNodeList(path);
                    if (nodelist.Count > 0)
                    {
                        BarometerVerifications = new clsBaroVeri[nodelist.Count];
                        for (int i = 0; i < nodelist.Count; i++)
                        {
                            node = nodelist[i];
                            BarometerVerifications[i] = new clsBaroVeri();
                            BarometerVerifications[i].BarometerNumber = node.Attributes["BarometerNo"].Value;
                            BarometerVerifications[i].Name = node.Attributes["Name"].Value;
                            BarometerVerifications[i].CertificateNo = node.Attributes["CertificateNo"].Value;
                            BarometerVerifications[i].Type = node.Attributes["Type"].Value;
                            BarometerVerifications[i].Manufacturer = node.Attributes["Manufacturer"].Value;
                            // Child elements are matched by exact name, and unknown names are
                            // skipped. A repeated element overwrites the earlier one.
                            for (int j = 0; j < node.ChildNodes.Count; j++)
                            {
                                XmlNode tnode = node.ChildNodes[j];
                                if (tnode == null)
                                    continue;
                                else if (tnode.Name == "TemperatureCorrect")
                                {
                                    BarometerVerifications[i].TemperatureCorrect = double.Parse(tnode.InnerText);
                                }
                                else if (tnode.Name == "SuppleCorrect")
                                {
                                    BarometerVerifications[i].SuppleCorrect = double.Parse(tnode.InnerText);
                                }
                                else if (tnode.Name == "CorrectValue")
                                {
                                    // An empty CorrectValue element leaves the table null; Orderby
                                    // then passes the null through.
                                    if (tnode.ChildNodes.Count <= 0)
                                        continue;
                                    // Rows are allocated for every child node, but only children
                                    // named value are filled, so other children leave rows of 0, 0
                                    // that also take part in the sort.
                                    BarometerVerifications[i].BarometerCorrectValue = new double[tnode.ChildNodes.Count, 2];
                                    for (int k = 0; k < tnode.ChildNodes.Count; k++)
                                    {
                                        if (tnode.ChildNodes[k].Name == "value")
                                        {
                                            // Each value holds "pressure,correction". A text with
                                            // fewer than two fields throws at strCor[1], and
                                            // double.Parse follows the current culture.
                                            string[] strCor = tnode.ChildNodes[k].InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                            BarometerVerifications[i].BarometerCorrectValue[k, 0] = double.Parse(strCor[0]);
                                            BarometerVerifications[i].BarometerCorrectValue[k, 1] = double.Parse(strCor[1]);
                                        }
                                    }
                                }
                            }
                            //按照第一列升序排序
                            BarometerVerifications[i].BarometerCorrectValue = Orderby(BarometerVerifications[i].BarometerCorrectValue, new int[] { 0 }, 0);
                        }
                    }
                    else
                    {
                        BarometerVerifications = null;
                    }

                    // The Thermometer elements are read the same way as the Barometer elements,
                    // with DryCorrectValue and WetCorrectValue tables in place of the pressure
                    // table.
                    path = "/VerificationResults/ThermometerVerificationResults/Thermometer";
                    nodelist = xmlReader.GetNodeList(path);
                    if (nodelist.Count > 0)
                    {
                        ThermometerVerifications = new clsTherVeri[nodelist.Count];
                        for (int i = 0; i < nodelist.Count; i++)
                        {
                            node = nodelist[i];
                            ThermometerVerifications[i] = new clsTherVeri();
                            ThermometerVerifications[i].ThermometerNumber = node.Attributes["ThermometerNo"].Value;
                            ThermometerVerifications[i].Name = node.Attributes["Name"].Value;
                            ThermometerVerifications[i].CertificateNo = node.Attributes["CertificateNo"].Value;
                            ThermometerVerifications[i].Type = node.Attributes["Type"].Value;
                            ThermometerVerifications[i].Manufacturer = node.Attributes["Manufacturer"].Value;
                            for (int j = 0; j < node.ChildNodes.Count; j++)
                            {
                                XmlNode tnode = node.ChildNodes[j];
                                if (tnode == null)
                                    continue;
                                else if (tnode.Name == "DryCorrectValue")
                                {
                                    if (tnode.ChildNodes.Count <= 0)
                                        continue;
                                    // Each dry row has three fields: lower bound, upper bound and
                                    // correction, which GetDryTempAfterCorrect uses as an
                                    // inclusive interval.
                                    ThermometerVerifications[i].DryTempCorrectValue = new double[tnode.ChildNodes.Count, 3];
                                    for (int k = 0; k < tnode.ChildNodes.Count; k++)
                                    {
                                        if (tnode.ChildNodes[k].Name == "value")
                                        {
                                            string[] strCor = tnode.ChildNodes[k].InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                            ThermometerVerifications[i].DryTempCorrectValue[k, 0] = double.Parse(strCor[0]);
                                            ThermometerVerifications[i].DryTempCorrectValue[k, 1] = double.Parse(strCor[1]);
                                            ThermometerVerifications[i].DryTempCorrectValue[k, 2] = double.Parse(strCor[2]);
                                        }
                                    }
                                }
                                else if (tnode.Name == "WetCorrectValue")
                                {
                                    if (tnode.ChildNodes.Count <= 0)
                                        continue;
                                    ThermometerVerifications[i].WetTempCorrectValue = new double[tnode.ChildNodes.Count, 3];
                                    for (int k = 0; k < tnode.ChildNodes.Count; k++)
                                    {
                                        if (tnode.ChildNodes[k].Name == "value")
                                        {
                                            string[] strCor = tnode.ChildNodes[k].InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                            ThermometerVerifications[i].WetTempCorrectValue[k, 0] = double.Parse(strCor[0]);
                                            ThermometerVerifications[i].WetTempCorrectValue[k, 1] = double.Parse(strCor[1]);
                                            ThermometerVerifications[i].WetTempCorrectValue[k, 2] = double.Parse(strCor[2]);
                                        }
                                    }
                                }
                            }
                            //按照第一列升序排序
                            ThermometerVerifications[i].WetTempCorrectValue = Orderby(ThermometerVerifications[i].WetTempCorrectValue, new int[] { 0 }, 0);
                            // Sorting both tables by lower bound makes the interval scans in
                            // GetDryTempAfterCorrect and GetWetTempAfterCorrect return the lowest
                            // matching interval first.
                            ThermometerVerifications[i].DryTempCorrectValue = Orderby(ThermometerVerifications[i].DryTempCorrectValue, new int[] { 0 }, 0);
                        }
                    }
                    else
                    {
                        ThermometerVerifications = null;
                    }
                }
                catch (Exception e)
                {
                    // Every XML failure, including missing attributes and unparsable numbers, is
                    // rethrown as a new Exception that carries only the original message, not the
                    // original exception.
                    throw new Exception("解析hosmet.xml中气压表相关内容时出错，原因：" + e.Message);
                }
            }
            else if (Path.GetExtension(FilePathName).ToUpper().Equals(".COR"))
            {
                isXML = false;
                // Holds the zero-based index of the block being parsed, so the error message at
                // the end points at a block start rather than at the exact failing line.
                int iRow = 0; //当前读行
                try
                {
                    //打开文件读数据
                    StreamReader stream = new StreamReader(FilePathName, Encoding.Default, true);
                    String strFrom = stream.ReadToEnd();
                    stream.Close();
                    strFrom = strFrom.Replace("\r\n", "\n"); //如果文件是用记事本编辑，则换行符将会是\r\n; 如果文件是在LINUX下编辑的。则换行符会是\n
                    // StringSplitOptions.None keeps empty lines, so strTemp[n] is file line n and
                    // blank separator lines stay visible to the block scans below.
                    String[] strTemp = strFrom.Split(new char[] { '\n' }, StringSplitOptions.None);
                    // This counts characters, not lines; a one-line file passes here and then
                    // fails at strTemp[1] with an index error that the catch reports.
                    if (strFrom.Length < 2)
                    {
                        throw new Exception("文件内容不完整。");
                    }
                    //下面开始处理每一行内容
                    int i;
                    //处理第一行
                    iRow = 0;
                    string[] Temp = strTemp[iRow].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    iRow = 1;
                    string[] Temp2 = strTemp[iRow].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    // Example: a first line "0.1,-0.2" gives two barometers, and the second line
                    // must then also have exactly two fields.
                    NumofBarometer = Temp.Length;
                    NumofThermometer = Temp2.Length;
                    if (NumofBarometer < 1 || NumofBarometer != NumofThermometer)
                    {
                        throw new Exception("文件内容不完整或第一行和第二行内容不匹配。");
                    }
                    // The shared loop bound is safe because the check above forces
                    // NumofThermometer to equal NumofBarometer.
                    TemperatureCorrect = new double[NumofBarometer];
                    SuppleCorrect = new double[NumofThermometer];
                    for (i = 0; i < NumofThermometer; i++)
                    {
                        TemperatureCorrect[i] = double.Parse(Temp[i]);
                        SuppleCorrect[i] = double.Parse(Temp2[i]);
                    }

                    //处理第三行
                    iRow = 2;
                    Temp = strTemp[iRow].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // The third line must have exactly five fields, or there is no instrument row
                    // at all.
                    if (Temp.Length != 5)
                    {
                        NumofInstrument = 0;
                        throw new Exception("第三行内容不完整。");
                    }
                    else
                        NumofInstrument = 1;
                    // Counts consecutive five-field lines from row 2, with i = 0 rechecking row 2.
                    // Example: rows 2 and 3 have five fields and row 4 is "B1,T1", which gives
                    // NumofInstrument = 2. The count also stops at the end of the file.
                    for (i = 0; ; i++)
                    {
                        if (iRow + i >= strTemp.Length)
                        {
                            NumofInstrument = i;
                            break;
                        }
                        Temp = strTemp[iRow + i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (Temp.Length != 5)
                        {
                            NumofInstrument = i;
                            break;
                        }
                    }
                    //处理仪器参数
                    AddConst = new double[NumofInstrument];
                    MultiConst = new double[NumofInstrument];
                    DItoT2Wheelbase = new double[NumofInstrument];
                    FrequenyDiffence = new double[NumofInstrument];
                    InstruNumber = new string[NumofInstrument];
                    for (i = 0; i < NumofInstrument; i++)
                    {
                        // Row count and field count were both checked above, so Temp[4], the
                        // instrument number, always exists and is kept as text.
                        Temp = strTemp[iRow + i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        AddConst[i] = double.Parse(Temp[0]);
                        MultiConst[i] = double.Parse(Temp[1]);
                        DItoT2Wheelbase[i] = double.Parse(Temp[2]);
                        FrequenyDiffence[i] = double.Parse(Temp[3]);
                        InstruNumber[i] = Temp[4];
                    }
                    //处理第3+NumofInstrument行
                    iRow += NumofInstrument;
                    // The block after the instruments must have one "barometerNo,thermometerNo" pair
                    // per barometer. It ends after NumofBarometer pairs (with two barometers the
                    // correction rows that follow also have two fields), or earlier at a blank
                    // line, the end of the file, or a line with a different field count.
                    for (i = 0; ; i++)
                    {
                        if (i == NumofBarometer || iRow + i >= strTemp.Length || strTemp[iRow + i].Trim() == "")
                        {
                            break;
                        }
                        Temp = strTemp[iRow + i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (Temp.Length != 2)
                        {
                            break;
                        }
                    }
                    // i reaches NumofBarometer only when that many consecutive two-field lines
                    // follow the instrument rows.
                    if (i != NumofBarometer)
                    {
                        throw new Exception("气压计和温度计的编号内容不完整。");
                    }
                    BarometerNumber = new string[NumofBarometer];
                    ThermometerNumber = new string[NumofThermometer];
                    // The scan above already guaranteed these lines, so the blank-line break here
                    // does not trigger on a file that passed it.
                    for (i = 0; i < NumofBarometer; i++)
                    {
                        if (iRow + i >= strTemp.Length || strTemp[iRow + i].Trim() == "")
                        {
                            break;
                        }
                        Temp = strTemp[iRow + i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        BarometerNumber[i] = Temp[0];
                        ThermometerNumber[i] = Temp[1];
                    }
                    //处理第3+NumofInstrument+NumofBarometer行
                    iRow += NumofBarometer;
                    // Counts correction lines that have one field per barometer, up to a blank
                    // line, the end of the file or another field count. The dry table has the same
                    // field count, because the thermometer and barometer counts are equal, so a
                    // blank line must separate the two tables or the count passes 40.
                    for (i = 0; ; i++)
                    {
                        if (iRow + i >= strTemp.Length || strTemp[iRow + i].Trim() == "")
                        {
                            break;
                        }
                        Temp = strTemp[iRow + i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (Temp.Length != NumofBarometer)
                        {
                            break;
                        }
                    }
                    // Exactly 40 rows: 600 + 10*39 = 990, the grid that GetBaroAfterCorrect
                    // interpolates on.
                    if (i != 40)
                    {
                        throw new Exception("气压计修正值数据不完整，应该从600-990毫巴，每隔10毫巴，共40个数据。");
                    }
                    // The file's row is the pressure step and its column the barometer, so storage
                    // is transposed. Example: the second value on the fourth table line goes to
                    // BarometerCorrectValue[1, 3], the correction at 630 mbar.
                    BarometerCorrectValue = new double[NumofBarometer, 40];
                    for (i = 0; i < 40; i++)
                    {
                        if (iRow + i >= strTemp.Length || strTemp[iRow + i].Trim() == "")
                        {
                            break;
                        }
                        Temp = strTemp[iRow + i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int j = 0; j < NumofBarometer; j++)
                        {
                            BarometerCorrectValue[j, i] = double.Parse(Temp[j]);
                        }
                    }
                    //处理干温和湿温气压读数
                    iRow = iRow + 40;
                    //跳过空白行
                    iRow++;
                    // The line right after the 40 rows is blank, past the end or has another field
                    // count, as the count check ensures, and is skipped unconditionally; any
                    // further blank lines are skipped here.
                    for (; iRow < strTemp.Length; iRow++)
                        if (strTemp[iRow].Trim().Length != 0)
                            break;

                    // The dry table is counted the same way and needs exactly 10 rows, -10 + 5*9 =
                    // 35, so it also needs a blank line before the wet table.
                    for (i = 0; ; i++)
                    {
                        if (iRow + i >= strTemp.Length || strTemp[iRow + i].Trim() == "")
                        {
                            break;
                        }
                        Temp = strTemp[iRow + i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (Temp.Length != NumofThermometer)
                        {
                            break;
                        }
                    }
                    if (i != 10)
                    {
                        throw new Exception("干温修正值数据不完整，应该从-10-35度，每隔5度，共10个数据。");
                    }
                    // Transposed like the barometer table: DryTempCorrectValue[t, s] is
                    // thermometer t at -10 + 5*s degrees.
                    DryTempCorrectValue = new double[NumofThermometer, 10];
                    for (i = 0; i < 10; i++)
                    {
                        if (iRow + i >= strTemp.Length || strTemp[iRow + i].Trim() == "")
                        {
                            break;
                        }
                        Temp = strTemp[iRow + i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int j = 0; j < NumofThermometer; j++)
                        {
                            DryTempCorrectValue[j, i] = double.Parse(Temp[j]);
                        }
                    }
                    //处理湿温气压读数
                    iRow = iRow + 10;
                    //跳过空白行
                    iRow++;
                    // Skips the separator after the dry table and any further blank lines before
                    // the wet table.
                    for (; iRow < strTemp.Length; iRow++)
                        if (strTemp[iRow].Trim().Length != 0)
                            break;

                    // The wet table needs exactly 10 rows of one value per thermometer. Lines
                    // after it with another field count are ignored, but an eleventh matching line
                    // makes the count fail.
                    for (i = 0; ; i++)
                    {
                        if (iRow + i >= strTemp.Length || strTemp[iRow + i].Trim() == "")
                        {
                            break;
                        }
                        Temp = strTemp[iRow + i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (Temp.Length != NumofThermometer)
                        {
                            break;
                        }
                    }
                    if (i != 10)
                    {
                        throw new Exception("湿温修正值数据不完整，应该从-10-35度，每隔5度，共10个数据。");
                    }
                    // Same transposed layout as the dry table, read by GetWetTempAfterCorrect.
                    WetTempCorrectValue = new double[NumofThermometer, 10];
                    for (i = 0; i < 10; i++)
                    {
                        if (iRow + i >= strTemp.Length || strTemp[iRow + i].Trim() == "")
                        {
                            break;
                        }
                        Temp = strTemp[iRow + i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int j = 0; j < NumofThermometer; j++)
                        {
                            WetTempCorrectValue[j, i] = double.Parse(Temp[j]);
                        }
                    }
                }
                catch (Exception Exp)
                {
                    // The zero-based iRow is put in front of the inner message, and the original
                    // exception is not attached.
                    throw new Exception("正在处理第" + iRow.ToString() + "行，" + Exp.Message);
                }
            }
        }
        #endregion

        #region 构造函数，指定仪器数，气压表数和温度计数;行数、各参数均已知，改正数未知
        /// <summary>
        /// The file name is set to empty, so the .COR layout is allocated: every array is sized
        /// from the counts and the correction values stay 0 until they are filled and saved.
        /// </summary>
        public clsAtmosphericCorrection(int Instrcount, int BarometerCount, int ThermometerCount)
        {
            FilePathName = "";
            // An empty extension never equals .XML, so this constructor always takes the .COR
            // allocation branch.
            if (Path.GetExtension(FilePathName).ToUpper().Equals(".XML"))
            {
                isXML = true;
            }
            else
            {
                try
                {
                    // Rejects unequal counts, then counts below 1, then an instrument count below
                    // 1; any of these stops the construction.
                    if (BarometerCount != ThermometerCount)
                    {
                        throw new Exception("气压计与温度计数量应相同。");
                    }
                    else
                    {
                        NumofBarometer = BarometerCount;
                        NumofThermometer = ThermometerCount;
                        if (NumofBarometer < 1)
                            throw new Exception("气压计与温度计数量应大于0。");
                        TemperatureCorrect = new double[NumofBarometer];
                        SuppleCorrect = new double[NumofThermometer];
                        NumofInstrument = Instrcount;
                        if (NumofInstrument < 1)
                        {
                            throw new Exception("测距仪数量应大于0。");
                        }
                        AddConst = new double[NumofInstrument];
                        MultiConst = new double[NumofInstrument];
                        DItoT2Wheelbase = new double[NumofInstrument];
                        FrequenyDiffence = new double[NumofInstrument];
                        InstruNumber = new string[NumofInstrument];
                        // The name arrays start as nulls. Save concatenates them as text, and
                        // string concatenation turns null into empty text.
                        BarometerNumber = new string[NumofBarometer];
                        ThermometerNumber = new string[NumofThermometer];
                        // Sizes match the fixed grids that the .COR reader requires and that the
                        // Get methods index: 40 pressure steps and 10 temperature steps.
                        BarometerCorrectValue = new double[NumofBarometer, 40];
                        DryTempCorrectValue = new double[NumofThermometer, 10];
                        WetTempCorrectValue = new double[NumofThermometer, 10];
                    }
                }
                catch (Exception Exp)
                {
                    throw new Exception("初始化发生错误，" + Exp.Message);
                }
            }
        }
        #endregion
        #region 析构函数
        /// <summary>
        /// Only clears field references when the collector finalizes the object; the class holds no
        /// file handles.
        /// </summary>
        ~clsAtmosphericCorrection()
        {
            TemperatureCorrect = null;
            SuppleCorrect = null;
            AddConst = null;
            MultiConst = null;
            DItoT2Wheelbase = null;
            FrequenyDiffence = null;
            InstruNumber = null;
            BarometerNumber = null;
            ThermometerNumber = null;
            BarometerCorrectValue = null;
            DryTempCorrectValue = null;
            WetTempCorrectValue = null;
            BarometerVerifications = null;
            ThermometerVerifications = null;
        }
        #endregion

        #region 保存数据
        /// <summary>
        /// Writes the .COR arrays in the layout the string constructor parses. An object loaded
        /// from XML has these arrays null, so the call throws.
        /// </summary>
        public bool Save(string sFileName)
        {
            bool isOK = false;
            StreamWriter sw = null;
            try
            {
                //创建文件
                FileInfo file = new FileInfo(sFileName);
                // Refuses to overwrite; this exception also goes through the catch below and is
                // wrapped there.
                if (file.Exists)
                {
                    throw new Exception("文件" + sFileName + "已经存在。");
                }
                //创建内存文件
                string strBuffer = "";
                int i;
                //写第一行
                for (i = 0; i < TemperatureCorrect.Length; i++)
                {
                    // The first line has one temperature correction per barometer, with 2 as the
                    // digit argument; the second line has the supplementary corrections in the
                    // same way.
                    String sTemp = Misc.PlusNegativeSign(Misc.DoubletoString(TemperatureCorrect[i], 2));
                    if (i != TemperatureCorrect.Length - 1)
                    {
                        strBuffer = strBuffer + sTemp + ",";
                    }
                    else
                        strBuffer = strBuffer + sTemp + "\r\n";
                }
                //写第二行
                for (i = 0; i < SuppleCorrect.Length; i++)
                {
                    String sTemp = Misc.PlusNegativeSign(Misc.DoubletoString(SuppleCorrect[i], 2));
                    if (i != SuppleCorrect.Length - 1)
                    {
                        strBuffer = strBuffer + sTemp + ",";
                    }
                    else
                        strBuffer = strBuffer + sTemp + "\r\n";
                }
                //写仪器数据
                //加常数	乘常数	经纬仪横轴中心与测距仪主机中心距离(mm)  测距采用频率与标称频率之差(Hz)	测距仪编号
                for (i = 0; i < NumofInstrument; i++)
                {
                    // The field order here (add, multiply, distance, frequency, number) is the
                    // order the reader takes from Temp[0] to Temp[4]; the digit arguments are 5,
                    // 5, 3 and 3.
                    String sTemp = Misc.PlusNegativeSign(Misc.DoubletoString(AddConst[i], 5));
                    strBuffer = strBuffer + sTemp + ",";
                    sTemp = Misc.PlusNegativeSign(Misc.DoubletoString(MultiConst[i], 5));
                    strBuffer = strBuffer + sTemp + ",";
                    sTemp = Misc.PlusNegativeSign(Misc.DoubletoString(DItoT2Wheelbase[i], 3));
                    strBuffer = strBuffer + sTemp + ",";
                    sTemp = Misc.PlusNegativeSign(Misc.DoubletoString(FrequenyDiffence[i], 3));
                    strBuffer = strBuffer + sTemp + ",";
                    strBuffer += InstruNumber[i];
                    strBuffer += "\r\n";
                }
                //写气压表和温度表的编号
                for (i = 0; i < BarometerNumber.Length; i++)
                {
                    // Uses index i into ThermometerNumber as well, which both constructors size
                    // equal to BarometerNumber.
                    strBuffer = strBuffer + BarometerNumber[i] + "," + ThermometerNumber[i] + "\r\n";
                }
                //写气压计读数的修正
                for (i = 0; i < BarometerCorrectValue.GetLength(1); i++)
                {
                    // The outer loop walks steps and the inner loop walks devices, so each output
                    // line is one step with one value per device, the transpose of the in-memory
                    // layout that the reader undoes.
                    for (int j = 0; j < BarometerCorrectValue.GetLength(0); j++)
                    {
                        String sTemp = Misc.PlusNegativeSign(Misc.DoubletoString(BarometerCorrectValue[j, i], 1));
                        if (j != BarometerCorrectValue.GetLength(0) - 1)
                        {
                            strBuffer = strBuffer + sTemp + ",";
                        }
                        else
                            strBuffer = strBuffer + sTemp + "\r\n";
                    }
                }
                // This blank line ends the 40-row barometer table; without it the reader's count
                // would run into the dry table.
                strBuffer += "\r\n";
                //写干温度读数的修正
                for (i = 0; i < DryTempCorrectValue.GetLength(1); i++)
                {
                    for (int j = 0; j < DryTempCorrectValue.GetLength(0); j++)
                    {
                        String sTemp = Misc.PlusNegativeSign(Misc.DoubletoString(DryTempCorrectValue[j, i], 1));
                        if (j != DryTempCorrectValue.GetLength(0) - 1)
                        {
                            strBuffer = strBuffer + sTemp + ",";
                        }
                        else
                            strBuffer = strBuffer + sTemp + "\r\n";
                    }
                }
                // Separates the dry table from the wet table for the reader's 10-row count.
                strBuffer += "\r\n";
                //写湿温度读数的修正
                for (i = 0; i < WetTempCorrectValue.GetLength(1); i++)
                {
                    for (int j = 0; j < WetTempCorrectValue.GetLength(0); j++)
                    {
                        String sTemp = Misc.PlusNegativeSign(Misc.DoubletoString(WetTempCorrectValue[j, i], 1));
                        if (j != WetTempCorrectValue.GetLength(0) - 1)
                        {
                            strBuffer = strBuffer + sTemp + ",";
                        }
                        else
                            strBuffer = strBuffer + sTemp + "\r\n";
                    }
                }
                //写内存文件到硬盘文件

                sw = new StreamWriter(sFileName);
                // The whole file is built in memory first, so nothing is written when formatting
                // fails part way.
                sw.Write(strBuffer);
                sw.Close();
                strBuffer = null;
                isOK = true;
            }
            catch (Exception Exp)
            {
                // Exp.ToString puts the exception type and stack trace text into the new message.
                throw new Exception(Exp.ToString());
            }
            finally
            {
                //关闭文件
                if (sw != null)
                    sw.Close();
            }
            // Every failure throws, so this method returns only true.
            return isOK;
        }
        #endregion

        #region 根据干温度的改正表和气压表的改正表进行计算改正后的气压

        /// <summary>
        /// 获取改正后的气压值
        /// </summary>
        /// <param name="BarometerNo">气压表编号</param>
        /// <param name="reading">气压读数</param>
        /// <param name="DryTemp">干温度计读数</param>
        /// <returns>改正后的气压</returns>
        public double GetBaroAfterCorrect(string BarometerNo, double reading, double DryTemp)
        {
            try
            {
                // Reads the XML records or the .COR arrays according to how the object was built.
                // Callers must check the result for double.MinValue, which stands for an unknown
                // barometer or a reading outside the table.
                if (this.isXML)
                {
                    int index = -1;
                    // When the XML file had no Barometer elements, this array is null and the loop
                    // throws, and the catch below wraps the error.
                    for (int i = 0; i < this.BarometerVerifications.Length; i++)
                    {
                        if (this.BarometerVerifications[i].BarometerNumber == BarometerNo)
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index == -1) return double.MinValue;

                    double[,] Indexs = this.BarometerVerifications[index].BarometerCorrectValue;
                    // Relies on the ascending sort by pressure done in the constructor: the first
                    // row at or above the reading either matches exactly or gives the upper end of
                    // the interpolation.
                    for (int i = 0; i < Indexs.GetLength(0); i++)
                    {
                        if (reading <= Indexs[i, 0])
                        {
                            if (reading == Indexs[i, 0])
                            {
                                // An exact table hit needs no interpolation: the result is the
                                // reading plus the tabulated correction plus DryTemp *
                                // TemperatureCorrect + SuppleCorrect, computed in decimal.
                                decimal temp = (decimal)DryTemp * (decimal)this.BarometerVerifications[index].TemperatureCorrect + (decimal)this.BarometerVerifications[index].SuppleCorrect;
                                temp = (decimal)reading + (decimal)Indexs[i, 1] + temp;
                                return (double)temp;
                            }
                            // This is reached only when the reading falls strictly below row i's
                            // pressure. When i is 0, the reading is below the whole table and has
                            // no bracketing row either.
                            if (i == 0) return double.MinValue;
                            // Example: rows (700, 0.2) and (800, 0.6), reading 750, DryTemp 20,
                            // TemperatureCorrect -0.1 and SuppleCorrect 0.05 give k = 0.5, p = 0.4
                            // and 750 + 0.4 - 2 + 0.05 = 748.45.
                            decimal k = ((decimal)reading - (decimal)Indexs[i - 1, 0]) / ((decimal)Indexs[i, 0] - (decimal)Indexs[i - 1, 0]);
                            decimal p = (decimal)Indexs[i - 1, 1] + k * ((decimal)Indexs[i, 1] - (decimal)Indexs[i - 1, 1]);
                            decimal temp2 = (decimal)DryTemp * (decimal)this.BarometerVerifications[index].TemperatureCorrect + (decimal)this.BarometerVerifications[index].SuppleCorrect;
                            temp2 = (decimal)reading + p + temp2;
                            return (double)temp2;
                        }
                    }
                    // The reading lies above the last tabulated pressure, or the table has no
                    // rows.
                    return double.MinValue;
                }
                else
                {
                    // The .COR table covers only 600 to 990 mbar, so readings outside it get the
                    // sentinel.
                    if (reading < 600 || reading > 990)
                    {
                        return double.MinValue;
                    }

                    // The position in BarometerNumber selects both the table row and the
                    // TemperatureCorrect and SuppleCorrect entries.
                    int iBarometerIndex = -1;
                    for (int i = 0; i < BarometerNumber.Length; i++)
                    {
                        if (BarometerNumber[i] == BarometerNo)
                        {
                            iBarometerIndex = i;
                            break;
                        }
                    }
                    if (iBarometerIndex == -1)
                    {
                        return double.MinValue;
                    }

                    // Maps a reading onto the 10 mbar grid that starts at 600, so column j holds
                    // the correction at 600 + 10*j. For example, a reading of 725 gives j =
                    // DoubletoInt(13.5) - 1, which is 12 or 13 depending on how Misc rounds;
                    // linear interpolation then runs toward column j + 1. At 990, j stays 38 so
                    // that column j + 1 is the last one.
                    int j = Math.Min(Misc.DoubletoInt((reading - 600) / 10 + 1) - 1, 38);
                    decimal dReading = 0;
                    // Interpolates linearly between the corrections at 600 + 10*j and 600 +
                    // 10*(j+1). For example, with corrections 0.4 at 720 and 0.6 at 730, a reading
                    // of 725 gets 725 + 0.4 + 5*(0.2)/10 = 725.5.
                    dReading = (decimal)reading + (decimal)BarometerCorrectValue[iBarometerIndex, j] + (decimal)(reading - (600 + j * 10)) * (decimal)(BarometerCorrectValue[iBarometerIndex, j + 1] - BarometerCorrectValue[iBarometerIndex, j]) / 10;
                    // The temperature term uses DryTemp exactly as passed; any correction of it
                    // through GetDryTempAfterCorrect is up to the caller.
                    dReading = dReading + (decimal)DryTemp * (decimal)TemperatureCorrect[iBarometerIndex] + (decimal)SuppleCorrect[iBarometerIndex];
                    return (double)dReading;
                }
            }
            catch (Exception Exp)
            {
                throw new Exception("计算气压值改正时发生错误，" + Exp.Message);
            }
        }

        /// <summary>
        /// 获取改正后的干温值
        /// </summary>
        /// <param name="ThermometerNo">干温表编号</param>
        /// <param name="reading">干温表读数值</param>
        /// <returns>改正后的干温值</returns>
        public double GetDryTempAfterCorrect(string ThermometerNo, double reading)
        {
            // The range check comes before both branches, so XML intervals outside -10 to 35
            // degrees are never reached.
            if (reading < -10 || reading > 35)
            {
                return double.MinValue;
            }
            try
            {
                if (this.isXML)
                {
                    int index = -1;
                    for (int i = 0; i < this.ThermometerVerifications.Length; i++)
                    {
                        if (this.ThermometerVerifications[i].ThermometerNumber == ThermometerNo)
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index == -1) return double.MinValue;

                    // When the record had no DryCorrectValue element this table is null, and the
                    // scan below throws into the catch.
                    double[,] Indexs = this.ThermometerVerifications[index].DryTempCorrectValue;

                    for (int i = 0; i < Indexs.GetLength(0); i++)
                    {
                        // Takes the first interval that contains the reading, with both bounds
                        // inclusive, and adds its correction without interpolating. Example: rows
                        // (-10, 0, 0.1) and (0, 10, 0.2) give 0.1 for a reading of 0, because the
                        // lower interval comes first after the sort.
                        if (reading >= Indexs[i, 0] && reading <= Indexs[i, 1])
                            return reading + Indexs[i, 2];
                    }
                    return double.MinValue;
                }
                else
                {
                    // The position in ThermometerNumber selects the column of the dry table, in
                    // the same way as for the barometer.
                    int index = -1;
                    for (int i = 0; i < ThermometerNumber.Length; i++)
                    {
                        if (ThermometerNumber[i] == ThermometerNo)
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index == -1)
                    {
                        return double.MinValue;
                    }
                    // Uses the same grid mapping as the barometer, on 5-degree steps starting at
                    // -10, so column j is the correction at -10 + 5*j. For example, a reading of
                    // 12 gives about j = 4 (10 degrees). A reading of 35 keeps j at 8, so j + 1
                    // is the last of the 10 entries.
                    int j = Math.Min(Misc.DoubletoInt((reading + 10) / 5 + 1) - 1, 8);
                    // The denominator is always 5. Example: with j = 4, corrections 0.2 at 10 and
                    // 0.4 at 15 and a reading of 12, a = 2/5 = 0.4, and the result is 12 + 0.2 +
                    // 0.4 * 0.2 = 12.28.
                    decimal a = (decimal)(reading - (-10 + j * 5)) / (decimal)(-10 + (j + 1) * 5 - (-10 + j * 5));
                    decimal dRet = (decimal)reading + (decimal)DryTempCorrectValue[index, j] + a * (decimal)(DryTempCorrectValue[index, j + 1] - DryTempCorrectValue[index, j]);
                    return (double)dRet;
                }
            }
            catch (Exception Exp)
            {
                throw new Exception("计算干温值改正时发生错误，" + Exp.Message);
            }
        }

        /// <summary>
        /// 获取改正后的湿温值
        /// </summary>
        /// <param name="ThermometerNo">湿温表编号</param>
        /// <param name="reading">湿温表读数值</param>
        /// <returns>改正后的湿温值</returns>
        public double GetWetTempAfterCorrect(string ThermometerNo, double reading)
        {
            // Same range rule as the dry method, applied before both branches.
            if (reading < -10 || reading > 35)
            {
                return double.MinValue;
            }
            try
            {
                if (this.isXML)
                {
                    int index = -1;
                    for (int i = 0; i < this.ThermometerVerifications.Length; i++)
                    {
                        if (this.ThermometerVerifications[i].ThermometerNumber == ThermometerNo)
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index == -1) return double.MinValue;

                    // Same inclusive first-match interval lookup as the dry method, on the wet
                    // table.
                    double[,] Indexs = this.ThermometerVerifications[index].WetTempCorrectValue;

                    for (int i = 0; i < Indexs.GetLength(0); i++)
                    {
                        if (reading >= Indexs[i, 0] && reading <= Indexs[i, 1])
                            return reading + Indexs[i, 2];
                    }
                    return double.MinValue;
                }
                else
                {
                    // Uses the same ThermometerNumber list as the dry method; a thermometer's wet
                    // and dry tables share one position.
                    int index = -1;
                    for (int i = 0; i < ThermometerNumber.Length; i++)
                    {
                        if (ThermometerNumber[i] == ThermometerNo)
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index == -1)
                    {
                        return double.MinValue;
                    }
                    // Same 5-degree grid mapping and clamp to 8 as the dry method, so j + 1 never
                    // passes the tenth column.
                    int j = Math.Min(Misc.DoubletoInt((reading + 10) / 5 + 1) - 1, 8);
                    decimal a = (decimal)(reading - (-10 + j * 5)) / (decimal)(-10 + (j + 1) * 5 - (-10 + j * 5));
                    // Linear interpolation between the corrections at -10 + 5*j and -10 + 5*(j +
                    // 1), added to the raw reading.
                    decimal dRet = (decimal)reading + (decimal)WetTempCorrectValue[index, j] + a * (decimal)(WetTempCorrectValue[index, j + 1] - WetTempCorrectValue[index, j]);
                    return (double)dRet;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("计算湿温值改正时发生错误，" + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Holds one XML Barometer element. TemperatureCorrect and SuppleCorrect feed the
        /// temperature term in GetBaroAfterCorrect.
        /// </summary>
        public class clsBaroVeri
        {
            public string BarometerNumber = null;
            public double TemperatureCorrect = 0;
            public double SuppleCorrect = 0;
            /// <summary>
            /// Rows of (pressure, correction), sorted ascending by pressure after loading; null
            /// when the element had no CorrectValue children.
            /// </summary>
            public double[,] BarometerCorrectValue = null;
            public string CertificateNo;
            public string Name;
            public string Type;
            public string Manufacturer;
        }
        /// <summary>
        /// Holds one XML Thermometer element, with separate dry and wet tables.
        /// </summary>
        public class clsTherVeri
        {
            public string ThermometerNumber;
            /// <summary>
            /// Rows of (lower bound, upper bound, correction), sorted by lower bound; null when the
            /// matching element is missing or empty.
            /// </summary>
            public double[,] DryTempCorrectValue = null;
            public double[,] WetTempCorrectValue = null;
            public string CertificateNo;
            public string Name;
            public string Type;
            public string Manufacturer;
        }
    }
}
