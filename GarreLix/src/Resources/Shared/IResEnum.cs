namespace GarreLix.Resources.Shared
{
	public enum ResItemEditingMode
	{
		/// <summary>
		/// Text and Note are separate bits, so both can be set together as 3.
		/// </summary>
		None = 0x0,
		Text = 0x1,
		Note = 0x2,
	}
	public enum ResItemTransaction
	{
		None = 0x0,
		/// <summary>
		/// Reuses the editing mode value, so a mode can be cast straight to its atomic transaction.
		/// </summary>
		TextAtomic = (int)ResItemEditingMode.Text,
		NoteAtomic = (int)ResItemEditingMode.Note,
		/// <summary>
		/// Multiplying by 4 shifts the editing bit up two places: Text gives 4 and Note gives 8,
		/// clear of the atomic values 1 and 2.
		/// </summary>
		TextReversible = (int)ResItemEditingMode.Text * 4,
		NoteReversible = (int)ResItemEditingMode.Note * 4,
	}
	public enum ResItemTransactionAction
	{
		None = 0x0,
		/// <summary>
		/// Each action carries the transaction value, so casting between the two enums keeps
		/// meaning: commit maps to atomic, rollback to reversible.
		/// </summary>
		CommitText = (int)ResItemTransaction.TextAtomic,
		CommitNote = (int)ResItemTransaction.NoteAtomic,
		/// <summary>
		/// Rollback values are 4 and 8, so the rollback bits never overlap the commit bits 1 and 2.
		/// </summary>
		RollbackText = (int)ResItemTransaction.TextReversible,
		RollbackNote = (int)ResItemTransaction.NoteReversible,
	}
	/// <summary>
	/// The iterator type.
	/// </summary>
	public enum ResIteratorType
	{
		/// <summary>
		/// The implementing class is part of schema iterator class inheritance hierarchy
		/// </summary>
		SchemaBase,
		/// <summary>
		/// The implementing class is part of query iterator class inheritance hierarchy
		/// </summary>
		QueryBase,
		/// <summary>
		/// Schema style iterator that applies to fixed set of resource keys
		/// </summary>
		Schema,
		/// <summary>
		/// Query style iterator that applies to limited subset of resource keys
		/// </summary>
		Query,
		/// <summary>
		/// Schema browser view of a schema file, as ResSchemaBase reports it
		/// </summary>
		SubTypedNamespace
	};
	/// <summary>
	/// Join types of combining two iterators together
	/// </summary>
	public enum ResSetJoinType
	{
		/// <summary>
		/// The iterators have no relation
		/// </summary>
		None,
		/// <summary>
		/// Items from both iterators that exactly match
		/// </summary>
		Inner,
		/// <summary>
		/// Items from source set that also exist in target set
		/// </summary>
		Left,
		/// <summary>
		/// Items from target set that also exist in source set
		/// </summary>
		Right,
		/// <summary>
		/// Congregate all mismatching items
		/// </summary>
		Outer,
		/// <summary>
		/// Congregate all items that do not match across the two sets
		/// </summary>
		ExceptFor,
	};
	/// <summary>
	/// Order defines the implicit values 0 to 3, and Null is 0, so a default-initialised field
	/// reads as unknown.
	/// </summary>
	public enum ResourceType
	{
		/// <summary>
		/// The resource tye is unknown, which indicates an
		/// error condition
		/// </summary>
		Null,
		/// <summary>
		/// Indicates .NET dynamic link library
		/// </summary>
		MSDll,
		/// <summary>
		/// Indicates .NET file based resource
		/// </summary>
		MSFile,
		/// <summary>
		/// Indicates MELMEVIK Universal Resource
		/// </summary>
		MELMEVIKUni
		
	};

	/// <summary>
	/// Unique resource iterator interface common for both
	/// schema based and query based iterators
	/// </summary>
	public interface IResEnum
	{
		/// <summary>
		/// Gets the short name of iterator
		/// </summary>
		string ShortName
		{get;}
		/// <summary>
		/// Gets the description of iterator
		/// </summary>
		string Description
		{get;}
		/// <summary>
		/// Gets the iterator type
		/// </summary>
		ResIteratorType IterType
		{ get;}
		/// <summary>
		/// Gets or sets a iterator query string applicable to query-based iterators
		/// </summary>
		string Filter
		{get; set;}
		/// <summary>
		/// Gets the current cursor position
		/// </summary>
		ResItemIndex Current
		{get;}
		/// <summary>
		/// Gets first item
		/// </summary>
		/// <returns>true if there is at least one item in the collection</returns>
		ResItemIndex GetFirst();
		/// <summary>
		/// Gets last item
		/// </summary>
		/// <returns>true if there is at least one item in the collection</returns>
		ResItemIndex GetLast();
		/// <summary>
		/// Sets current cursor position
		/// </summary>
		/// <param name="resid">Resource ID of item to position at</param>
		/// <param name="forward">Set to true if needing to move forward during iteration.
		/// This parameter only applies to query-based iterators, which may contain items
		/// that not exist in a particular database. So the actual iteration should
		/// set to the first discernible item</param>
		/// <returns>returns true if this iterate contains specified item</returns>
		bool StartAt(ref ResItemIndex resid, bool forward);
		/// <summary>
		/// Identifies if the iterator contains a particular item
		/// </summary>
		/// <param name="resid">Item to match</param>
		/// <returns>true if the item is found in iterator</returns>
		bool Contains(ResItemIndex resid);
		/// <summary>
		/// Gets the next item following the current position and sets cursor position
		/// </summary>
		/// <param name="resid">Next item's index. The value is unreliable if function return false</param>
		/// <returns>true if item exists and assigned to resid parameter</returns>
		bool NextItem(out ResItemIndex resid);
		/// <summary>
		/// Gets the previous item before current cursor position and sets cursor position
		/// </summary>
		/// <param name="resid">Previous item index. Value is unreliable if function return false</param>
		/// <returns>true if item exists and assigned to resid parameter</returns>
		bool PrevItem(out ResItemIndex resid);
		/// <summary>
		/// Counts total items in the iterator
		/// </summary>
		long Count();
		/// <summary>
		/// Combines another iterator using a specified iteration set operator. This results in
		/// a more complex iterator, in which cross store iterating methods need to be handled.
		/// </summary>
		/// <param name="next">The next iterator to join with the current iterator</param>
		IResEnum Join(IResEnum next, ResSetJoinType JoinType);
		/// <summary>
		/// Gets the next iterator in join format
		/// </summary>
		/// <returns>null Iterator object</returns>
		IResEnum Next();
    }
}
