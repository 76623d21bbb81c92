using System;
namespace GarreLix.Resources.Shared
{
	/// <summary>
	/// A site user; users are ordered by name.
	/// </summary>
	[Serializable]
	public class SiteUser : System.IComparable
	{
		public string Name;

		public int CompareTo(Object obj)
		{
			return String.Compare(Name, (obj as SiteUser).Name);
		}
	}

	[Serializable]
	public class ResStrItem : ResStrItemBase
	{
	}

	public class DBMessages {}
	public class UserMessage {}
	public class UserDupMessage {}
	public class MessageSender {}
	public class UserMessageTree {}
	public class ProjectInfo {}
	public class ProjPeer {}
	public class TextComment {}
	public class TextMonitor {}
	public class LoginStatus {}
	public class OnlineStatus {}
	public class ScoreInfo {}
}

namespace GarreLix.Code.Globalization
{
	/// <summary>
	/// The notice of a changed record; notices are ordered by date.
	/// </summary>
	[Serializable]
	public class RecordNotification : System.IComparable
	{
		public DateTime Date;

		public int CompareTo(Object obj)
		{
			return Date.CompareTo((obj as RecordNotification).Date);
		}
	}
}

namespace GarreLix.Resources.Encoders
{
	public class DataRecord {}
	public interface IKeyInfo {}
}

namespace GarreLix.Interfaces
{
	public class SysEvent {}
}
