/*
 * Declares empty event-argument classes and marker interfaces across several namespaces, plus one
 * service-index constant. None of them carries data beyond what EventArgs gives.
 */
using System;

namespace GarreLix.Security.Channels
{
	public class NetInterfaceEventArgs : EventArgs {}
	public class ProgEventArgs : EventArgs {}
}

namespace GarreLix.Security.DataAccessControl
{
	public class AuthEventArgs : EventArgs {}
	public class CertEventArgs : EventArgs {}
}

namespace GarreLix.Security.WebAuthentication
{
	/// <summary>
	/// This class has the same name as the one in DataAccessControl, so a file that imports both
	/// namespaces must qualify the name.
	/// </summary>
	public class AuthEventArgs : EventArgs {}
	public class StatusEventArgs : EventArgs {}
}

namespace GarreLix.VVPNServices
{
	public interface IHttpRequestItem {}

	/// <summary>
	/// Service indexes of the tunnels, as ListVVPNLinks takes them and TunnelInfo.CurrentAppIndex
	/// holds them.
	/// </summary>
	public class TunnelKind
	{
		/// <summary>
		/// Tunnel kind 1. The tests pass 2 as a plain number for the other kind.
		/// </summary>
		public const int HTTPTUNNEL = 1;
	}
}

namespace GarreLix.VVPNServices.Events
{
	public class EventBase {}
	public interface IVvpnMsgChannelProperty {}
	public class TunnelOpenEventArgs : EventArgs {}
	public class TunnelPropChangedEventArgs : EventArgs {}
	public class ServicesEventArgs : EventArgs {}
	public class PeerCallingEventArgs : EventArgs {}
	public class P2PCallEventArgs : EventArgs {}
	public class MsgEventArgs : EventArgs {}
	public class HttpMsgEventArgs : EventArgs {}
}
