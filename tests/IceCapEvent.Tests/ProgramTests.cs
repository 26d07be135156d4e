/*
 * Tests the program by running its entry point in the same process through reflection, with a fake
 * "icebreak" pipe server in place of the real receiver. Run captures console output and the exit
 * code. One test checks the exact message sent and the reply printed; the other checks exit codes
 * and usage text for bad arguments.
 */
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using IceCapEvent;
using Xunit;

public class ProgramTests
{
    static (int code, string output) Run(params string[] args)
    {
        var output = new StringWriter();
        System.Console.SetOut(output);
        // Runs Main on a worker task, so a hang fails the test after 10 seconds instead of
        // blocking it.
        var main = Task.Run(() => (int)typeof(StreamString).Assembly.EntryPoint!.Invoke(null, new object[] { args })!);
        Assert.True(main.Wait(10000), "the program did not return");
        return (main.Result, output.ToString());
    }

    [Fact]
    public async Task SendsTheEventAndPrintsTheReply()
    {
        var server = Task.Run(() =>
        {
            using var pipe = new NamedPipeServerStream("icebreak", PipeDirection.InOut);
            pipe.WaitForConnection();
            var ss = new StreamString(pipe);
            string message = ss.ReadString();
            ss.WriteString("ok");
            return message;
        });

        var (code, output) = Run("addTab", "name=Build", "url=a=b", "title=", @"path=C:\it's");

        // Values are single-quoted, backslashes doubled and apostrophes backslash-escaped;
        // "url=a=b" splits only at its first '='.
        Assert.Equal("{ 'event':'addTab','parms': {'name':'Build','url':'a=b','title':'','path':'C:\\\\it\\'s'}}", await server);
        Assert.Equal("ok", output.Trim());
        Assert.Equal(0, code);
    }

    /// <summary>
    /// No arguments give 100; a parameter lacking '=' or with an empty name gives 200.
    /// </summary>
    [Theory]
    [InlineData(100)]
    [InlineData(200, "addTab", "name")]
    [InlineData(200, "addTab", "name=x", "=y")]
    public void RefusesWrongArguments(int expected, params string[] args)
    {
        var (code, output) = Run(args);

        Assert.Equal(expected, code);
        Assert.Contains("usage: IceCapEvent", output);
    }
}
