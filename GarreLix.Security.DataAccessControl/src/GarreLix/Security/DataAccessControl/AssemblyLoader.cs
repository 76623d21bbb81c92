/*
 * Turns flat lists of backslash-separated directory and token paths into an XML tree, and lists of
 * peer stores into a peers XML document, through the Utils helpers. DirItem and TokenItem give
 * those lists a sort order, and DirItem's order places every parent directory before its children.
 * BuildAccessTokenTree adds a root entry to dirs and sorts both lists. It then walks the
 * directories in order, finds each one's node by XPath and attaches its child directories and
 * tokens, removing each token from items as it is placed. BuildPeersTree writes text directly,
 * nesting tags from each store path around the peer entries formatted by GetSinglePeer. DataAccess
 * exposes three events whose handlers are combined under the object's lock, and AssemblyLoader and
 * DllLoader build on it.
 */
using System;
using System.Collections;
using System.IO;
using System.Security;
using System.Security.Policy;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading;
using System.Net.Sockets;
using System.Reflection.Emit;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using GarreLix.Bootstrap;

using GarreLix.Security.Channels;


namespace GarreLix.Security.DataAccessControl
{
    public class AES
    {
        public int[] Encrypt(byte[] inbuf, int offset, int size, out byte[] outbuf)
        {
            outbuf = null;
            return null;
        }
        public int Decrypt (int [] index, byte[] inbuf, int offset, int size, out byte[] outbuf)
        {
            outbuf = null;
            return -1;
        }
    }
}
namespace GarreLix.SecuredAppHost.Assemblies {
    using System;
    using System.IO;
    using System.Security;
    using System.Reflection;
    using System.Runtime.Remoting;
    using System.Threading;
    using System.Net.Sockets;
    using System.Reflection.Emit;
    using System.Security.Policy;
    

	/// <summary>
	/// Pairs an AssemblyLoader with a Thread; both public fields start null.
	/// </summary>
	public class AppInfo {
		public  GarreLix.Security.DataAccessControl.AssemblyLoader   loader     = null;
		public  System.Threading.Thread	thread  = null;	
    }
} 
namespace GarreLix.Security.DataAccessControl
{
    /// <summary>
    /// Holds state shared with its subclasses: m_DataBuf, which AssemblyLoader's resolve handler
    /// loads from, and three events whose backing delegates are private, so DllLoader and other
    /// subclasses subscribe through the public events.
    /// </summary>
    public class DataAccess
    {
        public string TokenPath = "";

        /// <summary>
        /// Backing delegate for the Certificate event; it is changed only inside that event's add
        /// and remove accessors, under lock(this).
        /// </summary>
        private CertHandler _CertHandler;
        private BusyHandler _BusyHandler;
        private ItemResponseHandler _ItemResponseHandler;

        /// <summary>
        /// Starts null; AssemblyLoader passes these bytes to Assembly.Load whenever its resolve
        /// handler runs.
        /// </summary>
        public byte[] m_DataBuf = null;
        public byte[] m_ListBuf = null;
        public ArrayList   m_Peers  = null;
        public bool     DataLoaded  = false;
        public int      BusyCnt     = 0;

        public IVVPNClient User 
        {
            set { }
            get { return null; }
        }
        /// <summary>
        /// The accessors lock on this instance, so any outside code that locks the same object also
        /// blocks subscription changes until it releases it.
        /// </summary>
        public event CertHandler Certificate
        {
            // Subscription changes are made while holding the object's own lock.
            add { lock(this) _CertHandler += value; }
            remove { lock(this) _CertHandler -= value; }
        }
        /// <summary>
        /// Uses the same locking as Certificate, because += on a delegate field reads, combines and
        /// writes back, and two unlocked concurrent subscriptions could lose one handler.
        /// </summary>
        public event BusyHandler Busy
        {
            add { lock(this) _BusyHandler += value; }
            remove { lock (this) _BusyHandler -= value; }
        }
        /// <summary>
        /// Handlers added here are the ones ItemResponseDispatcher invokes.
        /// </summary>
        public event ItemResponseHandler ItemResponder
        {
            add { lock(this) _ItemResponseHandler += value; }
            remove { lock (this) _ItemResponseHandler -= value; }
        }
        public DataAccess()
        {}
        public DataAccess(string Server, int Port)
        {}
        public DataAccess (string Server, int Port, string SessionID)
        {
        }
        public DataAccess(string Server, int Port, int Expires, bool Persists)
        {}
        public DataAccess(string Server, int Port, int Expires, string ChannelID)
        {}

        void _CertArrive(object sender, CertEventArgs e)
        {}
        public void Init(string Server, int Port)
        {}
        public void Init(string Server, int Port, int Expires, bool Persists)
        {}
        public void SetBehavior(int Expires, bool Persists)
        {}
        public void ListTokensXml(string Path, string filter, bool recursive, bool regex, out string XmlList)
        {
            XmlList = null;    
        }
        public void ListTokens(string Path, string filter, bool recursive, bool regex, out string list)
        {
            list = null;
        }
        public void ListPeers(string PeerStore, string filter, bool regex, out string list)
        {
            list = null;
        }
        public void ListPeersXml(string PeerStore, string filter, bool regex, out string list)
        {
            list = null;
        }
        bool AddPeer(string line)
        {
            return false;
        }
        public void RefreshDirCache()
        {}
        public bool DirExists (string Dir)
        {
            return false;
        }

        /// <summary>
        /// Passes a fresh null cache by ref to the three-argument overload and discards whatever
        /// that overload stores in it.
        /// </summary>
        public bool LoadSecuredData(string Token, bool Refresh)
        {
            byte[] cache = null;
            return LoadSecuredData(Token, Refresh, ref cache);
        }
        public bool LoadSecuredData(string Token, bool Refresh, ref byte[] cache)
        {
            return false;
        }
        public bool LocalDataSignature (string DataCateg, 
                                        string WorkPath, 
                                        ArrayList DataList, 
                                        string SectionName, 
                                        bool ProgressReport,
                                        int  ReportQuanta,
                                        ref string ReturnMsg)
        {
            return false;
        }

        public bool RetrieveSessionCode(ArrayList SeedTokenList, out ArrayList Codes)
        {
            Codes = null;
            return false;
        }

        public bool PackFileFileToken(string WorkPath, string SrcName, SourceDataTypes DataType,
                                        string Url, string PackageName, bool IsUpdate,
                                        bool ProgressReport, int ReportQuanta,
                                        ArrayList AuthDataList, PackageSinkType PackageSink, ref string ReturnMsg)
        {
            return false;
        }
        public bool PackFileFileToken(string WorkPath, string SrcName, SourceDataTypes DataType,
                                        string Url, string PackageName, bool IsUpdate,
                                        bool ProgressReport, int ReportQuanta,
                                        ArrayList AuthDataList, PackageSinkType PackageSink, bool Rekey, ref string ReturnMsg)
        {
            return false;
        }
        public bool PackFileFtpToken(string WorkPath, string SrcName, SourceDataTypes DataType,
                                        string Url, string PackageName, bool IsUpdate,
                                        bool ProgressReport, int ReportQuanta,
                                        ArrayList AuthDataList, AccountInfo Acc, PackageSinkType PackageSink, ref string ReturnMsg)
        {
            return false;
        }
        public bool PackFileFtpToken(string WorkPath, string SrcName, SourceDataTypes DataType,
                                        string Url, string PackageName, bool IsUpdate,
                                        bool ProgressReport, int ReportQuanta,
                                        ArrayList AuthDataList, AccountInfo Acc, PackageSinkType PackageSink, bool Rekey, ref string ReturnMsg)
        {
            return false;
        }
        public bool PackFileFileWebCollection(string WorkPath, string DomainPath, string Qstr,
                                        string PackageName, string PreIDTag, string IDTemplPath, 
                                        bool NewKey, bool Override, bool AutoLink,
                                        bool ProgressReport, int ReportQuanta,
                                        ArrayList FileArray, string SeedToken, PackageSinkType PackageSink, ref string ReturnMsg)
        {
            return false;
        }
        public bool PackFileFileWebCollection(string WorkPath, string DomainPath, string Qstr,
                                        string PackageName, string PreIDTag, string IDTemplPath, 
                                        bool NewKey, bool Override, bool AutoLink, 
                                        bool ProgressReport, int ReportQuanta,
                                        ArrayList FileArray, string SeedToken, PackageSinkType PackageSink, bool Rekey, ref string ReturnMsg)
        {
            return false;
        }
        public bool PackFileFtpWebCollection(string WorkPath, string DomainPath, string Qstr,
                                        string PackageName, string PreIDTag, string IDTemplPath, 
                                        bool NewKey, bool Override, bool AutoLink,
                                        bool ProgressReport, int ReportQuanta,
                                        ArrayList FileArray, string SeedToken, AccountInfo Acc, PackageSinkType PackageSink, ref string ReturnMsg)
        {
            return false;
        }
        public bool PackFileFtpWebCollection(string WorkPath, string DomainPath, string Qstr,
                                        string PackageName, string PreIDTag, string IDTemplPath, 
                                        bool NewKey, bool Override, bool AutoLink,
                                        bool ProgressReport, int ReportQuanta,
                                        ArrayList FileArray, string SeedToken, AccountInfo Acc, PackageSinkType PackageSink, 
                                        bool Rekey, 
                                        ref string ReturnMsg)
        {
            return false;
        }
        
        public bool AuthorizeFileFile ( AuthorizingPackageType type,
                                        string ProducerName, 
                                        string WorkDir, string PackageName, string TokenPath,
                                        string ExpireAfter, int RunLevel,
                                        string PackageSinkConnStr, 
                                        ArrayList PeerID, ArrayList PeerCert, PackageSinkType PackageSink,
                                        bool ProgressReport, int ReportQuanta,
                                        ref string ReturnMsg)
        {
            return false;
        }
        bool JobFinalize (ref string ReturnMsg)
        {
            return false;
        }
        /// <summary>
        /// Passes this object, not the original sender, as the sender to subscribers.
        /// </summary>
        public void ItemResponseDispatcher(object sender, int index, string state, string responser)
        {
            // Copies the delegate into a local before the null test, so an unsubscribe on another
            // thread between the test and the call cannot leave a null to invoke; the add and
            // remove lock is not taken here.
            ItemResponseHandler handler = _ItemResponseHandler;
            if(handler != null)
                handler(this, index, state, responser);
        }
        public bool Failed()
        {
            return false;
        }
        public string GetLastErrMsg()
        {
           return null;
        }
        public void Reset()
        {
        }
        public void LoadPrivateKey(string GID, string LocID, string UserName, string Password)
        {}
        public void LoadPrivateKey(string GID, string LocID, string UserName, string Password,
                                    out string Name, out string Email)
        {
            Name  = null;
            Email = null;
        }
        public virtual void UserAuthentication(object sender, AuthEventArgs e)
        {}
        void LogError (string message)
        {}
    }



    /// <summary>
    /// Adds app-domain fields and a resolve handler to DataAccess, and implements IAssemblyLoader.
    /// </summary>
    public class AssemblyLoader : DataAccess, IAssemblyLoader 
    {
        public string domainName;
        public AppDomain domain;
        public ArrayList AppList;
        public bool   Secured = false;
        public bool DataScrambled = false;

        string [] args;
        byte[] cache = new byte[1];
        bool CanExec = true;

        public AssemblyLoader()
        {
        }
        public AssemblyLoader (string[] Args)
        {
        }
        public AssemblyLoader(string Server, int Port)
        :base(Server, Port)
        {
        }
        public AssemblyLoader (string Server, int Port, int Expires, bool Persists)
        : base(Server, Port, Expires, Persists)
        {
        }
        public void SetArgs (string[] cla)
        {
        }
        public virtual Assembly GetSecuredAssembly (string token, bool InCurrDomain)
        {
            return null;
        }
        public virtual Assembly GetSecuredAssembly (string token, AppDomain domain)
        {
            return null;
        }
        /// <summary>
        /// Always loads from the bytes in m_DataBuf, whichever assembly was requested.
        /// </summary>
        Assembly domain_AssemblyResolve (Object sender, ResolveEventArgs args)
        {
            // Assembly.Load throws if m_DataBuf is still null or does not hold a valid assembly
            // image.
            return Assembly.Load(m_DataBuf);
        }
        protected virtual void UnwrapData ()
        {}

        public Assembly GetSecuredAssembly (string token, AppDomainSetup setup, Evidence evidence, string domainName, out AppDomain domain)
        {
            domain = null;
            return null;
        }

        public void Run ()
        {
        }
        public bool LoadAssembly (string filename, bool Secured)
	    {
            return false;
        }
    }

//////////////////////////////

    public class DllLoader : AssemblyLoader
    {
        /// <summary>
        /// Passes all four arguments through AssemblyLoader to the matching DataAccess constructor.
        /// </summary>
        public DllLoader(string Server, int Port, int Expires, bool Persists)
            : base(Server, Port, Expires, Persists)
        {}
        /// <summary>
        /// Subscribes through the base event, so the handler joins _CertHandler under the same lock
        /// as any direct subscriber.
        /// </summary>
        public void addCertificate(CertHandler handler)
        {
            base.Certificate += handler;
        }
        public void removeCertificate(CertHandler handler)
        {
            base.Certificate -= handler;
        }
        public override void UserAuthentication(object sender, AuthEventArgs e)
        {}
    }

///////////////////////////////

    [Serializable]
    public class AuthData 
    {
        public string  user;
        public string  password;
    }
    public class SactRespHeader
    {}

    internal class DirItem : System.IComparable
    {
        /// <summary>
        /// Depth of the path, set only by the path setter, so it stays 0 until path is assigned.
        /// </summary>
        public int Level = 0;
        private string __path;
        public string path
        {
            get
            {
                return __path;
            }
            set
            {
                // Paths use backslash separators; trailing separators are dropped before
                // splitting, so "a\b\" and "a\b" give the same result.
                string trimed_path = value.TrimEnd('\\');
                string [] path_elm;
                int i;
                string each_elm;

                // Cleared first because the loop below appends to it; assigning null to path
                // throws at the TrimEnd call before this point is reached.
                __path = "";
                // An empty or all-separator path is the root: empty path and Level 0.
                if (trimed_path == "")
                {
                    __path = "";
                    Level = 0;
                    return;
                }
                path_elm = trimed_path.Split('\\');
                // Level counts every split element, empty ones included, so "a\\b" gets Level 3
                // while the stored path collapses to "a\b".
                Level = path_elm.Length;
                // For "x\y\" the trim gives "x\y", Split gives two elements, Level is 2, and the
                // loop builds "x\y\" before the final trim. A leading separator counts as well:
                // "\a" splits into "" and "a", so it gets Level 2 and the stored path "a".
                for (i = 0; i < path_elm.Length; i++)
                {
                    each_elm = path_elm[i];
                    // Blank elements are skipped, which removes doubled separators from the stored
                    // path.
                    if (each_elm.Trim() != "")
                        __path += each_elm + '\\';
                }
                // Drops the separator appended after the last kept element.
                __path = __path.TrimEnd('\\');
            }
        }
        /// <summary>
        /// Orders by depth first, then by path ignoring case, so after sorting every parent comes
        /// before its children; BuildAccessTokenTree relies on this.
        /// </summary>
        public int CompareTo(object obj)
        {
            // Example: comparing "a\b" (Level 2) with "c" (Level 1) returns 1, so "c" sorts first
            // even though it comes later alphabetically.
            int level_diff;
            if (obj is DirItem)
            {
                level_diff = Level - ((DirItem)obj).Level;
                if (level_diff != 0)
                    return level_diff;
                // Equal depths fall back to a case-insensitive comparison, so "A" and "a" compare
                // as 0 and Sort may leave them in either order.
                return String.Compare(path, ((DirItem)obj).path, true);
            }
            // Comparing against anything other than a DirItem throws, so a list mixing types
            // cannot be sorted.
            throw new Exception("The object compared to is not 'DirItem'!");
        }
    }

    /// <summary>
    /// Keeps the token path exactly as given; unlike DirItem, it does no normalising and has no
    /// depth.
    /// </summary>
    internal class TokenItem : System.IComparable
    {
        private string _path;
        public string path
        {
            get
            {
                return _path;
            }
            set
            {
                _path = value;
            }
        }
        /// <summary>
        /// Tokens sort by path alone, ignoring case.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is TokenItem)
            {
                return String.Compare(path, ((TokenItem)obj).path, true);
            }
            // Comparing against anything other than a TokenItem throws.
            throw new Exception("The object compared to is not 'DirItem'!");
        }
    }
    /// <summary>
    /// One store: its backslash path, which BuildPeersTree turns into nested tags, and its list of
    /// PeerItem entries, written in list order.
    /// </summary>
    internal class PeerStore
    {
        public string path;
        public ArrayList items = new ArrayList();
    }
    /// <summary>
    /// index is written out as the peer's index attribute, and peer_line is matched against
    /// GetSinglePeer's pattern.
    /// </summary>
    internal class PeerItem
    {
        public int index;
        public string peer_line;
    }

    public class Utils
    {
        const string SactDirRoot = "SactRoot";
        /// <summary>
        /// One indentation step of three spaces, repeated by indent().
        /// </summary>
        private const string itab = "   ";

/////////////////////////////////

        public static string BuildAccessTokenTree (string CurrDir, ArrayList dirs, ArrayList items, out string err )
        {
            // Returns the indented XML text, "" when an XPath cannot be evaluated, or "Error" when
            // a directory's parent node is missing. err stays null unless creating a child
            // directory node throws. The caller's dirs gains a root entry and is re-sorted, and
            // items is sorted and loses each token placed in the tree.
            err = null;
            int i;
            DirItem one_dirtem;
            string path, name, cname, dirname;
            string [] path_elm;
            ArrayList children_dirs, children_atokens;
            XmlNode dirnode, childnode;
            XmlAttribute attr;
            XmlDocument xdoc;
            string xpath, childname;
            StringBuilder sb;
            XmlTextWriter xwriter;
            // insert root dir

            one_dirtem = new DirItem();
            // An empty path gives Level 0, so after sorting this root entry comes ahead of every
            // directory at Level 1 or deeper.
            one_dirtem.path = "";
            dirs.Insert(0, one_dirtem);
            // Sort uses DirItem.CompareTo, so any element in dirs that is not a DirItem makes the
            // sort fail.
            dirs.Sort();
            // Sorting items by path fixes the order in which tokens are listed under each
            // directory.
            items.Sort();

            // create doc
            xdoc = new XmlDocument();
            // An empty CurrDir names the document element with the SactDirRoot constant; otherwise
            // the last path element is used.
            if (CurrDir == "")
                dirname = Utils.SactDirRoot;
            else
                dirname = GetName(CurrDir);
            // The document element has the same shape as every directory below it, an element
            // named node carrying a name attribute, which is what each XPath step matches on.
            dirnode = xdoc.CreateNode(XmlNodeType.Element, "node", "");
            attr = xdoc.CreateAttribute("name");
            attr.Value = dirname;
            dirnode.Attributes.Append(attr);
            xdoc.AppendChild(dirnode);

            // Example: dirs "a" and "a\b" with item "a\k|peer" sort as "", "a", "a\b". The root
            // pass adds node a, the "a" pass adds node b and then access_token k of type peer, and
            // the "a\b" pass finds b and adds nothing. Duplicate directory paths produce duplicate
            // sibling nodes, and SelectSingleNode then always fills the first of them.
            for (i = 0; i < dirs.Count; i++ )
            {
                one_dirtem = (DirItem)dirs[i];
                path = one_dirtem.path;

                // Builds the XPath from the root down, one step per path element, for example
                // "a\b" gives /node[@name='root']/node[@name='a']/node[@name='b']. A name
                // containing a quote makes the XPath invalid.
                xpath = "/node[@name='" + dirname + "']";
                name = path;
                if (name != "")
                {
                    // Backslashes become slashes and outer slashes are trimmed; the DirItem setter
                    // has already removed doubled and trailing separators.
                    path_elm = name.Replace('\\','/').Trim('/').Split('/');
                    foreach (string elm in path_elm)
                        xpath += "/node[@name='" + elm  + "']";
                }
                // Reset so that a failed select leaves null for the test below.
                dirnode = null;
                try
                {
                    dirnode = xdoc.SelectSingleNode(xpath);
                }
                catch (System.Xml.XPath.XPathException)
                {
                    // An invalid XPath ends the build with an empty string instead of XML.
                    return "";
                }
                // A directory whose parent node was never created returns "Error" instead of XML.
                // Because of the sort order this happens only when a parent directory is missing
                // from dirs.
                if (dirnode == null)
                    return "Error";
                // ListChildren removes the tokens it hands back from items, so each token is
                // placed under exactly one directory.
                ListChildren(path, i, dirs, items, out children_dirs, out children_atokens);
                // Each child directory gets an empty node here; its own children are attached
                // later, when the outer loop reaches it in the sorted list.
                foreach (string childvalue in children_dirs)
                {
                    childname = GetName(childvalue);
                    try
                    {
                        childnode = xdoc.CreateNode(XmlNodeType.Element, "node", "");
                        attr = xdoc.CreateAttribute("name");
                        attr.Value = childname;
                        childnode.Attributes.Append(attr);
                        dirnode.AppendChild(childnode);
                    }
                    catch (Exception ex)
                    {
                        // err is reset on each failure, so it keeps only the exception chain of
                        // the last child that failed; the build carries on with the next child.
                        err = "";
                        while(ex != null)
                        {
                            err += ex.GetType().Name + "\r\n";
                            err += ex.Message + "\r\n";
                            ex = ex.InnerException;
                        }
                    }
                }
                foreach (string childvalue in children_atokens)
                {
                    // Token elements come after the child directory nodes of the same directory,
                    // because the directory loop above has already run.
                    childnode = xdoc.CreateNode(XmlNodeType.Element, "access_token", "");
                    dirnode.AppendChild(childnode);
                    attr = xdoc.CreateAttribute("name");
                    cname = GetName(childvalue);
                    string peertype="";
                    // A trailing "|suffix" on a token name becomes its type attribute, for example
                    // "key|peer" gives name "key" and type "peer". Without a '|' the type is
                    // empty.
                    int typeindex = cname.LastIndexOf('|');
                    if (typeindex != -1)
                    {
                        peertype = cname.Substring(typeindex+1);
                        cname = cname.Substring(0,typeindex);
                    }
                    attr.Value = cname;
                    childnode.Attributes.Append(attr);
                    attr = xdoc.CreateAttribute("type");
                    attr.Value = peertype;
                    childnode.Attributes.Append(attr);
                }
            }
            sb = new StringBuilder();
            xwriter = new XmlTextWriter(new StringWriter(sb));
            xwriter.Formatting = Formatting.Indented;
            // Writes the tree without comments.
            FormatXml(xdoc, xwriter, false);
            return sb.ToString();
        }
        /// <summary>
        /// Direct child directories are looked for only after position index, which works because
        /// the sorted list puts children after their parent. The match ignores case.
        /// </summary>
        private static void ListChildren (string path, int index, ArrayList dirs, ArrayList items, out ArrayList dnodes, out ArrayList anodes)
        {
            dnodes = new ArrayList();
            anodes = new ArrayList();
            int i;
            string item, parentpath;
            // Only direct children match: for path "a", "a\b" has parent "a" and is taken, while
            // "a\b\c" has parent "a\b" and is not.
            for (i = index + 1; i < dirs.Count; i++)
            {
                item = ((DirItem)dirs[i]).path;
                // For the root, path is "" and GetPath returns "" for any path without a
                // backslash, so top-level directories match it.
                parentpath = GetPath(item).ToLower();
                if (parentpath == path.ToLower())
                    dnodes.Add(item);
            }
            ArrayList removedItem = new ArrayList();
            // Every remaining token is scanned from the start, since items is sorted by path alone
            // and its entries are not grouped by depth; a token without a backslash lands under
            // the root.
            for (i = 0; i < items.Count; i++)
            {
                item = ((TokenItem)items[i]).path;
                parentpath = GetPath(item);
                if (parentpath.ToLower() == path.ToLower())
                {
                    anodes.Add(item);
                    removedItem.Add(i);
                }
            }
            // Removals run in ascending index order, so each earlier removal shifts the later
            // indices down by one. For example, stored 2 and 5 become RemoveAt(2) and then
            // RemoveAt(4).
            int offset = 0;
            int count = removedItem.Count;
            for(int j = 0; j < count; j++)
            {
                 items.RemoveAt((int)removedItem[j]-offset);
                offset ++;
            }
        }
        /// <summary>
        /// indent(2) gives six spaces; indent(0) gives an empty string.
        /// </summary>
        private static string indent (int lev)
        {
            string spc = "";
            for (int i = 0; i < lev; i++)
                spc += Utils.itab;
            return spc;
        }
        /// <summary>
        /// Builds the XML as text by hand. Each backslash-separated element of a store path becomes
        /// a nested tag with its last extension removed, for example "a\b.db" gives
        /// &lt;a&gt;&lt;b&gt;. Element names and peer values are not escaped.
        /// </summary>
        public static void BuildPeersTree (ArrayList StoreList, out string list )
        {
            // The declaration and root element are written as literal text, with PeersDB indented
            // by one space.
            list = "<?xml version=\"1.0\" ?>\r\n";
            list +=" <PeersDB>\r\n";
            int i, j, elm_cnt, k;
            string [] path_elms;
            string elm;
            int ext_ind;

            for (i = 0; i < StoreList.Count; i++)
            {
                PeerStore store = ((PeerStore)StoreList[i]);
                string path = store.path;
                // Example: store path "x\y.db" opens <x> at depth 1 and <y> at depth 2, writes its
                // peers at depth 3, and then closes </y> and </x>.
                path_elms = path.Split('\\');
                elm_cnt = path_elms.Length;
                for (j = 0; j < elm_cnt; j++)
                {
                    elm = path_elms[j];
                    // Only the text after the last dot is removed, so "peers.v1.db" becomes
                    // "peers.v1" and a name that starts with its only dot becomes empty.
                    ext_ind = elm.LastIndexOf('.');
                    if (ext_ind != -1)
                        elm = elm.Substring(0, ext_ind);
                    // Tag depth j+1 sits one level below PeersDB, so peers go at elm_cnt+1.
                    list += Utils.indent(j+1) + "<" + elm + ">\r\n";
                }
                foreach(PeerItem peer in store.items)
                   list += GetSinglePeer(elm_cnt+1, peer);
                // Closes the tags in reverse order so they nest properly.
                for( k= elm_cnt-1; k >= 0; k--)
                {
                    elm = path_elms[k];
                    ext_ind = elm.LastIndexOf('.');
                    if (ext_ind != -1)
                        elm = elm.Substring(0, ext_ind);
                    list += Utils.indent(k+1) + "</" + elm + ">\r\n";
                }
           }
               list += " </PeersDB>\r\n";
        }
        private static string  GetSinglePeer(int lev, PeerItem peer)
        {
            string  peer_info;
            // Expects "name (32 hex GID,1-3 digit id) email". Any other line gives an empty
            // <error> element instead of failing.
            Regex peer_reg = new Regex(@"^(?<name>.+)\s+\((?<GID>[0-9A-Fa-f]{32}),(?<id>[0-9]{1,3})\)\s+(?<email>.+)$");
            // A null peer_line makes Match throw, which ends the whole BuildPeersTree call.
            Match m = peer_reg.Match(peer.peer_line);
            if (m.Success)
            {
                GroupCollection gc;
                string peername, Email;
                string GID, idstr;
                gc = m.Groups;
                // The name capture is greedy and may keep trailing text, so it is trimmed.
                peername = gc["name"].Captures[0].Value.Trim();
                // GID is exactly 32 hex characters and id is 1 to 3 digits; email is the rest of
                // the line after the closing parenthesis and the whitespace that follows it.
                GID = gc["GID"].Captures[0].Value;
                idstr = gc["id"].Captures[0].Value;
                Email = gc["email"].Captures[0].Value;
                peer_info = indent(lev) + "<peer name=\"" + peername + "\" index=\"" + peer.index.ToString() + "\" >\r\n";
                peer_info +=indent(lev+1) + "<certID GID=\"" + GID + "\" LocID=\"" + idstr + "\" />\r\n";
                peer_info +=indent(lev+1) + "<contact email=\"" + Email + "\" />\r\n";
                peer_info += indent(lev) + "</peer>\r\n";
                return peer_info;
            }
            // An unmatched line still produces output at the same depth, so the enclosing store
            // tags stay balanced.
            peer_info =indent(lev) +  "<error>\r\n" ;
            peer_info +=indent(lev) +  "</error>\r\n" ;
            return peer_info;
        }

        /// <summary>
        /// Only element children of the document are written; the declaration and other top-level
        /// nodes are replaced by WriteStartDocument.
        /// </summary>
        public static void FormatXml (XmlDocument doc, XmlWriter w, bool KeepComments )
        {
            // Writes the XML declaration before any element is copied.
            w.WriteStartDocument();
            foreach (XmlNode n in doc.ChildNodes)
            {
                if (n.NodeType == XmlNodeType.Element)
                    WriteNode(n, w, KeepComments);
            }
        }
        /// <summary>
        /// Copies the element, its attributes, text and CDATA, and child elements recursively.
        /// Comments are copied only when KeepComments is set; processing instructions and
        /// whitespace nodes are always left out.
        /// </summary>
        private static void WriteNode (XmlNode n, XmlWriter w, bool KeepComments )
        {
            w.WriteStartElement(n.Name);
            foreach (XmlAttribute attr in n.Attributes)
            {
                w.WriteStartAttribute(attr.Name, "");
                w.WriteString(attr.Value);
                w.WriteEndAttribute();
            }
            foreach (XmlNode c in n.ChildNodes)
            {
                // Text goes through WriteString, so the writer escapes characters such as < and &
                // even though the tree was built from raw values.
                if (c.NodeType == XmlNodeType.Text)
                    w.WriteString(c.InnerText);
                else if (c.NodeType == XmlNodeType.CDATA)
                    w.WriteCData(c.InnerText);
                else if (KeepComments && c.NodeType == XmlNodeType.Comment)
                    w.WriteComment(c.InnerText);
                else if (c.NodeType == XmlNodeType.Element)
                    WriteNode(c, w, KeepComments);
            }
            w.WriteEndElement();
        }




/////////////////

        private static string GetPath(string fullname)
        {
            // For "a\b\c" this returns "a\b"; for "c" it returns "", which ListChildren treats as
            // the root.
            int index = fullname.LastIndexOf('\\');
            if (index == -1)
                return "";
            return fullname.Substring(0, index);
        }
        /// <summary>
        /// Last backslash-separated element; the whole string when there is no backslash.
        /// </summary>
        private static string GetName (string path)
        {
            int index = path.LastIndexOf('\\');
            // A trailing backslash gives an empty name, for example "a\" gives "".
            if (index != -1)
                path = path.Substring(index+1);
            return path;
        }
	}
}
