// Stand-in for the VVPN service, the host program that serves IVVPNFactory and IVVPNManager over
// remoting and that this project does not hold. It answers only what RemotingHelper and
// ClientInterfaces call: GetVvpnUrl gives the URL that its host set, GetApi gives this object as
// the manager and ListVVPNLinks gives the tunnels that its host added for a service index. Every
// other member throws NotSupportedException.
using System;
using System.Collections;
using System.Data;
using GarreLix.Security.Channels;
using GarreLix.VVPNServices;

namespace VVPNService
{
	public class VVPNService : MarshalByRefObject, IVVPNFactory, IVVPNManager
	{
		/// <summary>
		/// The manager URL that GetVvpnUrl answers, or one starting with "inprocess".
		/// </summary>
		public string VvpnUrl;
		private Hashtable tunnels = new Hashtable();

		public VVPNService(string vvpnUrl)
		{
			VvpnUrl = vvpnUrl;
		}

		public void AddTunnel(int serviceIndex, TunnelInfo info)
		{
			if (tunnels[serviceIndex] == null) tunnels[serviceIndex] = new ArrayList();
			((ArrayList)tunnels[serviceIndex]).Add(info);
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public string GetVvpnUrl(string CallingIP, string WindowsUserName, string Password) { return VvpnUrl; }
		public string GetVvpnUrl(string CallingIP, IVVPNClient User) { return VvpnUrl; }
		public IVVPNManager GetApi() { return this; }

		public TunnelInfo[] ListVVPNLinks(bool Brief, int FocusID, int ServiceIndex)
		{
			ArrayList list = tunnels[ServiceIndex] as ArrayList;
			return list == null ? new TunnelInfo[0] : (TunnelInfo[])list.ToArray(typeof(TunnelInfo));
		}

		// IVVPNFactory members that the service does not stand in for
		public string HostName { get { throw new NotSupportedException(); } }
		public string AppDirectory { get { throw new NotSupportedException(); } }
		public bool IsHttpGatewayServing { get { throw new NotSupportedException(); } }
		public int AllocateVvpnAPI(IVVPNClient User, string IPAddress, int[] SuggestedRanges, out string ApiUri) { throw new NotSupportedException(); }
		public void StopVvpnSubsystem(IVVPNClient Client) { throw new NotSupportedException(); }
		public string GetGridHostUrl() { throw new NotSupportedException(); }
		public IVVPNManager Create(IVVPNClient Client) { throw new NotSupportedException(); }
		public void UpdateRole(IVVPNClient Client) { throw new NotSupportedException(); }
		public string AttachGridAdmin(IVVPNClient Admin) { throw new NotSupportedException(); }
		public string DetachGridAdmin(IVVPNClient Admin) { throw new NotSupportedException(); }
		public void RegisterUser(IVVPNManager API, IVVPNClient Client) { throw new NotSupportedException(); }
		public void UnregisterUser(string ClientID) { throw new NotSupportedException(); }
		public bool KillSharedProcess(string AdminID, string ServiceTypeName) { throw new NotSupportedException(); }
		public bool StartHttpGateway(IVVPNManager API, IVVPNClient Client) { throw new NotSupportedException(); }
		public bool RestartHttpGateway(IVVPNClient Client) { throw new NotSupportedException(); }
		public void StopHttpGateway(IVVPNClient Client) { throw new NotSupportedException(); }
		public string[] ListDomains() { throw new NotSupportedException(); }
		public string[] ListOtherIPAddresses(string IncomingIP) { throw new NotSupportedException(); }
		public void VvpnAppDomainUnloaded(string DomainName) { throw new NotSupportedException(); }

		// IVVPNManager members that the service does not stand in for
		public IVVPNFactory Root { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public IVVPNHTTPGateway HttpGateway { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public bool ConfigureAPI(string XmlCfg, IVVPNClient Client, bool Remoted) { throw new NotSupportedException(); }
		public void ReConfigureAPI() { throw new NotSupportedException(); }
		public bool LoginVVPN(bool Listen) { throw new NotSupportedException(); }
		public void ReSyncSession(string EventStr) { throw new NotSupportedException(); }
		public bool JoinGroup(string GroupID) { throw new NotSupportedException(); }
		public bool CreateTunnel(string TunnelDescr, bool MasterTunnel, SocketTypes SocketProtocol) { throw new NotSupportedException(); }
		public bool CreateTunnel(string TunnelDescr, bool MasterTunnel, string GID, string LocID, SocketTypes SocketProtocol) { throw new NotSupportedException(); }
		public bool CreateDualTunnels(string TunnelDescr, SocketTypes SocketProtocol) { throw new NotSupportedException(); }
		public bool CreateDualTunnels(string TunnelDescr, string GID, string LocID, SocketTypes SocketProtocol) { throw new NotSupportedException(); }
		public void SetOnline() { throw new NotSupportedException(); }
		public void SetOffline() { throw new NotSupportedException(); }
		public DataSet ListRemoteAssociates(bool IncludeCertificates) { throw new NotSupportedException(); }
		public DataSet ListInvitationMessages(int MaxReadCount) { throw new NotSupportedException(); }
		public DataSet ListInstantMessages(int RouteID, int MaxReadCount) { throw new NotSupportedException(); }
		public bool SendSecuredMessage(int RouteID, string ReceiverGID, string ReceiverID, string ReceiverEmail, string ContentType, string Subject, string Message) { throw new NotSupportedException(); }
		public CertifiedMessage ReceiveSecuredMessage(string MessageID, bool HandleJavaScript) { throw new NotSupportedException(); }
		public bool AcceptInvitation(string MsgID) { throw new NotSupportedException(); }
		public bool DeleteInvitationMessages(long[] IDArray) { throw new NotSupportedException(); }
		public void SelectService(int EntryID) { throw new NotSupportedException(); }
		public void LogoffVVPN() { throw new NotSupportedException(); }
		public void CloseTunnel(int ID) { throw new NotSupportedException(); }
		public void StopAll() { throw new NotSupportedException(); }
		public bool LoadPeers(out string List) { throw new NotSupportedException(); }
		public void SetVVPNLinkFocus(int ID, bool FireEvents) { throw new NotSupportedException(); }
		public void SetNoVVPNLinkFocus() { throw new NotSupportedException(); }
		public TunnelInfo GetVVPNLink(int ID) { throw new NotSupportedException(); }
		public string ListAccessTokens(string CurrentVirtualDirectory, bool Recurs, string Filter, bool UseRegularExpression, bool InXml) { throw new NotSupportedException(); }
		public void SyncWebClient(string uriString, byte[] ObjectBytes, int Length) { throw new NotSupportedException(); }
		public void SyncGateway(string url) { throw new NotSupportedException(); }
	}
}
