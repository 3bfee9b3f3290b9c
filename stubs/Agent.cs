// Stand-in for the monitoring agent that Client1 talks to, for trying and testing the tool here.
// It is not the agent: it checks the password and answers the version command "1" only.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    class Agent
    {
        private static string pass = "None";

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1248;
            if (args.Length > 1) pass = args[1];
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Agent stand-in listening on port " + port.ToString());
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                // The tool holds a connection idle while it waits for input, so each one gets its own thread.
                Thread t = new Thread(() => serve(client));
                t.IsBackground = true;
                t.Start();
            }
        }

        private static void serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream nts = client.GetStream();
                    byte[] dat = new byte[1024];
                    int len = nts.Read(dat, 0, dat.Length);
                    if (len == 0) return; // closed without a request
                    string[] fields = Encoding.ASCII.GetString(dat, 0, len).Split('&');
                    string answer;
                    if (fields[0] != pass) answer = "ERROR: Invalid password.";
                    else if (fields.Length > 1 && fields[1] == "1") answer = "Agent stand-in 1.0";
                    else answer = "ERROR: Unknown command.";
                    byte[] data = Encoding.ASCII.GetBytes(answer);
                    nts.Write(data, 0, data.Length);
                }
                catch (IOException)
                {
                    // closed without a request
                }
            }
        }
    }
}
