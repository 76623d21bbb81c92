using System.Web;
using System.Web.Services;
using GarreLix.Interfaces;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using GarreLix.Code.Globalization;
namespace GarreLix.Resources.Shared
{
	/// <summary>
	/// Both handlers share the SysEvent signature, so either can be subscribed with the same
	/// method.
	/// </summary>
	public delegate void SvcIdleEventHandler(SysEvent e);
	public delegate void SvcStateEventHandler(SysEvent e);

	/// <summary>
	/// Values are single bits, so several states can be combined and tested with bitwise AND; a new
	/// member needs the next unused power of two.
	/// </summary>
	public enum SeverState
	{
		Login = 0x0001,
		DBOpen = 0x0002,
		DBInTrans = 0x0004,
		DBBroken = 0x0008,
		SessionChanged = 0x0010,
		FatalError = 0x0020,
		UnknownError = 0x0040,
		CommitRec = 0x0080,
		RollbackRec = 0x0100,
		PeerMsgs = 0x0200
	}
}

namespace GarreLix.Code.Globalization {
	/// <summary>
	/// The UniRes storage type
	/// </summary>
	public enum ResStorageType
	{
		/// <summary>
		/// The storage type is unknown, which indicates an error
		/// </summary>
		Unknown = -1,
		/// <summary>
		/// Native storage provider based on B+ tree algorithm
		/// </summary>
		BplusTree = 0,
		/// <summary>
		/// Numbering is explicit because the value selects a storage provider; renumbering changes
		/// which provider an existing value maps to.
		/// </summary>
		WebMultiUser = 1,
		UniResLite = 2,
		DotNetFileRes = 3,
		DotNetDllRes = 4,
		DotNetFileResX = 5,
		DotNetDllResX = 6,
		Xml = 7,
		/// <summary>
		/// Kept far from the built-in range so built-in types can grow without colliding with it.
		/// </summary>
		External = 10000,
	}
}
