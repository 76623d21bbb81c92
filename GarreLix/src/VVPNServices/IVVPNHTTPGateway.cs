/*
 * Declares the HTTP gateway layer's contracts. Enumerations cover connection kind, service state,
 * relay modes and results, gateway events and domain scope. Interfaces cover hosted applications,
 * connections, request delegation, process management, the gateway itself and the grid host that
 * starts and stops it. A second namespace holds the channel, subscriber and event-manager
 * contracts the gateway exposes through IEventManager, and a third declares a socket pairing
 * engine. Several methods report status through out parameters, such as a RequestRelayResult or an
 * error string.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Text;
using GarreLix.Security.Channels;
using GarreLix.Security.DataAccessControl;
using GarreLix.VVPNServices.Events;

namespace GarreLix.VVPNServices {
	#region Enumerations
	/// <summary>
	/// Kind of link a request arrives on; IAppHost.Process and IHttpConnection.ConnType both use
	/// it.
	/// </summary>
	[Serializable()]
	public enum ConnectionType {
		Direct,
		Proxy,
		Delegate,
		VVPN,
	}

	[Serializable]
	public enum ServiceState {
		Running,
		Active,		//Gateway only, at least one tunnel in connection state, awaiting release
		Stopped,
		Restarting,
		ProcStopped,
		Echo,
	}		

	[Serializable()]
	public enum RelayMode {
		AutoForward,
		ForwardNew,
		ForwardOld,
		HandleWait,
		Localized
	}

	/// <summary>
	/// Control verbs sent down a delegation chain through IHttpDelegation.ControlRecurs.
	/// </summary>
	[Serializable()]
	public enum HttpVerbEx {
		RELAY,
		SUSPEND,
		RESUME,
		EXIT,
	}
	
	/// <summary>
	/// Outcome codes that delegation and relay calls report through their out result parameters.
	/// </summary>
	[Serializable()]
	public enum RequestRelayResult {
		Initialized,
		ConnectOK,
		Accepted,
		ProcessDone,
		ProcessAbort,
		ProcessError,
		RequestRemoved,
		TunnelsEnumerated,
		ResourceNotFound,
		JumpChannelError,
		ChannelEndError,
		IsLoopBack,
		NoMainRequest,
		MaxHopExceeded,
		ConnectFailed,
        NoTunnelAvailable,
        ResponseTimeOut,
	}

	[Serializable]
	public enum GlobalTraceAction {
		No,		//no trace action required, processing others
		Init,	//initialize to whatever is in sponsor's filterset
		UpdateResult,
	}

	/// <summary>
	/// Values are implicit, so the numbers in the trailing comments hold only while this order is
	/// kept; inserting a member shifts every later one.
	/// </summary>
	[Serializable()]
	public enum HttpEvents {
		Started,			// 0
		Stopped,			// 1
		InterfacesOK,		// 2
		RegisterOK,		// 3
		VVPNTunnelSelect,	// 4
		VVPNSessionExpired, // 5
		VvpnMessageChannel,	// 6		
		ServerMessage,		// 7
		VvpnPeerMessage,	// 8
		VvpnGroupMessage,	// 9
		ChannelMessage,		// 10
		RemoteMessage,		// 11
	}

	[Serializable]
	public enum UserAdminStatus {
		NotAdmin,
		Attached,
		Detached,
		AttachFailed,
	}

	[Serializable]
	public enum VirtualDomainType {
		Public,
		Group,
		Private
	}
	#endregion

	#region Interfaces
	/// <summary>
	/// Configure hands the host the gateway, a map buffer with its length and string parameters.
	/// Process takes a request buffer, its length and the connection kind, and Suspend, Resume and
	/// Abort each act on one request by its ID.
	/// </summary>
	public interface IAppHost {
		void Configure(IVVPNHTTPGateway Server, byte[] mapbuf, int length, string[] parameters);
		void Process(byte[] Request, int Length, ConnectionType ConnType);
		void Suspend(string RequestID);
		void Resume(string RequestID);
		void Abort(string RequestID);
	}

	public interface IHttpConnection {
		string ID {get;}
		ConnectionType ConnType {get;set;}	//ConnectionType.Proxy, .Direct, or .VVPN
		object ReadHandle {get;}
		object WriteHandle {get;}
		void SyncStatusInfo(object Status);
		bool ConnectTo(SocketTypes TransportProtocol, string Address, string Port);
		/// <summary>
		/// The bool is the outcome, and the reply arrives in the out MemoryStream.
		/// </summary>
		bool SendNewRequest(string Verb, string Url, string PostData, string UserID, string SessionID, bool SyncClient, out MemoryStream Response);
		bool ForwardRequest(IHttpRequestItem Req);
		string GetRemoteAddress();
		int GetRemotePort();
		string GetLocalAddress();
		int GetLocalPort();
		void Close();
	}

	/// <summary>
	/// Responses can be read one at a time or all at once through GetResponseCollection, and each
	/// call also reports a RequestRelayResult. RelayRequestGetNext takes its index by ref, so the
	/// caller keeps the position.
	/// </summary>
	public interface IHttpDelegation {
		int NumberOfDelegates {get;}
		void ResetEnumerator();
		MemoryStream GetNextResponse(out RequestRelayResult result);
		MemoryStream RelayRequestGetNext(ref int NextIndex, out RequestRelayResult result);
		MemoryStream[] GetResponseCollection(out RequestRelayResult[] results);
		void ControlRecurs(HttpVerbEx Action, out RequestRelayResult result);
	}

	/// <summary>
	/// CreateVVPNDelegation builds an IHttpDelegation for one request ID. RetrieveContent returns a
	/// long, gives the content type and encoding through out parameters, and takes an
	/// AutoResetEvent from the caller.
	/// </summary>
	public interface IProcessManager {
		IHttpDelegation CreateVVPNDelegation(string RequestID);
		long RetrieveContent(string Domain, byte[] Id, AutoResetEvent WaitEvent, out string ContentType, out string Encoding);
		void Suspend(string RequestID);
		void Resume(string RequestID);
		void Abort(string RequestID);
	}

	/// <summary>
	/// Started for a user and bound to a factory through SetHost, the gateway is given per-user
	/// manager interfaces and tracers and keeps virtual domains per user.
	/// </summary>
	public interface IVVPNHTTPGateway {
		string ListenAddress {get;}
		string ListenPort {get;}
		IVvpnEventManager IEventManager {get;}
		Hashtable UITable {get;}
		bool Start(IVVPNClient User);
		void Stop();
		void SetHost(IVVPNFactory Host);
		void AddInterfaces(IVVPNManager Manager, IVVPNClient User);
		void AddTracer(IVVPNClient User);
		void RemoveTracer(IVVPNClient User);
		void RemoveInterfaces(string UserID);
		bool AddVirtualDomain(IVVPNClient User, VirtualDomainType DomainType, string Alias, string Virtual_Directory, bool SyncClients);
		void SetDataMatrix(int[,] matrix);

		void RemoveVirtualDomain(IVVPNClient User, string Alias);
		Hashtable ListVirtualDomains(IVVPNClient User);
		bool EnterVVPN(string HosterID, string PeerID, int TunnelID, string Address, string Port);
		void AppHostDomainUnloaded(string VirtualDirectory);

		void RemoteIMNotificationSink(HttpMsgEventArgs Notice);

		EventBase[] InitChannelEvents(string UserID, string ChannelID); //Hoster to implement
		EventBase[] DownloadChannelEvents(string UserID, string ChannelID);	//Hoster to implement
	}

	/// <summary>
	/// Mirrors the factory's gateway methods and hands out the running gateway through
	/// GetHttpGatewayServer.
	/// </summary>
	public interface IvGridHost {
		bool Configured {get;}
		CertEventArgs Certificate {get;}
		void AddInterfaces(IVVPNManager Api, IVVPNClient User);
		void AddTracer(IVVPNClient User);
		void RemoveTracer(IVVPNClient User);
		void RemoveInterfaces(string UserGID);
		bool StartHttpGateway(IVVPNManager Api, IVVPNClient User);
		bool RestartHttpGateway(IVVPNClient User);
		void StopHttpGateway(IVVPNClient User);
		IVVPNHTTPGateway GetHttpGatewayServer();
	}
	#endregion
}

namespace GarreLix.VVPNServices.Events {
	#region Enumerations
	[Serializable]
	public enum ChannelShareScope {		//can be renewed in any state (init or online)
		Assigned,	//currently requires an invitation, thus cannot be in init state
		Subscribed,	//currently requires an invitation, thus cannot be in init state
		Open,		//can subscribe to 
	}

	[Serializable()]
	public enum DistributionType {
		NonPropagate,	//unicasting, whether transient or subscription events
		Subscription,	//persistent events to a group of listeners
		Broadcast,		//events to sponsor's siblings (intra/interprocess) shared channel only
	}

	/// <summary>
	/// After None and Memory, each store comes in a plain and a secured form.
	/// </summary>
	[Serializable]
	public enum MessagePersistMode {
		None,
		Memory,
		PlainFile,
		PlainIsolatedStorage,
		PlainHttp,
		PlainFtp,
		SecuredFile,
		SecuredIsolatedStorage,
		SecuredHttp,
		SecuredFtp,
	}
	#endregion

	#region Interfaces
	/// <summary>
	/// Listeners are registered with SubscribeTo, while UnsubscribeFrom identifies them by a user
	/// ID string instead.
	/// </summary>
	public interface ISubscriber {
		string ID {get;}
		void PushMessage(EventBase Msg);
	}

	/// <summary>
	/// CreateChannel returns the new IVvpnMessageChannel. SetChannelDetails and SubscribeTo report
	/// failure text through out err, and CachedMessageAccess does the same through out Error.
	/// </summary>
	public interface IVvpnEventManager {
		IVvpnMessageChannel CreateChannel(string Title, string Originator, string OriginatorGID, ChannelShareScope ShareType, int PropRange);
		bool SetChannelDetails(string ChannelID, IVvpnMsgChannelProperty Property, out string err);
		void Persist();
		IVvpnMessageChannel[] ListChannels(string UserID, bool IsLocal);
		int GetSubscriberNum(string ChannelID);
		void ForceRemoveChannel(string UserID, string ChannelID);
		void RemoveChannel(string UserID, string ChannelID);
		ArrayList AllocateSubcribers(string ChannelID);
		bool SubscribeTo(ISubscriber Listener, string ChannelID, out string err);
		bool UnsubscribeFrom(string UserID, string ChannelID);
		void CheckMessageCacheIntegrity(string UserID);
		void AddEvent(EventBase e, bool Override);
		void RemoveEvent(string ID);
		byte[] CachedMessageAccess(string UserID, string Url, out string Error);
	}

	public interface IVvpnMessageChannel {
		string ID {get;}
		string OriginatorID {get;}
		string SponsorID {get;}
		ChannelShareScope Scope {get;}
		DistributionType Propagation {get;}
		int nProp {get;set;}
		string[] Contexts {get;}
	}
	#endregion
}

namespace GarreLix.VVPNServices.Transport {
	/// <summary>
	/// AddPair takes two sockets, each with a buffer, offset and count, and returns a bool with any
	/// error text in the out Error.
	/// </summary>
	public interface ISocketTransportEngine {
		bool AddPair(string ID, System.Net.Sockets.Socket SocketA, byte[] DataA, int OffsetA, int CountA, System.Net.Sockets.Socket SocketB, byte[] DataB, int OffsetB, int CountB, out string Error);
	}
}
