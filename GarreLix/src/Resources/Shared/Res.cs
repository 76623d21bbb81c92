/*
 * Defines the serializable data objects shared across the program: resource item indexes,
 * translator, store, culture and speller settings, message topics and folders, and binary and
 * string resource items. The content of a resource item passes through an optional encoder chain.
 * Resource items record change times through the Modified setter, which their RawData and RawText
 * setters call when the content actually differs. ResIterUIBase is a control base for cursors over
 * resource sets. Derived classes supply its Local* primitives, and Join links one set to another
 * so that GetFirst, StartAt, NextItem, PrevItem and Contains combine both sets by the chosen join
 * type. The Outer join relies on GetFirst or GetLast having been called before stepping.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Collections;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GarreLix.Resources.Shared
{	
	//--------------------------------
	#region Resource Item Index
	[Serializable]
	public class ResItemIndex
	{
		public long contextId = -1;              // Context
		public byte[] resid;                     // ID
		public decimal score = -1;
     
		/// <summary>
		/// Renders the id as lowercase hex, then a colon, then the context. For example, resid
		/// {0x0A, 0xFF} with contextId 7 gives "0aff:7". Without a resid the result is "null".
		/// </summary>
		public override string ToString()
		{
			if(resid != null)
			{
				return ResIterUIBase.HexEncode(resid)+":"+contextId;
			}

			return "null";
		}

		/// <summary>
		/// Makes a deep copy: the id bytes go into a new array, so changing the clone's resid
		/// leaves this one intact. resid must not be null, since its Length is read. StartAt's
		/// Outer join uses this to hand the joined set an unaltered copy.
		/// </summary>
		public ResItemIndex Clone()
		{
			ResItemIndex newObj = new ResItemIndex();
			newObj.resid = new byte[this.resid.Length];
			Buffer.BlockCopy(this.resid, 0, newObj.resid, 0, this.resid.Length);
			newObj.contextId = this.contextId;
			newObj.score = this.score;
			return newObj;
		}

	}
	#endregion

	[Serializable] 
	public partial class TranslatorInfo
	{
		private string _name = "";
		private TranslationServices _id = TranslationServices.Unknown;

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}
		public TranslationServices ID
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}
	}
}

namespace GarreLix.Code.Globalization
{
	//----------------------------------------------------
	#region StoreInfo
	[Serializable]
	public class StoreInfo
	{
		/// <summary>
		/// Stays -1 until a store id is assigned.
		/// </summary>
		private int _id = -1;
		private string _name;
		private string _brief;
		public string AssemblyID;
		public string Description;

		/// <summary>
		/// Starts as an empty array, not null.
		/// </summary>
		public string[] DBExtensions = new string[0]; 
		public bool IsLocal = true;
		
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public string BriefInfo
		{
			get
			{
				return _brief;
			}
			set
			{
				_brief = value;
			}
		}

		public int StoreID
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}
	}

	#endregion	

	[Serializable]
	public class ACulture : System.IComparable
	{
		private string dispName;
		private string code;
		/// <summary>
		/// Zero ticks marks a culture that was never selected, so CompareTo sorts it after any
		/// selected culture.
		/// </summary>
		public DateTime LastSelected = new DateTime(0);
		public string DispName
		{
			get
			{
				return dispName;
			}
			set 
			{
				dispName = value;
			}
		}

		public string Code
		{
			get
			{
				return code;
			}
			set 
			{
				code = value;
			}
		}

		/// <summary>
		/// Takes the culture name as Code and builds the shown name. When the native and display
		/// names differ, both are shown, e.g. "Deutsch (Deutschland) -&gt; German (Germany)" in an
		/// English UI; otherwise only the display name is used.
		/// </summary>
		public void LoadCulture(CultureInfo ci)
		{
			code = ci.Name;
			if(ci.DisplayName != ci.NativeName)
			{
				dispName = ci.NativeName+" -> "+ci.DisplayName;
			}
			else
			{
				dispName = ci.DisplayName;
			}
		}

		/// <summary>
		/// When both cultures were selected at the same time, or neither ever was (zero ticks), the
		/// order is by display name. Otherwise the more recently selected culture sorts first.
		/// </summary>
		public int CompareTo(Object obj)
		{
			ACulture lang = (ACulture)obj;
			if(LastSelected == lang.LastSelected)
			{
				return String.Compare(this.DispName, lang.DispName);
			}
			else if(lang.LastSelected > this.LastSelected)
			{
				return 1;
			}
			else
			{
				return -1;
			}
		}
	}

	[Serializable]
	public class SpellerProperties
	{
		private string folder;
		private string file;
		private string userFile = "";
		/// <summary>
		/// These field defaults match the DefaultValue attributes on the properties below, which
		/// the designer and property grid use to tell whether a value was changed.
		/// </summary>
		private bool ignoreAllCapsWords = true;
		private bool ignoreHtml = true;
		private bool ignoreWordsWithDigits = false;
		private int maxSuggestions = 25;

		[
		Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor)), 
		Description("The file folder of the dictionaries.")
		]
		public string Folder
		{
			get
			{
				return folder;
			}
			set 
			{
				// A value whose last dot comes after its last backslash is taken as a file path
				// and cut back to its folder. "C:\dict\en.dic" becomes "C:\dict", while "C:\dict"
				// and "C:\my.dir\sub" stay as given. A null value throws.
				folder = value;
				int slashPos = folder.LastIndexOf('\\');
				int dotPos = folder.LastIndexOf('.');
				if(dotPos > 0 && slashPos < dotPos)
				{
					// A bare file name with no backslash leaves an empty folder.
					folder = folder.Substring(0, Math.Max(slashPos, 0));
				}
			}
		}

		[
		Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor)), 
		Description("The file name of the dictionary.")
		]
		public string File
		{
			get
			{
				return file;
			}
			set 
			{
				// Keeps only the part after the last backslash, so "C:\dict\en.dic" is stored as
				// "en.dic". With no backslash, LastIndexOf gives -1 and the whole value is kept.
				file = value;
				int slashPos = file.LastIndexOf('\\');
				file = file.Substring(slashPos+1);
			}
		}

		[
		Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor)), 
		DefaultValue(""), 
		Description("The file name of the user defined dictionary.")
		]
		public string UserFile
		{
			get
			{
				return userFile;
			}
			set 
			{
				// Strips the folder in the same way as File.
				userFile = value;
				int slashPos = userFile.LastIndexOf('\\');
				userFile = userFile.Substring(slashPos+1);
			}
		}

		[DefaultValue(true)] 
		public bool IgnoreAllCapsWords
		{
			get
			{
				return ignoreAllCapsWords;
			}
			set 
			{
				ignoreAllCapsWords = value;
			}
		}

		[DefaultValue(true)] 
		public bool IgnoreHtml
		{
			get
			{
				return ignoreHtml;
			}
			set 
			{
				ignoreHtml = value;
			}
		}

		[DefaultValue(false)] 
		public bool IgnoreWordsWithDigits
		{
			get
			{
				return ignoreWordsWithDigits;
			}
			set 
			{
				ignoreWordsWithDigits = value;
			}
		}

		[DefaultValue(25)] 
		public int MaxSuggestions
		{
			get
			{
				return maxSuggestions;
			}
			set 
			{
				maxSuggestions = value;
			}
		}
	}
}

namespace GarreLix.Resources.Shared
{	
	//Simple DB + Resource Iterators -----------------------------------------------
	#region Messages

	[Serializable]
	public class MessageTopic : System.IComparable
	{
		private long _id = -1;
		private string _name;
		private SiteUser _admin;

		public string Details = "";
		public string Keywords = "";
		public long RouteID ;
		public long CurrLeafID;
		
		public int ContextLevel;
		public long GroupID = -1;
		/// <summary>
		/// Topics on the main path sort ahead of all others in CompareTo.
		/// </summary>
		public bool InMainPath = true;

		/// <summary>
		/// Each topic starts with its own empty InBox and OutBox folders.
		/// </summary>
		public MessageFolder InBox = new MessageFolder("InBox");
		public MessageFolder OutBox = new MessageFolder("OutBox");

		public MessageTopic ParentTopic;
		public MessageTopic [] HostedTopics;
		public MessageTopic [] ChildTopics;
		
		[ReadOnly(true), Description("The site ID of the topic.")]
		public long ID
		{
			set
			{
				_id = value;
			}

			get
			{
				return _id;
			}
		}
		
		[Description("The name of the topic.")]
		public string Name
		{
			set
			{
				_name = value;
			}

			get
			{
				return _name;
			}
		}
		
		[
		Description("The active administrator for the topic."),
		ReadOnly(true),
		TypeConverter(typeof(ExpandableObjectConverter)) 
		]
		public SiteUser Admin
		{
			set
			{
				_admin = value;
			}
			get
			{				
				return _admin;
			}
		}


		private SiteUser [] _mods;
		[Description("A collection of moderators for the topic.")]
		public SiteUser [] Moderators
		{
			set
			{
				_mods = value;
			}

			get
			{				
				return _mods;
			}
		}

		public MessageFolderRoot UserFolders;
		public bool Selected;
		public bool Changed;
		
		/// <summary>
		/// Main-path topics come first. Within the same group, selected topics come first, then
		/// topics are ordered by name. Topics from different groups are ordered by CurrLeafID
		/// ascending and, when the leaf is equal, by ContextLevel descending: levels 3 and 1 give
		/// 1-3 = -2, so the level-3 topic comes first.
		/// </summary>
		public int CompareTo(Object obj)                             
		{
			MessageTopic topic = obj as MessageTopic;                  
			if(this.InMainPath == topic.InMainPath)
			{
				if(this.GroupID != topic.GroupID)
				{
					if(this.CurrLeafID != topic.CurrLeafID)
					{
						return (int)(this.CurrLeafID-topic.CurrLeafID);
					}
					else
					{
						return topic.ContextLevel-this.ContextLevel;
					}
				}
				else
				{
					if(this.Selected == topic.Selected)
					{
						return String.Compare(this.Name, topic.Name);
					}

					if(this.Selected)
					{
						return -1;
					}
				
					return 1;
				}
			}
			else
			{
				if(this.InMainPath)
				{
					return -1;
				}

				return 1;
			}
		}
	
		/// <summary>
		/// Returns the name, so lists and property grids show topics by name.
		/// </summary>
		public override string ToString()
		{
			return _name;
		}
	}

	[Serializable]
	public class MessagePage
	{
		public string Name;
		public int Number;
		public UserMessage [] Messages;
	}

	[Serializable]
	public class MessageFolderRoot
	{
		public long TopicID = -1;
		public MessageTopic Topic;
		public MessageFolder [] Childs;
	}

	[Serializable]
	public class MessageFolder
	{
		/// <summary>
		/// ID and TopicID stay -1 until assigned, and a folder built with a name gets that name
		/// instead of "default".
		/// </summary>
		public long ID = -1;
		public string Name = "default";
		public string Details = "";
		public long TopicID = -1;
		public MessageFolderRoot Root;
		public MessageTopic Topic;
		public MessageFolder Parent;
		public MessageFolder [] Childs;
		public MessageFolder [] Hosted;
		public int PageSize = 20;
		public MessagePage [] Pages;
		public bool Refresh;

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to create instances.
		/// </summary>
		public MessageFolder(){}
		public MessageFolder(string Name)
		{
			this.Name = Name;
		}
	}

	[Serializable]
	public class MessageLocalInfo
	{
		public long MsgID;
		public long FolderID = -1;
	}

	[Serializable]
	public class MessageTopicPeer : System.IComparable
	{
		public bool IsAdmin;
		public string ExternIP = "";
		public string Message = "";
		public SiteUser User;
		public long [] Topics;

		public DateTime LoginAt;
		public bool Online;
		public bool IsBusy;
		public bool IsAway;

		/// <summary>
		/// Online peers come first. Peers with the same online state are ordered by their users'
		/// own comparison, so this peer's User must not be null.
		/// </summary>
		public int CompareTo(Object obj)                             
		{			
			MessageTopicPeer login = obj as MessageTopicPeer;                  
			if(this.Online == login.Online)
			{
				return this.User.CompareTo(login.User);
			}
			else
			{
				if(this.Online)
				{
					return -1;
				}

				return 1;
			}
		}
	}
	#endregion

	#region Content
	[Serializable]  public abstract class ResItemBase
	{
		/// <summary>
		/// Stamps creation and last access with the current UTC time. LastModified and PrevModified
		/// stay at MinValue until Modified is set to true.
		/// </summary>
		public ResItemBase()
		{
			CreateAt =			DateTime.UtcNow;
			LastAccess =		DateTime.UtcNow;
		}

		//Datum index
		[XmlIgnore, SoapIgnore]
		public GarreLix.Resources.Encoders.IKeyInfo AccessKey;
		private GarreLix.Resources.Encoders.IForwardChain _transformer;
		private string _encseq;							//Just for checking
		public long ArchiveKey = -1;					// Archive
		public string Culture;							// Culture: "1" for neutral, "" for resource iterators
		public string ID;								// ID
		public string Name;								// Name
		public int LocID;								// Local ID

		//Time info
		public DateTime CreateAt = DateTime.MinValue;	// Archived
		public DateTime LastAccess = DateTime.MinValue;
		public DateTime LastModified = DateTime.MinValue;
		public DateTime PrevModified = DateTime.MinValue;

		//Constraints
		public long ContextID = -1;
		public long ProjectID = -1;
		public bool Editable = true;
		public bool Delete = true;
		private bool update=true;

		//Extra data
		public SiteUser Author;
		public decimal Score;
		public ScoreInfo [] VoteCounts;
		public string Note;
		public string Page = "";
		private bool _modified;
		public bool ContentTypeChanged;
		public abstract string ContentType	{get; set;}
		public ResItemEditingMode EditingMode;
		public bool Monitoring;
		public int SeqNo;
		public bool AllLoaded;			//Extra items read out

		/// <summary>
		/// The first non-null transformer fixes EncodingSeq to its ID. A later transformer with a
		/// different ID throws before anything changes. Assigning null clears the transformer but
		/// leaves EncodingSeq as it was.
		/// </summary>
		[XmlIgnore, SoapIgnore]
		public GarreLix.Resources.Encoders.IForwardChain Transformer
		{
			set
			{
				if(value != null)
				{
					if(_encseq == null)
					{
						_encseq = value.ID;
					}
					else if(_encseq != value.ID)
					{
						throw (new Exception("Encoder mismatch, the source encoding sequence is "+ _encseq));
					}
				}

				_transformer = value;
			}

			get
			{
				return _transformer;
			}
		}

		public string EncodingSeq
		{
			get
			{
				return _encseq;
			}
			set
			{
				// A non-blank value must match the ID of the current transformer, if there is one,
				// or the setter throws. Null or blank values are stored without this check.
				if(value != null && value.Trim() != "")
				{
					if(_transformer != null && _transformer.ID != value)
					{
						throw (new Exception("Encoder mismatch, the source encoding sequence is assigned as "+ _transformer.ID));
					}
				}

				_encseq = value;
			}
		}

		//-----------------------------------------------
		public bool Modified
		{
			get
			{
				return _modified;
			}
			set
			{
				// Setting true moves the old LastModified into PrevModified and stamps the current
				// UTC time, so ResetState can step back one change. Setting false leaves both
				// times alone.
				_modified = value;
				if(_modified)
				{
					PrevModified = LastModified;
					LastModified = DateTime.UtcNow;
				}
			}
		}						

		//-----------------------------------------------
		protected virtual bool pref
		{
			// The base class drops the preferred state: reads give false and writes are ignored.
			// ResOptItemBase overrides this to store it.
			get
			{
				return false;
			}
			set
			{
			}
		}

		//-----------------------------------------------
		public bool Update
		{
			get
			{
				// An item that is not editable never reports a pending update, whatever value
				// update holds.
				if(!Editable)
				{
					return false;
				}

				return update;
			}
			set
			{
				update=value;
			}
		}

		//-----------------------------------------------
		public bool Preferred
		{
			get
			{
				return pref;
			}
			set
			{
				pref =value;
			}
		}

		//-------------------------------------
		public abstract ResItemBase CreateInstance();

		//-------------------------------------
		public virtual ResItemBase MetaClone()
		{
			// Copies the metadata, without the content, into a new instance of the same concrete
			// type; see MetaClone(bool).
			return MetaClone(false);
		}

		//-------------------------------------
		public abstract void SetData(ResItemBase itm);

		//-------------------------------------
		public virtual void MetaClone(ResItemBase itm)
		{
			// Copies identity, constraints, scores, flags and times into itm, but not the content,
			// which SetData copies. VoteCounts and Author are shared references, Note is cleared
			// and PrevModified is not copied. Update copies the effective value, so a non-editable
			// source hands false to the clone.
			itm.ID = ID;
			itm.LocID = LocID;
			itm.ContextID = ContextID;
			itm.ProjectID = ProjectID;
			itm.ArchiveKey = ArchiveKey;
			itm.Score = Score;
			itm.VoteCounts = VoteCounts;			
			itm.Editable = Editable;
			itm.Delete = Delete;
			itm.Author = Author;
			// Setting true here stamps new times on the clone and moves the clone's earlier
			// LastModified into its PrevModified. LastModified itself is overwritten below with
			// the source's value.
			itm.Modified = Modified;
			itm.Update = Update;
			itm.TransactMode = TransactMode;
			itm.Monitoring = Monitoring;
			itm.Culture = Culture;
			itm.ContentType = this.ContentType;
			itm.SeqNo = this.SeqNo;
			itm.AllLoaded = AllLoaded;
			itm.Note = "";
			itm.CreateAt = CreateAt;
			itm.LastAccess = LastAccess;
			itm.LastModified = LastModified;
			// Written straight into the fields, so the consistency checks in Transformer and
			// EncodingSeq do not run on the clone.
			itm._encseq = _encseq;
			itm._transformer = _transformer;
		}

		//-------------------------------------
		public void ResetState()
		{
			// Undoes only the last Modified stamp. A second call leaves LastModified at
			// PrevModified and goes no further back, and the Modified flag stays set.
			LastModified = PrevModified;
		}

		//-------------------------------------
		public virtual ResItemBase MetaClone(bool neutral)
		{
			// CreateInstance gives the concrete type, so a string item clones as a string item.
			ResItemBase newObj = CreateInstance();
			this.MetaClone(newObj);
			if(neutral)
			{
				newObj.LocID = 0;  //neutrals are localization prototypes
			}

			return newObj;
		}

		public ResItemTransaction TransactMode;
	}


	//--------------------------------
	#region Binary 
	[Serializable]
	public class ResBinItemBase : ResItemBase
	{
		/// <summary>
		/// Holds the stored bytes, which are encoded when a Transformer is set. Data decodes them.
		/// </summary>
		public byte [] _data = null;
		
		
		[XmlIgnore, SoapIgnore]
		public byte [] RawData
		{
			get
			{
				// Every read stamps LastAccess, including the reads made inside Data and SetData.
				LastAccess = DateTime.UtcNow;
				return _data;
			}

			set
			{
				// Marks the item Modified when the lengths differ, any byte differs, or exactly
				// one side is null. The new array is stored only if Modified is true afterwards,
				// and that includes a flag already set by an earlier change.
				if(_data !=null && value != null)
				{
					if(_data.Length != value.Length)
					{
						Modified = true;
					}
					else
					{
						for(int n=0; n<value.Length; n++)
						{
							if(_data[n] != value[n])
							{
								Modified = true;								
							}
						}
					}
				}
				else if(_data !=null || value != null)
				{
					Modified = true;
				}

				if(Modified)
				{
					_data = value;
				}
			}
		}
		
		[XmlIgnore, SoapIgnore]
		public byte [] Data
		{
			get
			{
				// Without a transformer this returns RawData. With one, the raw bytes are decoded
				// using AccessKey, and if decoding fails the still-encoded bytes are returned.
				if(Transformer == null)
				{
					return this.RawData;
				}

				byte [] buf;
				if(Transformer.Decode(AccessKey, RawData, out buf))
				{
					return buf;
				}
				else
				{
					return RawData;
				}
			}
			set
			{
				// Encodes using AccessKey before storing. When encoding fails the content becomes
				// null, which counts as a change if bytes were stored before.
				if(Transformer == null)
				{
					RawData = value;
					return;
				}
				
				byte [] buf;
				if(Transformer.Encode(AccessKey, value, out buf))
				{
					RawData = buf;
				}
				else
				{
					RawData = null;
				}
			}
		}

		/// <summary>
		/// Loads bytes without change detection or access stamps, so the item does not become
		/// Modified.
		/// </summary>
		public void InitData(byte [] value)
		{
			_data = value;
		}

		//-----------------------------------------------
		private string _ctype = "";
		public override string ContentType
		{
			get
			{
				return _ctype;
			}

			set
			{
				_ctype = value;
			}
		}

		//-----------------------------------------------
		public override ResItemBase CreateInstance()
		{
			return new ResBinItemBase();
		}

		//-----------------------------------------------
		public override void SetData(ResItemBase itm)
		{
			// Copies the other item's stored, possibly encoded, bytes by reference and without
			// change detection. The read stamps the other item's LastAccess.
			this._data = (itm as ResBinItemBase).RawData;
		}
	}

	[Serializable]
	public abstract class ResOptItemBase : ResItemBase,  System.IComparable
	{						
		//Extra data in local storage
		private bool _pref;
		/// <summary>
		/// Unlike the base class, option items keep the Preferred flag.
		/// </summary>
		protected override bool pref
		{
			get
			{
				return _pref;
			}
			set
			{
				_pref = value;
			}
		}

		/// <summary>
		/// Sorts by Score descending. Scores 5 and 3 give -1 for the 5, so the higher-scored option
		/// comes first; equal scores compare as 0.
		/// </summary>
		public int CompareTo(Object obj)                        
		{
			ResOptItemBase item = obj as ResOptItemBase;                 
			if(item.Score > this.Score)
			{
				return 1;
			}
			else if(item.Score < this.Score)
			{
				return -1;
			}
			else
			{
				return 0;
			}
		}
	}

	[Serializable]
	public class ResOptBinItem : ResOptItemBase,  System.IComparable
	{
		/// <summary>
		/// Uses the same storage scheme as ResBinItemBase, repeated here because option items
		/// derive from ResOptItemBase instead.
		/// </summary>
		public byte [] _data = null;

		[XmlIgnore, SoapIgnore]
		public byte [] RawData
		{
			get
			{
				LastAccess = DateTime.UtcNow;
				return _data;
			}
			set
			{
				if(_data !=null && value != null)
				{
					if(_data.Length != value.Length)
					{
						Modified = true;
					}
					else
					{
						for(int n=0; n<value.Length; n++)
						{
							if(_data[n] != value[n])
							{
								Modified = true;								
							}
						}
					}
				}
				else if(_data !=null || value != null)
				{
					Modified = true;
				}

				if(Modified)
				{
					_data = value;
				}
			}
		}
		
		[XmlIgnore, SoapIgnore]
		public byte [] Data
		{
			get
			{
				if(Transformer == null)
				{
					return RawData;
				}

				byte [] buf;
				if(Transformer.Decode(AccessKey, RawData, out buf))
				{
					return buf;
				}
				else
				{
					return RawData;
				}
			}
			set
			{
				if(Transformer == null)
				{
					RawData = value;
					return;
				}
				
				byte [] buf;
				if(Transformer.Encode(AccessKey, value, out buf))
				{
					RawData = buf;
				}
				else
				{
					RawData = null;
				}
			}
		}

		public void InitData(byte [] value)
		{
			_data = value;
		}

		//-----------------------------------------------
		private string _ctype = "";
		public override string ContentType
		{
			get
			{
				return _ctype;
			}

			set
			{
				_ctype = value;
			}
		}

		//-----------------------------------------------
		public override ResItemBase CreateInstance()
		{
			return new ResOptBinItem();
		}

		//-----------------------------------------------
		public override void SetData(ResItemBase itm)
		{
			// Accepts either another option item or a plain binary item, and copies its stored
			// bytes by reference.
			this._data = itm is ResOptBinItem ? (itm as ResOptBinItem).RawData : (itm as ResBinItemBase).RawData;
		}
	}

	[Serializable]
	public class ResBinItem : ResBinItemBase,  System.IComparable
	{
		/// <summary>
		/// A seed item has no contenders: Contenders then reads as an empty array and ignores
		/// assignments.
		/// </summary>
		public bool Seed;
		public ResOptBinItem [] _contenders;
		public ResOptBinItem [] Contenders
		{
			get
			{
				if(Seed)
				{
					return new ResOptBinItem[0];
				}

				return _contenders;
			}
			set
			{
				if(!this.Seed)
				{
					_contenders = value;
				}
			}
		}

		/// <summary>
		/// Seed items come first. The rest are ordered by ID using String.Compare, and items with
		/// equal IDs by LocID ascending; LocIDs 2 and 5 give -3.
		/// </summary>
		public int CompareTo(Object obj)                        
		{
			ResBinItem item = obj as ResBinItem;                 
			if(this.Seed && !item.Seed)
			{
				return -1;
			}
			else if(!this.Seed && item.Seed)
			{
				return 1;
			}
			else
			{
				if(this.ID==item.ID)
				{
					if(this.LocID != item.LocID)
					{
						return this.LocID-item.LocID;
					}
					else
					{
						return 0;
					}	
				}
				else
				{
					return String.Compare(this.ID, item.ID);
				}
			}
		}

		/// <summary>
		/// Returns this item when it is modified itself. Otherwise the first modified contender
		/// becomes a new, non-seed ResBinItem that keeps this item's identity and constraints and
		/// takes the contender's content type, note and decoded data. Only the first such contender
		/// is reported. When nothing changed, Changed is null and the result is false.
		/// </summary>
		public bool IsModified(out ResBinItem Changed)
		{
			if(Modified)
			{
				Changed = this;
				return true;
			}
			else if(Contenders != null)
			{
				foreach(ResOptBinItem m in this.Contenders)
				{
					if(m.Modified)
					{
						Changed = new ResBinItem();
						Changed.ID = this.ID;
						Changed.LocID = this.LocID;
						Changed.Culture = this.Culture;
						Changed.Editable = true;
						Changed.Modified = true;
						Changed.ProjectID = ProjectID;
						Changed.ContextID = ContextID;

						Changed.Seed = false;
						Changed.ContentType = m.ContentType;
						// The new item has no Transformer, so it stores the contender's decoded
						// bytes as its raw data.
						Changed.Data = m.Data;
						Changed.Note = m.Note;

						return true;
					}
				}
			}

			Changed = null;
			return false;
		}
	}
	#endregion

	#region String
	[Serializable]
	public class ResStrItemBase : ResItemBase
	{		
		/// <summary>
		/// Starts as an empty string, not null, so a first assignment of null counts as a change.
		/// </summary>
		public string _text ="";

		[XmlIgnore, SoapIgnore]
		public string RawText
		{
			get
			{
				LastAccess = DateTime.UtcNow;
				return _text;
			}

			set
			{
				// Uses the same change test as the binary items, comparing characters and stopping
				// at the first difference.
				if(_text !=null && value != null)
				{
					if(_text.Length != value.Length)
					{
						Modified = true;
					}
					else
					{
						for(int n=0; n<_text.Length; n++)
						{
							if(_text[n] != value[n])
							{
								Modified = true;
								break;
							}
						}
					}
				}
				else if(_text !=null || value != null)
				{
					Modified = true;
				}

				if(Modified)
				{
					_text = value;
				}
			}
		}

		[XmlIgnore, SoapIgnore]
		public string Text
		{
			get
			{
				if(Transformer == null)
				{
					return RawText;
				}

				string rawstr;
				if(Transformer.Decode(AccessKey, RawText, out rawstr))
				{
					return rawstr;
				}
				else
				{
					return RawText;
				}
			}
			set
			{
				if(Transformer == null)
				{
					RawText = value;
					return;
				}
				
				string encstr;
				if(Transformer.Encode(AccessKey, value, out encstr))
				{
					RawText = encstr;
				}
				else
				{
					// On encoding failure a fixed notice text is stored in place of the content,
					// whereas binary items store null.
					RawText = "Text encoding failed ... ";
				}
			}
		}

		/// <summary>
		/// Text items default to text/plain, while binary items start with an empty content type.
		/// </summary>
		private string _ctype = "text/plain";
		public override string ContentType
		{
			get
			{
				return _ctype;
			}

			set
			{
				_ctype = value;
			}
		}

		public override ResItemBase CreateInstance()
		{
			return new ResStrItemBase();
		}

		public void InitText(string txt)
		{
			// Loads text without change detection or access stamps, so the item does not become
			// Modified.
			_text = txt;
		}
		
		public override void SetData(ResItemBase itm)
		{
			// Copies the other item's stored, possibly encoded, text without change detection.
			this._text = (itm as ResStrItemBase).RawText;
		}
	}
	#endregion

	#region Iterator UI
	/// <summary>
	/// Base control for cursors over resource sets. Derived classes override the Local* methods and
	/// the descriptive properties, all of which throw here. Once Join links another IResEnum, the
	/// public cursor methods combine both sets according to joinType.
	/// </summary>
	public class ResIterUIBase : System.Windows.Forms.UserControl, IResEnum
	{
		public string DBName
		{
			set
			{
				// Keeps only the text after the last backslash, so "C:\data\res.db" is stored as
				// "res.db".
				int i = value.LastIndexOf('\\');
				if(i != -1)
				{
					_dbname = value.Substring(i+1);
				}
				else
				{
					_dbname = value;
				}
			}
			get
			{
				return _dbname;
			}
		}

		private string _dbname="";
		public static Hashtable CurrentDirs;
		public virtual ResIteratorType IterType
		{
			get
			{
				throw new Exception("This is the base class that should not be used directly");
			}
		}
		
		public virtual string ShortName
		{
			get
			{
				throw new Exception("This is the base class that should not be used directly");
			}
		}
		
		public virtual string Description
		{
			get
			{
				throw new Exception("This is the base class that should not be used directly");
			}
		}
		
		public virtual string Filter
		{
			get
			{
				throw new Exception("This is the base class that should not be used directly");
			}
			set
			{
				throw new Exception("This is the base class that should not be used directly");
			}
		}

		ResSetEnforcedHandler _enforceChanged = null;
		private bool _enforced;
		/// <summary>
		/// The add and remove accessors are synchronized, so they lock on this instance.
		/// </summary>
		public event ResSetEnforcedHandler EnforceChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add
			{ 
				_enforceChanged += value; 
			}

			[MethodImpl(MethodImplOptions.Synchronized)] remove
			{ 
				_enforceChanged -= value; 
			}
		}

		public bool Enforced
		{
			set
			{
				// Raises EnforceChanged with the new value on every assignment, even when the
				// value does not change.
				_enforced = value;
				if(_enforceChanged != null) _enforceChanged(this, value);
			}
			get
			{
				return _enforced;
			}
		}

		public virtual void ResetContent()
		{
		}

		/// <summary>
		/// Both fields are set by Join. A null nextIter makes every cursor method act on this set
		/// alone.
		/// </summary>
		protected IResEnum nextIter;
		protected ResSetJoinType joinType;
		// Set when GetFirst or GetLast returned this set's own item and left the joined set's
		// cursor on an item not returned yet.
		private bool nextUnread;

		public virtual ResItemIndex Current
		{
			get
			{
				throw new Exception("This is the base class that should not be used directly");
			}
		}

		/// <summary>
		/// The Local* methods work on this set only and ignore any join; the public methods build
		/// the joined behaviour on top of them.
		/// </summary>
		protected virtual ResItemIndex LocalGetFirst()
		{
			throw new Exception("This is the base class that should not be used directly");
		}

		protected virtual ResItemIndex LocalGetLast()
		{
			throw new Exception("This is the base class that should not be used directly");
		}

		/// <summary>
		/// Takes resid by ref and so may rewrite it, which is why the Outer join passes the joined
		/// set a clone.
		/// </summary>
		protected virtual bool LocalStartAt(ref ResItemIndex resid)
		{
			throw new Exception("This is the base class that should not be used directly");
		}

		protected virtual bool LocalNextItem(out ResItemIndex resid)
		{
			throw new Exception("This is the base class that should not be used directly");
		}

		protected virtual bool LocalPrevItem(out ResItemIndex resid)
		{
			throw new Exception("This is the base class that should not be used directly");
		}

		protected virtual bool LocalContains(ResItemIndex resid)
		{
			throw new Exception("This is the base class that should not be used directly");
		}

		/// <summary>
		/// Both cursors are always reset. The local first item wins, and the joined set's first
		/// item is returned only when this set is empty; else an Outer join returns it once this
		/// set is used up.
		/// </summary>
		public ResItemIndex GetFirst()
		{			
			if(nextIter == null)
			{
				return LocalGetFirst();
			}
			else
			{
				ResItemIndex resid = LocalGetFirst();
				nextUnread = resid != null;
				if(resid == null)
				{
					resid = nextIter.GetFirst();
				}
				else
				{
					// Called only to reset the joined set's cursor to its start; the result is
					// dropped.
					nextIter.GetFirst();
				}
				return resid;
			}
		}
		
		/// <summary>
		/// Mirrors GetFirst from the end: the local last item wins, and the joined set's last item
		/// is returned only when this set is empty.
		/// </summary>
		public ResItemIndex GetLast()
		{			
			if(nextIter == null)
			{
				return LocalGetLast();
			}
			else
			{
				ResItemIndex resid = LocalGetLast();
				nextUnread = resid != null;
				if(resid == null)
				{
					resid = nextIter.GetLast();
				}
				else
				{
					nextIter.GetLast();
				}
				
				return resid;
			}
		}

		/// <summary>
		/// Positions both cursors at resid, and the result reports whether the leading set found
		/// it. forward chooses whether the other set moves to its first or its last matching item.
		/// </summary>
		public bool StartAt(ref ResItemIndex resid, bool forward)
		{	
			if(nextIter == null)
			{
				return LocalStartAt(ref resid);
			}
			else
			{
				// A freshly positioned cursor has no joined item left pending.
				nextUnread = false;
				switch(joinType)
				{
					case ResSetJoinType.Inner:
					{
						// This set is positioned at resid. The joined set's cursor then walks from
						// its first (or last) item to the first one this set also holds, or runs
						// off the end if there is none.
						bool found = this.LocalStartAt(ref resid);
						if(forward)
						{
							ResItemIndex next = nextIter.GetFirst();
							while(next != null && !this.LocalContains(next))
							{
								nextIter.NextItem(out next);
							}
						}
						else
						{					
							ResItemIndex next = nextIter.GetLast();
							while(next != null && !this.LocalContains(next))
							{
								nextIter.PrevItem(out next);
							}
						}
						
						return found;
					}
						
					// Positions exactly as Inner does; the two differ only in stepping and in
					// Contains.
					case ResSetJoinType.Left:
					{
						bool retval = this.LocalStartAt(ref resid);
						if(forward)
						{
							ResItemIndex next = nextIter.GetFirst();
							while(next != null && !this.LocalContains(next))
							{
								nextIter.NextItem(out next);
							}
						}
						else
						{					
							ResItemIndex next = nextIter.GetLast();
							while(next != null && !this.LocalContains(next))
							{
								nextIter.PrevItem(out next);
							}
						}

						return retval;
					}
					
					case ResSetJoinType.Right:
					{
						// The joined set leads: it is positioned at resid, and this set's cursor
						// moves to its first (or last) item that the joined set contains.
						bool retval = nextIter.StartAt(ref resid, forward);
						if(forward)
						{						
							ResItemIndex next = this.LocalGetFirst();
							while(next != null && !nextIter.Contains(next))
							{
								this.LocalNextItem(out next);
							}
						}
						else
						{					
							ResItemIndex next = this.LocalGetLast();
							while(next != null && !nextIter.Contains(next))
							{
								this.LocalPrevItem(out next);
							}
						}
						
						return retval;
					}
					
					case ResSetJoinType.Outer:
					{
						// resid is cloned first because LocalStartAt can rewrite it. Because ||
						// short-circuits, the joined set is positioned only when this set does not
						// find resid.
						ResItemIndex id2 = resid.Clone();
						return this.LocalStartAt(ref resid) || nextIter.StartAt(ref id2, forward);
					}

					case ResSetJoinType.ExceptFor:
					{
						// Only this set is positioned; NextItem and PrevItem then skip the items
						// the joined set holds.
						return this.LocalStartAt(ref resid);
					}


					default:
						throw ( new Exception("Join type uninitialized"));
				}
			}
		}
		
		/// <summary>
		/// Steps according to joinType, and resid is null once the combined set is used up.
		/// </summary>
		public bool NextItem(out ResItemIndex resid)
		{
			if(nextIter == null)
			{
				return this.LocalNextItem(out resid);
			}

			switch(joinType)
			{
				case ResSetJoinType.Inner:
				{
					// Skips local items until one that the joined set also contains.
					this.LocalNextItem(out resid);
					while(resid != null && !nextIter.Contains(resid))
					{
						this.LocalNextItem(out resid);
					}
				
					return resid!=null;
				}
					
				case ResSetJoinType.Left:
				{
					// Yields only this set's items; the joined set does not filter them.
					this.LocalNextItem(out resid);
					return resid!=null;
				}

				case ResSetJoinType.Right:
				{
					// Yields local items that the joined set contains. Once this set is used up,
					// one step of the joined set's own cursor is returned instead.
					this.LocalNextItem(out resid);
					while(resid != null && !nextIter.Contains(resid))
					{
						this.LocalNextItem(out resid);
					}

					if(resid == null)
					{
						nextIter.NextItem(out resid);
					}

					return resid!=null;
				}

				case ResSetJoinType.Outer:
				{
					// Yields this set's items, then the joined set's. With local {A, B} and joined
					// {C, D}, GetFirst gives A; NextItem then gives B, then C through the pending
					// flag, then D by stepping the joined cursor.
					this.LocalNextItem(out resid);
					if(resid == null && nextUnread)
					{
						// The joined set's first item, where GetFirst left its cursor.
						nextUnread = false;
						resid = nextIter.GetFirst();
					}
					else if(resid == null)
					{
						nextIter.NextItem(out resid);
					}
					return resid!=null;
				}

				case ResSetJoinType.ExceptFor:
				{
					// Skips local items that the joined set contains.
					this.LocalNextItem(out resid);
					while(resid != null && nextIter.Contains(resid))
					{
						this.LocalNextItem(out resid);
					}
				
					return resid!=null;
				}

				default:
					throw ( new Exception("Join type uninitialized"));
			}
		}

		/// <summary>
		/// Mirrors NextItem, walking backwards. The Outer case takes the joined set's last item
		/// that GetLast left pending.
		/// </summary>
		public bool PrevItem(out ResItemIndex resid)
		{
			if(nextIter == null)
			{
				return this.LocalPrevItem(out resid);
			}

			switch(joinType)
			{
				case ResSetJoinType.Inner:
				{
					this.LocalPrevItem(out resid);
					while(resid != null && !nextIter.Contains(resid))
					{
						this.LocalPrevItem(out resid);
					}
				
					return resid!=null;
				}
					
				case ResSetJoinType.Left:
				{
					this.LocalPrevItem(out resid);
					return resid!=null;
				}

				case ResSetJoinType.Right:
				{
					this.LocalPrevItem(out resid);
					while(resid != null && !nextIter.Contains(resid))
					{
						this.LocalPrevItem(out resid);
					}
					
					if(resid == null)
					{
						nextIter.PrevItem(out resid);
					}
				
					return resid!=null;
				}

				case ResSetJoinType.Outer:
				{
					this.LocalPrevItem(out resid);
					if(resid == null && nextUnread)
					{
						// The joined set's last item, where GetLast left its cursor.
						nextUnread = false;
						resid = nextIter.GetLast();
					}
					else if(resid == null)
					{
						nextIter.PrevItem(out resid);
					}
					return resid!=null;
				}

				case ResSetJoinType.ExceptFor:
				{
					this.LocalPrevItem(out resid);
					while(resid != null && nextIter.Contains(resid))
					{
						this.LocalPrevItem(out resid);
					}
				
					return resid!=null;
				}
					default:
					throw ( new Exception("Join type uninitialized"));
			}
		}
		
		public bool Contains(ResItemIndex resid)
		{
			if(nextIter == null)
			{
				return this.LocalContains(resid);
			}

			// Membership by join type: Inner needs both sets, Left this set only, Right the joined
			// set only, Outer either set, and ExceptFor this set but not the joined one.
			switch(joinType)
			{
				case ResSetJoinType.Inner:
					return this.LocalContains(resid) && nextIter.Contains(resid);
				
				case ResSetJoinType.Left:
					return this.LocalContains(resid);
	
				case ResSetJoinType.Right:				
					return nextIter.Contains(resid);
				
				case ResSetJoinType.Outer:
					return this.LocalContains(resid) || nextIter.Contains(resid);
				
				case ResSetJoinType.ExceptFor:
					return this.LocalContains(resid) && !nextIter.Contains(resid);

				default:
					throw ( new Exception("Join type uninitialized"));
			}
		}
		
		/// <summary>
		/// Walks the whole combined set with GetFirst and NextItem, so each call is a full pass
		/// that moves the cursor and leaves it back at the first item. An empty set gives 0.
		/// </summary>
		public virtual long Count()
		{
			int cnt = 0;
			if(this.GetFirst() == null)
			{
				return cnt;
			}
			
			cnt ++;
			ResItemIndex resid;
			while(this.NextItem(out resid))
			{
				cnt ++;
			}

			this.GetFirst();
			return cnt;
		}
		
		/// <summary>
		/// Returns the argument rather than this, so the next call can be made on the joined set.
		/// ResSetJoinType.None drops the link but still stores None as joinType.
		/// </summary>
		public IResEnum Join(IResEnum next, ResSetJoinType JoinType)
		{
			if(JoinType == ResSetJoinType.None)
			{
				nextIter = null;
			}
			else
			{
				nextIter = next;
			}

			joinType = JoinType;
			return next;
		}
		
		public IResEnum Next()
		{
			// Returns the joined set, or null when none is linked.
			return nextIter;
		}

		//Utility function ------------------------------------------
		#region ascii-hex conversion
		public static void HexDecode(String Str, out byte [] byteVal) 
		{
			// Turns each pair of hex digits into one byte, reading either case, so "0aff" gives
			// {0x0A, 0xFF}. An odd-length string throws when the last lone digit is reached, and a
			// pair that is not hex throws a FormatException.
			byteVal = new byte[Str.Length/2];
			for(int n=0; n<Str.Length; n +=2)
			{
				string Str2 = Str.Substring(n, 2);
				byteVal[n/2] =(Byte) int.Parse(Str2, System.Globalization.NumberStyles.HexNumber);
			}
		}

		public static string HexEncode(Byte[] buf)
		{
			// Encodes the whole buffer. end is passed as buf.Length, which the loop clips to the
			// last index.
			return HexEncode(buf, 0, buf.Length);
		}
		
		public static string HexEncode(Byte[] buf, int start, int end)
		{			
			// end is an inclusive index, clipped to the buffer: (buf, 1, 2) over {0x0A, 0xFF,
			// 0x01} gives "ff01". Each byte becomes two lowercase digits, with a leading zero
			// added where needed.
			string str = "";
			for(int n =start; n<buf.Length && n<=end; n++)
			{
				string Str2 = buf[n].ToString("x");
				if(Str2.Length == 1)
				{
					Str2 = "0"+Str2;
				}

				str += Str2;
			}
			
			return str;
		}
		#endregion		
	}	
	#endregion
	#endregion
}
