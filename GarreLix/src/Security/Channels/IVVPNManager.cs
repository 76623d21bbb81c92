/*
 * Declares event delegates for tunnel setup, interface and peer selection, publishing and refusal.
 * It also declares the per-client manager, which is configured from an XML string, logs in, builds
 * and closes tunnels, exchanges messages and invitations, and keeps a focused link. Root and
 * HttpGateway are settable, so a manager holds references to its factory and its gateway.
 */
using System;
using System.Data;
using GarreLix.Security.DataAccessControl;
using GarreLix.VVPNServices;

namespace GarreLix.Security.Channels {
	#region Delegates	
	public delegate void P2PVPNInitializer(object sender, VPNInitEventArgs e);
	public delegate void NetEntrySelectHandler(object sender, NetInterfaceEventArgs e);
	public delegate void PeerSelectHandler(object sender, EventArgs e);
	public delegate void VVPNPublisher(object sender, EventArgs e);
	/// <summary>
	/// Beyond the initializer's arguments it carries a VVPNRejectionType and a reason, telling
	/// handlers how and why setup was refused.
	/// </summary>
	public delegate void P2PVPNDecliner(object sender, VPNInitEventArgs e, VVPNRejectionType type, string reason);
	#endregion

	public interface IVVPNManager {
		IVVPNFactory Root {get;set;}
		IVVPNHTTPGateway HttpGateway {get;set;}
		bool ConfigureAPI(string XmlCfg, IVVPNClient Client, bool Remoted);
		void ReConfigureAPI();
		
		bool LoginVVPN(bool Listen);
		void ReSyncSession(string EventStr);
		bool JoinGroup(string GroupID);

		/// <summary>
		/// The overloads differ only by the GID and LocID strings, and SocketProtocol selects TCP
		/// or UDP.
		/// </summary>
		bool CreateTunnel(string TunnelDescr, bool MasterTunnel, SocketTypes SocketProtocol);
		bool CreateTunnel(string TunnelDescr, bool MasterTunnel, string GID, string LocID, SocketTypes SocketProtocol);
		bool CreateDualTunnels(string TunnelDescr, SocketTypes SocketProtocol);
		bool CreateDualTunnels(string TunnelDescr, string GID, string LocID, SocketTypes SocketProtocol);

		void SetOnline();
		void SetOffline();
		DataSet ListRemoteAssociates(bool IncludeCertificates);
		DataSet ListInvitationMessages(int MaxReadCount);
		DataSet ListInstantMessages(int RouteID, int MaxReadCount);
		bool SendSecuredMessage(int RouteID, string ReceiverGID, string ReceiverID, string ReceiverEmail, string ContentType, string Subject, string Message);
		CertifiedMessage ReceiveSecuredMessage(string MessageID, bool HandleJavaScript);
		bool AcceptInvitation(string MsgID);
		bool DeleteInvitationMessages(long[] IDArray);
		
		void SelectService(int EntryID);
		void LogoffVVPN();
		void CloseTunnel(int ID);
		void StopAll();
		
		/// <summary>
		/// The bool is the outcome, and the list itself comes back in the out string.
		/// </summary>
		bool LoadPeers(out string List);
		TunnelInfo[] ListVVPNLinks(bool Brief, int FocusID, int ServiceIndex);
		/// <summary>
		/// FireEvents lets the focus change with or without raising events, and SetNoVVPNLinkFocus
		/// clears it.
		/// </summary>
		void SetVVPNLinkFocus(int ID, bool FireEvents);
		void SetNoVVPNLinkFocus();
		TunnelInfo GetVVPNLink(int ID);
		
		string ListAccessTokens(string CurrentVirtualDirectory, bool Recurs, string Filter, bool UseRegularExpression, bool InXml);
		void SyncWebClient(string uriString, byte[] ObjectBytes, int Length);
		void SyncGateway(string url);
	}
}
