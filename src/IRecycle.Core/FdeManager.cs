using Microsoft.Win32;

namespace IRecycle.Core;

public static class FdeManager
{
    /// <summary>
    /// The drive's encryption state, the Windows edition and whether a TPM is present, all
    /// readable without elevation, with advice drawn from the three.
    /// </summary>
    public static DiskProtection GetProtection(string drive)
    {
        var state = FdeStatus.Check(drive).State;
        string? editionId = null;
        var tpm = false;
        if (OperatingSystem.IsWindows())
        {
            try
            {
                editionId = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "EditionID", null) as string;
                tpm = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\TPM\Enum", "Count", 0) is int count && count > 0;
            }
            catch { }
        }
        var edition = EditionName(editionId);
        return new DiskProtection { State = state, Edition = edition, TpmPresent = tpm, Advice = Advise(state, edition, tpm) };
    }

    /// <summary>
    /// "Core..." is Home and "Professional" is Pro; "unknown" when the value could not be read.
    /// </summary>
    public static string EditionName(string? editionId) => editionId switch
    {
        null or "" => "unknown",
        _ when editionId.StartsWith("Core", StringComparison.OrdinalIgnoreCase) => "Home",
        "Professional" => "Pro",
        _ => editionId,
    };

    public static string Advise(EncryptionState state, string edition, bool tpmPresent)
    {
        if (state == EncryptionState.On)
            return "Your system drive is encrypted. Keep its recovery key somewhere safe, off this PC.";
        if (edition == "Home")
            return "Windows Home has no BitLocker. Turn on Device Encryption if Settings > Privacy & security offers it; otherwise encrypt the system drive with VeraCrypt.";
        return tpmPresent
            ? "Turn on BitLocker: Control Panel > BitLocker Drive Encryption."
            : "BitLocker needs a TPM on this PC and none was detected. VeraCrypt encrypts the system drive without one.";
    }
}
