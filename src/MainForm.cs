/*
 * Builds the tool's only window in code and sends each button to one job. The upper half lists the
 * .ALL and .XML side files of a data directory as checkboxes. Those files, with the yearly INI
 * file and a result directory, become a clsGround that writes the result table, the observation
 * book or the entry file. The lower half converts, corrects or checks one input file into an
 * output path. Every job except the instrument check goes through Run, which shows either the
 * job's message or the exception text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace InfraredDistanceToolkit
{
    /// <summary>
    /// 主窗口：场地的成果表、观测手簿、入库文件，边文件转换、气象改正、FDI转换和仪检表
    /// </summary>
    public class MainForm : Form
    {
        private TextBox txtBaseDir;         //数据目录，最后一级目录名为场地缩写
        private TextBox txtIniFile;         //年度配置文件
        private TextBox txtResultDir;       //成果目录
        private CheckedListBox lstSides;    //边文件，打勾为采用（clsSide.IsValid）
        private TextBox txtInput;           //输入文件
        private TextBox txtOutput;          //输出文件或目录

        public MainForm()
        {
            Text = "跨断层距离测量辅助程序";
            ClientSize = new System.Drawing.Size(560, 470);

            txtBaseDir = AddTextBox("数据目录", 12, "");
            // The yearly configuration defaults to 2011.ini in the executable's directory, the
            // same file the tests load.
            txtIniFile = AddTextBox("配置文件", 42, Path.Combine(System.Windows.Forms.Application.StartupPath, "2011.ini"));
            txtResultDir = AddTextBox("成果目录", 72, "");
            AddButton("读取", 12, 102, btnRead_Click);
            lstSides = new CheckedListBox();
            lstSides.SetBounds(12, 132, 536, 160);
            Controls.Add(lstSides);
            // RunGround builds a new clsGround on each click, so nothing computed by one button
            // carries over to the next.
            AddButton("成果表", 12, 300, (s, e) => RunGround(g => { g.Calc(); g.SideSort(); g.ToExcle(); }));
            AddButton("观测手簿", 112, 300, (s, e) => RunGround(g => { g.Calc(); g.SideSort(); g.ToBookExcle(); }));
            AddButton("入库文件", 212, 300, (s, e) => RunGround(g => g.BookExport()));

            txtInput = AddTextBox("输入文件", 350, "");
            txtOutput = AddTextBox("输出", 380, "");
            AddButton("边文件转换", 12, 415, btnConvert_Click);
            AddButton("气象改正", 112, 415, btnCorrect_Click);
            AddButton("FDI转换", 212, 415, btnFDI_Click);
            AddButton("仪检表", 312, 415, btnInstruCheck_Click);
        }

        /// <summary>
        /// Puts the caption at x 12 and the box at x 96 on the same row and returns the box, so the
        /// constructor can keep it in a field.
        /// </summary>
        private TextBox AddTextBox(string caption, int top, string text)
        {
            Label label = new Label();
            label.Text = caption;
            label.SetBounds(12, top + 3, 80, 20);
            TextBox box = new TextBox();
            box.Text = text;
            box.SetBounds(96, top, 452, 22);
            Controls.Add(label);
            Controls.Add(box);
            return box;
        }

        private void AddButton(string caption, int left, int top, EventHandler click)
        {
            Button button = new Button();
            button.Text = caption;
            button.SetBounds(left, top, 92, 28);
            button.Click += click;
            Controls.Add(button);
        }

        /// <summary>
        /// 路径为空时在该输入框上提示，返回true
        /// </summary>
        private bool IsEmpty(params TextBox[] boxes)
        {
            // Checks the boxes in the order given and stops at the first blank one, so the tooltip
            // only ever appears on that box. Text made only of spaces counts as blank, but the
            // untrimmed text is what the jobs use later.
            foreach (TextBox box in boxes)
            {
                if (box.Text.Trim() == "")
                {
                    UIMisc.ToolTipShow(box, "请先填写路径。");
                    return true;
                }
            }
            return false;
        }

        private void ShowInfo(string info)
        {
            // Every message the form shows also passes the current process name to
            // UIMisc.MessageBoxShow.
            UIMisc.MessageBoxShow(Process.GetCurrentProcess().ProcessName, info);
        }

        /// <summary>
        /// 按年度配置文件构造场地，并设置来自年辅助文件的手簿字段
        /// </summary>
        internal static clsGround CreateGround(string BaseDir, string[] files, bool[] valid, string INIPathFile, string ResultDir)
        {
            clsGround g = new clsGround(BaseDir, files, valid, INIPathFile, ResultDir);
            clsINI cini = new clsINI(INIPathFile);
            g.FieldBookNum = cini.Read("场地观测手簿编号");
            // int.Parse throws when this key's value is not an integer. Because the callers run
            // inside Run or a test, the error becomes the shown message and no file is written.
            g.FieldBookResultNum = int.Parse(cini.Read("场地观测手簿成果序号"));
            g.UnitName = cini.Read("实施单位名称");
            g.UnitAddr = cini.Read("实施单位地址");
            g.UnitTelNum = cini.Read("实施单位电话");
            g.UnitPostCode = cini.Read("实施单位邮编");
            g.SubTaskSeqNo = cini.Read("子任务序号");
            return g;
        }

        /// <summary>
        /// 按年度配置文件构造FDI转换对象
        /// </summary>
        internal static clsFDI CreateFDI(string INIPathFile)
        {
            clsINI cini = new clsINI(INIPathFile);
            // The six INI values are passed by position, so their order must follow the clsFDI
            // constructor's parameters.
            return new clsFDI(cini.Read("三分量地磁手簿编码前缀"), cini.Read("三分量地磁手簿编码起始"),
                cini.Read("子任务编码"), cini.Read("测点仪器ID（D，I）"), cini.Read("测点仪器ID（F）"),
                cini.Read("探头高度（D，I）"));
        }

        private void btnRead_Click(object sender, EventArgs e)
        {
            if (IsEmpty(txtBaseDir)) return;
            // EndUpdate sits after the try/catch so that it still runs after an error. The list is
            // already cleared at that point, so a bad directory leaves it empty.
            lstSides.BeginUpdate();
            lstSides.Items.Clear();
            try
            {
                // Only the file names are listed, sorted with the default string comparison. The
                // extension test is case-insensitive through ToUpper: for example, "a.xml" gives
                // ".XML" and is added, already checked.
                foreach (string file in Directory.GetFiles(txtBaseDir.Text).Select(Path.GetFileName).OrderBy(f => f))
                {
                    string ext = Path.GetExtension(file).ToUpper();
                    if (ext == ".ALL" || ext == ".XML") lstSides.Items.Add(file, true);
                }
            }
            catch (Exception ex)
            {
                ShowInfo(ex.Message);
            }
            lstSides.EndUpdate();
        }

        /// <summary>
        /// 运行一项工作，显示它返回的结果（写出的文件）或出错信息
        /// </summary>
        private void Run(Func<string> job)
        {
            // Any exception thrown by the job is caught here and shown as its message, so none
            // reaches the form.
            try
            {
                ShowInfo(job());
            }
            catch (Exception ex)
            {
                ShowInfo(ex.Message);
            }
        }

        private void RunGround(Action<clsGround> job)
        {
            // All three paths must be filled in; IsEmpty marks the first blank one.
            if (IsEmpty(txtBaseDir, txtIniFile, txtResultDir)) return;
            Run(() =>
            {
                // The valid array is built by index from the same list, so flag i always belongs
                // to file i, including any files the user unchecked.
                string[] files = lstSides.Items.Cast<string>().ToArray();
                bool[] valid = files.Select((f, i) => lstSides.GetItemChecked(i)).ToArray();
                clsGround g = CreateGround(txtBaseDir.Text, files, valid, txtIniFile.Text, txtResultDir.Text);
                job(g);
                // XLSFileName is read after the job has run, and the same message is used for all
                // three ground jobs.
                return "已生成：" + g.XLSFileName;
            });
        }

        private void btnConvert_Click(object sender, EventArgs e)
        {
            if (IsEmpty(txtInput, txtOutput)) return;
            // Write returns false for an input it does not recognize. That picks the second
            // message, which still names the output path.
            Run(() => (new clsSide(txtInput.Text).Write(txtOutput.Text) ? "已生成：" : "不能识别的文件类型：") + txtOutput.Text);
        }

        private void btnCorrect_Click(object sender, EventArgs e)
        {
            if (IsEmpty(txtInput, txtOutput)) return;
            Run(() =>
            {
                clsSide side = new clsSide(txtInput.Text);
                // SlantDistance and HorizontalDistance are read only after CaclResult and Write
                // have run on the same clsSide.
                side.CaclResult();
                side.Write(txtOutput.Text);
                return "斜距：" + Misc.DoubletoString(side.SlantDistance, 5) + " m，平距：" +
                    Misc.DoubletoString(side.HorizontalDistance, 5) + " m，已写入：" + txtOutput.Text;
            });
        }

        private void btnFDI_Click(object sender, EventArgs e)
        {
            // The output box is not used here: as the tests show, Export writes its D04 and D05
            // CSV files into the input file's folder.
            if (IsEmpty(txtInput, txtIniFile)) return;
            Run(() =>
            {
                clsFDI fdi = CreateFDI(txtIniFile.Text);
                fdi.Read(txtInput.Text);
                fdi.Export();
                return "已生成D04、D05文件于：" + Path.GetDirectoryName(txtInput.Text);
            });
        }

        private void btnInstruCheck_Click(object sender, EventArgs e)
        {
            if (IsEmpty(txtInput, txtOutput)) return;
            clsInstruCheck check = new clsInstruCheck();
            // Write runs only when Read returned true, because && short-circuits; either false
            // result gives the second message. This job does not go through Run.
            if (check.Read(txtInput.Text) && check.Write(txtOutput.Text))
                ShowInfo("已生成仪检表于：" + txtOutput.Text);
            else
                ShowInfo("不能读取或写出仪检文件：" + txtInput.Text);
        }
    }
}
