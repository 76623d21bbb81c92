/*
 * Pairs a resource item with a RecordNotification and two timestamps, and orders such records by
 * notice: a record without a notice comes before one with a notice, two without are equal, and all
 * others use the notice's own ordering.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Security.Cryptography;
using GarreLix.Resources.Shared;

namespace GarreLix.Code.Globalization
{
	[Serializable]  
	public class ChangedRecord : System.IComparable
	{
		public RecordNotification Notice;
		public DateTime LastAccess;
		public DateTime LastSnapshot;
		public ResItemBase Item;      

		public int CompareTo(Object obj)                             
		{
			ChangedRecord rec = obj as ChangedRecord;                  
			if(Notice == null && rec.Notice != null)
			{
				return -1;
			}

			if(Notice != null && rec.Notice == null)
			{
				return 1;
			}

			if(Notice == null && rec.Notice == null)
			{
				return 0;
			}

			return Notice.CompareTo(rec.Notice);
		}
	}
}
