// Stand-in for the Modbus TCP client library named by `using Modbus.Device;` (no Modbus package
// is served here). It holds only what CommonVariable calls and sends real Modbus TCP frames
// (MBAP header, functions 03 and 16) over the client's stream.
using System;
using System.IO;
using System.Net.Sockets;

namespace Modbus.Device
{
    /// <summary>
    /// Sends Modbus TCP requests for functions 03 and 16 one at a time over the client's stream and
    /// checks each answer's transaction number and function code; a slave exception answer throws
    /// IOException here, where NModbus throws SlaveException.
    /// </summary>
    public class ModbusIpMaster
    {
        private readonly NetworkStream stream;
        private ushort transactionId;

        private ModbusIpMaster(TcpClient client)
        {
            stream = client.GetStream();
        }

        public static ModbusIpMaster CreateIp(TcpClient client)
        {
            return new ModbusIpMaster(client);
        }

        /// <summary>
        /// 功能码 03：读保持寄存器
        /// </summary>
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            // Any register count is sent as given, whereas NModbus rejects a count outside 1 to
            // 125 with ArgumentException.
            byte[] answer = Request(slaveAddress, new byte[] { 3, (byte)(startAddress >> 8), (byte)startAddress, (byte)(numberOfPoints >> 8), (byte)numberOfPoints });
            if (answer.Length < 2 || answer[1] != numberOfPoints * 2 || answer.Length != 2 + answer[1])
            {
                throw new IOException("寄存器应答长度不符");
            }
            ushort[] registers = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
            {
                registers[i] = (ushort)(answer[2 + i * 2] << 8 | answer[3 + i * 2]);
            }
            return registers;
        }

        /// <summary>
        /// 功能码 16：写多个保持寄存器
        /// </summary>
        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            byte[] pdu = new byte[6 + data.Length * 2];
            pdu[0] = 16;
            pdu[1] = (byte)(startAddress >> 8);
            pdu[2] = (byte)startAddress;
            pdu[3] = (byte)(data.Length >> 8);
            pdu[4] = (byte)data.Length;
            pdu[5] = (byte)(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                pdu[6 + i * 2] = (byte)(data[i] >> 8);
                pdu[7 + i * 2] = (byte)data[i];
            }
            Request(slaveAddress, pdu);
        }

        /// <summary>
        /// Sends one PDU behind an MBAP header and returns the answer's PDU. An exception answer
        /// (function code with bit 0x80) becomes an exception.
        /// </summary>
        private byte[] Request(byte slaveAddress, byte[] pdu)
        {
            transactionId++;
            byte[] frame = new byte[7 + pdu.Length];
            frame[0] = (byte)(transactionId >> 8);
            frame[1] = (byte)transactionId;
            frame[4] = (byte)((pdu.Length + 1) >> 8);
            frame[5] = (byte)(pdu.Length + 1);
            frame[6] = slaveAddress;
            Array.Copy(pdu, 0, frame, 7, pdu.Length);
            stream.Write(frame, 0, frame.Length);

            byte[] header = ReadExactly(7);
            if ((header[0] << 8 | header[1]) != transactionId)
            {
                throw new IOException("应答的事务号不符");
            }
            byte[] answer = ReadExactly((header[4] << 8 | header[5]) - 1);
            if (answer[0] == (pdu[0] | 0x80))
            {
                throw new IOException("从站异常应答，功能码 " + pdu[0] + "，异常码 " + answer[1]);
            }
            if (answer[0] != pdu[0])
            {
                throw new IOException("应答的功能码不符");
            }
            return answer;
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                {
                    throw new IOException("连接已断开");
                }
                offset += read;
            }
            return buffer;
        }
    }
}
