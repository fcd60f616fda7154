using System;
using System.Net;
using System.Net.Sockets;

namespace EIPDIOUtility
{
    /// <summary>
    /// Reads a module's stored configuration over a short TCP session. The parsed block stays in
    /// tcpEipEncapsulationPack, where the diagnostic forms and the download dialog read it.
    /// </summary>
    public class TcpSocketHoster
    {
        public EipEncapsulationPack tcpEipEncapsulationPack = new EipEncapsulationPack();

        /// <summary>
        /// Service 0x32 to class 1, instance 1, attribute 1 asks for the configuration block.
        /// </summary>
        private static readonly Byte[] ReadConfigurationRequest = { 0x32, 0x03, 0x20, 0x01, 0x24, 0x01, 0x30, 0x01 };

        /// <summary>
        /// Opens TCP ip:44818, registers a session, asks for the configuration block, then
        /// unregisters and closes. Returns false when the module does not answer or a reply fails
        /// its checks, such as a bad CRC.
        /// </summary>
        public bool ReadConfiguration(IPAddress ip)
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                socket.ReceiveTimeout = 1000;
                try
                {
                    socket.Connect(new IPEndPoint(ip, 44818));
                    bool result = Exchange(socket, tcpEipEncapsulationPack.SendEncapsulation(EipEncapsulationPack.EncapsulationCommands.RegisterSession, null))
                        && Exchange(socket, tcpEipEncapsulationPack.SendEncapsulation(EipEncapsulationPack.EncapsulationCommands.SendRRData, ReadConfigurationRequest));
                    socket.Send(tcpEipEncapsulationPack.SendEncapsulation(EipEncapsulationPack.EncapsulationCommands.UnRegisterSession, null));
                    socket.Shutdown(SocketShutdown.Both);
                    return result;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Sends one request and parses the one reply that answers it.
        /// </summary>
        private bool Exchange(Socket socket, Byte[] request)
        {
            socket.Send(request);
            Byte[] reply = new Byte[65535];
            int length = socket.Receive(reply);
            Array.Resize(ref reply, length);
            return tcpEipEncapsulationPack.ReceiveEncapsulation(reply);
        }
    }
}
