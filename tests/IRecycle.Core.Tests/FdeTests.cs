/*
 * Checks FdeStatus.StateOf on raw property text, including a trailing line break, and
 * FdeManager.Advise fed through EditionName, so that encryption outranks edition and edition
 * outranks the TPM. A further test calls Check itself and expects Unknown, as on a machine without
 * PowerShell.
 */
using IRecycle.Core;

namespace IRecycle.Core.Tests;

public class FdeTests
{
    [Theory]
    [InlineData("1\r\n", EncryptionState.On)]
    [InlineData("6", EncryptionState.On)]
    [InlineData("2", EncryptionState.Off)]
    [InlineData("3", EncryptionState.Unknown)]
    [InlineData("", EncryptionState.Unknown)]
    public void StateOf_maps_the_protection_value(string value, EncryptionState expected) =>
        Assert.Equal(expected, FdeStatus.StateOf(value));

    [Fact]
    public void Check_is_unknown_where_powershell_is_absent() =>
        Assert.Equal(EncryptionState.Unknown, FdeStatus.Check("C:").State);

    /// <summary>
    /// CoreSingleLanguage exercises the "Core" prefix rule (Home). A null edition id becomes
    /// "unknown", which is not Home, so the missing TPM picks the advice.
    /// </summary>
    [Theory]
    [InlineData(EncryptionState.On, "CoreSingleLanguage", false, "recovery key")]
    [InlineData(EncryptionState.Off, "CoreSingleLanguage", true, "Windows Home has no BitLocker")]
    [InlineData(EncryptionState.Off, "Professional", true, "Turn on BitLocker")]
    [InlineData(EncryptionState.Unknown, null, false, "needs a TPM")]
    public void Advice_follows_state_then_edition_then_tpm(EncryptionState state, string? editionId, bool tpm, string expected) =>
        Assert.Contains(expected, FdeManager.Advise(state, FdeManager.EditionName(editionId), tpm));
}
