/*
 * Tests the resource item, iterator, sort and helper types. ListIter is a minimal sorted-ID set
 * whose Local* overrides supply what ResIterUIBase needs to walk, search, start at an item and
 * join sets. Reverser is a transformer that reverses text, inverts bytes, or fails on demand, so
 * the item tests can tell raw values from decoded ones. The join tests check how each join type
 * steps, counts and answers Contains over two sets that overlap in 3 and 4.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using NUnit.Framework;
using GarreLix.Code.Globalization;
using GarreLix.Resources.Encoders;
using GarreLix.Resources.Shared;

namespace GarreLix.Tests
{
	/// <summary>
	/// A caller's item set: the Local* members over a sorted list of context IDs.
	/// </summary>
	class ListIter : ResIterUIBase
	{
		List<ResItemIndex> items = new List<ResItemIndex>();
		/// <summary>
		/// -1 means before the first item.
		/// </summary>
		int pos = -1;

		public ListIter(params long[] ids)
		{
			foreach (long id in ids)
			{
				ResItemIndex ix = new ResItemIndex();
				ix.contextId = id;
				ix.resid = BitConverter.GetBytes(id);
				items.Add(ix);
			}
		}

		/// <summary>
		/// Matches on contextId only.
		/// </summary>
		int IndexOf(ResItemIndex resid) { return items.FindIndex(delegate(ResItemIndex i) { return i.contextId == resid.contextId; }); }

		ResItemIndex At(int p)
		{
			// Clamps the cursor to -1..Count, so stepping past either end returns null and stays
			// there. From Count a step back returns the last item: with 4 items, next from 3
			// leaves pos at 4, and prev then gives item 3.
			pos = Math.Max(-1, Math.Min(p, items.Count));
			return pos >= 0 && pos < items.Count ? items[pos] : null;
		}

		protected override ResItemIndex LocalGetFirst() { return At(0); }
		protected override ResItemIndex LocalGetLast() { return At(items.Count - 1); }
		protected override bool LocalNextItem(out ResItemIndex resid) { resid = At(pos + 1); return resid != null; }
		protected override bool LocalPrevItem(out ResItemIndex resid) { resid = At(pos - 1); return resid != null; }
		protected override bool LocalContains(ResItemIndex resid) { return IndexOf(resid) >= 0; }

		protected override bool LocalStartAt(ref ResItemIndex resid)
		{
			int p = IndexOf(resid);
			// The cursor stays put when the ID isn't in the set.
			if (p >= 0) pos = p;
			return p >= 0;
		}
	}

	/// <summary>
	/// A caller's transformer: reverses text and inverts bytes, or fails when told to.
	/// </summary>
	class Reverser : IForwardChain
	{
		string id;
		public bool Fail;
		public Reverser(string id) { this.id = id; }
		public string ID { get { return id; } }
		public bool TraceOn { get { return false; } set { } }
		public DataRecord Result { get { return null; } }
		public ResIODataType InType { get { return ResIODataType.Text; } }
		public ResIODataType OutType { get { return ResIODataType.Text; } }
		public List<DataRecord> DataSequence { get { return null; } }
		public ResDataDirection Direction { get { return ResDataDirection.Encoding; } }
		public IResTransformer Transformer { get { return null; } }

		static string Rev(string s) { char[] c = s.ToCharArray(); Array.Reverse(c); return new string(c); }
		static byte[] Inv(byte[] b) { byte[] r = new byte[b.Length]; for (int i = 0; i < b.Length; i++) r[i] = (byte)~b[i]; return r; }

		/// <summary>
		/// Each working direction is its own inverse, so decoding an encoded value gives the
		/// original back. With Fail set, each returns false and a null output.
		/// </summary>
		public bool Encode(IKeyInfo key, string text, out string encoded) { encoded = Fail ? null : Rev(text); return !Fail; }
		public bool Decode(IKeyInfo key, string encoded, out string text) { text = Fail ? null : Rev(encoded); return !Fail; }
		public bool Encode(IKeyInfo key, byte[] data, out byte[] encoded) { encoded = Fail ? null : Inv(data); return !Fail; }
		public bool Decode(IKeyInfo key, byte[] encoded, out byte[] data) { data = Fail ? null : Inv(encoded); return !Fail; }
		/// <summary>
		/// The mixed text and byte conversions throw.
		/// </summary>
		public bool Encode(IKeyInfo key, string text, out byte[] encoded) { throw new NotSupportedException(); }
		public bool Encode(IKeyInfo key, byte[] data, out string encoded) { throw new NotSupportedException(); }
		public bool Decode(IKeyInfo key, byte[] encoded, out string text) { throw new NotSupportedException(); }
		public bool Decode(IKeyInfo key, string encoded, out byte[] data) { throw new NotSupportedException(); }
	}

	[TestFixture]
	public class ResourceTests
	{
		static ResItemIndex Index(long id)
		{
			ResItemIndex ix = new ResItemIndex();
			ix.contextId = id;
			ix.resid = BitConverter.GetBytes(id);
			return ix;
		}

		static string Walk(IResEnum it, bool forward)
		{
			List<string> seen = new List<string>();
			ResItemIndex r = forward ? it.GetFirst() : it.GetLast();
			while (r != null)
			{
				seen.Add(r.contextId.ToString());
				if (!(forward ? it.NextItem(out r) : it.PrevItem(out r))) break;
			}
			return string.Join(",", seen.ToArray());
		}

		[TestCase(ResSetJoinType.Inner, "1,3,4", "4,3", 3, "3,4")]
		[TestCase(ResSetJoinType.Left, "1,2,3,4", "4,3,2,1", 4, "1,2,3,4")]
		[TestCase(ResSetJoinType.Right, "1,3,4,4,5,6", "4,3,5,4,3", 6, "3,4,5,6")]
		[TestCase(ResSetJoinType.Outer, "1,2,3,4,3,4,5,6", "4,3,2,1,6,5,4,3", 8, "1,2,3,4,5,6")]
		[TestCase(ResSetJoinType.ExceptFor, "1,2", "4,2,1", 2, "1,2")]
		public void JoinedSetsStepCountAndMatchByTheJoinType(ResSetJoinType join, string forward, string backward, long count, string members)
		{
			ListIter set = new ListIter(1, 2, 3, 4);
			ListIter other = new ListIter(3, 4, 5, 6);
			// Join returns the set it joined, and Next then reports that set.
			Assert.AreSame(other, set.Join(other, join));
			Assert.AreSame(other, set.Next());
			Assert.AreEqual(forward, Walk(set, true));
			Assert.AreEqual(backward, Walk(set, false));
			// Count equals the number of steps in the forward walk: 8 for Outer, where 3 and 4
			// come once from each set.
			Assert.AreEqual(count, set.Count());
			List<string> found = new List<string>();
			// 0 and 7 lie outside both sets, so they show that nothing extra matches.
			for (long id = 0; id <= 7; id++)
				if (set.Contains(Index(id))) found.Add(id.ToString());
			Assert.AreEqual(members, string.Join(",", found.ToArray()));
		}

		[Test]
		public void StartAtPlacesBothCursorsAndNoneDetaches()
		{
			ListIter set = new ListIter(1, 2, 3, 4);
			ListIter other = new ListIter(3, 4, 5, 6);
			ResItemIndex r;
			ResItemIndex start = Index(3);

			set.Join(other, ResSetJoinType.Inner);
			// Under Inner, starting at 3 places both cursors there, so the next item is 4.
			Assert.IsTrue(set.StartAt(ref start, true));
			Assert.IsTrue(set.NextItem(out r));
			Assert.AreEqual(4, r.contextId);

			set.Join(other, ResSetJoinType.Right);
			start = Index(5);
			// Under Right, starting at 5, which is only in the other set, the next item is 4.
			Assert.IsTrue(set.StartAt(ref start, true));
			set.NextItem(out r);
			Assert.AreEqual(4, r.contextId);

			set.Join(other, ResSetJoinType.Outer);
			start = Index(6);
			// Outer accepts 6, which is only in the other set, while ExceptFor refuses it.
			Assert.IsTrue(set.StartAt(ref start, true));
			set.Join(other, ResSetJoinType.ExceptFor);
			start = Index(6);
			Assert.IsFalse(set.StartAt(ref start, true));

			// None detaches the other set: Next is null and Count is back to the set's own four
			// items.
			set.Join(other, ResSetJoinType.None);
			Assert.IsNull(set.Next());
			Assert.AreEqual(4, set.Count());
		}

		[Test]
		public void TextAndDataGoThroughTheTransformer()
		{
			ResStrItemBase text = new ResStrItemBase();
			text.Transformer = new Reverser("rev");
			text.Text = "abc";
			// RawText holds the encoded form, and Text reads it back decoded. Setting Text marks
			// the item Modified.
			Assert.AreEqual("cba", text.RawText);
			Assert.AreEqual("abc", text.Text);
			Assert.IsTrue(text.Modified);

			ResBinItemBase data = new ResBinItemBase();
			data.Transformer = new Reverser("rev");
			data.Data = new byte[] { 1, 2 };
			// The bytes 1 and 2 inverted are 254 and 253.
			Assert.AreEqual(new byte[] { 254, 253 }, data.RawData);
			Assert.AreEqual(new byte[] { 1, 2 }, data.Data);
		}

		[Test]
		public void TransformerGuardsAndFailures()
		{
			ResStrItemBase item = new ResStrItemBase();
			Reverser rev = new Reverser("rev");
			item.Transformer = rev;
			// Setting Transformer sets EncodingSeq to its ID. While one is set, a transformer or
			// sequence with another ID is refused.
			Assert.AreEqual("rev", item.EncodingSeq);
			Assert.Throws<Exception>(delegate { item.Transformer = new Reverser("other"); });
			Assert.Throws<Exception>(delegate { item.EncodingSeq = "other"; });
			// A blank sequence and a null transformer clear the guard. After EncodingSeq is set to
			// "other", rev is refused.
			item.EncodingSeq = " ";
			item.Transformer = null;
			item.EncodingSeq = "other";
			Assert.Throws<Exception>(delegate { item.Transformer = rev; });

			ResStrItemBase text = new ResStrItemBase();
			text.Transformer = rev;
			text.InitText("xyz");
			rev.Fail = true;
			// With decoding failing, Text still gives "xyz". A failed encode stores the fixed
			// failure message as RawText.
			Assert.AreEqual("xyz", text.Text);
			text.Text = "abc";
			Assert.AreEqual("Text encoding failed ... ", text.RawText);

			ResBinItemBase data = new ResBinItemBase();
			data.InitData(new byte[] { 1 });
			data.Transformer = rev;
			// Data set before the transformer reads back unchanged although rev fails. A failed
			// encode leaves RawData null.
			Assert.AreEqual(new byte[] { 1 }, data.Data);
			data.Data = new byte[] { 2 };
			Assert.IsNull(data.RawData);
		}

		[Test]
		public void ChangeTrackingAndMetaClone()
		{
			ResStrItemBase text = new ResStrItemBase();
			text.InitText("abc");
			// InitText sets a baseline: writing the same raw value is not a change, while a
			// different one is and stamps LastModified. ResetState clears that stamp back to
			// MinValue.
			text.RawText = "abc";
			Assert.IsFalse(text.Modified);
			text.RawText = "abd";
			Assert.IsTrue(text.Modified);
			Assert.AreEqual("abd", text.RawText);
			Assert.AreNotEqual(DateTime.MinValue, text.LastModified);
			text.ResetState();
			Assert.AreEqual(DateTime.MinValue, text.LastModified);

			ResBinItemBase data = new ResBinItemBase();
			data.InitData(new byte[] { 1, 2 });
			data.RawData = new byte[] { 1, 2 };
			// Bytes compare by content. On a new item, null is no change but an empty array is.
			Assert.IsFalse(data.Modified);
			data.RawData = new byte[] { 1, 3 };
			Assert.IsTrue(data.Modified);
			ResBinItemBase empty = new ResBinItemBase();
			empty.RawData = null;
			Assert.IsFalse(empty.Modified);
			empty.RawData = new byte[0];
			Assert.IsTrue(empty.Modified);

			text.ID = "id";
			text.LocID = 1033;
			text.Note = "note";
			text.Transformer = new Reverser("rev");
			// MetaClone copies ID, LocID and the same Transformer, but not Note. MetaClone(true)
			// leaves LocID at 0.
			ResStrItemBase clone = (ResStrItemBase)text.MetaClone();
			Assert.AreEqual("id", clone.ID);
			Assert.AreEqual(1033, clone.LocID);
			Assert.AreEqual("", clone.Note);
			Assert.AreSame(text.Transformer, clone.Transformer);
			Assert.AreEqual(0, text.MetaClone(true).LocID);
		}

		[Test]
		public void BinaryItemReportsItsModifiedContender()
		{
			ResBinItem item = new ResBinItem();
			item.ID = "id";
			item.LocID = 7;
			ResOptBinItem quiet = new ResOptBinItem();
			ResOptBinItem changed = new ResOptBinItem();
			changed.RawData = new byte[] { 9 };
			changed.Note = "n";
			item.Contenders = new ResOptBinItem[] { quiet, changed };
			ResBinItem result;
			// The item itself is unmodified, so IsModified builds a new item from the contender
			// that has raw data set. It carries the item's ID and LocID and the contender's data
			// and note.
			Assert.IsTrue(item.IsModified(out result));
			Assert.AreNotSame(item, result);
			Assert.AreEqual("id", result.ID);
			Assert.AreEqual(7, result.LocID);
			Assert.AreEqual(new byte[] { 9 }, result.Data);
			Assert.AreEqual("n", result.Note);

			item.Contenders = new ResOptBinItem[] { quiet };
			// With no changed contender it returns false and null. Once the item is Modified, it
			// returns itself.
			Assert.IsFalse(item.IsModified(out result));
			Assert.IsNull(result);
			item.Modified = true;
			Assert.IsTrue(item.IsModified(out result));
			Assert.AreSame(item, result);

			ResOptBinItem copy = (ResOptBinItem)changed.MetaClone();
			// SetData copies the raw data into the meta clone.
			copy.SetData(changed);
			Assert.AreEqual(new byte[] { 9 }, copy.RawData);

			item.Seed = true;
			item.Contenders = new ResOptBinItem[] { changed };
			// A seed item keeps no contenders, so the array it is given comes back empty.
			Assert.AreEqual(0, item.Contenders.Length);
		}

		static string Sorted<T>(List<T> list, Converter<T, string> name)
		{
			// Sorts in place with the default comparer, so each type's CompareTo decides the
			// order.
			list.Sort();
			return string.Join(",", list.ConvertAll(name).ToArray());
		}

		static SiteUser User(string name)
		{
			SiteUser u = new SiteUser();
			u.Name = name;
			return u;
		}

		[Test]
		public void SortOrders()
		{
			List<ResBinItem> bins = new List<ResBinItem>();
			foreach (string s in new string[] { "b:1:0", "a:2:0", "a:1:0", "z:0:1" })
			{
				string[] p = s.Split(':');
				ResBinItem b = new ResBinItem();
				b.ID = p[0];
				b.LocID = int.Parse(p[1]);
				b.Seed = p[2] == "1";
				bins.Add(b);
			}
			// Seed items come first, then ID, then LocID, which is why z leads.
			Assert.AreEqual("z0,a1,a2,b1", Sorted(bins, delegate(ResBinItem b) { return b.ID + b.LocID; }));

			List<ResOptItemBase> opts = new List<ResOptItemBase>();
			foreach (decimal score in new decimal[] { 1, 3, 2 })
			{
				ResOptBinItem o = new ResOptBinItem();
				o.Score = score;
				opts.Add(o);
			}
			// Scores sort in descending order.
			Assert.AreEqual("3,2,1", Sorted(opts, delegate(ResOptItemBase o) { return o.Score.ToString(); }));

			List<ACulture> cultures = new List<ACulture>();
			foreach (string s in new string[] { "b:0", "a:0" })
			{
				ACulture c = new ACulture();
				c.DispName = s.Split(':')[0];
				cultures.Add(c);
			}
			Assert.AreEqual("a,b", Sorted(cultures, delegate(ACulture c) { return c.DispName; }));
			// Indices follow the last sort's order. The more recently selected culture comes
			// first, and equal dates fall back to the name.
			cultures[1].LastSelected = new DateTime(2020, 1, 1);
			cultures[0].LastSelected = new DateTime(2021, 1, 1);
			Assert.AreEqual("a,b", Sorted(cultures, delegate(ACulture c) { return c.DispName; }));
			cultures[0].LastSelected = new DateTime(2019, 1, 1);
			Assert.AreEqual("b,a", Sorted(cultures, delegate(ACulture c) { return c.DispName; }));
			cultures[0].LastSelected = cultures[1].LastSelected;
			Assert.AreEqual("a,b", Sorted(cultures, delegate(ACulture c) { return c.DispName; }));

			List<MessageTopic> topics = new List<MessageTopic>();
			// Each entry is name:group:leaf:level:selected. Only "off" is outside the main path,
			// and it sorts last.
			foreach (string s in new string[] { "off:1:1:0:0", "b:1:1:0:0", "a:1:1:0:0", "sel:1:1:0:1", "leaf5:2:5:0:0", "deep:3:2:9:0", "shallow:4:2:1:0" })
			{
				string[] p = s.Split(':');
				MessageTopic t = new MessageTopic();
				t.Name = p[0];
				t.InMainPath = p[0] != "off";
				t.GroupID = long.Parse(p[1]);
				t.CurrLeafID = long.Parse(p[2]);
				t.ContextLevel = int.Parse(p[3]);
				t.Selected = p[4] == "1";
				topics.Add(t);
			}
			// Within group 1 selected first then by name; across groups by leaf, then the deeper level first.
			List<MessageTopic> group = topics.GetRange(1, 3);
			Assert.AreEqual("sel,a,b", Sorted(group, delegate(MessageTopic t) { return t.Name; }));
			List<MessageTopic> across = new List<MessageTopic>(new MessageTopic[] { topics[4], topics[6], topics[5], topics[0] });
			Assert.AreEqual("deep,shallow,leaf5,off", Sorted(across, delegate(MessageTopic t) { return t.Name; }));

			List<MessageTopicPeer> peers = new List<MessageTopicPeer>();
			foreach (string s in new string[] { "c:1", "b:0", "a:0", "d:1" })
			{
				MessageTopicPeer p = new MessageTopicPeer();
				p.User = User(s.Split(':')[0]);
				p.Online = s.EndsWith("1");
				peers.Add(p);
			}
			// Online peers come first, then the rest by user name.
			Assert.AreEqual("c,d,a,b", Sorted(peers, delegate(MessageTopicPeer p) { return p.User.Name; }));

			List<ChangedRecord> records = new List<ChangedRecord>();
			foreach (int day in new int[] { 3, 0, 1 })
			{
				ChangedRecord r = new ChangedRecord();
				if (day > 0)
				{
					r.Notice = new RecordNotification();
					r.Notice.Date = new DateTime(2020, 1, day);
				}
				records.Add(r);
			}
			// A record with no notice sorts first, then the others by notice date.
			Assert.AreEqual("0,1,3", Sorted(records, delegate(ChangedRecord r) { return r.Notice == null ? "0" : r.Notice.Date.Day.ToString(); }));
		}

		[Test]
		public void HexIndexPageFrameCultureAndSpellerHelpers()
		{
			byte[] bytes;
			// Two hex digits per byte, written in lower case. HexEncode(bytes, 1, 1) takes one
			// byte starting at index 1.
			ResIterUIBase.HexDecode("0aff10", out bytes);
			Assert.AreEqual(new byte[] { 10, 255, 16 }, bytes);
			Assert.AreEqual("0aff10", ResIterUIBase.HexEncode(bytes));
			Assert.AreEqual("ff", ResIterUIBase.HexEncode(bytes, 1, 1));

			ResItemIndex ix = new ResItemIndex();
			// An index without resid prints "null". Otherwise it prints hex, a colon and
			// contextId.
			Assert.AreEqual("null", ix.ToString());
			ix.resid = bytes;
			ix.contextId = 7;
			// Clone copies resid, so changing the copy leaves the original alone, and
			// ResPageFrame's Clone does the same for startID.
			ResItemIndex copy = ix.Clone();
			copy.resid[0] = 0;
			Assert.AreEqual("0aff10:7", ix.ToString());
			Assert.AreEqual("00ff10:7", copy.ToString());

			ResPageFrame frame = new ResPageFrame();
			frame.startID[0] = 1;
			ResPageFrame other = (ResPageFrame)frame.Clone();
			other.startID[0] = 2;
			Assert.AreEqual(1, frame.startID[0]);
			Assert.AreEqual(1, ((ResPageFrame)frame.Clone()).startID[0]);

			ACulture culture = new ACulture();
			CultureInfo de = new CultureInfo("de-DE");
			culture.LoadCulture(de);
			Assert.AreEqual("de-DE", culture.Code);
			// DispName is the native name, " -> " and the display name. For the invariant culture
			// it is only the display name.
			Assert.AreEqual(de.NativeName + " -> " + de.DisplayName, culture.DispName);
			culture.LoadCulture(CultureInfo.InvariantCulture);
			Assert.AreEqual(CultureInfo.InvariantCulture.DisplayName, culture.DispName);

			SpellerProperties speller = new SpellerProperties();
			speller.Folder = @"C:\dict\en.dic";
			speller.File = @"C:\dict\en.dic";
			speller.UserFile = "mine.dic";
			// The setters take a full path. A last segment with an extension counts as a file, so
			// Folder keeps the part before it and File keeps the file name. "words" has none, so
			// it stays even under "dict.d".
			Assert.AreEqual(@"C:\dict", speller.Folder);
			Assert.AreEqual("en.dic", speller.File);
			Assert.AreEqual("mine.dic", speller.UserFile);
			speller.Folder = @"C:\dict.d\words";
			Assert.AreEqual(@"C:\dict.d\words", speller.Folder);
		}
	}
}
