// Stand-in for the program that serves the "icebreak" pipe, which is not part of this project:
// it prints each message it receives and answers "received " followed by that message.
using System;
using System.IO.Pipes;
using IceCapEvent;

while (true)
{
    var pipe = new NamedPipeServerStream("icebreak", PipeDirection.InOut);
    pipe.WaitForConnection();
    var ss = new StreamString(pipe);
    string message = ss.ReadString();
    Console.WriteLine(message);
    ss.WriteString("received " + message);
    pipe.Close();
}
