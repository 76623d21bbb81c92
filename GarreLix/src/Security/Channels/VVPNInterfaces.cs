/*
 * Supplies remoting helpers, data carriers and an encoder shared by the VVPN client and services.
 * RemotingHelper reads the well-known client types registered in remoting configuration and turns
 * a factory entry, or else a manager entry, into a manager object or proxy. RandomNumber seeds
 * Random from a hashed clock tick. Most other types are plain field holders: either Serializable
 * or MarshalByRefObject with lifetimes set in InitializeLifetimeService. VVPNSoapClient rebuilds
 * relay, control and trace headers on every outgoing SOAP request from its fields, and YEncEncoder
 * is a stateful ICryptoTransform whose line position and checksum carry across calls until a
 * flushing call resets them.
 */
using System;
using System.Web.Services.Protocols;
using System.Collections;
using System.Security.Cryptography;
using System.Security.Permissions;
using GarreLix.Log;

using System.Xml;
using System.Net;
using GarreLix.Message;
using GarreLix.Message.Encoders;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;

using GarreLix.VVPNServices;
using GarreLix.Bootstrap;

using GarreLix.Security.Channels;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;


namespace GarreLix.Security.Channels
{
	public class RemotingHelper 
    {
        /// <summary>
        /// Returns the URL of the first registered well-known client type whose type equals the
        /// argument exactly, or null when none matches; an entry for a derived or implementing type
        /// does not count.
        /// </summary>
        public static string FindObjectUrl(Type type) 
        {
            string url = null; 
            WellKnownClientTypeEntry[] entries;

            entries = RemotingConfiguration.GetRegisteredWellKnownClientTypes();
		    foreach (WellKnownClientTypeEntry entry in entries)
			    if (entry.ObjectType == type) 
                {
                    url = entry.ObjectUrl;
                    break;
                }
			return url;
        }

        /// <summary>
        /// Prefers an IVVPNFactory registration: it asks the factory for the manager URL for this
        /// host and Windows user, then either takes the in-process API object or builds a proxy for
        /// the returned URL. Without a factory entry it uses a directly registered IVVPNManager
        /// URL, and it returns null when neither is registered.
        /// </summary>
        public static IVVPNManager GetVvpnApi()
        {
            string url = "";
            bool gotFactory = false;
            IVVPNManager mgr = null;
            WellKnownClientTypeEntry[] entries;

            entries = RemotingConfiguration.GetRegisteredWellKnownClientTypes();
            foreach (WellKnownClientTypeEntry entry in entries)
                if (entry.ObjectType == typeof(GarreLix.Security.Channels.IVVPNFactory))
                {
                    url = entry.ObjectUrl;
                    gotFactory = true;
                    break;
                }

            if (gotFactory)
            {
                IVVPNFactory factory;
                int pos1;
                string addr;
                string strWindowsUserName;

                factory = (IVVPNFactory)Activator.GetObject(
                                    typeof(IVVPNFactory),
                                    url);
                pos1 = url.IndexOf("://")+3;
                addr = url.Substring(pos1);
                pos1 = addr.IndexOf('/');
                addr = addr.Substring(0, pos1);
                pos1 = addr.IndexOf(':');
                if (pos1!=-1)
                    addr = addr.Substring(0, pos1);
                strWindowsUserName = RemotingHelper.GetWindowsUserName();
                url = factory.GetVvpnUrl(addr, strWindowsUserName, "");
                // A returned URL starting with "inprocess" makes the factory hand over the manager
                // object itself; any other value is kept in url for the proxy built below.
                if (url.IndexOf("inprocess") == 0)
                {
                    mgr = factory.GetApi();
                    return mgr;
                }
            }
            else
            {
                foreach (WellKnownClientTypeEntry entry in entries)
                    if (entry.ObjectType == typeof(GarreLix.Security.Channels.IVVPNManager))
                    {
                        url = entry.ObjectUrl;
                        gotFactory = true;
                        break;
                    }
            }

            // At this point url holds the factory's answer when a factory was found, or the
            // registered IVVPNManager URL otherwise; gotFactory is still false only when neither
            // type is registered.
            if (!gotFactory)
                return null;                    
                
            mgr = (IVVPNManager)Activator.GetObject(
                                    typeof(IVVPNManager),
                                    url);
            return mgr;
        }

        /// <summary>
        /// Uses the current Windows account name when the process identity is authenticated,
        /// otherwise the machine's host name followed by "/Unknown".
        /// </summary>
        public static string GetWindowsUserName()
        {
            System.Security.Principal.WindowsIdentity wi = System.Security.Principal.WindowsIdentity.GetCurrent();    
            if (wi.IsAuthenticated) return wi.Name;
            return System.Net.Dns.GetHostName() + @"/Unknown";
        }

	}

    /// <summary>
    /// 产生随机数
    /// </summary>
    public class RandomNumber 
    {
        /// <summary>
        /// Returns a value in [min, max) as Random.Next does: min equal to max returns min, and min
        /// greater than max throws. The seed depends only on DateTime.Now.Ticks, so calls that read
        /// the same tick value return the same number for the same range.
        /// </summary>
        public static int Generate(int min, int max)
        {
            long tick = DateTime.Now.Ticks;
            byte[] bTemp = new byte[8];
            LongPutBuffer(bTemp, 0, 8, tick);

            SHA1Managed sha1 = new SHA1Managed();
            byte[] bHash = sha1.ComputeHash(bTemp);
            // Folds the 20-byte SHA-1 digest in place: for i from 0 to 9, each byte becomes
            // bHash[i] XOR bHash[19-i]; for i from 10 to 19 the partner has already changed, so
            // byte i ends up equal to the original byte 19-i. Only bytes 0 to 7 are read
            // afterwards.
            for (int i = 0; i < bHash.Length; i++)
                bHash[i] ^= bHash[bHash.Length - 1 - i];
            // The first 8 bytes of the folded digest are read, and the int seed keeps the low 4.
            tick = GetBufferLong(bHash, 0, 8);
            Random rnd = new Random((int)tick);
            return rnd.Next(min, max);
        }

        /// <summary>
        /// Writes val little-endian, so byte j gets bits 8j to 8j+7: 0x0102 gives buf[start]=0x02
        /// and buf[start+1]=0x01. It clears size - start bytes from start first and writes at most
        /// 8.
        /// </summary>
        private static void LongPutBuffer(byte[] buf, int start, int size, long val)
        {
            Array.Clear(buf, start, size - start);
            for (int j = 0; j < 8 && j < size - start; j++)
            {
                buf[start + j] = (byte)(val >> (j * 8));
            }
        }

        /// <summary>
        /// Inverse of LongPutBuffer: reads up to 8 bytes little-endian while j + start stays below
        /// size. Each byte is widened to long before shifting, so the shift by 56 keeps the top
        /// byte.
        /// </summary>
        private static long GetBufferLong(byte[] buf, int start, int size)
        {
            long val = 0;
            for (int j = 0; j < 8 && j + start < size; j++)
            {
                long nv = buf[start + j];
                val += nv << (j * 8);
            }
            return val;
        }
    }
}

namespace GarreLix.Bootstrap
{
    /// <summary>
    /// This attribute defines a per-assembly ID.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    public sealed class AssemblyIDAttribute : Attribute
    {
        private string _id;

        /// <summary>
        /// Uses a newly generated guid as the ID.
        /// </summary>
        public AssemblyIDAttribute()
        {
            // Each construction of the attribute through this constructor produces a different
            // GUID.
            _id = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Uses the given ID.
        /// </summary>
        public AssemblyIDAttribute(string ID)
        {
            _id = ID;
        }

        /// <summary>
        /// ID of the assembly.
        /// </summary>
        public string Value
        {
            get { return _id; }
            set { _id = value; }
        }
    }

    public interface IAssemblyLoader
    {
        IVVPNClient User{get;set;}
        System.Reflection.Assembly GetSecuredAssembly(string TokenPath, bool InCurrDomain);
        System.Reflection.Assembly GetSecuredAssembly(string TokenPath, AppDomain domain);
        bool Failed();
    }
}

namespace GarreLix.Log
{

    /// <summary>
    /// Fields left unset stay null or false, except can_null, which defaults to true, and datatype,
    /// which defaults to "VarChar(150)"; VShellLogMsg overrides datatype per field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = false)]
    public sealed class RDBMapAttribute : Attribute 
    {
        public string primary_key;
        public string foreign_key;
        public string ptable;
        public string dtable;
        public string pfield;
        public string dfield;
        public bool composit;
        public string unique;
        public string ktype;
        public bool commit_rest;
        public bool can_null = true;
        public string datatype = "VarChar(150)";
    }

}

namespace GarreLix.Security.DataAccessControl
{
    /// <summary>
    /// Plain holder: most strings start empty, but Memo, LoginUserName, AccessCode, SourcePath and
    /// UserCulture start null and LocID starts at -1, so readers must handle both empty and null.
    /// </summary>
    public class SubscriberItem
    {
        public string SubcriptionID = "";
        public string GID = "";
        public int LocID = -1;
        public string Certificate="";
        public bool Handled;
        public string Email="";
        public string NotifyEmail="";
        public string Subscriber="";
        public string Memo;
        public string RemoteDomain = "";
        public string LocAccountID = "";
        public string LoginUserName;
        public string ContextID = "";
        public string AccessCode;
        public string SourcePath;
        public CultureInfo UserCulture;
        public int index;
    }
    
    /// <summary>
    /// Domain, WorkingDir, AccountID, Port, RootDir, User and Password start null while
    /// LocalBackupPath starts empty; LocalBackup defaults to true and FailTolerance to -1.
    /// </summary>
    public class AccountInfo
    {
        public RemoteAccountType Kind;
        public string Domain;
        public string WorkingDir;
        public string AccountID;
        public string Port;
        public string RootDir;
        public string User;
        public string Password;
        public bool LocalBackup = true;
        public string LocalBackupPath = "";
        public int FailTolerance = -1;
    }

    /// <summary>
    /// As a MarshalByRefObject, remote callers work through a proxy to one instance rather than on
    /// a copy, so changes to its Hashtables are seen by every caller.
    /// </summary>
    public class Accessor : MarshalByRefObject
    {
        public string SactIP;
        public int SactPort;
        public int SactChannelExpires;
        public bool SactChannelPersists;
        public Hashtable hTokens;
        public Hashtable SrcCertificates;

        /// <summary>
        /// Creates only SrcCertificates; hTokens stays null here and in the sactpath constructor,
        /// and is filled only by the license constructor.
        /// </summary>
        public Accessor()
        {
            SrcCertificates = new Hashtable();
        }

        public Accessor(XmlDocument config, string sactpath)
        {
            XmlAttribute attr;
            
            attr = (XmlAttribute)config.SelectSingleNode("//" + sactpath + "/@ip");
            SactIP = attr.Value;
            attr = (XmlAttribute)config.SelectSingleNode("//" + sactpath + "/@port");
            SactPort = int.Parse(attr.Value);
            attr = (XmlAttribute)config.SelectSingleNode("//" + sactpath + "/@channelexpires");
            SactChannelExpires = int.Parse(attr.Value);
            attr = (XmlAttribute)config.SelectSingleNode("//" + sactpath + "/@channelpersists");
            SactChannelPersists = bool.Parse(attr.Value);
            SrcCertificates = new Hashtable();
        }

        /// <summary>
        /// Reads the same four settings from fixed /license/localization/sactserver attributes,
        /// then builds hTokens from every accessTokens/item element, keyed by its name attribute.
        /// </summary>
        public Accessor(XmlDocument license)
        {
            XmlAttribute attr;
            attr = (XmlAttribute)license.SelectSingleNode("/license/localization/sactserver/@ip");
            SactIP = attr.Value;
            attr = (XmlAttribute)license.SelectSingleNode("/license/localization/sactserver/@port");
            SactPort = int.Parse(attr.Value);
            attr = (XmlAttribute)license.SelectSingleNode("/license/localization/sactserver/@path");
            // Trailing back or forward slashes are removed here so each token path can be appended
            // with exactly one '/'.
            string tmpPath = attr.Value.TrimEnd('\\', '/');
            attr = (XmlAttribute)license.SelectSingleNode("/license/localization/sactserver/@channelexpires");
            SactChannelExpires = int.Parse(attr.Value);
            attr = (XmlAttribute)license.SelectSingleNode("/license/localization/sactserver/@channelpersists");
            SactChannelPersists = bool.Parse(attr.Value);
            XmlNodeList nodes = license.SelectNodes("/license/localization/accessTokens/item");
            hTokens = new Hashtable();
            string fullpath;
            foreach (XmlNode node in nodes)
            {
                // Base "srv/files" and atoken "/a/b" give "srv/files/a/b". An item that repeats a
                // name replaces the earlier value through the Hashtable indexer, and an item
                // lacking name or atoken throws NullReferenceException.
                fullpath = tmpPath.TrimEnd('/') + "/" + node.Attributes["atoken"].Value.TrimStart('/');
                hTokens[node.Attributes["name"].Value] = fullpath;
            }
            SrcCertificates = new Hashtable();
        }
        
        public override object InitializeLifetimeService()
        {
            return null; //无限长度
        }
    }
}

namespace GarreLix.VVPNServices
{
    [Serializable()]
    public class HttpRequestTrail
    {
        public string TracerUrl;
        public string SessionID;
        public string RequestID;
        public string FirstLine;
        public string CallerID;
        public string SponsorID;
        public DateTime Arrive;
        public GlobalTraceAction Action = GlobalTraceAction.Init;
        public int Last;
        public int HopNum;
        public RequestRelayResult Result;
        public string ResultDescription;
        public bool Logged;

        /// <summary>
        /// Arrive is stamped in UTC at construction, so serialized copies carry the creation time
        /// rather than the time they are received.
        /// </summary>
        public HttpRequestTrail() 
        {
            Arrive = DateTime.UtcNow;
        }

        public bool CheckResource(ref int code)
        {
            return false;
        }
    }

    [Serializable()]
    public class HttpVirtualDomain
    {
        public string Name;
        public string Domain;
        public VirtualDomainType DomainType;
        public bool SyncState;
    }
    
    /// <summary>
    /// A remoted object that pairs a client callback object with the manager API and caches the
    /// HTTP tunnel list fetched from that API.
    /// </summary>
    public class ClientInterfaces : MarshalByRefObject
    {
        public string UserID;
        private IVVPNClient user;
        public IVVPNManager Api;
        public IProcessManager Processor;
        public TunnelInfo[] TunnelInfoList;
        public string CultureCode;
        public IVVPNClient User
        {
            get 
            { 
                return user; 
            }
            // The setter copies the user's culture name and ID into CultureCode and UserID, so the
            // value and its Culture must be non-null. Later changes to the user's culture or ID
            // are not reflected in these copies.
            set 
            { 
                user = value; 
                CultureCode = user.Culture.Name;
                UserID = user.ID;
            }
        }
        /// <summary>
        /// Lease settings can only be changed while the lease is still Initial, hence the check.
        /// The object starts with 20 minutes, each call extends the remaining time to at least 20
        /// minutes, and sponsors get 5 seconds to answer a renewal request.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            ILease lease = (ILease)base.InitializeLifetimeService();
            if (lease.CurrentState == LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.FromMinutes(20.0);
                lease.SponsorshipTimeout = TimeSpan.FromSeconds(5.0);
                lease.RenewOnCallTime = TimeSpan.FromMinutes(20.0);
            }
            return lease;
        }
        /// <summary>
        /// Returns null until ListTunnelInfo has filled the list once. After that, each read
        /// fetches a fresh list from Api, replacing the cache, and returns the first entry with the
        /// given ID that IsHttpTunnel accepts, or null; whether its pipes are running is ignored.
        /// </summary>
        public TunnelInfo this[int ID]
        {
            get
            {
                if (TunnelInfoList == null)
                    return null;
                TunnelInfo info;
                TunnelInfo ret = null;
                TunnelInfoList = Api.ListVVPNLinks(false, -1, TunnelKind.HTTPTUNNEL);
                for (int i = 0; i < TunnelInfoList.Length; i++)
                {
                    info = TunnelInfoList[i];
                    if (info.ID == ID)
                    {
                        bool running;
                        if (IsHttpTunnel(info, out running))
                        {
                            ret = info;
                            break;
                        }
                    }
                }
                return ret;
            }
        }
        public void ListTunnelInfo()
        {
            TunnelInfoList = Api.ListVVPNLinks(false, -1, TunnelKind.HTTPTUNNEL);
        }
        /// <summary>
        /// Classification and running state are separate: the result needs the internal service
        /// running, master mode, CurrentAppIndex equal to TunnelKind.HTTPTUNNEL and a P2P entry,
        /// while Running needs both pipes up and ConnStatus SERVING. A master P2P HTTP tunnel in
        /// status OPEN returns true with Running false.
        /// </summary>
        public static bool IsHttpTunnel(TunnelInfo info, out bool Running)
        {
            Running = info.bOutPipeRun && info.bInPipeRun && info.ConnStatus == IPeerConnStatus.SERVING;
            return info.bIntServRun && info.MasterMode && info.CurrentAppIndex == TunnelKind.HTTPTUNNEL && info.EntryType == TunnelEntryTypes.P2P;
        }
    }

    [Serializable()]
    public class PeerItemInfo
    {
        public string AssocID;          //本系统联系人Item的标识，分组标识＋分组行号
        public string Name;
        public string GID;
        public string LocID;
        public string Email;
        public string tip;
        public bool Listening;          //对方是否处于待命状态
    }

    [Serializable()]
    public class MessageSendInfo
    {
        public bool Secure;
        public string ContentType;
        public string Subject;
        public int RouteID;
        public string RemoteDomain;
        public PeerItemInfo[] Receivers;
    }
}

namespace GarreLix.Security.Channels
{
    public class VPNInitEventArgs : EventArgs
    {
        public bool m_Passive;
        public string Name;
        public bool MasterMode;
        public string RemoteAddress;
        public string RemotePort;
        public string RemoteCtrlPort;
        public string Peer_Cert;
        public SocketTypes m_Type;
        public string m_TunnelInfo;
    }

    /// <summary>
    /// ProgressEvent 包含了要报告的进度及进度类型信息
    /// </summary>
    [Serializable()]
    public class ProgressEvent 
    {
        public string ProcessName;
        public double Percent;
    }

    #region 内部数据传输

    /// <summary>
    /// Serializable snapshot of one tunnel; string fields start empty rather than null, and the
    /// DateTime fields stay DateTime.MinValue until set.
    /// </summary>
    [Serializable()]
    public class TunnelInfo
    {
        public int ID;
        public string Name="";
        public string PeerName="";
        public string RemoteService="";
        public string Protocol="";
        public int CurrentAppIndex;
        public string Type="";
        public TunnelEntryTypes EntryType;
        public bool MasterMode;
        public System.DateTime StartTime;
        public System.DateTime LastAccessTime;
        public System.DateTime CloseTime;
        public int Speed;
        public long InBytes;
        public long OutBytes;
        public string MsgListenAddress = "";
        public string MsgListenPort = "";
        public string RemoteAddress = "";
        public string RemotePort = "";
        public string LocalAddress = "";
        public string LocalPort = "";
        public string ListenAddress = "";
        public string ListenPort = "";
        public int CallCnt;
        public IPeerConnStatus ConnStatus;
        public bool bMsgServerRun;
        public bool bExtRun;
        public bool bIntServRun;
        public bool bInPipeRun;
        public bool bOutPipeRun;
    }
    
    ///<summary>
    /// 认证的消息，以发送者的数字证书来签名
    /// </summary>
    public class CertifiedMessage
    {
        public string Message;
        public string SenderCertificate;   // 发送者数字证书，防止发送者否认。
    }

	/// <summary>
	/// 当界面刷新时Client用来传递信息
	/// </summary>
    [Serializable()]
    public class ShellProperties
    {
        public string type;
        public string shell_path;
        public string path_pattern;
        public string win_root;
    }
    #endregion

}

namespace GarreLix.VVPN.Shell
{
	/// <summary>
	/// 这个类仅仅是为访问Shell的日志数据库而用
	/// </summary>
    public class VShellLogMsg
    {
        /// <summary>
        /// Names users as primary table, with field user_name and key userid, and
        /// log_events.user_id as detail table and field; the column type narrows from the default
        /// VarChar(150) to VarChar(80).
        /// </summary>
        [RDBMap(primary_key = "userid", ptable = "users", pfield = "user_name", 
            dtable = "log_events", dfield = "user_id", datatype = "VarChar(80)")]
        public string user;

        [RDBMap(ptable = "users", pfield = "gid", unique = "userid,user_name,gid", datatype = "Char(32)")]
        public string gid;
        
        [RDBMap(ptable = "users", pfield = "address", datatype = "VarChar(50)")]
        public string address;

        [RDBMap(primary_key = "logid", ptable = "log_events", pfield = "event", commit_rest = true, datatype = "VarChar(1500)")]
        public string msg;
    }
}

namespace GarreLix.VVPNServices.WebService
{
    /// <summary>
    /// 重新封装的Webservice客户端代理类，是HTTP代理服务器节点发起的服务器请求
    /// 可以在服务器之间进行传输
    /// </summary>
    public class VVPNSoapClient : SoapHttpClientProtocol
    {
        /// <summary>
        /// With these defaults a new client sends no Recurs-Option, Node-Control or Global-Trace
        /// header and uses the server User-Agent, because EndUser starts false.
        /// </summary>
        private RelayMode mode = RelayMode.Localized;
        private bool EndUser = false;
        private bool CanControl = false;
        private bool GlobalTraceOn = false;
        private string CurrGTraceUrl = "";

        public VVPNSoapClient(string ServiceUrl)
        {
            this.Url = ServiceUrl;
        }

        /// <summary>
        /// Initiator marks the request as the end user's own, which changes the User-Agent chosen
        /// in GetWebRequest.
        /// </summary>
        public void SetRelayMode(RelayMode Mode, bool Initiator)
        {
            mode = Mode;
            EndUser = Initiator;
        }
        
        /// <summary>
        /// Turning tracing off also clears the stored URL, so turning it on again requires passing
        /// the URL once more.
        /// </summary>
        public void SetGlobalTrace(bool On, string WsUrl)
        {
            GlobalTraceOn = On;
            if (On)
                CurrGTraceUrl = WsUrl;
            else CurrGTraceUrl = "";
        }
        
        public void SetControlOn(bool On)
        {
            CanControl = On;
        }
        
        /// <summary>
        /// The base protocol calls this for each outgoing request, and the headers are rebuilt from
        /// the current fields each time, so setting changes affect only later requests.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest request = base.GetWebRequest(uri);
            // Each listed relay mode maps to one Recurs-Option value; Localized removes the
            // header, and any other mode leaves whatever the base request carries.
            switch (mode)
            {
                case RelayMode.Localized:
                    if (request.Headers["Recurs-Option"] != null)
                    {
                        request.Headers.Remove("Recurs-Option");
                    }
                    break;
                case RelayMode.HandleWait:
                    request.Headers["Recurs-Option"] = "this-wait";
                    break;
                case RelayMode.ForwardOld:
                    request.Headers["Recurs-Option"] = "relay-old";
                    break;
                case RelayMode.ForwardNew:
                    request.Headers["Recurs-Option"] = "relay-new";
                    break;
                case RelayMode.AutoForward:
                    request.Headers["Recurs-Option"] = "auto-relay";
                    break;
            }
            // A non-initiator always sends the server agent; an initiator sends the client agent
            // only in a relaying mode and keeps the default agent in Localized mode.
            if (!EndUser)
                SetUserAgent(request, "VVPN Server Agent/1.0");
            else if (mode != RelayMode.Localized)
                SetUserAgent(request, "VVPN Client Agent/1.0");
            if (CanControl)
                request.Headers["Node-Control"] = "True";
            else if (request.Headers["Node-Control"] != null)
                request.Headers.Remove("Node-Control");

            // Removing a header that is absent does nothing, so the else branch is harmless on a
            // fresh request.
            if (GlobalTraceOn && CurrGTraceUrl != "")
                request.Headers["Global-Trace"] = CurrGTraceUrl;
            else request.Headers.Remove("Global-Trace");

            return request;
        }

        /// <summary>
        /// HttpWebRequest rejects User-Agent set through Headers with an ArgumentException, so it
        /// must go through the UserAgent property; other request types take it as a plain header.
        /// </summary>
        private static void SetUserAgent(WebRequest request, string agent)
        {
            HttpWebRequest httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
                httpRequest.UserAgent = agent;
            else
                request.Headers["User-Agent"] = agent;
        }
    }
}

namespace GarreLix.Message.Encoders
{
	/// <summary>
	/// YEnc编码：每个字节加42，遇到需要转义的字节时先输出转义符'='并再加64，
	/// 每行达到指定长度后插入回车换行，同时计算原始数据的CRC32校验值。
	/// </summary>
    public class YEncEncoder : ICryptoTransform
    {
        /// <summary>
        /// offset is added to every byte, escapeOffset is the extra offset for escaped bytes, and
        /// escapeByte is the '=' marker.
        /// </summary>
        private const byte offset = 42;
        private const byte escapeOffset = 64;
        private const byte escapeByte = 61;

        /// <summary>
        /// These are escaped after adding offset: LF, CR, NUL and the marker itself; escaping adds
        /// escapeOffset, so 0 becomes 64 and 61 becomes 125.
        /// </summary>
        private byte[] standardEscapeBytes = new byte[] { 10, 13, 0, escapeByte };
        private int lineLength;
        /// <summary>
        /// Encoded bytes already on the current line, carried between non-flushing calls so line
        /// breaks fall in the same places however the input is split.
        /// </summary>
        private int lineBytes;
        private byte[] additionalEscapeBytes;
        private CRC32 crc32Hasher = new CRC32();
        private bool doLineFeedAfterFlush;
        /// <summary>
        /// Checksum of all input since the previous flush; set only by a flushing GetBytes call and
        /// null before the first one.
        /// </summary>
        private byte[] storedHash;

        /// <summary>
        /// Defaults: lines of 128 encoded bytes, the additional escape set {26} and no CRLF after
        /// flush.
        /// </summary>
        public YEncEncoder()
            : this(128, new byte[] { 26 }, false)
        {}

        /// <summary>
        /// escapeThese must be non-null, because EncodeByte iterates it for every byte not caught
        /// by the standard set; an empty array adds no escapes.
        /// </summary>
        public YEncEncoder(int lineLength, byte[] escapeThese, bool CRLFAfter)
        {
            this.lineLength = lineLength;
            additionalEscapeBytes = escapeThese;
            doLineFeedAfterFlush = CRLFAfter;
        }

        public byte[] CRCHash
        {
            get { return storedHash; }
        }

        /// <summary>
        /// Returns the count written to dest. A bad source range throws
        /// ArgumentOutOfRangeException, and a dest too small throws ArgumentException after some
        /// bytes are written; either way lineBytes and the checksum stay unchanged.
        /// </summary>
        public int GetBytes(byte[] source, int sourceIndex, int sourceCount, byte[] dest, int destIndex, bool flush)
        {
            if (source == null || dest == null) throw new ArgumentNullException();
            int bc = 0;
            int lb = lineBytes;
            for (int i = sourceIndex; i < sourceCount + sourceIndex; i++)
            {
                byte b;
                bool escape = false;
                try
                {
                    b = source[i];
                }
                catch
                {
                    throw new System.ArgumentOutOfRangeException();
                }

                // 214 + 42 wraps to 0, which is escaped, so dest gets 61 then 64; 65 becomes 107
                // and needs no escape.
                byte sb = EncodeByte(b, out escape);
                try
                {
                    if (escape)
                    {
                        dest[destIndex] = escapeByte;
                        ++destIndex;
                        ++bc;
                        ++lb;
                    }
                    dest[destIndex] = sb;
                    ++destIndex;
                    ++lb;
                    ++bc;

                    // The escape marker counts toward the line, so a line can end one byte past
                    // lineLength: with 128 and 127 bytes already on the line, an escaped byte
                    // brings lb to 129 before CR LF.
                    if (lb >= lineLength)
                    {
                        dest[destIndex] = 13;
                        ++destIndex;
                        ++bc;
                        dest[destIndex] = 10;
                        ++destIndex;
                        ++bc;
                        lb = 0;
                    }
                }
                catch
                {
                    throw new System.ArgumentException();
                }
            }
            // Closes the stream: it appends the optional CRLF and finishes the checksum over this
            // call plus earlier non-flushing ones into storedHash. A new hasher and a zero line
            // position then ready the encoder for the next stream.
            if (flush)
            {
                // check for line feed after flush
                if (doLineFeedAfterFlush)
                {
                    dest[destIndex] = 13;
                    ++destIndex;
                    ++bc;
                    dest[destIndex] = 10;
                    ++destIndex;
                    ++bc;
                }
                crc32Hasher.TransformFinalBlock(source, sourceIndex, sourceCount);
                storedHash = crc32Hasher.Hash;
                crc32Hasher = new CRC32();
                lineBytes = 0;
            }
            else
            {
                crc32Hasher.TransformBlock(source, sourceIndex, sourceCount, source, sourceIndex);
                lineBytes = lb;
            }
            return bc;
        }

        /// <summary>
        /// Adds offset with byte wraparound, then checks the standard set and, only if not matched,
        /// the additional set; 240 + 42 wraps to 26, which the default additional set escapes to
        /// 90.
        /// </summary>
        private byte EncodeByte(byte b, out bool escape)
        {
            b += offset;
            escape = false;

            foreach (byte standard in standardEscapeBytes)
            {
                if (b == standard)
                {
                    escape = true;
                    b += escapeOffset;
                    break;
                }
            }
            if (!escape)
            {
                foreach (byte additional in additionalEscapeBytes)
                {
                    if (b == additional)
                    {
                        b += escapeOffset;
                        escape = true;
                        break;
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// Mirrors GetBytes without writing or changing state: it starts from the same saved
        /// lineBytes, so its count exactly fits a following GetBytes call with the same arguments.
        /// </summary>
        public int GetByteCount(byte[] bytes, int index, int count, bool flush)
        {
            if (bytes == null) throw new ArgumentNullException();
            int bc = 0;
            int lb = lineBytes;
            for (int i = index; i < count + index; i++)
            {
                byte b;
                bool escape = false;
                try
                {
                    b = bytes[i];
                }
                catch
                {
                    throw new System.ArgumentOutOfRangeException();
                }

                EncodeByte(b, out escape);

                try
                {
                    if (escape)
                    {
                        ++bc;
                        ++lb;
                    }

                    ++lb;
                    ++bc;

                    if (lb >= lineLength)
                    {
                        ++bc;
                        ++bc;
                        lb = 0;
                    }
                }
                catch
                {
                    throw new System.ArgumentException();
                }
            }
            if (flush)
            {
                // check for line feed after flush
                if (doLineFeedAfterFlush)
                {
                    ++bc;
                    ++bc;
                }
            }
            return bc;
        }

        /// <summary>
        /// The returned count usually differs from inputCount because escapes and line breaks add
        /// bytes.
        /// </summary>
        int ICryptoTransform.TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            return GetBytes(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset, false);
        }

        /// <summary>
        /// Sizing with GetByteCount first leaves the returned array without slack; the flushing
        /// encode then sets CRCHash and resets line state.
        /// </summary>
        byte[] ICryptoTransform.TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            int bytes = GetByteCount(inputBuffer, inputOffset, inputCount, true);
            byte[] buffer = new byte[bytes];
            GetBytes(inputBuffer, inputOffset, inputCount, buffer, 0, true);
            return buffer;
        }

        void IDisposable.Dispose()
        {
        }

        /// <summary>
        /// Reuse works because every flushing call resets the hasher and line position.
        /// </summary>
        bool ICryptoTransform.CanReuseTransform
        {
            get
            {
                return true;
            }
        }

        bool ICryptoTransform.CanTransformMultipleBlocks
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// One input byte per block means any inputCount is accepted without padding or buffering.
        /// </summary>
        int ICryptoTransform.InputBlockSize
        {
            get
            {
                return 1;
            }
        }

        int ICryptoTransform.OutputBlockSize
        {
            get
            {
                // An escaped byte that ends a line writes four bytes: '=', the byte, CR and LF.
                return 4;
            }
        }
    }
}
