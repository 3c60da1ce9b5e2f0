using System;

namespace ZaldeNo.Skype {
	#region event delegates
	/// <summary>
	/// The event handler for the SkypeManager ConnectionStatus event.
	/// </summary>
	public delegate void ConnectionStatusChangedEventHandler(object sender, ConnectionStatusChangedEventArgs e);

	/// <summary>
	/// The event handler for the SkypeManager CurrentUserStatus event.
	/// </summary>
	public delegate void CurrentUserStatusChangedEventHandler(object sender, CurrentUserStatusChangedEventArgs e);

	/// <summary>
	/// The event handler for the SkypeManager ChatMessageStatus event.
	/// </summary>
	public delegate void ChatMessageStatusChangedEventHandler(object sender, EventArgs e);		
		
	/// <summary>
	/// The event handler for the SkypeManager IncomingCall event.
	/// </summary>
	public delegate void IncomingCallEventHandler(object sender, IncomingCallEventArgs e);

	/// <summary>
	/// The event handler for the SkypeManager CallStatus event.
	/// </summary>
	public delegate void CallStatusChangedEventHandler(object sender, EventArgs e);		
		
	/// <summary>
	/// The event handler for the SkypeManager ContactStatus event.
	/// </summary>
	public delegate void ContactStatusChangedEventHandler(object sender, EventArgs e);
	
	/// <summary>
	/// The event handler for the SkypeManager ContactAdded event.
	/// </summary>
	public delegate void ContactAddedEventHandler(object sender, ContactAddedEventArgs e);

	/// <summary>
	/// The event handler for the SkypeManager ContactRemoved event.
	/// </summary>
	public delegate void ContactRemovedEventHandler(object sender, ContactRemovedEventArgs e);

	/// <summary>
	/// The event handler for the SkypeManager IncomingChatMessage event.
	/// </summary>
	public delegate void IncomingChatMessageEventHandler(object sender, IncomingChatMessageEventArgs e);		
		
	/// <summary>
	/// The event handler for the SkypeManager ErrorMessage event.
	/// </summary>
	public delegate void ErrorMessageEventHandler(object sender, SkypeErrorMessageEventArgs e);

	/// <summary>
	/// The event handler for the SkypeManager SearchResults event.
	/// </summary>
	public delegate void SearchResultsEventHandler(object sender, SearchResultsEventArgs e);       
	
	/// <summary>
	/// The event handler for the SkypeManager SkypeConnectionChanged event.
	/// </summary>
	public delegate void SkypeApiConnectionChangedEventHandler(object sender, SkypeApiConnectionChangedEventArgs e);
	
	/// <summary>
	/// The event handler to Skype API connection events.
	/// </summary>
	/// <param name="sender">The message sender.</param>
	/// <param name="e">The event arguments.</param>
	internal delegate void SkypeApiConnectionEventHandler(object sender, SkypeApiConnectionEventArgs e);
	
	/// <summary>
	/// The event handler to Skype and SkypeAPI OutOfBand message events.
	/// </summary>
	/// <param name="sender">The message sender.</param>
	/// <param name="e">The event arguments.</param>
	internal delegate void SkypeApiOutOfBandMessageEventHandler(object sender, SkypeApiOutOfBandMessageEventArgs e);

    #endregion
}
