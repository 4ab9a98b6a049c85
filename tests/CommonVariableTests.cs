/*
 * Exercises the static helpers of CommonVariable against real files under the application start
 * folder and against an in-process Modbus server. 写工作簿 builds workbooks with NPOI. 改用户表 wraps any
 * change to the shipped user workbook and restores it even when an assertion fails. Most tests
 * create, overwrite or delete their dated history, log and parameter files before they check them,
 * so they need a writable start folder. The register test starts Device.Program.Serve on a free
 * loopback port and points CommonVariable's client and master at it.
 */
using Brinonor;
using Modbus.Device;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// CommonVariable keeps its state in static fields, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brinonor.Tests
{
    public class CommonVariableTests
    {
        /// <summary>
        /// Every path in these tests is built from this folder, which is where CommonVariable's
        /// file helpers are expected to look.
        /// </summary>
        private static readonly string 启动目录 = Application.StartupPath;
        private static readonly string 用户表 = Path.Combine(启动目录, "用户信息", "用户信息.xls");

        /// <summary>
        /// Each inner array becomes one row of text cells, starting at row 0, so the first array is
        /// the header. The folder is created first, and FileMode.Create replaces any existing file.
        /// </summary>
        private static void 写工作簿(string path, params string[][] rows)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            for (int i = 0; i < rows.Length; i++)
            {
                IRow row = sheet.CreateRow(i);
                for (int j = 0; j < rows[i].Length; j++)
                {
                    row.CreateCell(j).SetCellValue(rows[i][j]);
                }
            }
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                workbook.Write(fs);
            }
        }

        /// <summary>
        /// Runs action against the shipped user workbook and puts the file back afterwards.
        /// </summary>
        private static void 改用户表(Action action)
        {
            // The whole file is read up front, so anything the action does to the workbook is
            // undone byte for byte in finally, even if the action leaves the file unreadable.
            byte[] shipped = File.ReadAllBytes(用户表);
            try
            {
                action();
            }
            finally
            {
                File.WriteAllBytes(用户表, shipped);
            }
        }

        private static string[] 用户(string 名称)
        {
            // Single throws unless exactly one row has the name, so every lookup also checks that
            // names stay unique. The result is the password followed by the description.
            DataRow row = CommonVariable.SelectUserNewsXLS().Tables[0].Select("用户名称 = '" + 名称 + "'").Single();
            return new[] { row["用户密码"].ToString(), row["用户描述"].ToString() };
        }

        [Fact]
        public void 列出用户时names为1去掉内置账户()
        {
            // The shipped workbook is expected to hold exactly these two users, in this order.
            Assert.Equal(new[] { "工程师", "操作员" }, CommonVariable.SelectUserNewsXLS().Tables[0].Rows.Cast<DataRow>().Select(r => r["用户名称"].ToString()));
            改用户表(() =>
            {
                // Three users are written, with a new name between the two shipped ones. Without
                // an argument all three come back; with "1" only the new one is left, so the two
                // shipped names are the ones dropped.
                写工作簿(用户表, new[] { "用户名称", "用户密码", "用户描述" }, new[] { "工程师", "1", "a" }, new[] { "张三", "2", "b" }, new[] { "操作员", "3", "c" });
                Assert.Equal(3, CommonVariable.SelectUserNewsXLS().Tables[0].Rows.Count);
                DataTable table = CommonVariable.SelectUserNewsXLS("1").Tables[0];
                Assert.Equal("张三", table.Rows.Cast<DataRow>().Single()["用户名称"]);
            });
        }

        [Fact]
        public void 修改密码按登录用户或按bios修改密码和描述()
        {
            改用户表(() =>
            {
                // With only a password, updateUserNewsXLS changes the row of the user named in
                // AutoSizeFormClass.name. The shipped 工程师 row is expected to keep an empty
                // password, and both rows keep the description 内置账户.
                AutoSizeFormClass.name = "操作员";
                CommonVariable.updateUserNewsXLS("654321");
                Assert.Equal(new[] { "654321", "内置账户" }, 用户("操作员"));
                Assert.Equal(new[] { "", "内置账户" }, 用户("工程师"));

                // With a name array and an empty password, the array is read as name, description,
                // password: 工程师 gets the password it's and the description 调试用. The apostrophe
                // must come through unchanged, and the earlier change to 操作员 must survive.
                CommonVariable.updateUserNewsXLS("", new[] { "工程师", "调试用", "it's" });
                Assert.Equal(new[] { "it's", "调试用" }, 用户("工程师"));
                Assert.Equal("654321", 用户("操作员")[0]);
            });
        }

        private static void 写程序设定()
        {
            // A1 appears at data rows 0 and 2 and O'B at row 1, so the lookups can be checked for
            // first match, duplicates and a quote in the key.
            写工作簿(Path.Combine(启动目录, "程序设定", "程序设定.xls"),
                new[] { "程序名", "设定压力" }, new[] { "A1", "100" }, new[] { "O'B", "200" }, new[] { "A1", "300" });
        }

        [Fact]
        public void 程序设定表按名称找行位置()
        {
            写程序设定();
            // The result is the zero-based data row, with the header not counted. O'B gives 1, and
            // the duplicated A1 gives 0, its first match. An unknown name throws
            // IndexOutOfRangeException rather than returning a marker value.
            Assert.Equal(1, CommonVariable.pageUserNewsxls("O'B", "程序设定", "程序名"));
            Assert.Equal(0, CommonVariable.pageUserNewsxls("A1", "程序设定", "程序名"));
            Assert.Throws<IndexOutOfRangeException>(() => CommonVariable.pageUserNewsxls("无", "程序设定", "程序名"));
        }

        [Fact]
        public void 程序设定表读取条件相等的行()
        {
            写程序设定();
            // Both A1 rows come back in file order, 100 then 300. A value shaped like an OR clause
            // matches nothing, so it is compared as plain text. A table name with no workbook
            // behind it raises an IOException.
            DataTable table = CommonVariable.readProgramSettingsXLS("A1", "程序设定", "程序名").Tables[0];
            Assert.Equal(new[] { "100", "300" }, table.Rows.Cast<DataRow>().Select(r => r["设定压力"].ToString()));
            Assert.Empty(CommonVariable.readProgramSettingsXLS("O'B' or '1'='1", "程序设定", "程序名").Tables[0].Rows);
            Assert.ThrowsAny<IOException>(() => CommonVariable.readProgramSettingsXLS("A1", "没有的表", "程序名"));
        }

        [Fact]
        public void 当天第一条测试结果在表头之后编号为1()
        {
            // The file name is today's date, so deleting it gives this run a fresh file.
            string 文件 = Path.Combine(启动目录, "历史记录", DateTime.Now.ToString("yyyy-MM-dd") + ".csv");
            File.Delete(文件);
            // Called with no row, ChuangjianHistory only creates the file, holding just the header
            // line.
            CommonVariable.ChuangjianHistory();
            Assert.Single(File.ReadAllLines(文件));

            File.Delete(文件);
            // The passed "x" is replaced by a number that starts at 1 after the header, and the
            // time is stored with a leading apostrophe. Lines are read with Encoding.Default, so
            // the header must be written in that encoding to compare equal.
            CommonVariable.ChuangjianHistory(new[] { "x", "08:00:00", "1", "SN1", "100", "0.1", "Pa", "OK" });
            CommonVariable.ChuangjianHistory(new[] { "x", "08:00:05", "2", "SN2", "100", "0.2", "Pa", "NG" });
            string[] lines = File.ReadAllLines(文件, Encoding.Default);
            Assert.Equal("序号,时间,程序号,条码,压力值,泄漏值,单位,测试结果", lines[0]);
            Assert.Equal("1,'08:00:00,1,SN1,100,0.1,Pa,OK", lines[1]);
            Assert.Equal("2,'08:00:05,2,SN2,100,0.2,Pa,NG", lines[2]);
        }

        [Fact]
        public void 历史记录分页()
        {
            string 目录 = Path.Combine(启动目录, "分页");
            Directory.CreateDirectory(目录);
            // Row 3 has the earliest time; the others follow file order.
            File.WriteAllLines(Path.Combine(目录, "h.csv"), new[] { "序号,时间,条码" }
                .Concat(Enumerable.Range(1, 20).Select(i => i + ",'08:" + (i == 3 ? 0 : 10 + i) + ",SN" + i)), Encoding.Default);
            Func<DataTable, string> 序号 = t => string.Join(" ", t.Rows.Cast<DataRow>().Select(r => r["序号"]));

            // With 1 and 5 the first five rows come back in file order.
            Assert.Equal("1 2 3 4 5", 序号(CommonVariable.ImportOutlooExpByOleDB(目录, "h.csv", 1, 5)));
            // With 20 as the fifth argument the page becomes 1 2 4 5 6: row 3, the one with the
            // earliest time, is left out.
            Assert.Equal("1 2 4 5 6", 序号(CommonVariable.ImportOutlooExpByOleDB(目录, "h.csv", 1, 5, 20)));
            // Asking with 15 and 15 gives only rows 16 to 20, because the file ends at row 20.
            Assert.Equal("16 17 18 19 20", 序号(CommonVariable.ImportOutlooExpByOleDB(目录, "h.csv", 15, 15)));
            // A file that does not exist gives an empty table rather than an exception.
            Assert.Empty(CommonVariable.ImportOutlooExpByOleDB(目录, "无.csv", 1, 15).Rows);
        }

        [Fact]
        public void 打开CSV并识别编码()
        {
            string 文件 = Path.Combine(启动目录, "打开.csv");
            // The file has no byte order mark, so OpenCSV must read the Chinese text correctly
            // without one. Rows keep file order, while DefaultView[0] is the row with 序号 1, so the
            // view is ordered differently from the rows.
            File.WriteAllText(文件, "序号,条码\r\n2,条码二\r\n1,条码一\r\n", new UTF8Encoding(false));
            DataTable table = CommonVariable.OpenCSV(文件);
            Assert.Equal("条码二", table.Rows[0]["条码"]);
            Assert.Equal("1", table.DefaultView[0]["序号"]);

            // GetType(string) here is CommonVariable's static method, not object.GetType. Each
            // write replaces the file, and the three contents must give Encoding.Unicode, then
            // BigEndianUnicode, then an exception.
            File.WriteAllBytes(文件, new byte[] { 0xFF, 0xFE, 0x41, 0x00 });
            Assert.Equal(Encoding.Unicode, CommonVariable.GetType(文件));
            File.WriteAllBytes(文件, new byte[] { 0xFE, 0xFF, 0x00, 0x41 });
            Assert.Equal(Encoding.BigEndianUnicode, CommonVariable.GetType(文件));
            File.WriteAllBytes(文件, new byte[] { 0x41, 0xE6, 0x9D });
            Assert.ThrowsAny<Exception>(() => CommonVariable.GetType(文件));
        }

        [Fact]
        public void 日志追加到当天文件()
        {
            // The start folder and the dated file name are joined by plain concatenation, with no
            // separator added.
            string 文件 = 启动目录 + DateTime.Now.ToString("yyyy-MM-dd") + "BaseMsg.log";
            File.Delete(文件);
            CommonVariable.Log("第一条");
            CommonVariable.Log("第二条");
            // Blank lines are dropped before counting, so the log format may add empty lines. Each
            // entry must end with two spaces followed by the message.
            string[] lines = File.ReadAllLines(文件).Where(l => l.Trim() != "").ToArray();
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("  第二条", lines[1]);
        }

        [Fact]
        public void 保存并读回曲线Y范围()
        {
            // With 基本信息.txt missing, reading is expected to fall back to -10 and 50.
            File.Delete(启动目录 + "基本信息.txt");
            CommonVariable.ProgramParametersArrayRead();
            Assert.Equal(-10, CommonVariable.YDataMin);
            Assert.Equal(50, CommonVariable.YDataMax);

            // The values are zeroed after saving, so the read that follows passes only if it
            // restores -2.5 and 120 from the file.
            CommonVariable.YDataMin = -2.5f;
            CommonVariable.YDataMax = 120;
            CommonVariable.ProgramParametersArraySave();
            CommonVariable.YDataMin = 0;
            CommonVariable.YDataMax = 0;
            CommonVariable.ProgramParametersArrayRead();
            Assert.Equal(-2.5f, CommonVariable.YDataMin);
            Assert.Equal(120, CommonVariable.YDataMax);
        }

        [Fact]
        public void 打印参数缺文件时写入默认值并能保存()
        {
            string 文件 = 启动目录 + "打印参数.txt";
            File.Delete(文件);
            // With no file, the read is expected to write one full of defaults, with 0001 on its
            // 13th line (index 12), and to load that value into my13SerialNumber.
            CommonVariable.PrintMessageArrayRead();
            Assert.Equal("0001", CommonVariable.my13SerialNumber);
            Assert.Equal("0001", File.ReadAllLines(文件)[12]);

            CommonVariable.my13SerialNumber = "0042";
            CommonVariable.mySerialNumberMode = true;
            CommonVariable.PrintMessageArraySave();
            // The fields are cleared so that they can only come back from the saved file.
            // my1QUARIREN must still read as its default after the save.
            CommonVariable.my13SerialNumber = null;
            CommonVariable.mySerialNumberMode = false;
            CommonVariable.PrintMessageArrayRead();
            Assert.Equal("0042", CommonVariable.my13SerialNumber);
            Assert.True(CommonVariable.mySerialNumberMode);
            Assert.Equal("QUARIREN", CommonVariable.my1QUARIREN);
        }

        [Fact]
        public void 建文件夹写文本和清空文件夹()
        {
            string 目录 = Path.Combine(启动目录, "文件", "子");
            CommonVariable.CreateDir(目录);
            Assert.True(Directory.Exists(目录));

            // The second, shorter write must replace the whole file rather than overwrite only its
            // start, and each write ends with a newline.
            CommonVariable.CreateOrWriteTxt(目录, "记录", "很长的第一次内容");
            CommonVariable.CreateOrWriteTxt(目录, "记录", "短");
            Assert.Equal("短" + Environment.NewLine, File.ReadAllText(Path.Combine(目录, "记录.txt")));

            // clearDirFile must delete the files in the folder but leave its subfolders in place.
            Directory.CreateDirectory(Path.Combine(目录, "留下"));
            CommonVariable.clearDirFile(目录);
            Assert.Empty(Directory.GetFiles(目录));
            Assert.True(Directory.Exists(Path.Combine(目录, "留下")));
        }

        [Fact]
        public void 文字与寄存器互转()
        {
            // Two characters are packed into each register with the first in the low byte, so "AB"
            // gives 0x4241 and "1" gives 0x0031; registers left over stay 0.
            ushort[] words = CommonVariable.strConvertAscii("AB1", 3);
            Assert.Equal(new ushort[] { 0x4241, 0x0031, 0 }, words);
            // AsciiConvertstr gives two characters per register, six in all, with the zero bytes
            // showing as spaces. AsciiConvertstr2 reads the high byte first and drops zeros, which
            // gives "BA1".
            Assert.Equal("AB1   ", CommonVariable.AsciiConvertstr(words, 3));
            Assert.Equal("BA1", CommonVariable.AsciiConvertstr2(words, 3));
            // "ABC" needs two registers but only one is allowed, so the packing runs past the
            // array and throws.
            Assert.Throws<IndexOutOfRangeException>(() => CommonVariable.strConvertAscii("ABC", 1));
        }

        [Fact]
        public void 条码写入仪器后读回原文()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            // Serve runs on a background thread, and stopping the listener in finally makes its
            // accept call fail, which ends the loop.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() => Device.Program.Serve(listener)) { IsBackground = true }.Start();
            try
            {
                CommonVariable.IP地址 = "127.0.0.1";
                CommonVariable.IP端口 = ((IPEndPoint)listener.LocalEndpoint).Port;
                CommonVariable.client = new TcpClient(CommonVariable.IP地址, CommonVariable.IP端口);
                CommonVariable.master = ModbusIpMaster.CreateIp(CommonVariable.client);

                // Writing AB12 into 10 registers starting at 100 and reading it back must give the
                // text without padding, and strLock must be false again afterwards.
                CommonVariable.StrWrite(1, 100, 10, "AB12");
                Assert.Equal("AB12", CommonVariable.StrRead(1, 100, 10));
                Assert.False(CommonVariable.strLock);
                // Ten registers starting at 9995 run past the 10000 the server holds, and the
                // server's error reply must show up as an IOException from StrRead.
                Assert.ThrowsAny<IOException>(() => CommonVariable.StrRead(1, 9995, 10));
            }
            finally
            {
                CommonVariable.client.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void 时间为时分秒()
        {
            string text = CommonVariable.control_text();
            Assert.Matches(@"^\d\d:\d\d:\d\d$", text);
            // The text must equal currentTime formatted the same way, so currentTime holds the
            // moment the text was made from.
            Assert.Equal(CommonVariable.currentTime.ToString("HH:mm:ss"), text);
        }

        [Fact]
        public void 文本框只收数字和退格()
        {
            TextBox textBox = new TextBox();
            foreach (char key in new[] { '7', '\b', 'a', '.' })
            {
                KeyPressEventArgs e = new KeyPressEventArgs(key);
                CommonVariable.keyPressXS_L0(e, textBox);
                // Only digits and backspace pass. 'a' and '.' must come back with Handled set,
                // which stops the TextBox from taking them.
                Assert.Equal(!char.IsDigit(key) && key != '\b', e.Handled);
            }
        }
    }
}
