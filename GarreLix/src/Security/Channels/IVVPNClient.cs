/*
 * Declares the contract that a user-interface object fulfils for the VVPN services. It covers
 * identity, role, culture and gateway properties that the services read and set. It also covers
 * the callbacks they invoke during authentication, peer and service selection, P2P calls and the
 * tunnel life cycle, plus typed slots through which values are passed back. Only declarations
 * appear here, so call order and threading depend on implementers and callers. The connection
 * status enum declared alongside is also used by tunnel data such as TunnelInfo.ConnStatus.
 */
using System;
using System.Text;
using System.Globalization;
using System.Collections;
using GarreLix.Security.DataAccessControl;
using GarreLix.Security.WebAuthentication;
using GarreLix.VVPNServices;
using GarreLix.VVPNServices.Events;

namespace GarreLix.Security.Channels
{
    public delegate void DataProgressHandler(object sender, ProgEventArgs e);

    /// <summary>
    /// Explicit numbering pins each status to a fixed integer regardless of member order, e.g.
    /// SERVING is always 3; ClientInterfaces.IsHttpTunnel counts a tunnel as running only in
    /// SERVING with both pipes up.
    /// </summary>
    public enum IPeerConnStatus
    {
        WAITING = 0,
        CLOSED = 1,
        OPEN = 2,
        SERVING = 3,
        BUSY = 4,
        AUTHFAILED = 5,
        TIME_OUT = 6,
        IO_ERROR = 7
    }

	/// <summary>
	/// 所有的注释在外在接口Api里都可以使用，回调接受端的注释已经做成delegate方法的一部分
	/// 以替代Attribute metadata，这样可以不再依赖Metadata。
	/// Remote object进行回调时，当接收端运行在单独进程中回调的单线程特性在这里
	/// 使问题变得严峻（和直接在C#中使用事件不一样），当两个以上的对象对同一对象
	/// 回调时，我们只能打破这种单线程的原则。
	/// </summary>
    public interface IVVPNClient
    {
        // 输出当前环境的一些信息，一般用来检查用户界面是否仍然活着
        string ID{get;set;}
        string Name{get;set;}
        string LocalName{get;set;}
        string CertGID{get;set;}
        string CertLocID{get;set;}
        VVPNUserRole Role{get;set;}
        UserAdminStatus AdminStatus{get;set;}
        string ContextID{get;set;}
        CultureInfo Culture{get;set;}
        string SpecialCultureFlavour{get;set;}
        string GatewayID{get;set;}
        /// <summary>
        /// Read-only, unlike GatewayID: implementers expose the gateway information text, but
        /// callers cannot replace it through this interface.
        /// </summary>
        string GatewayInfo{get;} 
		bool Detached{get;set;} //表明用户界面是否是从VVPN.Services或者直接从VVPN.Manager中脱离出来的
        /// <summary>
        /// ErrorMessage and TraceMessage are write-only, so the services can push text into the
        /// client but cannot read it back through this interface.
        /// </summary>
        string ErrorMessage{set;}
        string TraceMessage{set;}
        string UserName{get;set;}
        string Password{get;set;}

        // 客户端VVPN.Services操作需要回调User Interface(PublicClient的派生类)的函数
        void UserChallenge(object sender, WebAuthentication.AuthEventArgs e);         // 验证向导回调弹出用户登录窗口
        void AccessChallenge(object sender, DataAccessControl.AuthEventArgs e);       // 访问控制回调验证登录证书
        void PeerCertificate(object sender, CertEventArgs e);       // 访问控制内部获得了对等体证书
        void SelectPeer(object sender, EventArgs e);                // 返回客户端选择的对等体
        void SelectNetIP(object sender, NetInterfaceEventArgs e);   // 返回选择的虚拟网卡IP
        void SelectService(object sender, ServicesEventArgs e);     // 返回选择的服务
        void VVPNInvitation(object sender, P2PCallEventArgs e);     // P2P邀请
        /// <summary>
        /// Unlike the other callbacks, this one takes plain values instead of sender and event
        /// args: whether the rejection was signaled, whether this side started the call, and a
        /// message.
        /// </summary>
        void VVPNInvitationRejected(bool Signaled, bool IsInitiator, string Msg);// P2P呼叫被取消
        void CallingPeer(object sender, EventArgs e);     			// 显示正在等待对方回复
        void PeerCalling(object sender, PeerCallingEventArgs e);	// 显示对方正在呼叫
        void TunnelOpen(object sender, TunnelOpenEventArgs e);	    // Tunnel同意连接
        void TunnelPropertyChange(object sender, TunnelPropChangedEventArgs e);
        void TunnelClosed(object sender, TunnelInfo info);			// Tunnel通知关闭连接
        void LoginSessionExpired(object sender, MsgEventArgs e);	// Tunnel在连接公网用户状态到期并自动关闭之前在先通知，这样
                                                                    // 用户可以用UserLogin函数来延续会话并且不需要关掉Tunnel。
                                                                    // 这个功能需要TunnelEntry.LoginSessionExpiresAlertSeconds不为0才会有。
        void HttpServerNotify(object sender, HttpMsgEventArgs e);
        /// <summary>
        /// Resolves a peer's name from its GID and location ID and returns extra attributes through
        /// the out Hashtable, which an implementer must assign on every return path.
        /// </summary>
        string GetPeerName(string GID, string LocID, out Hashtable Attributes);
        
        System.Runtime.Remoting.Lifetime.ClientSponsor APISponsor{get; set;}
		/// <summary>
		/// 界面回调，用于进度条等
		/// </summary>
		/// <param name="e"></param>
        void Progress(ProgressEvent e);

		/// <summary>
		/// 内部状态改变时通知
		/// </summary>
		/// <param name="ObjType"></param>
		/// <param name="state"></param>
        void Beep(string ObjType, ServiceState state);
        
        // Callback data for initialize and access privilege
        object ShortData{get; set;}
        
        object LongData{get; set;}
        
        // Callback's unit of transfer
        int IntFeedback{get;set;}           
        string StringFeedback{get;set;}     
        byte[] BufferFeedback{get;set;}     
		
		/// <summary>
		/// 标志是不是用本专用系统的些资源，false时为本机自身的一些资源
		/// </summary>
        bool UseVVPNResources{get;set;}

		/// <summary>
		/// 收发都使用的编码方式,默认就是本机环境的编码方式
		/// ※网络传输中不正确的编码方式会使得收到的值不正确※
		/// </summary>
        Encoding Encoding{get;set;}

		//对等体简称到编码方式的对应，对Encoding属性设置之前检查该属性，找到并设置
        Hashtable PeersEncoding{get;set;}

		/// <summary>
		/// 取得服务工厂，用于取得服务引用(VVPNServices 接口)，可获取的服务有
		/// VVPN Manager Interface(IVVPNManager),需引用IVVPNManager接口定义
		/// VVPN HTTP Gateway Service(IVVPNHttpGateway),需引用IVVPNHttpGateway接口定义
		/// </summary>
        IVVPNFactory ServiceFactory{get;}

		/// <summary>
        /// IVVPNHttpGateway 服务实例。用来实现与HTTP代理服务器的连接
		/// </summary>
        IVVPNHTTPGateway HttpGateway{get;set;}

		/// <summary>
		/// 本地数字证书，如果不存在则自动生成
		/// </summary>
        Hashtable Certificates{get;}
    }
}
