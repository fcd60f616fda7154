// Stand-in for the EtherNet/IP digital I/O module, a device this machine lacks. It answers the
// requests that EIPDIOUtility sends, from its settings, on the loopback address it listens on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EipDevice
{
    public class Device
    {
        private const int EipPort = 44818;
        private const int IOPort = 2222;

        private readonly Dictionary<string, string> settings;
        private readonly IPAddress address;
        private TcpListener listener;
        private UdpClient identityUdp;
        private UdpClient ioUdp;
        private volatile bool running;
        private int nextSession = 0x1000;
        private int nextConnection = 0x4000;

        /// <summary>O->T datagrams read from the program, for a look from outside.</summary>
        public int OutputFramesReceived;

        public Device(Dictionary<string, string> settings)
        {
            this.settings = settings;
            address = IPAddress.Parse(settings["address"]);
        }

        /// <summary>
        /// Reads key=value lines; blank lines and lines starting with # are skipped.
        /// </summary>
        public static Dictionary<string, string> ReadSettings(IEnumerable<string> lines)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string line in lines)
            {
                int equals = line.IndexOf('=');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#") || equals < 0)
                    continue;
                result[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
            return result;
        }

        private int Number(string key)
        {
            return int.Parse(settings[key]);
        }

        private int Hex(string key)
        {
            return int.Parse(settings[key], NumberStyles.HexNumber);
        }

        private byte[] Bytes(string key, char separator)
        {
            return settings[key].Split(new[] { separator, ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(b => separator == '.' ? byte.Parse(b) : byte.Parse(b, NumberStyles.HexNumber)).ToArray();
        }

        /// <summary>The input bytes, cut or padded with zeros to input_size.</summary>
        private byte[] InputData()
        {
            byte[] data = new byte[Number("input_size")];
            byte[] given = Bytes("input", '-');
            Array.Copy(given, data, Math.Min(given.Length, data.Length));
            return data;
        }

        public void Start()
        {
            running = true;
            listener = new TcpListener(address, EipPort);
            listener.Start();
            identityUdp = new UdpClient(new IPEndPoint(address, EipPort));
            ioUdp = new UdpClient(new IPEndPoint(address, IOPort));
            Run(AcceptLoop);
            Run(IdentityLoop);
            Run(OutputLoop);
        }

        public void Stop()
        {
            running = false;
            listener.Stop();
            identityUdp.Close();
            ioUdp.Close();
        }

        private static void Run(ThreadStart loop)
        {
            new Thread(loop) { IsBackground = true }.Start();
        }

        private void AcceptLoop()
        {
            try
            {
                while (running)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Run(() => Serve(client));
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void IdentityLoop()
        {
            try
            {
                while (running)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] request = identityUdp.Receive(ref from);
                    if (request.Length >= 24 && BitConverter.ToUInt16(request, 0) == 0x63)
                    {
                        byte[] reply = Frame(0x63, 0, request, ListIdentityItem());
                        identityUdp.Send(reply, reply.Length, from);
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>Reads the program's O->T datagrams; it only counts them.</summary>
        private void OutputLoop()
        {
            try
            {
                while (running)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    ioUdp.Receive(ref from);
                    Interlocked.Increment(ref OutputFramesReceived);
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Item count 1 and one identity item (type 0x0C): version, socket address in network
        /// order, vendor, device type, product code, revision, status, serial and name.
        /// </summary>
        private byte[] ListIdentityItem()
        {
            byte[] name = Encoding.ASCII.GetBytes(settings["name"]);
            string[] revision = settings["revision"].Split('.');
            MemoryStream item = new MemoryStream();
            BinaryWriter w = new BinaryWriter(item);
            w.Write((ushort)1);
            w.Write((ushort)0x0C);
            w.Write((ushort)(34 + name.Length + 1));
            w.Write((ushort)1);
            w.Write(new byte[] { 0, 2, EipPort >> 8, EipPort & 0xFF });
            w.Write(address.GetAddressBytes());
            w.Write(new byte[8]);
            w.Write((ushort)Number("vendor"));
            w.Write((ushort)Number("device_type"));
            w.Write((ushort)Number("product_code"));
            w.Write(byte.Parse(revision[0]));
            w.Write(byte.Parse(revision[1]));
            w.Write((ushort)0);
            w.Write((uint)Hex("serial"));
            w.Write((byte)name.Length);
            w.Write(name);
            w.Write((byte)0xFF);
            return item.ToArray();
        }

        /// <summary>
        /// The 76-byte stored configuration block; its last two bytes are the CRC-16 of the 74
        /// before them, low byte first.
        /// </summary>
        private byte[] ConfigurationBlock()
        {
            string[] date = settings["date"].Split('/');
            MemoryStream block = new MemoryStream();
            BinaryWriter w = new BinaryWriter(block);
            w.Write(ushort.Parse(date[0]));
            w.Write(byte.Parse(date[1]));
            w.Write(byte.Parse(date[2]));
            w.Write((uint)Hex("serial"));
            w.Write(Bytes("mac", '-'));
            w.Write(Bytes("ip", '.'));
            w.Write(Bytes("mask", '.'));
            w.Write(Bytes("gateway", '.'));
            w.Write((byte)Number("dhcp"));
            w.Write((ushort)Number("input_size"));
            w.Write((ushort)Number("output_size"));
            w.Write((byte)0);
            w.Write((byte)Number("byte_order"));
            w.Write((ushort)0);
            w.Write((ushort)Hex("power_on"));
            w.Write((ushort)Hex("safe_value"));
            w.Write((byte)Number("safe_delay"));
            w.Write(new byte[1 + 16 + 9 + 8]);
            w.Write(Crc16(block.ToArray()));
            return block.ToArray();
        }

        public static ushort Crc16(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        /// <summary>
        /// An encapsulation reply: the 24-byte header with the request's sender context, then body.
        /// </summary>
        private static byte[] Frame(ushort command, uint session, byte[] request, byte[] body)
        {
            MemoryStream frame = new MemoryStream();
            BinaryWriter w = new BinaryWriter(frame);
            w.Write(command);
            w.Write((ushort)body.Length);
            w.Write(session);
            w.Write((uint)0);
            w.Write(request, 12, 8);
            w.Write((uint)0);
            w.Write(body);
            return frame.ToArray();
        }

        /// <summary>
        /// Interface handle and timeout (both 0), then two items: an address item and a data item.
        /// </summary>
        private static byte[] Items(ushort addressType, byte[] address, ushort dataType, byte[] data)
        {
            MemoryStream items = new MemoryStream();
            BinaryWriter w = new BinaryWriter(items);
            w.Write((uint)0);
            w.Write((ushort)0);
            w.Write((ushort)2);
            w.Write(addressType);
            w.Write((ushort)address.Length);
            w.Write(address);
            w.Write(dataType);
            w.Write((ushort)data.Length);
            w.Write(data);
            return items.ToArray();
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        private class Connection
        {
            public ushort Serial;
            public ushort Vendor;
            public uint OriginatorSerial;
            public uint O2TId;
            public uint T2OId;
            public bool IO;
            public volatile bool Open = true;
        }

        /// <summary>One TCP session: requests are read and answered in turn until it closes.</summary>
        private void Serve(TcpClient client)
        {
            List<Connection> connections = new List<Connection>();
            uint session = 0;
            IPAddress peer = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    while (running)
                    {
                        byte[] header = ReadExactly(stream, 24);
                        if (header == null)
                            break;
                        byte[] request = Concat(header, ReadExactly(stream, BitConverter.ToUInt16(header, 2)) ?? new byte[0]);
                        ushort command = BitConverter.ToUInt16(request, 0);
                        byte[] reply = null;
                        if (command == 0x65)
                        {
                            session = (uint)Interlocked.Increment(ref nextSession);
                            reply = Frame(0x65, session, request, new byte[] { 1, 0, 0, 0 });
                        }
                        else if (command == 0x66)
                        {
                            break;
                        }
                        else if (command == 0x6F && request.Length >= 40)
                        {
                            byte[] cip = request.Skip(40).Take(BitConverter.ToUInt16(request, 38)).ToArray();
                            reply = Frame(0x6F, session, request, Items(0, new byte[0], 0xB2, Unconnected(cip, connections, peer)));
                        }
                        else if (command == 0x70 && request.Length >= 47)
                        {
                            reply = Connected(request, session, connections);
                        }
                        // Any encapsulation command not handled above gets no reply here, and the
                        // session handle in a request is never checked. A real EtherNet/IP target
                        // answers an unsupported command with encapsulation status 0x0001 and an
                        // invalid session handle with 0x0064. It also answers ListIdentity (0x63)
                        // over TCP, which this stub only answers over UDP.
                        if (reply != null)
                            stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                foreach (Connection connection in connections)
                    connection.Open = false;
            }
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                    return null;
                read += n;
            }
            return buffer;
        }

        /// <summary>
        /// Answers an unconnected request (data item 0xB2): service 0x32 reads the configuration
        /// block, 0x54 opens and 0x4E closes a connection; any other service gets status 0x08.
        /// </summary>
        private byte[] Unconnected(byte[] cip, List<Connection> connections, IPAddress peer)
        {
            byte service = cip[0];
            byte[] data = cip.Skip(2 + cip[1] * 2).ToArray();
            if (service == 0x32)
                return Concat(new byte[] { 0xB2, 0, 0, 0 }, ConfigurationBlock());
            if (service == 0x54 && data.Length >= 36)
                return ForwardOpen(data, connections, peer);
            if (service == 0x4E && data.Length >= 10)
            {
                ushort serial = BitConverter.ToUInt16(data, 2);
                Connection connection = connections.FirstOrDefault(c => c.Serial == serial && c.Open);
                if (connection == null)
                    return Refusal(0xCE, data, 2);
                connection.Open = false;
                connections.Remove(connection);
                return Concat(new byte[] { 0xCE, 0, 0, 0 }, data.Skip(2).Take(8).ToArray(), new byte[] { 0, 0 });
            }
            return new byte[] { (byte)(service | 0x80), 0, 0x08, 0 };
        }

        /// <summary>
        /// General status 0x01 with no additional status, then the connection serial number,
        /// vendor, originator serial number, remaining path size 0 and a reserved byte.
        /// </summary>
        private static byte[] Refusal(byte service, byte[] data, int serialOffset)
        {
            return Concat(new byte[] { service, 0, 0x01, 0 }, data.Skip(serialOffset).Take(8).ToArray(), new byte[] { 0, 0 });
        }

        /// <summary>
        /// A Class 3 open (transport 0xA3) is taken as it is. A Class 1 open (transport 0x01) must
        /// name this module's instance and points, and sizes that fit its input and output.
        /// </summary>
        private byte[] ForwardOpen(byte[] data, List<Connection> connections, IPAddress peer)
        {
            Connection connection = new Connection
            {
                O2TId = (uint)Interlocked.Increment(ref nextConnection),
                T2OId = BitConverter.ToUInt32(data, 6),
                Serial = BitConverter.ToUInt16(data, 10),
                Vendor = BitConverter.ToUInt16(data, 12),
                OriginatorSerial = BitConverter.ToUInt32(data, 14),
                IO = data[34] == 0x01,
            };
            uint rpi = BitConverter.ToUInt32(data, 22);
            if (connection.IO)
            {
                byte[] path = data.Skip(36).ToArray();
                bool fits = path.Length >= 8 && path[0] == 0x20 && path[2] == 0x24 && path[3] == Number("instance")
                    && path[4] == 0x2C && path[5] == Number("output_point") && path[6] == 0x2C && path[7] == Number("input_point")
                    && (BitConverter.ToUInt16(data, 26) & 0x1FF) == Number("output_size") + 6
                    && (BitConverter.ToUInt16(data, 32) & 0x1FF) == Number("input_size") + 2;
                if (!fits)
                    return Refusal(0xD4, data, 10);
                IPEndPoint target = new IPEndPoint(peer, IOPort);
                Run(() => SendInputs(connection, target, (int)Math.Max(1, rpi / 1000)));
            }
            connections.Add(connection);
            MemoryStream reply = new MemoryStream();
            BinaryWriter w = new BinaryWriter(reply);
            w.Write(new byte[] { 0xD4, 0, 0, 0 });
            w.Write(connection.O2TId);
            w.Write(connection.T2OId);
            w.Write(connection.Serial);
            w.Write(connection.Vendor);
            w.Write(connection.OriginatorSerial);
            w.Write(rpi);
            w.Write(rpi);
            w.Write((ushort)0);
            return reply.ToArray();
        }

        /// <summary>
        /// Sends a T->O datagram each RPI while the connection is open: a sequenced address item
        /// (0x8002) with the T->O connection ID and a sequence number, and a connected data item
        /// (0xB1) with a sequence count and the input bytes.
        /// </summary>
        private void SendInputs(Connection connection, IPEndPoint target, int rpiMs)
        {
            uint sequence = 0;
            try
            {
                // Sending stops only on Forward Close, on the end of the TCP session, or on Stop.
                // A real target times out a Class 1 connection when O->T data stops arriving for
                // the RPI times the timeout multiplier, but this stub has no such watchdog and
                // ignores the multiplier.
                while (running && connection.Open)
                {
                    sequence++;
                    byte[] items = Items(0x8002, Concat(BitConverter.GetBytes(connection.T2OId), BitConverter.GetBytes(sequence)),
                        0xB1, Concat(BitConverter.GetBytes((ushort)sequence), InputData()));
                    byte[] datagram = items.Skip(6).ToArray();
                    ioUdp.Send(datagram, datagram.Length, target);
                    Thread.Sleep(rpiMs);
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Answers SendUnitData on an open Class 3 connection with the echoed sequence count and a
        /// reply to the request: Get_Attribute_Single (0x0E) of class 4, the input point's instance,
        /// attribute 3 gets the input bytes; another path gets status 0x05, another service 0x08.
        /// Requests on no open connection get no answer.
        /// </summary>
        private byte[] Connected(byte[] request, uint session, List<Connection> connections)
        {
            uint id = BitConverter.ToUInt32(request, 36);
            Connection connection = connections.FirstOrDefault(c => c.O2TId == id && !c.IO && c.Open);
            if (connection == null)
                return null;
            byte[] count = request.Skip(44).Take(2).ToArray();
            byte service = request[46];
            byte[] path = request.Skip(48).Take(request[47] * 2).ToArray();
            bool input = path.SequenceEqual(new byte[] { 0x20, 4, 0x24, (byte)Number("input_point"), 0x30, 3 });
            // Only Get_Attribute_Single of the input data attribute is supported here, and
            // Set_Attribute_Single gets status 0x08 as well, so outputs can never be written this
            // way. The O->T data that OutputLoop counts is also never applied.
            byte status = service != 0x0E ? (byte)0x08 : input ? (byte)0 : (byte)0x05;
            byte[] data = Concat(count, new byte[] { (byte)(service | 0x80), 0, status, 0 }, status == 0 ? InputData() : new byte[0]);
            return Frame(0x70, session, request, Items(0xA1, BitConverter.GetBytes(connection.T2OId), 0xB1, data));
        }
    }
}
