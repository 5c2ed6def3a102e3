/*
 * Keeps application settings as "key = value" lines in a plain text file without sections. Read
 * scans the file line by line, skipping blank and #-prefixed lines, and returns the trimmed text
 * after the first '=' of the first line whose trimmed key matches. Write reads the same file,
 * replaces the first matching line or appends a new one, and rewrites the whole file with CRLF
 * line ends. The single-file overloads use the path set in the constructor.
 */
using System;
using System.IO;
using System.Text;

namespace InfraredDistanceToolkit
{
    /// <summary>
    /// 使用ini文件保存应用程序的一些参数设置。
    /// </summary>
    class clsINI
    {

        #region ini设置
        /// <summary>
        /// 默认的ini文件存放路径和文件名
        /// </summary>
        private string strPathFile;

        /// <summary>
        /// 初始化对象，使用默认的路径和文件名
        /// </summary>
        public clsINI()
        {
            // Every instance built with this constructor reads and writes 2011.ini beside the
            // program.
            strPathFile = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "2011.ini");
        }

        /// <summary>
        /// 初始设置需要保存参数的文件路径和文件名
        /// </summary>
        /// <param name="file">文件的路径信息</param>
        public clsINI(string file)
        {
            // The path is stored as given; a relative path is resolved against the current working
            // directory on each read or write.
            strPathFile = file;
        }

        /// <summary>
        /// 读取指定字段的参数
        /// </summary>
        /// <param name="Key">字段名</param>
        /// <returns>返回字段对应的值</returns>
        public string Read(
            string Key)
        {
            return Read(
                strPathFile, Key);
        }
        /// <summary>
        /// 写字段和值保存于文件中
        /// </summary>        
        /// <param name="Key">字段名称</param>
        /// <param name="Value">值</param>
        /// <returns>0为成功</returns>
        public int Write(
            string Key,
            string Value)
        {
            return Write(
                strPathFile, Key, Value);
        }

        /// <summary>
        /// 读取字段
        /// </summary>
        /// <param name="File">文件的路径和文件名</param>
        /// <param name="key">字段名</param>
        /// <returns>返回字符串值</returns>
        public string Read(
            string File,
            string key)
        {

            // Returns "" when the file is read but no line matches, and null when any exception
            // occurs, such as a missing file, so callers can tell the two cases apart.
            try
            {
                //读取文件里的所有数据
                StreamReader fileReader =
                    new StreamReader(File,
                        Encoding.Default, true);
                // Read in the system default encoding unless a byte order mark indicates another.
                string strText = fileReader.ReadToEnd();
                fileReader.Close();

                //转换为统一格式的回车换行符，以防出现不同系统的txt文件换行不一致情况
                strText = strText.Replace("\r\n", "\n");

                //按照回车换行符拆分文本为字符串数组，每行记录为一个项
                string[] strKey =
                    strText.Split(new Char[] { '\n' },
                        StringSplitOptions.RemoveEmptyEntries);


                //逐行检查
                foreach (string str in strKey)
                {
                    //忽略空白行和以“#”开头的注释行
                    if (str.Trim().Length == 0 || str.Trim().Substring(0, 1).
                            CompareTo("#") == 0)
                    {
                        // Reached for blank or '#' lines; the length test runs first, so Substring
                        // never sees an empty string.
                        continue;
                    }

                    //在第一个等号处将一行拆分为两个字符串，第一个是字段名，第二个是字段值（可以为空或含等号）
                    string[] equalKey =
                        str.Split(new Char[] { '=' }, 2);

                    //如果成功拆分成两个字符串
                    if (equalKey.Length == 2)
                    {
                        //将第一个字符串部分去掉前后空格必须等于字段名称，则第二个字符串部分去掉前后空格
                        if (equalKey[0].Trim().CompareTo(key) == 0)
                        {
                            // Only the first matching line counts, and later duplicates are
                            // ignored; the key comparison is case-sensitive.
                            return equalKey[1].Trim();
                        }
                    }
                }

                //没有找到相应字段或文件损坏则返回一个空值
                return "";
            }
            catch (Exception)
            {
                //如果出现异常返回一个空
                return null;
            }
        }

        /// <summary>
        /// 写字段和值保存于文件中
        /// </summary>
        /// <param name="File">文件的路径和文件名</param>
        /// <param name="key">字段</param>
        /// <param name="value">字段值</param>
        /// <returns>成功为0</returns>
        public int Write(
            string File,
            string key,
            string value)
        {

            try
            {
                // line counts every element of strKey, including skipped comment lines, so line −
                // 1 indexes the current element.
                int line = 0; //所在的行
                int exist = 0; //是否存在
                string strText = ""; //处理结果的内容
                // When the file is absent, strText stays "" and the entry is appended below, which
                // creates the file.
                FileInfo fFile = new
                    FileInfo(File);

                //如果存在这个文件时，就先找到相应字段名匹配的记录进行更新，否则新增
                if (fFile.Exists)
                {
                    //读取文件里的所有数据
                    StreamReader fileReader =
                        new StreamReader(File,
                            System.Text.Encoding.Default, true);
                    strText = fileReader.ReadToEnd();
                    fileReader.Close();

                    //转换为统一格式的回车换行符，以防出现不同系统的txt文件换行不一致情况
                    strText = strText.Replace("\r\n", "\n");

                    //按照回车换行符拆分文本为字符串数组，每行记录为一个项
                    string[] strKey =
                        strText.Split(new Char[] { '\n' },
                            StringSplitOptions.RemoveEmptyEntries);

                    //逐行检查
                    foreach (string str in strKey)
                    {
                        //记录当前所在的行号
                        line++;

                        //忽略空白行和以“#”开头的注释行
                        if (str.Trim().Length == 0 || str.Trim().
                                Substring(0, 1).
                                CompareTo("#") == 0)
                        {
                            continue;
                        }

                        //在第一个等号处将一行拆分为两个字符串，第一个是字段名，第二个是字段值
                        string[] strKey1 =
                            str.Split(new Char[] { '=' }, 2);

                        //如果成功拆分成两个字符串
                        if (strKey1.Length == 2)
                        {
                            //将第一个字符串部分去掉前后空格 与字段名称比较             
                            if (strKey1[0].Trim().CompareTo(key) == 0)
                            {
                                //将等号后的内容完成字段内容修改,并重组字符串
                                strKey[line - 1] = key + " = " + value;
                                exist = 1;
                                // Rejoining drops the empty lines removed by RemoveEmptyEntries
                                // and leaves no trailing line break.
                                strText = string.Join("\n", strKey);
                                break;
                            }
                        }
                    }
                }

                //处理不存在情况
                if (exist != 1)
                {
                    // A line break is added first unless the text already ends with one; for a new
                    // file both sides are −1, so the file becomes just "key = value\n".
                    if (strText.LastIndexOf('\n') != strText.Length - 1)
                        strText = strText + "\n" + key + " = " + value + "\n";
                    else strText = strText + key + " = " + value + "\n";
                }

                //转化为平台的换行格式
                strText = strText.Replace("\n", "\r\n");

                //将已修改的内容写入文件
                StreamWriter fileWrite = new
                    StreamWriter(File, false, System.Text.Encoding.Default);
                // The whole file is overwritten rather than appended, in the system default
                // encoding.
                fileWrite.Write(strText);
                fileWrite.Close();

                return 0;
            }
            catch (Exception)
            {
                // Any exception, such as an unwritable path, gives −1; 0 means the file was
                // written.
                return -1;
            }
        }
        #endregion

    }
}
