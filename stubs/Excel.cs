// 替身（stand-in）：Excel 自动化库 Microsoft.Office.Interop.Excel 与 Microsoft.Office.Core。
// 这里没有 Excel，也没有包提供它的自动化库。本替身只含程序调用到的成员：工作簿保存在内存中，
// 以 XML Spreadsheet 2003（每个工作表一个 Worksheet 元素，含单元格文本和文档属性）读写；
// 格式和图片只接受、不保存。Application 启动一个子进程（cat，读本替身持有的管道）代表
// Excel 进程，Hwnd 即其进程号，程序结束时它也随之结束。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml;
using Microsoft.Office.Core;

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoFalse, msoTrue }

    public class DocumentProperty
    {
        public object Value { get; set; }
    }

    /// <summary>
    /// 文档属性，按名称取用，没有时新建
    /// </summary>
    public class DocumentProperties
    {
        internal Dictionary<string, DocumentProperty> Items = new Dictionary<string, DocumentProperty>();

        public DocumentProperty this[object Index]
        {
            get
            {
                // Any name is accepted here, and a missing one is created empty; Excel's built-in
                // properties throw for a name that is not one of them.
                string key = Index.ToString();
                if (!Items.ContainsKey(key)) Items[key] = new DocumentProperty();
                return Items[key];
            }
        }
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public enum XlWBATemplate { xlWBATWorksheet }
    public enum XlHAlign { xlHAlignCenter, xlHAlignLeft, xlHAlignRight }
    public enum XlLineStyle { xlContinuous }
    public enum XlBorderWeight { xlThin }
    public enum XlColorIndex { xlColorIndexAutomatic }
    public enum XlFileFormat { xlWorkbookNormal }
    public enum XlSaveAsAccessMode { xlNoChange }
    public enum XlWindowView { xlPageBreakPreview }

    public class Application
    {
        // 代表Excel进程的子进程，标准输入的管道由本对象持有
        private Process process;

        public Application()
        {
            ProcessStartInfo psi = new ProcessStartInfo("cat");
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            process = Process.Start(psi);
            Workbooks = new Workbooks();
            ActiveWindow = new Window();
        }

        public Workbooks Workbooks { get; private set; }
        public Window ActiveWindow { get; private set; }
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        /// <summary>
        /// This gives the child process's id, not a window handle as in Excel.
        /// </summary>
        public int Hwnd { get { return process.Id; } }

        public void Quit()
        {
            // Only the workbook list is dropped here; the child process and its pipe keep running,
            // while Excel's Quit closes the application.
            Workbooks.Items.Clear();
        }
    }

    public class Window
    {
        public XlWindowView View { get; set; }
        public object Zoom { get; set; }
    }

    public class Workbooks
    {
        internal List<Workbook> Items = new List<Workbook>();

        /// <summary>
        /// 新建只有一个空白工作表的工作簿
        /// </summary>
        public Workbook Add(object Template)
        {
            Workbook wb = new Workbook();
            wb.Worksheets.Add();
            Items.Add(wb);
            return wb;
        }

        public Workbook Open(string Filename, params object[] Options)
        {
            // The options are ignored and only XML Spreadsheet 2003 text can be read, whereas
            // Excel also opens its other file formats.
            Workbook wb = new Workbook();
            wb.Load(Filename);
            Items.Add(wb);
            return wb;
        }
    }

    public class Workbook
    {
        private const string SS = "urn:schemas-microsoft-com:office:spreadsheet";
        private const string O = "urn:schemas-microsoft-com:office:office";

        public Workbook()
        {
            Worksheets = new Sheets(this);
            BuiltinDocumentProperties = new DocumentProperties();
        }

        public Sheets Worksheets { get; private set; }
        public DocumentProperties BuiltinDocumentProperties { get; private set; }
        internal Worksheet ActiveSheet;

        public void SaveAs(string Filename, params object[] Options)
        {
            // The file format and the other options are ignored, so the file is always written as
            // XML Spreadsheet 2003, even where Excel would write a binary workbook.
            Save(Filename);
        }

        public void SaveCopyAs(string Filename)
        {
            Save(Filename);
        }

        internal void Load(string Filename)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Filename);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("ss", SS);
            ns.AddNamespace("o", O);
            foreach (XmlElement p in doc.SelectNodes("/ss:Workbook/o:DocumentProperties/*", ns))
                BuiltinDocumentProperties[p.LocalName].Value = p.InnerText;
            foreach (XmlElement s in doc.SelectNodes("/ss:Workbook/ss:Worksheet", ns))
            {
                Worksheet ws = Worksheets.Insert(Worksheets.Items.Count);
                ws.Name = s.GetAttribute("Name", SS);
                int row = 0;
                foreach (XmlElement r in s.SelectNodes("ss:Table/ss:Row", ns))
                {
                    row = r.HasAttribute("Index", SS) ? int.Parse(r.GetAttribute("Index", SS)) : row + 1;
                    int col = 0;
                    foreach (XmlElement c in r.SelectNodes("ss:Cell", ns))
                    {
                        col = c.HasAttribute("Index", SS) ? int.Parse(c.GetAttribute("Index", SS)) : col + 1;
                        XmlElement data = (XmlElement)c.SelectSingleNode("ss:Data", ns);
                        if (data == null) continue;
                        if (data.GetAttribute("Type", SS) == "Number")
                            ws.SetValue(row, col, double.Parse(data.InnerText, CultureInfo.InvariantCulture));
                        else
                            ws.SetValue(row, col, data.InnerText);
                    }
                }
            }
        }

        internal void Save(string Filename)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter w = XmlWriter.Create(Filename, settings))
            {
                w.WriteStartDocument();
                w.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                w.WriteStartElement("", "Workbook", SS);
                w.WriteAttributeString("xmlns", "o", null, O);
                w.WriteAttributeString("xmlns", "ss", null, SS);
                w.WriteStartElement("DocumentProperties", O);
                foreach (KeyValuePair<string, DocumentProperty> p in BuiltinDocumentProperties.Items)
                    w.WriteElementString(p.Key.Replace(" ", ""), O, Convert.ToString(p.Value.Value));
                w.WriteEndElement();
                foreach (Worksheet ws in Worksheets)
                {
                    w.WriteStartElement("", "Worksheet", SS);
                    w.WriteAttributeString("Name", SS, ws.Name);
                    w.WriteStartElement("", "Table", SS);
                    foreach (IGrouping<int, KeyValuePair<Tuple<int, int>, object>> r in
                        ws.Values.OrderBy(c => c.Key.Item1).ThenBy(c => c.Key.Item2).GroupBy(c => c.Key.Item1))
                    {
                        w.WriteStartElement("", "Row", SS);
                        w.WriteAttributeString("Index", SS, r.Key.ToString());
                        foreach (KeyValuePair<Tuple<int, int>, object> c in r)
                        {
                            bool number = c.Value is int || c.Value is double;
                            w.WriteStartElement("", "Cell", SS);
                            w.WriteAttributeString("Index", SS, c.Key.Item2.ToString());
                            w.WriteStartElement("", "Data", SS);
                            w.WriteAttributeString("Type", SS, number ? "Number" : "String");
                            w.WriteString(number ? Convert.ToString(c.Value, CultureInfo.InvariantCulture) : c.Value.ToString());
                            w.WriteEndElement();
                            w.WriteEndElement();
                        }
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// 工作簿中的工作表，序号从1开始
    /// </summary>
    public class Sheets : IEnumerable<Worksheet>
    {
        private Workbook workbook;
        internal List<Worksheet> Items = new List<Worksheet>();

        internal Sheets(Workbook wb)
        {
            workbook = wb;
        }

        public Worksheet this[int Index]
        {
            get { return Items[Index - 1]; }
        }

        /// <summary>
        /// 在活动工作表之前插入空白工作表，激活并返回它
        /// </summary>
        public object Add(params object[] Options)
        {
            // Before, After and Count are ignored: exactly one sheet always goes in front of the
            // active sheet, which Excel does only when neither Before nor After is given.
            Worksheet ws = Insert(workbook.ActiveSheet == null ? 0 : Items.IndexOf(workbook.ActiveSheet));
            int n = Items.Count;
            while (Items.Any(s => s.Name == "Sheet" + n)) n++;
            ws.Name = "Sheet" + n;
            ws.Activate();
            return ws;
        }

        internal Worksheet Insert(int index)
        {
            Worksheet ws = new Worksheet(workbook);
            Items.Insert(index, ws);
            if (workbook.ActiveSheet == null) workbook.ActiveSheet = ws;
            return ws;
        }

        public IEnumerator<Worksheet> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }

    public class Worksheet
    {
        internal const int MaxRow = 1048576;
        internal const int MaxColumn = 16384;
        internal Dictionary<Tuple<int, int>, object> Values = new Dictionary<Tuple<int, int>, object>();
        private Workbook workbook;

        internal Worksheet(Workbook wb)
        {
            workbook = wb;
            PageSetup = new PageSetup();
            Shapes = new Shapes();
        }

        public string Name { get; set; }
        public PageSetup PageSetup { get; private set; }
        public Shapes Shapes { get; private set; }
        public Range Cells { get { return new Range(this, 1, 1, MaxRow, MaxColumn, Range.Kind.Cells); } }
        public Range Columns { get { return new Range(this, 1, 1, MaxRow, MaxColumn, Range.Kind.Columns); } }
        public Range Rows { get { return new Range(this, 1, 1, MaxRow, MaxColumn, Range.Kind.Rows); } }

        /// <summary>
        /// 一个或两个角的区域，角为"A1"形式的地址或单元格
        /// </summary>
        public Range get_Range(object Cell1, object Cell2 = null)
        {
            Range a = Corner(Cell1);
            Range b = (Cell2 == null || Cell2 is System.Reflection.Missing) ? a : Corner(Cell2);
            return new Range(this, Math.Min(a.Row, b.Row), Math.Min(a.Column, b.Column),
                Math.Max(a.LastRow, b.LastRow), Math.Max(a.LastColumn, b.LastColumn), Range.Kind.Cells);
        }

        private Range Corner(object cell)
        {
            if (cell is Range) return (Range)cell;
            // Only a single address such as "B3" parses here; range text such as "A1:C3", which
            // Excel accepts, makes int.Parse throw.
            string address = cell.ToString();
            string letters = new string(address.TakeWhile(char.IsLetter).ToArray());
            int row = int.Parse(address.Substring(letters.Length));
            int col = Range.ColumnNumber(letters);
            return new Range(this, row, col, row, col, Range.Kind.Cells);
        }

        public object Pictures(object Index = null)
        {
            return new Pictures();
        }

        public void Activate()
        {
            workbook.ActiveSheet = this;
        }

        /// <summary>
        /// 复制本表，放在Before之前或After之后
        /// </summary>
        public void Copy(object Before = null, object After = null)
        {
            List<Worksheet> items = workbook.Worksheets.Items;
            // With neither Before nor After, the copy is appended to the same workbook, while
            // Excel puts it into a new workbook.
            int index = Before is Worksheet ? items.IndexOf((Worksheet)Before)
                : After is Worksheet ? items.IndexOf((Worksheet)After) + 1 : items.Count;
            Worksheet copy = workbook.Worksheets.Insert(index);
            copy.Values = new Dictionary<Tuple<int, int>, object>(Values);
            int n = 2;
            while (items.Any(s => s.Name == Name + " (" + n + ")")) n++;
            copy.Name = Name + " (" + n + ")";
        }

        public void Delete()
        {
            workbook.Worksheets.Items.Remove(this);
            if (workbook.ActiveSheet == this) workbook.ActiveSheet = workbook.Worksheets.Items.FirstOrDefault();
        }

        internal object GetValue(int row, int col)
        {
            object v;
            return Values.TryGetValue(Tuple.Create(row, col), out v) ? v : null;
        }

        internal void SetValue(int row, int col, object value)
        {
            // 与Excel相同，开头的单引号只表示按文本保存
            if (value is string && ((string)value).StartsWith("'")) value = ((string)value).Substring(1);
            if (value == null) Values.Remove(Tuple.Create(row, col));
            else Values[Tuple.Create(row, col)] = value;
        }
    }

    public class Range
    {
        internal enum Kind { Cells, Columns, Rows }

        private Worksheet sheet;
        private Kind kind;

        internal Range(Worksheet ws, int row, int col, int lastRow, int lastCol, Kind k)
        {
            sheet = ws;
            Row = row;
            Column = col;
            LastRow = lastRow;
            LastColumn = lastCol;
            kind = k;
        }

        public int Row { get; private set; }
        public int Column { get; private set; }
        internal int LastRow { get; private set; }
        internal int LastColumn { get; private set; }

        /// <summary>
        /// 列号，可以是数字或"A"、"AB"这样的字母
        /// </summary>
        internal static int ColumnNumber(object col)
        {
            string s = col as string;
            if (s == null) return Convert.ToInt32(col);
            return s.ToUpper().Aggregate(0, (n, c) => n * 26 + c - 'A' + 1);
        }

        /// <summary>
        /// 相对本区域左上角的单元格；Columns、Rows中按序号取整列、整行
        /// </summary>
        public dynamic this[object RowIndex, object ColumnIndex = null]
        {
            get { return Cell(RowIndex, ColumnIndex); }
            set { Cell(RowIndex, ColumnIndex).Value2 = value; }
        }

        private Range Cell(object RowIndex, object ColumnIndex)
        {
            if (kind == Kind.Columns)
            {
                int c = ColumnNumber(RowIndex);
                return new Range(sheet, 1, c, Worksheet.MaxRow, c, Kind.Cells);
            }
            if (kind == Kind.Rows)
            {
                int r = Convert.ToInt32(RowIndex);
                return new Range(sheet, r, 1, r, Worksheet.MaxColumn, Kind.Cells);
            }
            int row = Row + Convert.ToInt32(RowIndex) - 1;
            int col = Column + ColumnNumber(ColumnIndex) - 1;
            return new Range(sheet, row, col, row, col, Kind.Cells);
        }

        /// <summary>
        /// 左上角单元格的值；赋二维数组时从左上角起逐格填写
        /// </summary>
        public object Value2
        {
            // Only the top-left cell is returned, even for a larger range; Excel returns a
            // two-dimensional array for a multi-cell range.
            get { return sheet.GetValue(Row, Column); }
            set
            {
                if (value is Range) value = ((Range)value).Value2;
                Array a = value as Array;
                if (a != null && a.Rank == 2)
                {
                    for (int i = 0; i < a.GetLength(0); i++)
                        for (int j = 0; j < a.GetLength(1); j++)
                            sheet.SetValue(Row + i, Column + j, a.GetValue(a.GetLowerBound(0) + i, a.GetLowerBound(1) + j));
                }
                else
                    sheet.SetValue(Row, Column, value);
            }
        }

        public string Text
        {
            // The raw value goes through Convert.ToString and NumberFormatLocal is ignored; Excel
            // returns the text as displayed under the cell's number format.
            get { return Convert.ToString(Value2); }
        }

        public Range EntireColumn
        {
            get { return new Range(sheet, 1, Column, Worksheet.MaxRow, LastColumn, Kind.Cells); }
        }

        // 格式：只接受，不保存
        public Font Font { get { return new Font(); } }
        public Characters Characters { get { return new Characters(); } }
        public Borders Borders { get { return new Borders(); } }
        public object HorizontalAlignment { get; set; }
        public object VerticalAlignment { get; set; }
        public object NumberFormatLocal { get; set; }
        public object RowHeight { get; set; }
        public object ColumnWidth { get; set; }

        // 位置按标准行高15磅、列宽48磅计算
        public double Top { get { return (Row - 1) * 15.0; } }
        /// <summary>
        /// RowHeight and ColumnWidth set on a range never change these positions, unlike Excel,
        /// where Top and Left follow the actual sizes.
        /// </summary>
        public double Left { get { return (Column - 1) * 48.0; } }
        public double Height { get { return (LastRow - Row + 1) * 15.0; } }
        public double Width { get { return (LastColumn - Column + 1) * 48.0; } }

        public void Merge(object Across = null) { }
        public void Select() { }
        public void AutoFit() { }
        public void BorderAround(object LineStyle, XlBorderWeight Weight, XlColorIndex ColorIndex, object Color) { }
    }

    public class Font
    {
        public object Size { get; set; }
        public object Name { get; set; }
        public object Superscript { get; set; }
    }

    /// <summary>
    /// 单元格文字中的一段，Characters[起始位置, 长度]，只接受其格式
    /// </summary>
    public class Characters
    {
        public Characters this[object Start, object Length] { get { return this; } }
        public Font Font { get { return new Font(); } }
    }

    public class Borders
    {
        public object LineStyle { get; set; }
    }

    public class PageSetup
    {
        public bool CenterHorizontally { get; set; }
        public bool CenterVertically { get; set; }
    }

    public class Pictures
    {
        public Picture Insert(string Filename, object Converter = null)
        {
            // The file is not read and nothing is placed on the sheet, and Shapes.AddPicture below
            // is empty too; Excel inserts the picture.
            return new Picture();
        }
    }

    public class Picture
    {
        public double Top { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class Shapes
    {
        public void AddPicture(string Filename, MsoTriState LinkToFile, MsoTriState SaveWithDocument,
            float Left, float Top, float Width, float Height) { }
    }
}
