using System;
namespace GarreLix.Resources.Shared
{
	/// <summary>
	/// Defines the directional flag of site messages
	/// </summary>
	public enum MessageDirection{
		/// <summary>
		/// The current site is receiving messages from other sites, that is, the From member is OFF
		/// </summary>
		InComing,
		/// <summary>
		/// The current site is sending messages, that is, the From memeber is ON
		/// </summary>
		OutGoing,
		/// <summary>
		/// Another site is sending message, but still communicating with remote user that originally present on current site
		/// </summary>
		Both
	}
	/// <summary>
	/// A message exchanged between sites; MsgID is the key used when replying to, tracing or
	/// deleting a message.
	/// </summary>
	public interface ISiteMessage
	{
		long MsgID
		{get;set;}
		/// <summary>
		/// Identifies the site user who sent the message, whichever way it travels.
		/// </summary>
		SiteUser Sender
		{get;set;}
		/// <summary>
		/// Gets or sets the date of message
		/// </summary>
		DateTime Date
		{get;set;}
		/// <summary>
		/// Gets or sets the subject of this message
		/// </summary>
		string Subject
		{get;set;}
		/// <summary>
		/// Gets or sets the message content
		/// </summary>
		string Message
		{get;set;}
	}
}
