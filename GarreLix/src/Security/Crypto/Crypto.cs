/*
 * Enumerations for cipher direction, block chaining mode and padding scheme.
 */
namespace GarreLix.Security.Crypto {
	#region Enumerations
	public enum Actions {Encryption, Decryption}
	public enum PackModes {NONE, CBC, CFB}
	public enum Paddings {ZEROS, PKCS1V15}		
	#endregion
}
