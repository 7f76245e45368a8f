using System.IO.Pipes;
using System.Text.Json;

namespace IRecycle.Core;

public sealed class IpcClient
{
    /// <summary>
    /// The local named pipe the nullbin service listens on.
    /// </summary>
    public const string PipeName = "nullbin";
    private readonly int _timeoutMs;

    public IpcClient(int timeoutMs) => _timeoutMs = timeoutMs;

    /// <summary>
    /// Each call opens its own connection, so the timers and the buttons can send at the same
    /// time. With no service listening, connecting throws a TimeoutException after the timeout.
    /// </summary>
    public async Task<IpcResponse> SendAsync(IpcRequest request)
    {
        await using var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        await pipe.ConnectAsync(_timeoutMs);
        var writer = new StreamWriter(pipe) { AutoFlush = true };
        await writer.WriteLineAsync(JsonSerializer.Serialize(request));
        var line = await new StreamReader(pipe).ReadLineAsync() ?? throw new IOException("The service closed the connection without a reply.");
        return JsonSerializer.Deserialize<IpcResponse>(line)!;
    }
}
