/*
 * Wraps a few WinForms and diagnostics calls as helpers: a ToolTip created on first use and shared
 * by all ToolTipShow calls, a message box attached to the main window of the first process found
 * by name, a console writer, and a stopwatch. The static members share only toolTip1. The
 * stopwatch is instance state, so StopWatchStart and StopWatchStop must be called on the same
 * UIMisc object, with start first.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace InfraredDistanceToolkit
{
    /// <summary>
    /// 用户界面的一些外观设置如消息通知等
    /// </summary>
    public class UIMisc
    {
        /// <summary>
        /// 各次提示共用的提示组件，第一次提示时创建
        /// </summary>
        private static ToolTip toolTip1;

        /// <summary>
        /// 设置提示信息，停在检查控件上一定时间后出现类似于windows系统中的提示信息
        /// </summary>
        /// <param name="con">Control</param>
        /// <param name="info">Info</param>
        /// <param name="duration">Duration</param>
        public static void ToolTipShow(Control con, string info, int duration = 1400)
        {
            if (toolTip1 == null) toolTip1 = new ToolTip();
            // Reading con.Handle creates the control's window handle if it does not exist yet, and
            // FromHandle maps it back to the control that owns the tip.
            IWin32Window control = System.Windows.Forms.Control.FromHandle(con.Handle);

            // Only the empty string gets the fallback text; null is passed on unchanged.
            if (info == "") info = "没有设置提示信息。";
            toolTip1.Show(info, control,duration);
        }

        /// <summary>
        /// 显示消息框
        /// </summary>
        /// <param name="AppProcessName">应用进程名称</param>
        /// <param name="info">提示信息</param>
        public static void MessageBoxShow(string AppProcessName,string info)
        {
            Process[] processes = Process.GetProcessesByName(AppProcessName);

            if (processes.Length > 0)
            {
                IntPtr mainWindowHandle = processes[0].MainWindowHandle;

                // Control.FromHandle finds only windows owned by this application, so for another
                // process it yields null and the box appears without an owner.
                System.Windows.Forms.MessageBox.Show(System.Windows.Forms.Control.FromHandle(mainWindowHandle), info);
            }
            else
            {

                System.Windows.Forms.MessageBox.Show(AppProcessName + " is not running.");
            }

        }

        public static void ConsoleWriteLine(string info)
        {
            Console.WriteLine(info);
        }

        /// <summary>
        /// 记录开始时间的参数
        /// </summary>
        private Stopwatch sw;
        /// <summary>
        /// 启动时间测量
        /// </summary>
        public void StopWatchStart()
        {
            // Each start creates a new Stopwatch, so a second start measures from zero again.
            sw = new Stopwatch();
            sw.Start();
        }

        /// <summary>
        /// 结束时间测量
        /// </summary>
        /// <returns>毫秒</returns>
        public double StopWatchStop()
        {
            // Returns 0 when StopWatchStart was never called on this instance.
            if (sw == null) return 0;
            sw.Stop();            
            return sw.Elapsed.TotalMilliseconds;
        }

    }
}
