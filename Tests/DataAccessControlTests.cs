/*
 * Tests the access-token and peer tree builders in Utils, DirItem ordering, FormatXml and the
 * DataAccess events, using the internal item types. Dirs and Tokens wrap path strings as DirItem
 * and TokenItem lists. Shape prints a built tree as nested name(...) text, so a whole tree is
 * checked against one string.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using NUnit.Framework;
using GarreLix.Security.DataAccessControl;

namespace GarreLix.Tests
{
	[TestFixture]
	public class DataAccessControlTests
	{
		static ArrayList Dirs(params string[] paths)
		{
			ArrayList list = new ArrayList();
			foreach (string p in paths)
			{
				DirItem d = new DirItem();
				d.path = p;
				list.Add(d);
			}
			return list;
		}

		static ArrayList Tokens(params string[] paths)
		{
			ArrayList list = new ArrayList();
			foreach (string p in paths)
			{
				TokenItem t = new TokenItem();
				t.path = p;
				list.Add(t);
			}
			return list;
		}

		/// <summary>
		/// Prints the element name, then its name attribute, then "|type" when present, then the
		/// children in order, e.g. access_token(key2|user). Every node must have a name attribute.
		/// </summary>
		static string Shape(XmlNode node)
		{
			StringBuilder sb = new StringBuilder(node.Name + "(" + node.Attributes["name"].Value);
			if (node.Attributes["type"] != null) sb.Append("|" + node.Attributes["type"].Value);
			foreach (XmlNode c in node.ChildNodes) sb.Append(" " + Shape(c));
			return sb.Append(")").ToString();
		}

		[Test]
		public void AccessTokenTreeNestsDirectoriesAndTokens()
		{
			string err;
			// Backslashes separate folders, and a trailing one is ignored. A token's "|" part
			// becomes its type. With an empty directory the root is SactRoot, and tokens without a
			// folder sit directly under it.
			string xml = Utils.BuildAccessTokenTree("", Dirs(@"a\b\", "a"), Tokens(@"a\b\key3", "key1|peer", @"a\key2|user"), out err);
			Assert.IsNull(err);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			Assert.AreEqual("node(SactRoot node(a node(b access_token(key3|)) access_token(key2|user)) access_token(key1|peer))", Shape(doc.DocumentElement));
			// With a directory given, the root is named after its last segment.
			Assert.AreEqual("node(sub)", Shape(LoadTree(@"top\sub", Dirs(), Tokens())));
		}

		static XmlElement LoadTree(string dir, ArrayList dirs, ArrayList items)
		{
			string err;
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(Utils.BuildAccessTokenTree(dir, dirs, items, out err));
			return doc.DocumentElement;
		}

		[Test]
		public void AccessTokenTreeRefusesAMissingParentOrABadName()
		{
			string err;
			// a\b without an "a" entry returns "Error".
			Assert.AreEqual("Error", Utils.BuildAccessTokenTree("", Dirs(@"a\b"), Tokens(), out err));
			// A name containing an apostrophe gives an empty result.
			Assert.AreEqual("", Utils.BuildAccessTokenTree("", Dirs("it's", @"it's\x"), Tokens(), out err));
		}

		[Test]
		public void DirItemsSortByDepthThenName()
		{
			ArrayList dirs = Dirs(@"b\c", "b", @"a\\x", "A");
			dirs.Sort();
			string order = "";
			foreach (DirItem d in dirs) order += d.path + ":" + d.Level + " ";
			// Items sort by Level, then by name. a\\x reads back as a\x but keeps level 3.
			Assert.AreEqual(@"A:1 b:1 b\c:2 a\x:3 ", order);
			// Comparing with anything other than a DirItem throws.
			Assert.Throws<Exception>(delegate { ((DirItem)dirs[0]).CompareTo("b"); });
		}

		[Test]
		public void PeersTreeListsEachStoreAndItsPeers()
		{
			PeerStore store = new PeerStore();
			store.path = @"Peers\friends.db";
			PeerItem ann = new PeerItem();
			ann.index = 3;
			// The name is taken from before the double space, GID and LocID from inside the
			// parentheses, and the email from after them.
			ann.peer_line = "Ann Berg  (0123456789abcdef0123456789ABCDEF,12) ann@example.org";
			PeerItem bad = new PeerItem();
			bad.peer_line = "no id here";
			store.items.Add(ann);
			store.items.Add(bad);
			string list;
			Utils.BuildPeersTree(new ArrayList(new object[] { store }), out list);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(list);
			// The store path's folder and file stem become nested elements under PeersDB. A line
			// without that form gives an error element instead of a peer.
			XmlNode peer = doc.SelectSingleNode("/PeersDB/Peers/friends/peer");
			Assert.AreEqual("Ann Berg", peer.Attributes["name"].Value);
			Assert.AreEqual("3", peer.Attributes["index"].Value);
			Assert.AreEqual("0123456789abcdef0123456789ABCDEF", peer.SelectSingleNode("certID/@GID").Value);
			Assert.AreEqual("12", peer.SelectSingleNode("certID/@LocID").Value);
			Assert.AreEqual("ann@example.org", peer.SelectSingleNode("contact/@email").Value);
			Assert.IsNotNull(doc.SelectSingleNode("/PeersDB/Peers/friends/error"));
		}

		[Test]
		public void FormatXmlLeavesOutCommentsAndInstructions()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<?xml version='1.0'?><!--top--><a x='1'><!--c--><?pi data?>text<![CDATA[<raw>]]><b /></a>");
			StringWriter sw = new StringWriter();
			XmlTextWriter w = new XmlTextWriter(sw);
			// Without the flag, comments and processing instructions are dropped. With it, the
			// inner comment is kept and the instruction is still dropped, while text and CDATA
			// pass through either way.
			Utils.FormatXml(doc, w, false);
			w.Flush();
			StringAssert.EndsWith("<a x=\"1\">text<![CDATA[<raw>]]><b /></a>", sw.ToString());
			sw = new StringWriter();
			w = new XmlTextWriter(sw);
			Utils.FormatXml(doc, w, true);
			w.Flush();
			StringAssert.EndsWith("<a x=\"1\"><!--c-->text<![CDATA[<raw>]]><b /></a>", sw.ToString());
		}

		[Test]
		public void DataAccessEventsReachTheirSubscribers()
		{
			DataAccess access = new DataAccess();
			object sender = null;
			string got = null;
			access.ItemResponder += delegate(object s, int index, string state, string responder) { sender = s; got = index + state + responder; };
			access.ItemResponseDispatcher(this, 2, "done", "peer");
			// The sender seen is the DataAccess itself, not the object passed to the dispatcher.
			Assert.AreSame(access, sender);
			Assert.AreEqual("2donepeer", got);

			DllLoader loader = new DllLoader("localhost", 0, 0, false);
			// addCertificate and removeCertificate change DataAccess's private _CertHandler field,
			// which is read here by reflection. Removing the only handler leaves it null.
			FieldInfo handlers = typeof(DataAccess).GetField("_CertHandler", BindingFlags.Instance | BindingFlags.NonPublic);
			CertHandler handler = delegate(object s, CertEventArgs e) {};
			loader.addCertificate(handler);
			Assert.AreEqual(handler, handlers.GetValue(loader));
			loader.removeCertificate(handler);
			Assert.IsNull(handlers.GetValue(loader));
		}
	}
}
