/*
 * Tests IpcClient against a pipe server that the test itself runs with one instance. The first
 * test round-trips a request and a reply and checks that nested objects, a string list, a double
 * and a list of IpcRecoverItem all survive the JSON. The second test needs nothing holding the
 * pipe name and checks that the 300 ms connect timeout surfaces as a TimeoutException well under
 * three seconds.
 */
using System.Diagnostics;
using System.IO.Pipes;
using System.Text.Json;
using IRecycle.Core;

namespace IRecycle.Core.Tests;

// Both tests use the one pipe name, so they live in one class and never run in parallel.
public class IpcClientTests
{
    [Fact]
    public async Task SendAsync_carries_the_request_and_the_reply()
    {
        await using var server = new NamedPipeServerStream(IpcClient.PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        var serve = Task.Run(async () =>
        {
            await server.WaitForConnectionAsync();
            var req = JsonSerializer.Deserialize<IpcRequest>((await new StreamReader(server).ReadLineAsync())!)!;
            // The server folds the op, the pass count and the trace folders into Message, so one
            // string assertion proves that all three arrived.
            var resp = new IpcResponse { Ok = true, Message = req.Op + " " + req.Options!.OverwritePasses + " " + string.Join(",", req.TraceDirs!), RecoverItems = [new() { Id = 7, FileName = "a.jpg" }], DeepFraction = 0.5 };
            await new StreamWriter(server) { AutoFlush = true }.WriteLineAsync(JsonSerializer.Serialize(resp));
        });

        var reply = await new IpcClient(3000).SendAsync(new IpcRequest { Op = IpcOp.Shred, Options = new WipeOptions { OverwritePasses = 2 }, TraceDirs = ["x", "y"] });
        // Awaiting the server task lets an exception on its side fail the test as well.
        await serve;

        Assert.True(reply.Ok);
        Assert.Equal("Shred 2 x,y", reply.Message);
        Assert.Equal(0.5, reply.DeepFraction);
        Assert.Equal("a.jpg", Assert.Single(reply.RecoverItems!).FileName);
    }

    [Fact]
    public async Task SendAsync_throws_within_the_timeout_when_nothing_listens()
    {
        var clock = Stopwatch.StartNew();
        await Assert.ThrowsAsync<TimeoutException>(() => new IpcClient(300).SendAsync(new IpcRequest { Op = IpcOp.ListBin }));
        Assert.True(clock.ElapsedMilliseconds < 3000);
    }
}
