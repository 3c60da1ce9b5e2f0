using System;
using System.Text.RegularExpressions;
using System.Globalization;

namespace ZaldeNo.Skype
{
	/// <summary>
	/// This class represents a SkypeChatMessage
	/// </summary>
	public class SkypeChatMessage
	{

		/// <summary>
		/// Only the numeric id is kept, so every property below asks the client again on each read
		/// and can return a newer value than an earlier read.
		/// </summary>
		private int _messageId;
		private SkypeWindow _skypeWin;

		/// <summary>
		/// Status of the Message has been changed
		/// </summary>
		public event ChatMessageStatusChangedEventHandler ChatMessageStatusChanged;

		/// <summary>
		/// Created only inside the library, which supplies the window used to send commands and
		/// wait for replies.
		/// </summary>
		internal SkypeChatMessage(int messageId, SkypeWindow skypewin)
		{
			_messageId = messageId;
			_skypeWin = skypewin;
		}

		/// <summary>
		/// ID of the Message
		/// </summary>
		public int MessageId
		{
			get
			{
				return _messageId;
			}
		}

		/// <summary>
		/// The Name of the Chat this message was sent in
		/// </summary>
		public string ChatName
		{
			get
			{
				// The id is formatted with the invariant culture so the command text does not
				// depend on the machine's regional settings.
				string cmd = string.Format(CultureInfo.InvariantCulture, "GET CHATMESSAGE {0} CHATNAME", _messageId.ToString(CultureInfo.InvariantCulture));
				// The reply must begin with the same message id and property name, so replies
				// about other messages or properties are not taken for this one; case is ignored.
				Regex r = new Regex((string.Format(CultureInfo.InvariantCulture, "^CHATMESSAGE {0} CHATNAME", _messageId.ToString(CultureInfo.InvariantCulture))), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
				// The last argument is passed to the wait call on every property read alike.
				return _skypeWin.SendMessageToSkypeAndWait(cmd,r, 3);
			}
		}

		/// <summary>
		/// The time this message was sent at
		/// </summary>
		public System.ValueType Timestamp
		{
			get
			{
				string cmd = string.Format(CultureInfo.InvariantCulture, "GET CHATMESSAGE {0} TIMESTAMP", _messageId.ToString(CultureInfo.InvariantCulture));
				Regex r = new Regex((string.Format(CultureInfo.InvariantCulture, "^CHATMESSAGE {0} TIMESTAMP", _messageId.ToString(CultureInfo.InvariantCulture))), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
				// The reply gives seconds since 1970-01-01 UTC; the UTC DateTime is returned boxed
				// as a ValueType, so callers must cast it back to DateTime.
				return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(Convert.ToInt64(_skypeWin.SendMessageToSkypeAndWait(cmd,r, 3), CultureInfo.InvariantCulture));
			}
		}
		/// <summary>
		/// Received Message's Sender Skypename
		/// </summary>
		public string FromHandle
		{
			get
			{
				string cmd = string.Format(CultureInfo.InvariantCulture, "GET CHATMESSAGE {0} FROM_HANDLE", _messageId.ToString(CultureInfo.InvariantCulture));
				Regex r = new Regex((string.Format(CultureInfo.InvariantCulture, "^CHATMESSAGE {0} FROM_HANDLE" , _messageId.ToString(CultureInfo.InvariantCulture))), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
				return _skypeWin.SendMessageToSkypeAndWait(cmd,r, 3);
			}
		}
		/// <summary>
		/// Received Message's Sender Display Name
		/// </summary>
		public string FromDisplayName
		{
			get
			{

				string cmd = string.Format(CultureInfo.InvariantCulture, "GET CHATMESSAGE {0} FROM_DISPLAYNAME", _messageId.ToString(CultureInfo.InvariantCulture));
				// The reply names the property asked, so the pattern names FROM_DISPLAYNAME too.
				Regex r = new Regex((string.Format(CultureInfo.InvariantCulture, "^CHATMESSAGE {0} FROM_DISPLAYNAME" , _messageId.ToString(CultureInfo.InvariantCulture))), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
				return _skypeWin.SendMessageToSkypeAndWait(cmd,r, 3);
			}
		}
		/// <summary>
		/// The type of the message we received
		/// </summary>
		public SkypeChatMessageType Type
		{
			get
			{
				string cmd = string.Format(CultureInfo.InvariantCulture, "GET CHATMESSAGE {0} TYPE",_messageId.ToString(CultureInfo.InvariantCulture));
				Regex r = new Regex((string.Format(CultureInfo.InvariantCulture, "^CHATMESSAGE {0} TYPE" , _messageId.ToString(CultureInfo.InvariantCulture))), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
				// Reply text that is not a known type comes back as Said, so Said alone does not
				// prove the client reported SAID.
				return StringToSkypeChatMessageType(_skypeWin.SendMessageToSkypeAndWait(cmd,r, 3));
			}
		}
		/// <summary>
		/// The new user list (Chat.Members) of the Chat, after the message was added
		/// </summary>
		public string Users
		{
			get
			{
				string cmd = string.Format(CultureInfo.InvariantCulture, "GET CHATMESSAGE {0} USERS", _messageId.ToString(CultureInfo.InvariantCulture));
				Regex r = new Regex((string.Format(CultureInfo.InvariantCulture, "^CHATMESSAGE {0} USERS" , _messageId.ToString(CultureInfo.InvariantCulture))), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
				// Returned as the raw reply text; no splitting into separate names is done here.
				return _skypeWin.SendMessageToSkypeAndWait(cmd,r, 3);
			}
		}
		/// <summary>
		/// If LeaveReason is DECLINE_ADD when a SkypeUser declines on being added to the chat
		/// </summary>
		public SkypeChatMessageLeaveReason LeaveReason
		{
			get
			{
				string cmd = string.Format(CultureInfo.InvariantCulture, "GET CHATMESSAGE {0} LEAVEREASON", _messageId.ToString(CultureInfo.InvariantCulture));
				Regex r = new Regex((string.Format(CultureInfo.InvariantCulture, "^CHATMESSAGE {0} LEAVEREASON" , _messageId.ToString(CultureInfo.InvariantCulture))), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
				// Any reason outside the six known names, including an empty reply, maps to
				// Unknown.
				return StringToSkypeChatMessageLeaveReason(_skypeWin.SendMessageToSkypeAndWait(cmd,r, 3));
			}
		}
		/// <summary>
		/// The message body
		/// </summary>
		public string Body
		{
			get
			{
				string cmd = string.Format(CultureInfo.InvariantCulture, "GET CHATMESSAGE {0} BODY", _messageId.ToString(CultureInfo.InvariantCulture));
				Regex r = new Regex((string.Format(CultureInfo.InvariantCulture, "^CHATMESSAGE {0} BODY" , _messageId.ToString(CultureInfo.InvariantCulture))), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
				return _skypeWin.SendMessageToSkypeAndWait(cmd,r, 3);
			}
		}
		/// <summary>
		/// Gets the Status of the Message, must Register this event by executing "SET CHATMESSAGE {0} NOTIFY" using the .SkypeWindows instance .SendMessageToSkype()
		/// </summary>
		public SkypeChatMessageStatus Status
		{
			get
			{
				string cmd = string.Format(CultureInfo.InvariantCulture, "GET CHATMESSAGE {0} STATUS", _messageId.ToString(CultureInfo.InvariantCulture));
				Regex r = new Regex((string.Format(CultureInfo.InvariantCulture, "^CHATMESSAGE {0} STATUS" , _messageId.ToString(CultureInfo.InvariantCulture))), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
				// Any status outside the four known names maps to Unknown.
				return StringToSkypeChatMessageStatus(_skypeWin.SendMessageToSkypeAndWait(cmd,r, 3));
			}
		}
		/// <summary>
		/// Internal function to raise the <c>ChatMessageStatusChanged</c> event.
		/// </summary>
		internal void OnChatMessageStatusChanged()
		{
			// Copying the delegate first means a handler removed on another thread between the
			// null check and the call cannot cause a null reference.
			ChatMessageStatusChangedEventHandler handler = ChatMessageStatusChanged;
			EventArgs e = new EventArgs();
			if (handler != null) 
				handler(this, e);
		}


		/// <summary>
		/// Converts a String to a SkypeChatMessageType enum.
		/// </summary>
		/// <param name="s">A string representation of a SkypeChatMessageType enum.</param>
		public static SkypeChatMessageType StringToSkypeChatMessageType(string s)
		{
			// Comparisons ignore case, so "said" and "SAID" give the same result; the order of
			// checks does not matter because the names are all distinct.
			if (string.Compare(s, "SAID", true) == 0)
			{
				return SkypeChatMessageType.Said;
			}
			else if (string.Compare(s, "SAWMEMBERS", true) == 0)
			{
				return SkypeChatMessageType.SawMembers;
			}
			else if (string.Compare(s, "CREATEDCHATWITH", true) == 0)
			{
				return SkypeChatMessageType.CreatedChatWith;
			}
			else
			{
				// Unrecognised, empty or null input falls back to Said rather than failing.
				return SkypeChatMessageType.Said;
			}
		}
		/// <summary>
		/// Converts a String to a SkypeChatMessageLeaveReason enum.
		/// </summary>
		/// <param name="s">A string representation of a SkypeChatMessageLeaveReason enum.</param>
		public static SkypeChatMessageLeaveReason StringToSkypeChatMessageLeaveReason(string s)
		{
			// Each known reason name is matched ignoring case.
			if (string.Compare(s, "USER_NOT_FOUND", true) == 0)
			{
				return SkypeChatMessageLeaveReason.UserNotFound;
			}
			else if (string.Compare(s, "USER_INCAPABLE", true) == 0)
			{
				return SkypeChatMessageLeaveReason.UserIncapable;
			}
			else if (string.Compare(s, "ADDER_MUST_BE_FRIEND", true) == 0)
			{
				return SkypeChatMessageLeaveReason.AdderMustBeFriend;
			}
			else if (string.Compare(s, "ADDED_MUST_BE_AUTHORIZED", true) == 0)
			{
				return SkypeChatMessageLeaveReason.AddedMustBeAuthorized;
			}
			else if (string.Compare(s, "DECLINE_ADD", true) == 0)
			{
				return SkypeChatMessageLeaveReason.DeclineAdd;
			}
			else if (string.Compare(s, "UNSUBSCRIBE", true) == 0)
			{
				return SkypeChatMessageLeaveReason.Unsubscribe;
			}
			else
			{
				return SkypeChatMessageLeaveReason.Unknown;
			}
		}

		/// <summary>
		/// Converts a String to a SkypeChatMessageStatus enum.
		/// </summary>
		/// <param name="s">A string representation of a SkypeChatMessageStatus enum.</param>
		public static SkypeChatMessageStatus StringToSkypeChatMessageStatus(string s)
		{
			// Each known status name is matched ignoring case.
			if (string.Compare(s, "SENDING", true) == 0)
			{
				return SkypeChatMessageStatus.Sending;
			}
			else if (string.Compare(s, "SENT", true) == 0)
			{
				return SkypeChatMessageStatus.Sent;
			}
			else if (string.Compare(s, "RECEIVED", true) == 0)
			{
				return SkypeChatMessageStatus.Received;
			}
			else if (string.Compare(s, "READ", true) == 0)
			{
				return SkypeChatMessageStatus.Read;
			}
			else
			{
				return SkypeChatMessageStatus.Unknown;
			}
		}	}
}
