/*
 * Declares enums listing source data kinds, package sink kinds and data transform kinds, and an
 * internal delegate for certificate events.
 */
namespace GarreLix.Security.DataAccessControl
{
	// Enum data types

	public enum SourceDataTypes 
	{
		Program,
		Data,
		WebItem
    }
	public enum PackageSinkType 
	{
		File,
		Smtp
	}
	public enum DataTransformTypes
	{
		/// <summary>
		/// Later members count up from zero, so HttpHttpToken is 12.
		/// </summary>
		FileFileToken = 0,
		FileFileSmtpToken,
		FileFtpToken,
		FileFtpSmtpToken,
		FtpFileToken,
		FtpFileSmtpToken,
		FtpFtpToken,
		FtpFtpSmtpToken,
		FileHttpToken,
		HttpFileToken,
		FtpHttpToken,
		HttpFtpToken,
		HttpHttpToken
	}

	internal delegate void _CertHandler (object sender, CertEventArgs e);
}
