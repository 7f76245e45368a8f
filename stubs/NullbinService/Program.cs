// A stand-in for the nullbin service, the separate, elevated Windows service that is not part of
// this code. It answers the app's IPC contract on the same pipe, so that every job of the app runs,
// but it does none of the disk-level work:
// - The bin holds the files given on its command line, moved as they are into DATA_DIR/bin and
//   not encrypted. Shred overwrites a file's bytes with random data OverwritePasses times and
//   deletes it; there is no per-file key, so KeyOverwritePasses has nothing to act on.
// - Deep Clean wipes no free space and purges no shadow copy: it only goes through its phases on a
//   timer. The trace folders it is given are counted, never deleted.
// - Recover reads no raw disk: the files of DATA_DIR/found stand for the deleted files on the drive.
// - Repair only checks that the file exists; nothing is repaired.
// Start: dotnet run --project stubs/NullbinService -- DATA_DIR [FILE...]
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text.Json;
using IRecycle.Core;

if (args.Length == 0) { Console.Error.WriteLine("usage: NullbinService DATA_DIR [FILE...]"); return 1; }
var data = Path.GetFullPath(args[0]);
var binDir = Directory.CreateDirectory(Path.Combine(data, "bin")).FullName;
var foundDir = Path.Combine(data, "found");
var binJson = Path.Combine(data, "bin.json");
var configJson = Path.Combine(data, "config.json");
var gate = new object();
var items = File.Exists(binJson) ? JsonSerializer.Deserialize<List<IpcItem>>(File.ReadAllText(binJson))! : [];
var deepRunning = false;
var deepPhase = "";
var deepFraction = 0.0;
var deepStop = new CancellationTokenSource();
var recoverRunning = false;
var recoverPhase = "";
var recoverFraction = 0.0;
var recoverStop = new CancellationTokenSource();
var found = new List<IpcRecoverItem>();

foreach (var file in args.Skip(1).Select(Path.GetFullPath))
{
    var ext = Path.GetExtension(file);
    var item = new IpcItem { Id = Guid.NewGuid().ToString("N"), DisplayName = Path.GetFileName(file), OriginalPath = file, OriginalSize = new FileInfo(file).Length, DeletedAt = DateTime.Now, HasThumbnail = CategoryOf(ext) == "Image", HasText = ext.ToLowerInvariant() is ".txt" or ".md" or ".csv" or ".log" };
    File.Move(file, Path.Combine(binDir, item.Id));
    items.Add(item);
}
SaveBin();

Console.WriteLine($"nullbin stand-in: {data}, {items.Count} item(s) in the bin, listening on pipe '{IpcClient.PipeName}'");
while (true)
{
    // A new server instance for each connection, so that several requests are served at once.
    var server = new NamedPipeServerStream(IpcClient.PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
    await server.WaitForConnectionAsync();
    _ = Task.Run(async () =>
    {
        await using (server)
        {
            try
            {
                var line = await new StreamReader(server).ReadLineAsync();
                if (line is null) return;
                var resp = Handle(JsonSerializer.Deserialize<IpcRequest>(line)!);
                await new StreamWriter(server) { AutoFlush = true }.WriteLineAsync(JsonSerializer.Serialize(resp));
            }
            catch (Exception ex) { Console.Error.WriteLine(ex.Message); }
        }
    });
}

IpcResponse Handle(IpcRequest req)
{
    lock (gate)
    {
        try
        {
            switch (req.Op)
            {
                case IpcOp.ListBin:
                    var config = LoadConfig();
                    int? days = config.Mode switch { RetentionMode.Days7 => 7, RetentionMode.Days14 => 14, RetentionMode.Days30 => 30, RetentionMode.Custom => config.CustomDays, _ => null };
                    // Items older than the retention are shredded before the list goes out.
                    foreach (var old in items.Where(i => days is not null && i.DeletedAt < DateTime.Now.AddDays(-days.Value)).ToList())
                        Shred(old, 1);
                    return new() { Ok = true, Items = items };
                case IpcOp.Restore:
                    if (Find(req.Id) is not { } restored) return Fail("No such item in the bin.");
                    if (File.Exists(restored.OriginalPath)) return Fail("A file already exists at " + restored.OriginalPath);
                    Directory.CreateDirectory(Path.GetDirectoryName(restored.OriginalPath)!);
                    File.Move(Path.Combine(binDir, restored.Id), restored.OriginalPath);
                    items.Remove(restored);
                    SaveBin();
                    return new() { Ok = true, Message = "Restored to " + restored.OriginalPath };
                case IpcOp.Shred:
                    if (Find(req.Id) is not { } shredded) return Fail("No such item in the bin.");
                    Shred(shredded, req.Options?.OverwritePasses ?? 1);
                    return new() { Ok = true };
                case IpcOp.Empty:
                    foreach (var item in items.ToList()) Shred(item, req.Options?.OverwritePasses ?? 1);
                    return new() { Ok = true };
                case IpcOp.GetConfig:
                    return new() { Ok = true, Retention = LoadConfig() };
                case IpcOp.SetConfig:
                    File.WriteAllText(configJson, JsonSerializer.Serialize(req.Retention ?? new()));
                    return new() { Ok = true };
                case IpcOp.DeepClean:
                    if (deepRunning) return Fail("A Deep Clean is already running.");
                    (deepRunning, deepPhase, deepFraction, deepStop) = (true, "Starting", 0, new());
                    _ = DeepCleanAsync(req, deepStop.Token);
                    return new() { Ok = true };
                case IpcOp.DeepCleanStop:
                    deepStop.Cancel();
                    return new() { Ok = true };
                case IpcOp.DeepCleanStatus:
                    return new() { Ok = true, DeepRunning = deepRunning, DeepPhase = deepPhase, DeepFraction = deepFraction };
                case IpcOp.RecoverStart:
                    if (recoverRunning) return Fail("A scan is already running.");
                    (recoverRunning, recoverPhase, recoverFraction, recoverStop) = (true, "Starting", 0, new());
                    found.Clear();
                    _ = RecoverAsync(req, recoverStop.Token);
                    return new() { Ok = true };
                case IpcOp.RecoverStop:
                    recoverStop.Cancel();
                    return new() { Ok = true };
                case IpcOp.RecoverPoll:
                    return new() { Ok = true, RecoverRunning = recoverRunning, RecoverPhase = recoverPhase, RecoverFraction = recoverFraction, RecoverFound = found.Count, RecoverItems = found.ToList() };
                case IpcOp.RecoverThumbnail:
                    if (found.Find(f => f.Id == req.RecoverId) is not { } shown || !shown.FileName.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) return Fail("No preview for this file.");
                    return new() { Ok = true, ThumbnailB64 = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(foundDir, shown.FileName))) };
                case IpcOp.RecoverFile:
                    if (found.Find(f => f.Id == req.RecoverId) is not { } recovered) return Fail("No such file in the scan results.");
                    if (!Directory.Exists(req.RecoverDestDir)) return Fail("The destination folder does not exist.");
                    var dest = Path.GetFullPath(Path.Combine(req.RecoverDestDir, recovered.FileName));
                    File.Copy(Path.Combine(foundDir, recovered.FileName), dest);
                    return new() { Ok = true, Message = "Recovered to " + dest };
                case IpcOp.RepairFile:
                    if (!File.Exists(req.RepairPath)) return Fail("File not found");
                    return new() { Ok = true, Message = $"Checked {Path.GetFileName(req.RepairPath)}: its structure is intact, no repair was needed." };
                default:
                    return Fail($"Unknown operation {req.Op}.");
            }
        }
        catch (Exception ex) { return Fail(ex.Message); }
    }
}

async Task DeepCleanAsync(IpcRequest req, CancellationToken stop)
{
    try
    {
        if (req.PurgeShadow) { deepPhase = "Purging shadow copies"; await Task.Delay(1000, stop); }
        if (req.CleanTraces) { deepPhase = $"Clearing {req.TraceDirs?.Count ?? 0} trace folders"; await Task.Delay(1000, stop); }
        deepPhase = $"Wiping free space on {req.Drive}";
        for (var step = 1; step <= 20; step++) { await Task.Delay(500, stop); deepFraction = step / 20.0; }
        deepPhase = "Done";
    }
    catch (OperationCanceledException) { deepPhase = "Stopped"; }
    deepRunning = false;
}

async Task RecoverAsync(IpcRequest req, CancellationToken stop)
{
    var files = Directory.Exists(foundDir) ? Directory.GetFiles(foundDir) : [];
    var source = req.RecoverDeep ? "Signature scan" : "File table";
    try
    {
        for (var i = 0; i < files.Length; i++)
        {
            recoverPhase = $"{source} of {req.Drive}: file {i + 1} of {files.Length}";
            await Task.Delay(req.RecoverDeep ? 1000 : 400, stop);
            var f = new FileInfo(files[i]);
            lock (gate) found.Add(new IpcRecoverItem { Id = i + 1, FileName = f.Name, Size = f.Length, Modified = f.LastWriteTime, Category = CategoryOf(f.Extension), Source = source });
            recoverFraction = (i + 1.0) / files.Length;
        }
        recoverPhase = "Done";
    }
    catch (OperationCanceledException) { recoverPhase = "Stopped"; }
    recoverRunning = false;
}

IpcItem? Find(string? id) => items.Find(i => i.Id == id);

RetentionConfig LoadConfig() => File.Exists(configJson)
    ? JsonSerializer.Deserialize<RetentionConfig>(File.ReadAllText(configJson))!
    : new() { Mode = RetentionMode.Manual, CustomDays = 30 };

void SaveBin() => File.WriteAllText(binJson, JsonSerializer.Serialize(items));

void Shred(IpcItem item, int passes)
{
    var path = Path.Combine(binDir, item.Id);
    if (File.Exists(path))
    {
        using (var fs = new FileStream(path, FileMode.Open, FileAccess.Write))
        {
            var buffer = new byte[64 * 1024];
            for (var pass = 0; pass < passes; pass++)
            {
                fs.Position = 0;
                for (long left = fs.Length; left > 0; left -= buffer.Length)
                {
                    RandomNumberGenerator.Fill(buffer);
                    fs.Write(buffer, 0, (int)Math.Min(left, buffer.Length));
                }
                fs.Flush(true);
            }
        }
        File.Delete(path);
    }
    items.Remove(item);
    SaveBin();
}

static IpcResponse Fail(string error) => new() { Ok = false, Error = error };

static string CategoryOf(string ext) => ext.ToLowerInvariant() switch
{
    ".jpg" or ".jpeg" or ".png" or ".gif" or ".bmp" or ".webp" => "Image",
    ".mp4" or ".mov" or ".avi" or ".mkv" or ".wmv" => "Video",
    ".pdf" or ".doc" or ".docx" or ".xls" or ".xlsx" or ".ppt" or ".pptx" or ".txt" => "Document",
    ".mp3" or ".wav" or ".flac" or ".m4a" => "Audio",
    ".zip" or ".7z" or ".rar" or ".gz" => "Archive",
    _ => "Other",
};
