// FENMERO stand-in: NOT the real FENMERO application server, which cannot be had. A plain
// replacement that speaks the client's wire (selector port, session ports, Crypt-encrypted
// packets) and runs the small dialog files of stubs/dialogs.
//
//   mono FenmeroServer.exe <selector port> <dialog folder> [--service "<message>"]
//
// With --service it is out of service: the selector gives no session (port 0) and answers the
// service-port question, whose port returns the message.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FenmeroServer
{
    class Program
    {
        static string s_sDialogDir;
        static string s_sServiceMsg;
        static int s_nServicePort;

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: FenmeroServer <port> <dialog folder> [--service <message>]");
                return 2;
            }
            s_sDialogDir = args[1];
            if (args.Length > 3 && args[2] == "--service")
                s_sServiceMsg = args[3];

            TcpListener selector = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            selector.Start();
            if (s_sServiceMsg != null)
            {
                TcpListener service = new TcpListener(IPAddress.Loopback, 0);
                service.Start();
                s_nServicePort = ((IPEndPoint)service.LocalEndpoint).Port;
                Thread t = new Thread(() => ServiceLoop(service));
                t.IsBackground = true;
                t.Start();
            }
            Console.WriteLine("FENMERO stand-in listening on 127.0.0.1:{0}", args[0]);
            while (true)
            {
                using (TcpClient client = selector.AcceptTcpClient())
                {
                    try { Select(client.GetStream()); }
                    catch (Exception e) { Console.Error.WriteLine("selector: " + e.Message); }
                }
            }
        }

        // 10 bytes in: all zero asks for a session, "supp" for the service port. The answer is
        // the port as ASCII digits, ended by a zero byte; 0 means none.
        static void Select(NetworkStream stream)
        {
            byte[] ask = Wire.ReadFully(stream, 10);
            int nPort = 0;
            if (Encoding.ASCII.GetString(ask, 0, 4) == "supp")
                nPort = s_nServicePort;
            else if (s_sServiceMsg == null)
                nPort = new Session(s_sDialogDir).Start();
            byte[] answer = Encoding.ASCII.GetBytes(nPort + "\0");
            stream.Write(answer, 0, answer.Length);
        }

        // The service port: 10 bytes in ("6"), out an 8-byte header and the message.
        static void ServiceLoop(TcpListener service)
        {
            while (true)
            {
                using (TcpClient client = service.AcceptTcpClient())
                {
                    try
                    {
                        NetworkStream stream = client.GetStream();
                        Wire.ReadFully(stream, 10);
                        byte[] msg = Wire.Ansi(s_sServiceMsg + "\0");
                        byte[] packet = new byte[8 + msg.Length];
                        Encoding.ASCII.GetBytes(packet.Length.ToString().PadLeft(8, '0')).CopyTo(packet, 0);
                        msg.CopyTo(packet, 8);
                        stream.Write(packet, 0, packet.Length);
                    }
                    catch (Exception e) { Console.Error.WriteLine("service: " + e.Message); }
                }
            }
        }
    }
}
