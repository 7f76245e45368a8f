/*
 * Carries FdeManager.GetProtection's result: encryption state, Windows edition, TPM presence and
 * the advice drawn from them.
 */
namespace IRecycle.Core;

public sealed class DiskProtection
{
    public EncryptionState State { get; init; }
    public string Edition { get; init; } = "unknown";
    public bool TpmPresent { get; init; }
    public string Advice { get; init; } = "";
}
