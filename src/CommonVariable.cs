/*
 * Holds the program's shared static state, such as the Modbus TCP master and client, test values,
 * print settings and flags, along with the helpers that store and reload it. Settings go through
 * plain text files: ProgramParametersArrayRead and ProgramParametersArraySave round-trip
 * BaseMessageArray with YDataMin and YDataMax in its first two lines, and PrintMessageArrayRead
 * and PrintMessageArraySave round-trip the print fields through PrintMessageArray. User and
 * program data live in Excel sheets that are read and updated through OLE DB. Each test result is
 * appended to a dated CSV by ChuangjianHistory and read back either whole by OpenCSV, whose
 * encoding comes from GetType, or in pages by ImportOutlooExpByOleDB. StrWrite and StrRead pack
 * strings into holding registers at two bytes per register through strConvertAscii and
 * AsciiConvertstr, and both need master to be assigned first.
 */
using Modbus.Device;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Sockets;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Data.Odbc;

namespace Brinonor
{
    /// <summary>
    /// Every member is static, so all callers in the process read and write the same values;
    /// nothing here is per-instance.
    /// </summary>
    public class CommonVariable
    {

        /// <summary>
        /// Shared Jet connection whose relative data source is resolved against the process's
        /// current directory; the Excel helpers below each open their own local connection named
        /// conn, which hides this field inside them.
        /// </summary>
        public static OleDbConnection conn = new OleDbConnection(@"provider=Microsoft.Jet.OLEDB.4.0;data source=test.mdb");
        public static OleDbCommand comm;//命令
        /// <summary>
        /// Explicit layout overlays the same four bytes as four single bytes, one int, two ushorts
        /// and one float, so writing b0 and b1 and then reading us0 reinterprets those two bytes as
        /// a 16-bit word; on a little-endian machine b0 is the low byte.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 4)]
        private struct UShort
        {
            [FieldOffset(0)]
            public byte b0;
            [FieldOffset(1)]
            public byte b1;
            [FieldOffset(2)]
            public byte b2;
            [FieldOffset(3)]
            public byte b3;
            [FieldOffset(0)]
            public int i;
            [FieldOffset(0)]
            public ushort us0;//最低字
            [FieldOffset(2)]
            public ushort us1;//最高字
            [FieldOffset(0)]
            public float f;
        }
        /// <summary>
        /// One shared scratch instance used by strConvertAscii to assemble each register word;
        /// every read of us0 there follows fresh writes of b0 and b1, so leftover bytes from an
        /// earlier call do not leak into the result.
        /// </summary>
        private static UShort  myData=new UShort();
        public static DataTable history = new DataTable();
        public static DateTime currentTime = new DateTime();//接收当前时间
        public static bool update = false;
        /// <summary>
        /// Raised by StrWrite for as long as a register write runs and cleared in its finally
        /// block, so it drops back to false even when the write throws.
        /// </summary>
        public static bool strLock = false;
        public static DateTime startTime, endTime;//用于获取开始时间和停止的时间
        public static int 当前编辑流程 = 99;
        /// <summary>
        /// Declared without an array, so these stay null until something assigns them.
        /// </summary>
        public static bool[] coil;
        public static bool[] coil2;
        public static bool 有条码 = false;// 是否需要扫描条码
        public static bool 上传MES = false;//上传MES
        public static bool 是否创建exel;
        public static bool fail是否上传;
        public static string 条码扫描结果 = "";//接收当前扫描内容
        public static bool 仪器锁 = false;//针对查看历史页面
        public static bool 自动测试 = false;//针对实际测试页面
        public static string IP地址 = "192.168.31.41";
        public static int IP端口 = 9998;
        /// <summary>
        /// StrWrite and StrRead call through this master directly, so it must be assigned before
        /// either is used.
        /// </summary>
        public static ModbusIpMaster master;
        public static TcpClient client;//客户端
        public static List<string> ProgramParametersNum = new List<string>();//for循环存各个流程
        /// <summary>
        /// ProgramParametersArrayRead replaces this array with one entry per line of the settings
        /// file, so after loading its length follows the file; slots 0 and 1 are overwritten with
        /// YDataMin and YDataMax on every save.
        /// </summary>
        public static string[] BaseMessageArray = new string[11];//存储用户权限，程序编号，单位，连接状态，IP地址，端口号判断用等基本信息，
        public static int 当前选择步骤 = 0;//插入，删除检测步骤用
        public static int 程序选择页数 = 0;//插入，删除检测步骤用，实时检测
        public static int 当前查看流程 = 0;//插入，删除检测步骤用，查看历史
        public static int CXProgram;
        public static float 直接_容积_微量 = 1;//判断计算产品容积
        public static float 正压_负压 = 0;//判断展示压力值负数问题

        /// <summary>
        /// StrWrite has a parameter with the same name, which hides this field inside that method.
        /// </summary>
        public static float num = 1;//粘贴流程的计算step
        public static int testxians;
        public static float 测试压力值1 = 0;
        public static float 测试压力值2 = 0;
        public static float 测试压力值3 = 0;
        public static float 测试压力值4 = 0;
        public static float 测试压力值5 = 0;
        public static float 测试压力值6 = 0;
        public static float 测试压力值7 = 0;
        public static float 测试压力值8 = 0;
        public static string Shebei;
        public static string qimiURL;

        public static string chanpingh;//分页历史

        public static string comd1;//连接
        public static string comd2;//连接
        public static string comd3;//未连接
        public static string comd4;//未连接
        /// <summary>
        /// PrintMessageArraySave fills only slots 0 to 15 but writes every slot, so the other slots
        /// become empty lines in the file; PrintMessageArrayRead then replaces this array with the
        /// file's lines.
        /// </summary>
        public static string[] PrintMessageArray = new string[30];//打印参数
        public static float state1 = 0;//分页历史
        public static float state2 = 0;//分页历史
        public static float state3 = 0;//分页历史
        public static float state4 = 0;//分页历史

        public static string my1QUARIREN;
        public static string my296390GI100;
        public static string my3PartNumber;
        public static string my4ECUManufacturingDate;
        public static string my5SoftwareID;
        public static string my6HardwareID;
        public static string my7CANDBID;
        public static string my8Supplierinformation;
        public static string my9SYSTEMManufacturingDate;
        public static string my10VehicleName;
        public static string my11Manufacturinglocation;
        public static string my12ManufacturinglineNo;
        public static string my13SerialNumber;
        public static string my14PrintName;
        public static string my15Printpath;
        public static bool mySerialNumberMode = false;

        public static string 测试方法;
        public static string 压力模式;
        public static string dnawei1;
        public static string danwei2;
        public static string WritePath;
        public static string ReadPath;
        public static string DataPath;
        public static string Timesj;//测试结果时间
        public static string 测试;//测试结果
        public static string 用户名;//记录当前用户名
        public static string TCP连接状态;//
        public static string txtOutputPath;//
        public static string 产品名;//
        public static string iSN;//分页历史
        public static string 单位s;//分页历史
        public static string 仪器型号;//
        public static string 仪器序号;//
        public static string 员工号;//防止登陆客户端crush
        public static string 当前用户;//
        public static string 技术员密码;//
        public static string 操作员密码;//
        public static string 条码位数;//
        public static string 测试结果时间;//
        public static string 测试结果;//
        public static string 历史参数名称;//
        public static string 仪器当前程序名称;//
        public static string ProName;//
        public static long 开始时间;
        public static double 用时;
        public static float 用户名序号 = 0;// 
        public static float 单位序号 = 0;//
        public static float 测试结果代码 = 0;//
        public static float 存盘序号 = 0; //
        public static float 存盘压力 = 0;
        public static float 存盘泄漏值 = 0;
        public static float 容积充气时间 = 0;
        public static float 充气时间 = 0;
        public static float 保压时间 = 0;
        public static float 检测时间 = 0;
        public static float 排气时间 = 0;
        public static float 当前压力值 = 0;
        public static float 测试泄漏值 = 0;
        public static float 泄漏速率显示 = 0;
        public static float 产量统计 = 0;
        public static float 良品率 = 0;
        public static float userNUM;
        /// <summary>
        /// Loaded from the first two lines of the settings file, or set to -10 and 50 when that
        /// file is missing.
        /// </summary>
        public static float YDataMin;
        public static float YDataMax;
        public static float 存盘流量 = 0;
        public static float 程序编号;//流程序号，程序序号
        public static float 设定压力;
        public static float 压力上限;
        public static float 压力下限;
        public static float 泄漏上限;
        public static float 泄漏下限;
        public static float 产品容积;
        public static float 泄漏速率;
        public static float 实时压力;
        public static float 测试总时长;
        public static float 测试总时长X轴;
        public static float 测试充气时间;
        public static float 测试保压时间;
        public static float 测试检测时间;
        public static float 测试排气时间;
        public static float 总时间;

        /// <summary>
        /// Declared without an array, so these are null until assigned.
        /// </summary>
        public static ushort[] registers;
        public static ushort[] registers2;

        #region 更新Excel
        /// <summary>
        /// 更新用户密码权限Excel
        /// </summary>
        /// <param name="pawss"></param>
        /// <param name="bios"></param>
        public static void updateUserNewsXLS(string pawss, string[] bios = null)
        {

            // The dialog is never shown; it only carries a fixed path in FileName, so the user
            // sheet under the startup folder is the file that gets updated.
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "Excel(*.xlsx)|*.xlsx|Excel(*.xls)|*.xls";
            fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            fileDialog.Multiselect = false;
            fileDialog.FileName = Application.StartupPath + @"\用户信息/用户信息.xls";
            string fileName = fileDialog.FileName;

            string fileType = System.IO.Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(fileType)) return;
            using (DataSet ds = new DataSet())
            {
                // Picks the OLE DB provider by extension: .xls uses Jet 4.0 with Excel 8.0, and
                // anything else uses ACE 12.0; HDR=YES makes the first sheet row the column names
                // that the SQL below refers to.
                string strConn = ""; if (fileType == ".xls")
                    strConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fileName + ";" +
          ";Extended Properties=\"Excel 8.0;HDR=YES;IMEX=2\"";
                else
                    strConn = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + fileName + ";" +
               ";Extended Properties=\"Excel 12.0;HDR=YES;IMEX=2\"";


                // A non-empty pawss changes only the password of the row named by
                // AutoSizeFormClass.name; otherwise bios supplies name, description and password
                // for a fuller update of the row.
                string strExcel = ""; if (!string.IsNullOrEmpty(pawss))
                {
                    strExcel = " update  [Sheet1$] set 用户密码=? where 用户名称=?";
                }
                else
                {
                    strExcel = " update  [Sheet1$] set 用户密码=?,用户名称=?,用户描述=?  where 用户名称=?";
                }

                using (OleDbConnection conn = new OleDbConnection(strConn))
                {
                    using (OleDbCommand myCommand = new OleDbCommand(strExcel, conn))
                    {
                        // OLE DB binds ? markers by position, not by the names given here, so the
                        // AddWithValue calls must stay in the same order as the markers; null
                        // values are sent as empty strings.
                        if (!string.IsNullOrEmpty(pawss))
                        {
                            myCommand.Parameters.AddWithValue("@pawss", pawss);
                            myCommand.Parameters.AddWithValue("@name", AutoSizeFormClass.name ?? "");
                        }
                        else
                        {
                            // bios must be non-null with at least three items here; bios[0] is
                            // bound both as the new 用户名称 and in the where clause, so the row is
                            // matched by name and the name itself stays the same. For example,
                            // {"a","b","c"} sets password "c" and description "b" on row "a".
                            myCommand.Parameters.AddWithValue("@pawss", bios[2] ?? "");
                            myCommand.Parameters.AddWithValue("@newName", bios[0] ?? "");
                            myCommand.Parameters.AddWithValue("@desc", bios[1] ?? "");
                            myCommand.Parameters.AddWithValue("@name", bios[0] ?? "");
                        }
                        conn.Open();
                        // The affected-row count is discarded, so a name that matches no row
                        // leaves the sheet unchanged with no message.
                        myCommand.ExecuteNonQuery();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 若文件夹不存在则创建文件夹
        /// </summary>
        /// <param name="dirpath"></param>
        public static void CreateDir(string dirpath)
        {
            // An empty path shows a message and returns instead of throwing;
            // Directory.CreateDirectory also creates any missing parent folders.
            if (string.IsNullOrEmpty(dirpath))
            {
                MessageBox.Show("设置路径不能为空");
                return;
            }
            if (!Directory.Exists(dirpath))//判断文件夹是否存在
            {
                Directory.CreateDirectory(dirpath);
            }
        }
        /// <summary>
        /// 若文件不存在则创建文件，写入文件；若文件存在则打开文件，清空内容以行的形式写入文件
        /// </summary>
        /// <param name="path">路径</param>
        /// <param name="textname">文件名</param>
        /// <param name="data"></param>
        public static void CreateOrWriteTxt(string path, string textname, string data = "")
        {
            if (string.IsNullOrEmpty(path))
            {
                MessageBox.Show("路径不能为空");
                return;
            }
            if (string.IsNullOrEmpty(textname))
            {
                MessageBox.Show("文件名不能为空");
                return;
            }

            try
            {
                // The target is always textname plus .txt inside path; for example, path dir and
                // textname cfg give dir\cfg.txt.
                string fileFullPath = path + "\\" + textname + ".txt";

                // Creating the folder first lets a new file be created in a folder that did not
                // exist yet.
                CreateDir(path);
                //判断文件是否存在，若文件不存在则创建文件，写入文件
                if (!System.IO.File.Exists(fileFullPath))
                {
                    FileStream fs1 = new FileStream(fileFullPath, FileMode.Create, FileAccess.Write);
                    StreamWriter sw = new StreamWriter(fs1);
                    // Empty data leaves a new, empty file; otherwise data is written once,
                    // followed by a line break.
                    if (data != "")//若内容不为空则在文件中写入内容
                    {
                        sw.WriteLine(data);
                    }
                    sw.Flush();
                    sw.Close();
                    fs1.Close();
                }
                //若文件存在则打开文件，清空内容，写入内容
                else
                {
                    // Both branches give the same end result: an existing file is cut to length 0
                    // before writing, so its whole content is replaced instead of only its first
                    // bytes being overwritten.
                    FileStream fs1 = new FileStream(fileFullPath, FileMode.Open, FileAccess.Write);
                    fs1.Seek(0, SeekOrigin.Begin);//定位文件开始位置
                    fs1.SetLength(0);//将文件内容清空
                    StreamWriter sw = new StreamWriter(fs1);
                    if (data != "")
                    {
                        sw.WriteLine(data);
                    }
                    sw.Flush();
                    sw.Close();
                    fs1.Close();
                }
            }
            catch (Exception ex)
            {
                // Any I/O failure is reported in a message box and not rethrown, so callers cannot
                // tell whether the write succeeded.
                MessageBox.Show("文件创建失败:" + ex.Message);
            }
        }
        /// <summary>
        /// 清空文件夹
        /// </summary>
        /// <param name="dirpath"></param>
        public static void clearDirFile(string dirpath)
        {
            try
            {
                // Deletes only the files directly inside dirpath, and subfolders stay. A failure,
                // including a missing folder, stops at that point and leaves any earlier deletions
                // in place before the message is shown.
                DirectoryInfo info = new DirectoryInfo(dirpath);//这里由于权限不用try{}catch()捕获异常的话，程序会崩溃
                FileInfo[] files = info.GetFiles();//获得目录下文件

                foreach (FileInfo a in files)
                {
                    File.Delete(dirpath + "\\" + a.Name);//删除direcotry目录下的所有文件
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(dirpath + "清空文件夹失败：" + ex.Message);
            }
        }



        /// <summary>
        /// 根据条件取用户信息
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static int pageUserNewsxls(string name, string site, string condition)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "Excel(*.xlsx)|*.xlsx|Excel(*.xls)|*.xls";
            fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            fileDialog.Multiselect = false;
            // The sheet is the file named after site, inside a folder of the same name under the
            // startup folder; for example, site A reads A/A.xls.
            fileDialog.FileName = Application.StartupPath + @"\" + site + @"/" + site + @".xls";
            string fileName = fileDialog.FileName;

            string fileType = System.IO.Path.GetExtension(fileName);
            using (DataSet ds = new DataSet())
            {
                string strConn = ""; if (fileType == ".xls")
                    strConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fileName + ";" +
          ";Extended Properties=\"Excel 8.0;HDR=YES;IMEX=1\"";
                else
                    strConn = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + fileName + ";" +
               ";Extended Properties=\"Excel 12.0;HDR=YES;IMEX=1\"";
                string strExcel = "";
                strExcel = " SELECT  * FROM [Sheet1$] ";
                using (OleDbConnection conn = new OleDbConnection(strConn))
                {
                    using (OleDbDataAdapter myCommand = new OleDbDataAdapter(strExcel, conn))
                    {
                        conn.Open();
                        myCommand.Fill(ds, "one");
                        DataTable table = ds.Tables[0];
                        // condition is inserted as-is as the column name in the DataTable filter;
                        // single quotes in name are doubled so the value stays one string literal,
                        // so a'b becomes 'a''b'.
                        DataRow[] dr = table.Select(condition + "= '" + (name ?? "").Replace("'", "''") + "'");
                        // Returns the zero-based position of the first matching row in sheet
                        // order, with the header row not counted because of HDR=YES; dr[0] throws
                        // IndexOutOfRangeException when nothing matches.
                        int rowIndex = table.Rows.IndexOf(dr[0]);
                        return rowIndex;

                    }
                }
            }
        }

        #region 保存到cav中csv文件
        public static string control_text()
        {

            // Also overwrites the shared currentTime as a side effect; the text uses 24-hour time
            // with zero padding, so 9:05:07 in the morning gives "09:05:07".
            currentTime = DateTime.Now;//接收当前时间
            string timeText;
            int currentTime_hour = currentTime.Hour;
            int currentTime_minute = currentTime.Minute;
            int currentTime_second = currentTime.Second;

            timeText = currentTime_hour.ToString("00") + ":" + currentTime_minute.ToString("00") + ":" + currentTime_second.ToString("00");
            return timeText;
        }
        /// <summary>
        /// 文本框输入设置仅输入数字
        /// </summary>
        /// <param name="e"></param>
        public static void keyPressXS_L0(KeyPressEventArgs e, TextBox textBox)
        {
            //这个是C#用Ascall编码来判断是否是输入的数字
            if ((Char.IsNumber(e.KeyChar)) || (e.KeyChar == (char)8))
            {
                // Setting Handled to true drops the key, so only digits and backspace (char 8)
                // reach the box; Char.IsNumber also accepts other Unicode numeric characters, not
                // just 0 to 9.
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        #endregion

        #region 读取用户Excel
        /// <summary>
        /// 根据条件取用户信息
        /// </summary>
        /// <param name="names"></param>
        /// <returns></returns>
        public static DataSet SelectUserNewsXLS(string names = "")
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "Excel(*.xlsx)|*.xlsx|Excel(*.xls)|*.xls";
            fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            fileDialog.Multiselect = false;
            fileDialog.FileName = Application.StartupPath + @"\用户信息/用户信息.xls";
            string fileName = fileDialog.FileName;

            string fileType = System.IO.Path.GetExtension(fileName);
            using (DataSet ds = new DataSet())
            {
                string strConn = ""; if (fileType == ".xls")
                    strConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fileName + ";" +
          ";Extended Properties=\"Excel 8.0;HDR=YES;IMEX=1\"";
                else
                    strConn = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + fileName + ";" +
               ";Extended Properties=\"Excel 12.0;HDR=YES;IMEX=1\"";
                string strExcel = "";
                // Passing "1" leaves out the rows whose 用户名称 is either of the two listed values;
                // any other value, including the default empty string, returns the whole sheet.
                if (names == "1")
                {
                    strExcel = " SELECT * FROM [Sheet1$] where 用户名称 <>'工程师' and 用户名称 <>'操作员'";
                }
                else
                {
                    strExcel = " SELECT * FROM [Sheet1$]";
                }

                using (OleDbConnection conn = new OleDbConnection(strConn))
                {
                    using (OleDbDataAdapter myCommand = new OleDbDataAdapter(strExcel, conn))
                    {
                        conn.Open();
                        // Fill puts the sheet's rows into the first table of the DataSet, named
                        // after the column headers because of HDR=YES.
                        myCommand.Fill(ds);
                        return ds;

                    }
                }
            }
        }
        #endregion

        #region 程序设定Excel读取
        /// <summary>
        /// 根据条件取程序设定
        /// </summary>
        /// <param name="name"></param>
        /// <param name="site"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public static DataSet readProgramSettingsXLS(string name, string site, string condition)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "Excel(*.xlsx)|*.xlsx|Excel(*.xls)|*.xls";
            fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            fileDialog.Multiselect = false;
            fileDialog.FileName = Application.StartupPath + @"\" + site + @"/" + site + @".xls";

            string fileName = fileDialog.FileName;
            string fileType = System.IO.Path.GetExtension(fileName);
            using (DataSet ds = new DataSet())
            {
                string strConn = ""; if (fileType == ".xls")
                    strConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fileName + ";" +
          ";Extended Properties=\"Excel 8.0;HDR=YES;IMEX=1\"";
                else
                    strConn = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + fileName + ";" +
               ";Extended Properties=\"Excel 12.0;HDR=YES;IMEX=1\"";
                string strExcel = "";
                // condition is inserted as the column name, while the value goes through a
                // positional parameter, so every row whose condition column equals name is
                // returned; a null name is matched as an empty string.
                strExcel = " SELECT * FROM [Sheet1$] where  " + condition + "=?";

                using (OleDbConnection conn = new OleDbConnection(strConn))
                {
                    using (OleDbDataAdapter myCommand = new OleDbDataAdapter(strExcel, conn))
                    {
                        myCommand.SelectCommand.Parameters.AddWithValue("@name", name ?? "");
                        conn.Open();
                        myCommand.Fill(ds);
                        return ds;

                    }
                }
            }
        }
        #endregion

        #region 创建历史记录


        public static void ChuangjianHistory(string[] data = null)
        {
            //文件名
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            //排序用文件名
            string path = Application.StartupPath + @"\历史记录/" + date + ".csv";
            // There is one CSV per day in the 历史记录 folder, named by the yyyy-MM-dd date, so the
            // first call of each day creates a new file with a header.
            if (!Directory.Exists(Application.StartupPath + @"\历史记录/"))
            {
                Directory.CreateDirectory(Application.StartupPath + @"\历史记录/");
            }
            //判断文件是否存在，这是为了计算txt文档有多少行
            if (!File.Exists(path))
            {
                //创建新文件并写入文件以及添加表头
                using (StreamWriter sw = new StreamWriter(path, true, System.Text.Encoding.Default))
                {
                    // The header has eight columns; each appended row fills the first column with
                    // its row number and the other seven from data[1] to data[7].
                    StringBuilder strJoin = new StringBuilder();

                    strJoin.Append("序号" + ",");
                    strJoin.Append("时间" + ",");
                    strJoin.Append("程序号" + ",");
                    strJoin.Append("条码" + ",");
                    strJoin.Append("压力值" + ",");
                    strJoin.Append("泄漏值" + ",");
                    strJoin.Append("单位" + ",");
                    strJoin.AppendLine("测试结果");

                    sw.Write(strJoin);
                    sw.Flush();
                    sw.Close();
                }
            }
            //追加写入文件，新建的文件在表头之后写第一行
            {
                // Calling with a null array only makes sure the folder and the header exist.
                if (data != null)
                {
                    //计算行数，txt文档的第一行为表头，不计算
                    int line = CountLines(path);
                    // CountLines includes the header line, so the first data row of a day is
                    // numbered 1, the next 2, and so on; data[0] is never written.
                    FileStream fs = new FileStream(path, FileMode.Append);



                    // data must hold at least eight items; data[1] is written with a single
                    // apostrophe in front of it.
                    string a = line + ",'" + data[1] + "," + data[2] + "," + data[3] + "," + data[4] + "," + data[5] + "," + data[6] + "," + data[7];
                    //替换掉回车换行符，使之不会生成空行
                    a = a.Replace("\n", "");
                    a = a.Replace("\r", "");
                    if (!a.Equals(""))
                    {
                        StreamWriter strr = new StreamWriter(fs);

                        StringBuilder sb = new StringBuilder();
                        // Splitting on ';' and joining again with ',' turns every semicolon inside
                        // any field into another column separator, so a field "A;B" fills two
                        // cells.
                        string[] stringJoin = a.Split(';');
                        for (var i = 0; i < stringJoin.Length; i++)
                        {
                            sb.Append(stringJoin[i]).Append(",");
                        }
                        // Substring drops the final comma added by the loop; Split always returns
                        // at least one piece, so at least one comma is there to remove.
                        var sbLine = sb.ToString().Substring(0, sb.ToString().Length - 1);

                        strr.WriteLine(sbLine);
                        strr.Flush();
                        strr.Close();
                    }
                    fs.Close();
                }
            }
        }



        /// <summary>
        /// Counts every line, header included; an empty file gives 0.
        /// </summary>
        static int CountLines(string fileName)
        {
            int line = 0;
            using (StreamReader sr = File.OpenText(fileName))
            {
                while (sr.ReadLine() != null)
                {
                    line++;
                }
            }
            return line;
        }

        #endregion

        #region 创建日志
        public static void Log(string message)
        {
            //记录的txt的文件路径
            try
            {
                // One log file per day, with the date as part of its name, so all entries for a
                // day collect in the same file.
                string path = Application.StartupPath + DateTime.Now.ToString("yyyy-MM-dd") + "BaseMsg.log";
                // TextWriter.Synchronized serialises calls made through this writer, and
                // File.AppendText adds to the end of the file and creates it if needed.
                using (TextWriter tw = TextWriter.Synchronized(File.AppendText(path)))
                {
                    // WriteLine("\r") writes a carriage return plus a line break, leaving a blank
                    // separator line before each timestamped entry.
                    tw.WriteLine("\r");
                    tw.WriteLine(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + "  " + message);
                    tw.Flush();
                    tw.Close();
                }
            }
            catch (Exception ex)
            {
                // Failing to write the log is shown in a message box and not rethrown.
                MessageBox.Show("Log Create Error:" + ex.Message.ToString());
            }
        }
        #endregion

        #region 读取流程数据
        /// <summary>
        /// 流程数据读取
        /// </summary>
        public static void ProgramParametersArrayRead()
        {
            // ReadAllLines replaces BaseMessageArray completely. The file needs at least two
            // lines, each parsed with float.Parse in the current culture. If the file is missing,
            // the array keeps its earlier contents and only the two bounds get defaults.
            string a = Application.StartupPath + @"基本信息" + ".txt";

            if (File.Exists(Application.StartupPath + @"基本信息" + ".txt"))
            {
                BaseMessageArray = File.ReadAllLines(a, Encoding.UTF8);
                YDataMin = float.Parse(BaseMessageArray[0]);
                YDataMax = float.Parse(BaseMessageArray[1]);
            }
            else
            {
                YDataMin = -10;
                YDataMax = 50;
            }

        }

        public static void ProgramParametersArraySave()
        {

            //基本信息存储路径
            string path2 = Application.StartupPath + @"基本信息" + ".txt";

            // Overwrites the file (append is false) in UTF-8 with one line per array slot, and
            // null slots become empty lines; ToString uses the current culture, which matches
            // float.Parse on reading.
            StreamWriter sw = new StreamWriter(path2, false, Encoding.UTF8);
            //记录压力最小值
            BaseMessageArray[0] = YDataMin.ToString();
            //记录压力最大值
            BaseMessageArray[1] = YDataMax.ToString();

            for (int i = 0; i < BaseMessageArray.Length; i++)
            {
                sw.WriteLine(BaseMessageArray[i]);
            }
            sw.Close();
            sw = null;
        }

        #endregion
        public static void MyExcelDataReader()
        {
        }

        #region 打印数据处理

        /// <summary>
        /// 打印流程数据读取
        /// </summary>
        public static void PrintMessageArrayRead()
        {
            string a = Application.StartupPath + @"打印参数" + ".txt";

            if (File.Exists(Application.StartupPath + @"打印参数" + ".txt"))
            {
                PrintMessageArray = File.ReadAllLines(a, Encoding.UTF8);

                my1QUARIREN = PrintMessageArray[0];
                my296390GI100 = PrintMessageArray[1];
                my3PartNumber = PrintMessageArray[2];
                my4ECUManufacturingDate = PrintMessageArray[3];
                my5SoftwareID = PrintMessageArray[4];
                my6HardwareID = PrintMessageArray[5];
                my7CANDBID = PrintMessageArray[6];
                my8Supplierinformation = PrintMessageArray[7];
                my9SYSTEMManufacturingDate = PrintMessageArray[8];
                my10VehicleName = PrintMessageArray[9];
                my11Manufacturinglocation = PrintMessageArray[10];
                my12ManufacturinglineNo = PrintMessageArray[11];
                my13SerialNumber = PrintMessageArray[12];
                my14PrintName = PrintMessageArray[13];
                my15Printpath = PrintMessageArray[14];
                mySerialNumberMode = bool.Parse(PrintMessageArray[15]);
            }
            else
            {
                // When the file is missing, built-in defaults are set and saved right away, so the
                // next start reads them from the file.
                my1QUARIREN = "QUARIREN";
                my296390GI100 = "96390-GI100";
                my3PartNumber = "96390-GI100";
                my4ECUManufacturingDate = "20191116";
                my5SoftwareID = "0.01";
                my6HardwareID = "0.01";
                my7CANDBID = "0.02";
                my8Supplierinformation = "SZD3";
                my9SYSTEMManufacturingDate = "20191116";
                my10VehicleName = "NE";
                my11Manufacturinglocation = "KOC";
                my12ManufacturinglineNo = "1 LINE";
                my13SerialNumber = "0001";
                my14PrintName = "ZDesigner ZT210-200dpi ZPL";
                my15Printpath = @"D:\mytest3.prn";
                mySerialNumberMode = false;
                PrintMessageArraySave();
            }
        }

        /// <summary>
        /// 存储打印参数
        /// </summary>
        public static void PrintMessageArraySave()
        {
            //方流程存储路径
            string path2 = Application.StartupPath + @"打印参数" + ".txt";

            // Only slots 0 to 15 are refreshed before writing; when the array came from the file,
            // its other lines are written back unchanged.
            StreamWriter sw = new StreamWriter(path2, false, Encoding.UTF8);
            PrintMessageArray[0] = my1QUARIREN;
            PrintMessageArray[1] = my296390GI100;
            PrintMessageArray[2] = my3PartNumber;
            PrintMessageArray[3] = my4ECUManufacturingDate;
            PrintMessageArray[4] = my5SoftwareID;
            PrintMessageArray[5] = my6HardwareID;
            PrintMessageArray[6] = my7CANDBID;
            PrintMessageArray[7] = my8Supplierinformation;
            PrintMessageArray[8] = my9SYSTEMManufacturingDate;
            PrintMessageArray[9] = my10VehicleName;
            PrintMessageArray[10] = my11Manufacturinglocation;
            PrintMessageArray[11] = my12ManufacturinglineNo;
            PrintMessageArray[12] = my13SerialNumber;
            PrintMessageArray[13] = my14PrintName;
            PrintMessageArray[14] = my15Printpath;
            PrintMessageArray[15] = mySerialNumberMode.ToString();

            for (int i = 0; i < PrintMessageArray.Length; i++)
            {
                sw.WriteLine(PrintMessageArray[i]);
            }
            sw.Close();
            sw = null;
        }

        #endregion



        #region 字符与ASII编码转换
        /// <summary>
        /// 可用于修改条码号和需要物料号
        /// 输入：需要转换的字符串，需要转换的ushort个数
        /// 输出：Ushort[]
        /// </summary>
        /// <param name="myStr"></param>
        /// <param name="addCount"></param>
        /// <returns></returns>
        public static ushort[] strConvertAscii(string myStr, int addCount)
        {
            // g is the write position in the byte buffer: a character up to 127 takes one byte,
            // and any other character takes the first two bytes of its Encoding.Default form.
            int g = 0;
            // The buffer holds exactly two bytes per register, and unused bytes stay 0, so a short
            // string is padded with zero bytes up to addCount registers.
            byte[] asciiArray = new byte[addCount * 2];
            ushort[] returnUshort = new ushort[addCount];
            //字符串是汉字
            for (int i = 0; i < myStr.Length; i++)
            {
                if (myStr[i] > 127)
                {
                    string zifu = myStr[i].ToString();
                    byte[] zifuByte = Encoding.Default.GetBytes(zifu);
                    asciiArray[g] = zifuByte[0];
                    asciiArray[g + 1] = zifuByte[1];
                    g = g + 2;
                }
                else
                {
                    asciiArray[g] = (byte)myStr[i];
                    g++;
                }

            }
            for (int i = 0; i < addCount; i++)
            {
                // Each register takes byte 2i as its low byte and byte 2i+1 as its high byte
                // through the overlay, so "AB" with addCount 1 gives 0x4241 and "A" alone gives
                // 0x0041.
                myData.b0 = asciiArray[2 * i];
                myData.b1 = asciiArray[i * 2 + 1];
                returnUshort[i] = myData.us0;
            }
            return returnUshort;
        }

        /// <summary>
        /// 
        /// 
        ///  输入：需要转换的Ushort[]数据，需要转换的字符数量
        ///  输出string
        ///  此函数不可读据中空格（00 00）是会在后面输出空格，格式请自用
        ///  可用于读物料号和条码号
        ///  注意：与文件打开的AsciiConvertstr2不同。
        /// </summary>
        /// <param name="us"></param>
        /// <param name="addCount"></param>
        /// <returns></returns>
        public static string AsciiConvertstr(ushort[] us, int addCount)
        {
            string returnStr = "";
            // The byte buffer is sized from addCount while the copy loop runs over us.Length, so
            // both are expected to match, as they do when StrRead passes num for both.
            byte[] bt = new byte[addCount * 2];
            for (int i = 0; i < us.Length; i++)
            {
                // BitConverter gives the low byte first on little-endian machines, which reverses
                // strConvertAscii's packing, so 0x4241 reads back as 'A' then 'B'.
                byte[] us0Byte = BitConverter.GetBytes(us[i]);
                bt[i * 2] = us0Byte[0];
                bt[i * 2 + 1] = us0Byte[1];

            }
            for (int i = 0; i < bt.Length; i++)
            {
                // Printable ASCII from 32 to 126 is copied as a char. Any other non-zero byte is
                // joined with the next byte into one two-byte Encoding.Default character, and i
                // skips that next byte. A zero byte becomes a space.
                if (bt[i] < 127 && bt[i] > 31)
                {
                    returnStr += ((char)bt[i]);
                }
                else
                {
                    if (bt[i] != 0)
                    {
                        byte[] zifu = new byte[2];
                        zifu[0] = bt[i];
                        zifu[1] = bt[i + 1];
                        string zfring = Encoding.Default.GetString(zifu, 0, 2);
                        returnStr += zfring;
                        i++;
                    }
                    else
                    {
                        returnStr += " ";
                    }
                }
            }
            return returnStr;
        }

        /// <summary>
        /// 
        /// 
        ///  输入：需要转换的Ushort[]数据，需要转换的字符数量
        ///  输出string
        ///  可用于读物料号和条码号，因为中间可能会有预留空位，所以不能替换，请自行在调用方法处处理
        ///  注意：此方法只是针对程序中修改文件打开方法而单独存在的方法
        /// </summary>
        /// <param name="us"></param>
        /// <param name="addCount"></param>
        /// <returns></returns>
        public static string AsciiConvertstr2(ushort[] us, int addCount)
        {
            string returnStr = "";
            byte[] bt = new byte[addCount * 2];
            for (int i = 0; i < us.Length; i++)
            {
                byte[] us0Byte = BitConverter.GetBytes(us[i]);
                // Unlike AsciiConvertstr, the high byte is placed first here, so register 0x4142
                // reads as 'A' then 'B'.
                bt[i * 2] = us0Byte[1];
                bt[i * 2 + 1] = us0Byte[0];
            }
            for (int i = 0; i < bt.Length; i++)
            {
                if (bt[i] < 127 && bt[i] > 31)
                {
                    returnStr += ((char)bt[i]);
                }
                else
                {
                    if (bt[i] != 0)
                    {
                        byte[] zifu = new byte[2];
                        zifu[0] = bt[i];
                        zifu[1] = bt[i + 1];
                        string zfring = Encoding.Default.GetString(zifu, 0, 2);
                        returnStr += zfring;
                        i++;
                    }
                    else
                    {
                        // Zero bytes add nothing here, so padding simply disappears instead of
                        // turning into spaces as in AsciiConvertstr.
                        returnStr += "";
                    }
                }
            }
            return returnStr;
        }
        #endregion

        #region 针对shou以及SL写入条码，物料号

        /// <summary>
        /// 对保持寄存器寄存器写入字符
        /// 输入：从机地址、启始地址（为ushort数据地址）、字符串数量，字符串
        /// </summary>
        /// <param name="slaveAdd"></param>
        /// <param name="startAdd"></param>
        /// <param name="num"></param>
        /// <param name="str"></param>
        public static void StrWrite(byte slaveAdd, ushort startAdd, ushort num, string str)
        {
            // num is the register count, so at most 2*num bytes of str are sent; a shorter string
            // is padded with zero bytes.
            strLock = true;
            ushort[] writerUshort = strConvertAscii(str, num);

            try
            {
                master.WriteMultipleRegisters(slaveAdd, startAdd, writerUshort);//
            }
            finally
            {
                strLock = false;
            }
        }
        /// <summary>
        /// 对保持寄存器寄存器读取字符
        /// 输入：从机地址、启始地址（为ushort数据地址）、字符串数量
        /// 输出：string
        /// </summary>
        /// <param name="slaveAdd"></param>
        /// <param name="startAdd"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public static string StrRead(byte slaveAdd, ushort startAdd, ushort num)
        {
            // Reads num registers and decodes them; Replace removes the spaces that
            // AsciiConvertstr made from zero bytes, and it also removes any real spaces in the
            // text.
            ushort[] readUshort = master.ReadHoldingRegisters(slaveAdd, startAdd, num);
            string rr = AsciiConvertstr(readUshort, num);
            return rr.Replace(" ", "");
        }

        #endregion

        /// <summary>
        /// 打开csv表格文件
        /// 输入 string filePath 文件路径  
        /// 输出 DataTable
        /// </summary>
        public static DataTable OpenCSV(string filePath)
        {
            // GetType reads the whole file once to detect its encoding before this method opens it
            // a second time to read the rows.
            Encoding encoding = GetType(filePath);
            DataTable dt = new DataTable();

            FileStream fs = new FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            StreamReader sr = new StreamReader(fs, encoding);

            //记录每次读取的一行记录
            string strLine = "";
            //记录每行记录中的各字段内容
            string[] aryLine = null;
            string[] tableHead = null;
            //标示列数
            int columnCount = 0;
            //标示是否是读取的第一行
            bool IsFirst = true;
            //逐行读取CSV中的数据
            while ((strLine = sr.ReadLine()) != null)
            {
                if (IsFirst == true)
                {
                    // The first line supplies the column names, and every column is typed as
                    // string.
                    tableHead = strLine.Split(',');
                    IsFirst = false;
                    columnCount = tableHead.Length;
                    //创建列
                    for (int i = 0; i < columnCount; i++)
                    {
                        DataColumn dc = new DataColumn(tableHead[i]);
                        dt.Columns.Add(dc);
                    }
                }
                else
                {
                    // Fields are split on every comma with no handling of quotes; each row must
                    // have at least as many fields as the header, and any extra fields are
                    // ignored.
                    aryLine = strLine.Split(',');
                    DataRow dr = dt.NewRow();
                    for (int j = 0; j < columnCount; j++)
                    {
                        dr[j] = aryLine[j];
                    }
                    dt.Rows.Add(dr);
                }
            }
            if (aryLine != null && aryLine.Length > 0)
            {
                // The sort is set only on DefaultView and compares strings, so "10" sorts before
                // "2"; dt.Rows keep file order, and no sort is set when there are no data rows.
                dt.DefaultView.Sort = tableHead[0] + " " + "asc";
            }

            sr.Close();
            fs.Close();
            return dt;
        }
        /// <summary>
        /// 给定文件的路径，读取文件的二进制数据，判断文件的编码类型
        /// </summary>
        /// <param name="FILE_NAME">文件路径</param>
        /// <returns>文件的编码类型</returns>
        public static System.Text.Encoding GetType(string FILE_NAME)
        {
            // Opens the file read-only only to detect its encoding, and closes it before
            // returning.
            FileStream fs = new FileStream(FILE_NAME, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            Encoding r = GetType(fs);
            fs.Close();
            return r;
        }

        /// <summary>
        /// 通过给定的文件流，判断文件的编码类型
        /// </summary>
        /// <param name="fs">文件流</param>
        /// <returns>文件的编码类型</returns>
        public static System.Text.Encoding GetType(FileStream fs)
        {
            byte[] Unicode = new byte[] { 0xFF, 0xFE, 0x41 };
            byte[] UnicodeBIG = new byte[] { 0xFE, 0xFF, 0x00 };
            byte[] UTF8 = new byte[] { 0xEF, 0xBB, 0xBF }; //带BOM 
            // Encoding.Default is kept when neither the UTF-8 test nor the byte-order checks below
            // match.
            Encoding reVal = Encoding.Default;

            BinaryReader r = new BinaryReader(fs, System.Text.Encoding.Default);
            int i;
            int.TryParse(fs.Length.ToString(), out i);
            // The whole stream is read into memory so that IsUTF8Bytes can check every byte.
            byte[] ss = r.ReadBytes(i);
            // A valid UTF-8 byte run or the EF BB BF byte-order mark selects UTF-8. Pure ASCII
            // also passes IsUTF8Bytes, so an ASCII file is read as UTF-8, which decodes ASCII the
            // same way.
            if (IsUTF8Bytes(ss) || (ss[0] == 0xEF && ss[1] == 0xBB && ss[2] == 0xBF))
            {
                reVal = Encoding.UTF8;
            }
            else if (ss[0] == 0xFE && ss[1] == 0xFF && ss[2] == 0x00)
            {
                reVal = Encoding.BigEndianUnicode;
            }
            else if (ss[0] == 0xFF && ss[1] == 0xFE && ss[2] == 0x41)
            {
                reVal = Encoding.Unicode;
            }
            r.Close();
            return reVal;

        }

        /// <summary>
        /// 判断是否是不带 BOM 的 UTF8 格式
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static bool IsUTF8Bytes(byte[] data)
        {
            // charByteCounter holds how many bytes the current character still needs, counting the
            // byte in hand; 1 means the next byte must start a new character.
            int charByteCounter = 1;　 //计算当前正分析的字符应还有的字节数
            byte curByte; //当前分析的字节.
            for (int i = 0; i < data.Length; i++)
            {
                curByte = data[i];
                if (charByteCounter == 1)
                {
                    if (curByte >= 0x80)
                    {
                        //判断当前
                        while (((curByte <<= 1) & 0x80) != 0)
                        {
                            // Counts the leading 1 bits of a lead byte: E4 (1110 0100) gives a
                            // counter of 3, so two continuation bytes must follow; 0xFF reaches 8,
                            // which is over 6 and fails.
                            charByteCounter++;
                        }
                        //标记位首位若为非0 则至少以2个1开始　如:110XXXXX...........1111110X　
                        if (charByteCounter == 1 || charByteCounter > 6)
                        {
                            // A lead byte of the form 10xxxxxx leaves the counter at 1, because a
                            // continuation byte cannot start a character, so the data is rejected.
                            return false;
                        }
                    }
                }
                else
                {
                    //若是UTF-8 此时第一位必须为1
                    if ((curByte & 0xC0) != 0x80)
                    {
                        // Every continuation byte must have the form 10xxxxxx; each one found
                        // lowers the number of bytes still needed by one.
                        return false;
                    }
                    charByteCounter--;
                }
            }
            if (charByteCounter > 1)
            {
                // Data that ends in the middle of a character throws instead of returning false,
                // and neither GetType nor OpenCSV catches this exception.
                throw new Exception("非预期的byte格式");
            }
            return true;
        }

        /// <summary>
        /// 导出带条件查询OLE EXCEL
        /// </summary>
        /// <param name="path">excel路径</param>
        /// <param name="fileName">表名</param>
        /// <param name="start">起始行数</param>
        /// <param name="end">结束行数</param>
        /// <returns>返回DATATABLE</returns>
        public static DataTable ImportOutlooExpByOleDB(string path, string fileName, int start, int end, int amount = 0)
        {
            // Jet's text driver treats path as a folder and fileName as the table, meaning the
            // delimited file inside that folder; HDR=Yes makes the first line the column names,
            // such as 序号 and 时间, used in the queries below.
            string strCon = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";Extended Properties=\"text;HDR=Yes;FMT=Delimited\"";

            OleDbConnection conn = new OleDbConnection(strCon);

            // Open runs outside the try block, so a connection failure reaches the caller, while
            // query failures below are absorbed.
            conn.Open();
            DataTable Dt = new DataTable();
            try
            {
                string strCom = "";
                // end is the TOP count, which is the page size, and start is how many rows the NOT
                // IN subquery skips; start 30 with end 15 returns at most 15 rows whose 序号 is not
                // among the first 30.
                if (start == 1)
                {

                    // On the first page with amount at most 15, no rows are skipped; with more
                    // than 15, the subquery skips the first row in 时间 order.
                    if (amount <= 15)
                    {
                        strCom = " SELECT top " + end + " * FROM [" + fileName + "]";
                    }
                    else
                    {
                        strCom = " SELECT top " + end + " * FROM [" + fileName + "] where 序号 not in (select top " + start + " 序号 from [" + fileName + "] order by  时间 )   ";
                    }

                }
                else
                {
                    strCom = " SELECT top " + end + " * FROM [" + fileName + "] where 序号 not in (select top " + start + " 序号 from [" + fileName + "])   ";

                }



                DataSet ds = new DataSet();
                OleDbDataAdapter OleDA = new OleDbDataAdapter(strCom, conn);
                OleDA.Fill(ds, fileName);
                Dt = ds.Tables[0];
                return Dt;

            }
            catch (Exception)
            {
                // Any query error returns the empty DataTable created above instead of throwing.
                return Dt;
            }
            finally
            {
                // Disposing the connection in finally closes it on both the success path and the
                // error path.
                conn.Dispose();
            }
        }
    }
}
