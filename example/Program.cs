/*
 * Connects to the instrument at the address in the first argument and, if given, the port in the
 * second, then writes a barcode into its registers and reads it back. It appends one test row to
 * today's history CSV, prints the first page of that file, lists the users, logs the run and
 * closes the connection. The static client and master are set before StrWrite and StrRead run, in
 * the same order the tests use.
 */
using Brinonor;
using Modbus.Device;
using System;
using System.Data;
using System.Net.Sockets;

namespace Brinonor.Example
{
    /// <summary>
    /// 示例：像程序的窗体一样使用 CommonVariable。第一个参数是仪器的 IP 地址，第二个是端口。
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            CommonVariable.IP地址 = args[0];
            // Without a second argument the port keeps whatever value CommonVariable.IP端口 already
            // holds.
            if (args.Length > 1)
            {
                CommonVariable.IP端口 = int.Parse(args[1]);
            }
            CommonVariable.client = new TcpClient(CommonVariable.IP地址, CommonVariable.IP端口);
            CommonVariable.master = ModbusIpMaster.CreateIp(CommonVariable.client);

            CommonVariable.StrWrite(1, 0, 10, "SN20261215");
            string 条码 = CommonVariable.StrRead(1, 0, 10);
            Console.WriteLine("仪器中的条码：" + 条码);

            // The tests show that the first element is replaced by a running number in the file,
            // so leaving it empty here loses nothing.
            CommonVariable.ChuangjianHistory(new string[] { "", CommonVariable.control_text(), "1", 条码, "100.5", "0.02", "Pa", "OK" });
            DataTable 历史 = CommonVariable.ImportOutlooExpByOleDB(System.Windows.Forms.Application.StartupPath + @"\历史记录/", DateTime.Now.ToString("yyyy-MM-dd") + ".csv", 1, 15);
            foreach (DataRow row in 历史.Rows)
            {
                Console.WriteLine("历史记录：" + string.Join(" ", row.ItemArray));
            }

            foreach (DataRow row in CommonVariable.SelectUserNewsXLS().Tables[0].Rows)
            {
                Console.WriteLine("用户：" + row["用户名称"] + " " + row["用户描述"]);
            }

            CommonVariable.Log("示例已测试条码 " + 条码);
            Console.WriteLine("日志已写入");
            CommonVariable.client.Close();
        }
    }
}
