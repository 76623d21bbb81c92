/*
 * Declares a resource store contract together with enums for text record changes, store match
 * results and translation services. Its members cover login and account reset, projects and peers,
 * user messages, paged walking of resource items, text and data edits, scoring, comments,
 * monitoring and shutdown. Most edits report their outcome through out DBMessages parameters
 * rather than return values. Commit and Abort sit beside these edits, and AutoIdleCommit is a
 * settable flag.
 */
using System;
using GarreLix.Code.Globalization;
using System.Globalization;
using GarreLix.Resources.Encoders;
using System.Collections;
using System.Xml;
using System.Web.Services.Protocols;
using System.Text.RegularExpressions;

namespace GarreLix.Resources.Shared {
	public delegate void ResSetEnforcedHandler(ResIterUIBase sender, bool on);

	public enum TextRecordModification{
		TextChanged,
		DescrChanged,
		Disassociated,
		Deleted
	};
	/// <summary>
	/// InitPageFrames returns this value, so a caller can tell a usable store from an empty one or
	/// one whose culture or store does not match.
	/// </summary>
	public enum StoreMatchState
	{
		OK,
		Empty,
		CultureMismatch,
		StoreMismatch,
	};
	/// <summary>
	/// Unknown is -1 and BabelFish is 1, so Google, MSLive and Dictionary take 2, 3 and 4. No
	/// member has the value 0, which is still the default of an unassigned field of this type.
	/// </summary>
	public enum TranslationServices
	{
		Unknown = -1,
		BabelFish = 1,
		Google,
		MSLive,
		Dictionary,
	};
	public interface IUniResStore
	{
		bool IsEnd
		{ get;}
		bool ExternPaging
		{get;}
		bool HasMetaInfo
		{get;}
		string[] FileExtensions
		{get;}
		bool AutoIdleCommit
		{get;set;}
		void SetCultures(CultureInfo[] Cultures);
		void SetSchema(string schema);
		LoginStatus LoginStore(string LoginStr);
		void ChangeOnlineStatus(OnlineStatus status);
		LoginStatus ResetAccount(string LoginStr);
		void SyncClient(SoapHttpClientProtocol client);
		void SetProjects(ProjectInfo[] projects, bool Append);
		ProjectInfo UpdateProject(ProjectInfo Project, out DBMessages Msg);
		ProjectInfo[] ListProjects(bool IncludeGlobal, out bool AddProject);
		long[] ListContextSubscription();
		void UpdateContext(bool InclGlobal, out DBMessages msg);
		void UpdateContextSubscription(bool Add, out DBMessages msg);
		void SetCultureFilter(int[] lcids);
		ProjPeer[] ListProjectPeers();
		UserMessage[] DownloadMessages(bool NewOnly, bool OutGoing);
		void UpdateLocalMessages(long[] PubMsgs, long[] UserMsgs);
		UserMessage[] GetReplyMessages(long MsgID);
		string GetUserMessageDetails(long MsgID, bool Delete, ref UserDupMessage[] DupMsgs, out MessageSender[] ForwardChain);
		MessageSender[] GetUserMessageTrace(long MsgID);
		UserMessageTree GetUserMessageTree(long MsgID);
		long[] SendMessage(long[] Receivers, bool Forward, UserMessage Msg);
		void DeleteMessages(long[] IDList);
		StoreMatchState InitPageFrames(IResEnum iter);
		/// <summary>
		/// Returns a bool and hands back a ResPageFrame, whose start and end resource IDs are
		/// 16-byte arrays, together with a page name. MaxItems is an int limit supplied by the
		/// caller.
		/// </summary>
		bool GetNextPageFrame(int MaxItems, out ResPageFrame PageFrame, out string PageName);
		ResPageFrame AddPageFrame(string PageName, int lcid, out DBMessages Msg);
		bool ItemExists(int lcid, string ResID, string page);
		int ItemCount(int lcid);
		ResStrItem FirstText(out byte[] ResID);
		ResStrItem GetNextText(out byte[] ResID);
		ResStrItem GetText(ResItemBase itm);
		ResItemBase GetData(ResItemBase itm);
		ResStrItem GetAltTexts(long TextID);
		ResStrItem GetAltTexts(long TextID, long projectId);
		/// <summary>
		/// The second overload adds an lcid culture ID. Both overloads return one Hashtable and
		/// hand back a second one through multiples.
		/// </summary>
		Hashtable GetTextList(ResPageFrame PageFrame, out Hashtable multiples);
		Hashtable GetTextList(ResPageFrame PageFrame, int lcid, out Hashtable multiples);
		ResStrItem[] CultureListTexts(ResItemBase itm);
		int GetDefaultCultureID(byte[] guid);
		void ChangeTextStatus(long TextID, bool Accept, out DBMessages Msg);
		decimal GetVoterScore(long TextID);
		void SetTextResComment(long TextID, string Comment, bool Author);
		TextComment[] GetTextResComments(long TextID);
		void SetTextResSelection(long TextID, bool On);
		void ShutDown();
		/// <summary>
		/// Takes the page, culture, current list, XML node, regex Match and position, an ignored
		/// list and the old string. It can rewrite newstring and set refresh through ref, and
		/// outputs an array of messages.
		/// </summary>
		void Process(string page,  string culture, Hashtable currList,
			XmlNode n, Match m, int pos, ArrayList ignored,
			string oldstring, ref string newstring, ref bool refresh,
			out DBMessages[] Msgs);
		void AddTextRes(ResStrItem Item, out DBMessages Msg);
		void AddTextResBlock(ResStrItem[] block, out DBMessages[] Msgs);
		void AddTextResLink(byte[] guid, int lcid, long key, ResItemBase item, out DBMessages Msg);
		void AddDataRes(ResBinItemBase Item, out DBMessages Msg);
		void InsertTextResBlock(ResStrItem[] block, out DBMessages[] Msgs);
		void InsertTextRes(ResStrItem Item, out DBMessages Msg);
		void SetContentType(byte[] guid, string contentType, out DBMessages Msg);
		string UpdateResID(ResStrItem Member);
		void RemoveItem(ResItemBase item, bool all, out DBMessages Msg);
		void ScoreTextRes(long TextID, decimal Score, string Comment, out DBMessages Msg);
		void SetTextResMonitor(long[] TextID, bool[] On);
		TextMonitor[] ListTextResMonitors();
		void Commit();
		void Abort();
		void Print(String indexfile, String datafile);
	}
}
