/*
 * Unknown is the default (zero) value, so an unset state reads as Unknown.
 */
namespace IRecycle.Core;

public enum EncryptionState { Unknown, Off, On }
