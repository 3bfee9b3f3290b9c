using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace ConsoleApplication4
{
    // Starts the built tool and the stand-in agent as processes, as a user would; all in one
    // class because they share port 1248.
    public class Client1Tests
    {
        class Proc : IDisposable
        {
            public Process p;
            StringBuilder output = new StringBuilder();

            public Proc(string dll, string args = "")
            {
                var info = new ProcessStartInfo("dotnet", dll + " " + args)
                {
                    WorkingDirectory = AppContext.BaseDirectory,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                };
                p = Process.Start(info);
                new Thread(() =>
                {
                    int c;
                    while ((c = p.StandardOutput.Read()) >= 0)
                        lock (output) output.Append((char)c);
                }) { IsBackground = true }.Start();
            }

            public string Text { get { lock (output) return output.ToString(); } }

            // Waits up to 10 seconds, or the given time, for the text to appear after the given position.
            public void wait(string text, int from = 0, int ms = 10000)
            {
                var sw = Stopwatch.StartNew();
                while (Text.IndexOf(text, from) < 0)
                {
                    if (sw.ElapsedMilliseconds > ms) Assert.Fail("No '" + text + "' in:\n" + Text);
                    Thread.Sleep(20);
                }
            }

            // Types a line once the tool has printed the text, counting from the current end.
            public void send(string line, string expect = null)
            {
                int from = Text.Length;
                p.StandardInput.WriteLine(line);
                if (expect != null) wait(expect, from);
            }

            public void ended()
            {
                Assert.True(p.WaitForExit(10000), "still running:\n" + Text);
                Assert.Equal(0, p.ExitCode);
            }

            public void Dispose()
            {
                if (!p.HasExited) p.Kill(true);
                p.WaitForExit(10000);
            }
        }

        static Proc agent(int port = 1248)
        {
            var a = new Proc("Agent.dll", port.ToString());
            a.wait("listening");
            return a;
        }

        static Proc tool()
        {
            var t = new Proc("Client1.dll");
            t.wait("Enter Command to send");
            return t;
        }

        [Fact]
        public void sends_command_and_prints_reply()
        {
            using var a = agent();
            using var t = tool();
            t.send("1", "Agent stand-in 1.0");
            Assert.Contains("Sending:None&1", t.Text);
            t.send("2", "ERROR: Unknown command.");
        }

        [Fact]
        public void agent_that_closes_or_never_replies_ends_the_wait()
        {
            var l = new TcpListener(IPAddress.Loopback, 1248);
            l.Start();
            try
            {
                // Closes the connection that brings "None&1" without a reply, and holds the others.
                new Thread(() =>
                {
                    var held = new List<TcpClient>();
                    try
                    {
                        while (true)
                        {
                            var c = l.AcceptTcpClient();
                            var dat = new byte[64];
                            int len = c.GetStream().Read(dat, 0, dat.Length);
                            if (Encoding.ASCII.GetString(dat, 0, len) == "None&1") c.Close(); else held.Add(c);
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
                using var t = tool();
                t.send("1", "Enter Command to send");
                int from = t.Text.Length;
                t.send("2");
                t.wait("Do you want to try Again? [y/n]: ", from, 20000);
                t.send("n");
                t.ended();
            }
            finally { l.Stop(); }
        }

        [Fact]
        public void cfg_prints_port_and_password()
        {
            using var t = tool();
            t.send("cfg", "Port:1248 ,Passwd:None&");
        }

        [Fact]
        public void pass_changes_password_sent()
        {
            using var a = agent();
            using var t = tool();
            t.send("pass", "Enter new Password");
            t.send("secret", "Passwd:secret&");
            t.send("1", "ERROR: Invalid password.");
            Assert.Contains("Sending:secret&1", t.Text);
        }

        [Fact]
        public void port_checks_range_and_number()
        {
            using var a = agent(2000);
            using var t = tool();
            t.send("port", "Enter new Port number");
            t.send("80", "Port:1248 ,");
            Assert.Contains("Port number invalid", t.Text);
            t.send("port", "Enter new Port number");
            t.send("2000", "Port:2000 ,");
            t.send("1", "Agent stand-in 1.0");
            t.send("port", "Enter new Port number");
            t.send("x", "Do you want to try Again? [y/n]: ");
            t.send("y", "Enter Command to send");
        }

        [Fact]
        public void help_prints_again_and_exit_ends()
        {
            using var t = tool();
            t.send("help", "The Default command sent is");
            t.send("exit");
            t.ended();
        }

        [Fact]
        public void no_agent_offers_retry()
        {
            using var t = tool();
            Assert.Contains("Problem opening TCP Client", t.Text);
            t.send("1", "Do you want to try Again? [y/n]: ");
            t.send("n");
            t.ended();
        }

        [Fact]
        public void failed_connect_leaves_no_old_client()
        {
            using var a = agent();
            using var t = tool();
            a.Dispose();
            t.send("cfg", "Problem opening TCP Client");
            t.send("1", "Do you want to try Again? [y/n]: ");
            t.send("n");
            t.ended();
        }
    }
}
