using System;
using GarreLix.Code.Globalization;

namespace GarreLix.Resources.Shared{
	/// <summary>
	/// UniRes translation support option
	/// </summary>
	public partial class TranslatorInfo
	{
		/// <summary>
		/// Gets sets the source culture
		/// </summary>
		public string SrcCulture;
		/// <summary>
		/// Gets or sets the destination culture
		/// </summary>
		public string DestCulture;
		/// <summary>
		/// Gets or sets a list of restrictions
		/// </summary>
		public string[] Restrictions;
	}

	/// <summary>
	/// General purpose structure defining range of the page, specifying
	/// range of item's resource ID
	/// </summary>
	public class ResPageFrame
	{
		/// <summary>
		/// Start item resource ID
		/// </summary>
		public byte[] startID;
		/// <summary>
		/// End item resource ID
		/// </summary>
		public byte[] endID;
		public ResPageFrame()
		{
			// Both bounds are 16 bytes, so a resource ID copied into them must be 16 bytes long,
			// the size of a GUID.
			startID = new byte[16];
			endID = new byte[16];
		}
		/// <summary>
		/// Clone copies the byte contents into fresh arrays, so changing the copy's bounds never
		/// alters this frame.
		/// </summary>
		public object Clone()
		{
			ResPageFrame ret = new ResPageFrame();
			// CopyTo throws if startID has been replaced by an array longer than 16 bytes.
			startID.CopyTo(ret.startID,0);
			endID.CopyTo(ret.endID,0);
			return ret;
		}
	}
}
