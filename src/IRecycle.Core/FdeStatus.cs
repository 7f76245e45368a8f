using System.Diagnostics;

namespace IRecycle.Core;

public sealed class FdeStatus
{
    public EncryptionState State { get; init; }

    /// <summary>
    /// Reads the drive's shell property System.Volume.BitLockerProtection through PowerShell, which
    /// answers without elevation. Unknown when PowerShell cannot start or fails.
    /// </summary>
    public static FdeStatus Check(string drive)
    {
        try
        {
            var psi = new ProcessStartInfo("powershell") { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true };
            foreach (var a in new[] { "-NoProfile", "-NonInteractive", "-Command", $"(New-Object -ComObject Shell.Application).NameSpace('{drive}').Self.ExtendedProperty('System.Volume.BitLockerProtection')" })
                psi.ArgumentList.Add(a);
            using var p = Process.Start(psi)!;
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return new FdeStatus { State = p.ExitCode == 0 ? StateOf(output) : EncryptionState.Unknown };
        }
        catch { return new FdeStatus { State = EncryptionState.Unknown }; }
    }

    /// <summary>
    /// 1, 5 and 6 mean protected, 2 unprotected; 3 (encrypting), 4 (decrypting) or nothing are
    /// not settled yet.
    /// </summary>
    public static EncryptionState StateOf(string? propertyValue) => int.TryParse(propertyValue?.Trim(), out var v)
        ? v switch { 1 or 5 or 6 => EncryptionState.On, 2 => EncryptionState.Off, _ => EncryptionState.Unknown }
        : EncryptionState.Unknown;
}
