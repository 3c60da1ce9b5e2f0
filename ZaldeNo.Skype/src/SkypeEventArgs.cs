using System;

namespace ZaldeNo.Skype
{
	/// <summary>
	/// Provides data for the connection events of a SkypeApi.
	/// </summary>
	public class SkypeApiConnectionEventArgs : EventArgs
	{
		/// <summary>
		/// The status text is stored exactly as given and never checked or parsed here.
		/// </summary>
		private string status;
		internal SkypeApiConnectionEventArgs(string status)
		{
			this.status = status;
		}
		/// <summary>
		/// Gets the status of the SkypeApi connection.
		/// </summary>
		public string Status
		{
			get
			{
				return status;
			}
		}
	}

	/// <summary>
	/// Provides data for the SkypeApiOutOfBandMessage event of a SkypeApi.
	/// </summary>
	public class SkypeApiOutOfBandMessageEventArgs : EventArgs
	{
		/// <summary>
		/// The message object is held by reference; changes made to it elsewhere show through this
		/// property.
		/// </summary>
		private SkypeApiMessage message;
		internal SkypeApiOutOfBandMessageEventArgs(SkypeApiMessage message)
		{
			this.message = message;
		}
		/// <summary>
		/// Gets the message form Skype.
		/// </summary>
		public SkypeApiMessage Message
		{
			get
			{
				return message;
			}
		}
	}

	/// <summary>
	/// Provides data for the SearchResults event of a SkypeService
	/// </summary>
	public class SearchResultsEventArgs : System.EventArgs
	{
		/// <summary>
		/// The array itself is handed out, so a handler that changes its items changes what every
		/// later handler sees.
		/// </summary>
		private SkypeUser[] list;
		internal SearchResultsEventArgs(SkypeUser[] list)
		{
			this.list = list;
		}
		/// <summary>
		/// Gets Search Results
		/// </summary>
		public SkypeUser[] SearchResults
		{
			get
			{
				return list;
			}
		}
	}

	/// <summary>
	/// Carries the new connection state of the service when it changes.
	/// </summary>
	public class ConnectionStatusChangedEventArgs : System.EventArgs
	{
		private SkypeServiceConnectionState state;
		internal ConnectionStatusChangedEventArgs(SkypeServiceConnectionState state)
		{
			this.state = state;
		}
		public SkypeServiceConnectionState State
		{
			get
			{
				return state;
			}
		}
	}


	/// <summary>
	/// Carries the current user's new online status.
	/// </summary>
	public class CurrentUserStatusChangedEventArgs : System.EventArgs
	{
		private SkypeOnlineStatus state;
		internal CurrentUserStatusChangedEventArgs(SkypeOnlineStatus state)
		{
			this.state = state;
		}
		public SkypeOnlineStatus State
		{
			get
			{
				return state;
			}
		}
	}

	/// <summary>
	/// Carries the contact that was added.
	/// </summary>
	public class ContactAddedEventArgs : System.EventArgs
	{
		private SkypeUser user;
		internal ContactAddedEventArgs(SkypeUser user)
		{
			this.user = user;
		}
		public SkypeUser User
		{
			get
			{
				return user;
			}
		}
	}

	/// <summary>
	/// Carries the contact that was removed.
	/// </summary>
	public class ContactRemovedEventArgs : System.EventArgs
	{
		private SkypeUser user;
		internal ContactRemovedEventArgs(SkypeUser user)
		{
			this.user = user;
		}
		public SkypeUser User
		{
			get
			{
				return user;
			}
		}
	}
	
	/// <summary>
	/// Pairs the calling user with the call so a handler needs no second lookup to answer or
	/// reject.
	/// </summary>
	public class IncomingCallEventArgs : System.EventArgs
	{
		private SkypeUser user;
		private SkypeCall call;

		internal IncomingCallEventArgs(SkypeUser user, SkypeCall call)
		{
			this.user = user;
			this.call = call;
		}

		/// <summary>
		/// Gets the user who is calling.
		/// </summary>
		public SkypeUser User 
		{
			get 
			{
				return user;
			}
		}
		/// <summary>
		/// Gets the call.
		/// </summary>
		public SkypeCall Call 
		{
			get 
			{
				return call;
			}
		}
	}

	/// <summary>
	/// Provides data for the MessageStatus event of a SkypeService
	/// </summary>
	public class IncomingChatMessageEventArgs : System.EventArgs
	{
		/// <summary>
		/// The message object only holds an id, so reading its properties in a handler sends
		/// further requests to the client.
		/// </summary>
		private SkypeChatMessage message;
		internal IncomingChatMessageEventArgs(SkypeChatMessage message)
		{
			this.message = message;
		}
		public SkypeChatMessage Message
		{
			get
			{
				return message;
			}
		}
	}



	/// <summary>
	/// Provides for a copy of the Error Message
	/// </summary>
	public class SkypeErrorMessageEventArgs : System.EventArgs
	{
		/// <summary>
		/// The error object is held by reference, not copied.
		/// </summary>
		private SkypeError message;
		internal SkypeErrorMessageEventArgs(SkypeError message)
		{
			this.message = message;
		}
		/// <summary>
		/// Gets the recived Error Message
		/// </summary>
		public SkypeError Message
		{
			get
			{
				return message;
			}
		}
	}



	/// <summary>
	/// <c>SkypeApiConnectionChangedArgs</c> provides data for the <c>SkypeApiConnectionState</c> event of a SkypeApi.
	/// </summary>
	public class SkypeApiConnectionChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Carries the new connection state of the underlying API link.
		/// </summary>
		private SkypeApiConnectionState state;
		internal SkypeApiConnectionChangedEventArgs(SkypeApiConnectionState state)
		{
			this.state = state;
		}

		/// <summary>
		/// Gets the state of the SkypeApi connection.
		/// </summary>
		public SkypeApiConnectionState State
		{
			get
			{
				return state;
			}
		}
	}


}
