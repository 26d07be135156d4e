/*
 * Sends one event to a local named pipe and prints the reply. Main builds a single-quoted
 * JSON-like text from the event name and each name=value argument, connects, writes it through
 * StreamString, prints one read, then closes the pipe. StreamString encodes both directions as
 * ASCII and adds no framing or length prefix.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Principal;
using System.IO.Pipes;


namespace IceCapEvent
{
    class Program
    {
        /// <summary>
        /// Exit codes are 100 with no arguments, 200 for a malformed parameter, and 0 after a reply
        /// is printed.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Invalid use of arguments. First the event name, then parameters");
                Console.WriteLine("usage: IceCapEvent \"addTab\" parm1=value1 parm2=value2 etc.");
                return 100;
            }

            // build the json string to send
            string delim = "";
            string json = "{ 'event':'";
            json += Escape(args[0]);
            json += "',";
            json += "'parms': {";
            int i;
            for (i = 1; i < args.Length; i++)
            {
                string nameValue = args[i];
                int pos = nameValue.IndexOf("=");
                // A result below 1 rejects both a missing '=' (-1) and an empty name (0), so "=x"
                // exits with 200.
                if (pos < 1)
                {
                    Console.WriteLine("Invalid use of arguments (use equal sign between arguments");
                    Console.WriteLine("usage: IceCapEvent \"addTab\" parm1=value1 parm2=value2 etc.");
                    return 200;
                }

                string name = nameValue.Substring(0, pos);
                // Only the first '=' splits, so "a=b=c" gives name "a" and value "b=c".
                string value = nameValue.Substring(pos+1); 
                // Names and values are escaped, so a quote or comma inside an argument stays in its
                // text; quotes are single, not standard JSON.
                json += delim + "'" + Escape(name) + "':'" + Escape(value) + "'";
                // delim is empty for the first pair, which keeps a comma from appearing before it.
                delim = ",";
            }

            json += "}}";

            NamedPipeClientStream pipe = new NamedPipeClientStream(".", "icebreak", PipeDirection.InOut,
                PipeOptions.None, TokenImpersonationLevel.Impersonation);

            // Without a timeout, this waits until the server side accepts.
            pipe.Connect();
            StreamString ss = new StreamString(pipe);
            ss.WriteString(json);
            Console.WriteLine(ss.ReadString());

            pipe.Close();

            return 0;
        }

        // Puts a backslash before each backslash and quote, so the text cannot end its quotes.
        static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }

    // Defines the data protocol for reading and writing strings on our stream
    public class StreamString
    {
        private Stream ioStream;
        private ASCIIEncoding streamEncoding;

        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
            streamEncoding = new System.Text.ASCIIEncoding();
        }

        public string ReadString()
        {
            const int bytesToRead = 1024 * 4;
            byte[] inBuffer = new byte[bytesToRead];
            // A single Read returns at most 4096 bytes, so a longer reply, or one written in
            // parts, is cut to what this call gets.
            int byteCount = ioStream.Read(inBuffer, 0, bytesToRead);

            return streamEncoding.GetString(inBuffer, 0, byteCount);
        }

        public int WriteString(string outString)
        {
            // ASCII encoding turns characters outside 0-127 into '?'.
            byte[] outBuffer = System.Text.Encoding.ASCII.GetBytes(outString);
            ioStream.Write(outBuffer, 0, outBuffer.Length);
            ioStream.Flush();

            return outBuffer.Length;
        }
    }
}
