using System;
using System.Net.Sockets;
using System.Text;

namespace ConsoleApplication4
{
    class Client1
    {
        private int port = 1248;
        private string pass = "None&";

        private TcpClient tcpc;
        private string input,cmd;
        private NetworkStream nts=null;
        private bool readData=false;

        [STAThread]
        static void Main(string[] args)
        {
            // All work runs inside the constructor, so Main returns when the command loop ends.
            new Client1();
        }

        private Client1()
        {
            printhelp();
            bool quit = false;
            while (!quit)
            {
                try
                {
                    // A new connection is opened on every pass, before the input is read, even
                    // when the input turns out to be a local command. If it fails, tcpc is cleared,
                    // so a send ends in the error messages below or the outer catch.
                    tcpc = new TcpClient("localhost", port);
                        
                }
                catch 
                {
                    Console.WriteLine("Problem opening TCP Client");
                    tcpc = null;
                }
                // Reset on every pass so the wait loop below runs again for each sent command.
                readData = false;
                try
                {
                    getdata(); //get data from command line 
                    switch (checkcmd()) //check if the entered data maps to known commands ex. cfg, exit etc
                    {
                        // This path sends nothing and closes this pass's client; the next
                        // pass opens its own.
                        case 1: if (tcpc != null) tcpc.Close(); continue;  // go to wait for new command
                        case 2: quit = true; break; // exit
                        default: //String probably meant for execution on the remote machine send to the remote machine to execute and wait until result is returned
                            // Wire format is the password, which always ends in '&', followed by
                            // the command. For example "None&" + "1" gives "None&1".
                            cmd = pass + input; // prepare the command to be sent to the remote machine
                            try
                            {
                                nts = tcpc.GetStream();
                                nts.ReadTimeout = 10000; // an agent that never replies ends in the outer catch
                            }
                            catch 
                            {
                                Console.WriteLine("Couldnot declare nts");
                            }
                            if (nts.CanWrite) // if connection can send data 
                            {
                                // ASCII encoding turns any non-ASCII character into '?'.
                                byte[] data = Encoding.ASCII.GetBytes(cmd.ToCharArray());
                                Console.WriteLine("Sending:" + cmd.ToString());
                                nts.Write(data, 0, data.Length);
                                nts.Flush();
                            }
                            else Console.WriteLine("nts cannot write."); //Something went wrong

                            if (readData) Console.WriteLine("OOps readdata still true"); // this shouldnt happen
                            if (!nts.CanRead) Console.WriteLine("OOPS nts cannot read");
                            // Waits for the first chunk and reads only once. A reply longer than
                            // 1028 bytes, or split across packets, is shown only up to the first
                            // chunk; an agent that closes without replying gives an empty line.
                            while (!readData && nts.CanRead) // wait while connection can receive data - probably answer from remote machine
                                {
                                    Byte[] dat = new Byte[1028]; // buffer to hold received data
                                    int len = nts.Read(dat, 0, 1028); //read into the buffer
                                    String answer = Encoding.ASCII.GetString(dat, 0, len); //convert it to readable string
                                    // Only trailing spaces are trimmed; trailing newlines stay.
                                    Console.WriteLine(answer.TrimEnd(' ')); //print it without trailing spaces
                                    readData = true; // stop waiting once read
                                }

                            try //close connection
                            {
                                nts.Close();
                            }
                            catch
                            {
                                Console.WriteLine("Couldnot close nts");
                            }
                            try //close connection
                            {
                                tcpc.Close();
                            }
                            catch 
                            {
                                Console.WriteLine("Couldnot close tcpc");
                            }
                            
                            break;
                        

                    }
         
                }
                catch (Exception e)
                {
                    // Every exception from the try lands here, including a non-numeric port from
                    // changeport and null input at end of stream. Answering anything else stops
                    // the tool. This pass's client is closed first.
                    if (tcpc != null) tcpc.Close();
                    Console.WriteLine("Could not Connect to server because " + e.ToString()); 
                    Console.Write("Do you want to try Again? [y/n]: ");
                    String conti = Console.ReadLine();
                    // Only the first character is checked, so "yes" also counts as retry.
                    if (!string.IsNullOrEmpty(conti) && (conti[0] == 'y' || conti[0] == 'Y'))
                    {
                        continue;
                    }
                    else { break; }
                }
            }
            Console.WriteLine("");
        }// end Client1 constructor

        public void getdata()
        {
            Console.WriteLine("Enter Command to send");
            input = Console.ReadLine();
        }
        private void printhelp()
        {
            Console.WriteLine(this.ToString() + "- is a command line tool that sends a string to a local TCP port.");
            Console.WriteLine("");
            Console.WriteLine("The default is set to communicate with NSclient or Nagios_WinCheck on port 1248");
            Console.WriteLine("To use enter the sring to be sent following the Password&");
            Console.WriteLine("The Following Commands can also be typed instead of a string");
            Console.WriteLine("cfg - this command is used to view the current configuration");
            Console.WriteLine("exit - this command is used to exit the tool");
            Console.WriteLine("port - this command is used to change the current TCP port used by the program");
            Console.WriteLine("pass - this command is used to change the password used by the tool");
            Console.WriteLine("\nFor example to print the version number of the NSClient");
            Console.WriteLine("1");
            Console.WriteLine("The Default command sent is");
            Console.WriteLine("None&1");
        }
        private int checkcmd()
        {
            // Matching ignores case but needs the exact word, so " cfg" with a space is sent to
            // the agent as a command.
            if (input.ToLower().Equals("cfg"))
            {
                printcfg();
                return 1;
            }
            else if (input.ToLower().Equals("exit"))
            {
                return 2;
            }
            else if (input.ToLower().Equals("port"))
            {
                changeport();
                return 1;
            }
            else if (input.ToLower().Equals("pass"))
            {
                changepass();
                return 1;
            }
            else if (input.ToLower().Equals("help"))
            {
                printhelp();
                return 1;
            }
            else
            {
                return 0;
            }
        }
        private void printcfg()
        {
            Console.WriteLine("Port:" + port.ToString() + " ,Passwd:" + pass.ToString());
            Console.WriteLine();
        }
        private void changeport()
        {
            Console.Write("Enter new Port number: ");
            int newport = int.Parse(Console.ReadLine());
            // Both bounds are exclusive, so 1001 to 49999 is accepted. A rejected value keeps the
            // old port, and the reconnect below still runs.
            if (newport > 1000 && newport < 50000)
                port = newport;
            else
                Console.WriteLine("Port number invalid");
            printcfg();
            try
            {
                // nts is still null if no command has been sent yet; the catch absorbs that.
                nts.Close();
            }
            catch
            {
                Console.WriteLine("Couldnot close nts");
            }
            try
            {
                tcpc.Close();
            }
            catch
            {
                Console.WriteLine("Could not close port");
            }
            try
            {
                // This connection is closed when the command returns; the next pass opens its own.
                tcpc = new TcpClient("localhost", port);
            }
            catch
            {
                Console.WriteLine("in changeport couldnot open new TCP client");
            }
        }
        private void changepass()
        {
            Console.Write("Enter new Password(Case Sensitive): ");
            // The '&' separator is appended here, so it is always present even for an empty
            // password.
            pass = Console.ReadLine() + '&';
            printcfg();
        }
    }
}
