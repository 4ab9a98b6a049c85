// Stand-in for the leak-test instrument: a Modbus TCP server on 127.0.0.1 that keeps holding
// registers in memory and answers functions 03 (read) and 16 (write). Any other function gets
// exception 01, a count over 123 exception 03, a range past the registers exception 02.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Brinonor.Device
{
    public class Program
    {
        private static readonly ushort[] 保持寄存器 = new ushort[10000];

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 9998;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("仪器替身在 127.0.0.1:" + port + " 上等待连接");
            Serve(listener);
        }

        /// <summary>
        /// Accepts clients until the listener is stopped, each on its own thread.
        /// </summary>
        public static void Serve(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                Thread thread = new Thread(() => Answer(client));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// Answers one request after another until the client closes the connection.
        /// </summary>
        private static void Answer(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                BinaryReader reader = new BinaryReader(stream);
                try
                {
                    while (true)
                    {
                        byte[] header = reader.ReadBytes(7);
                        if (header.Length < 7)
                        {
                            return;
                        }
                        byte[] answer = Handle(reader.ReadBytes((header[4] << 8 | header[5]) - 1));
                        header[4] = (byte)((answer.Length + 1) >> 8);
                        header[5] = (byte)(answer.Length + 1);
                        stream.Write(header, 0, 7);
                        stream.Write(answer, 0, answer.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static byte[] Handle(byte[] pdu)
        {
            int start = pdu[1] << 8 | pdu[2];
            int count = pdu[3] << 8 | pdu[4];
            if (pdu[0] != 3 && pdu[0] != 16)
            {
                return new byte[] { (byte)(pdu[0] | 0x80), 1 };
            }
            // Reads are capped at 123 registers here as well, whereas the Modbus specification
            // allows function 03 to read up to 125 registers in one request.
            if (count == 0 || count > 123)
            {
                return new byte[] { (byte)(pdu[0] | 0x80), 3 };
            }
            if (start + count > 保持寄存器.Length)
            {
                return new byte[] { (byte)(pdu[0] | 0x80), 2 };
            }
            lock (保持寄存器)
            {
                if (pdu[0] == 3)
                {
                    byte[] answer = new byte[2 + count * 2];
                    answer[0] = 3;
                    answer[1] = (byte)(count * 2);
                    for (int i = 0; i < count; i++)
                    {
                        answer[2 + i * 2] = (byte)(保持寄存器[start + i] >> 8);
                        answer[3 + i * 2] = (byte)保持寄存器[start + i];
                    }
                    return answer;
                }
                // The byte count in pdu[5] is never checked against count, unlike the Modbus
                // specification, where a device answers function 16 with exception 03 when that
                // byte count is not twice the register count.
                for (int i = 0; i < count; i++)
                {
                    保持寄存器[start + i] = (ushort)(pdu[6 + i * 2] << 8 | pdu[7 + i * 2]);
                }
                return new byte[] { 16, pdu[1], pdu[2], pdu[3], pdu[4] };
            }
        }
    }
}
