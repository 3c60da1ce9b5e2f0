namespace ZaldeNo.Skype {
	/// <summary>
	/// Defines the Skype API message types.
	/// </summary>
	public enum SkypeApiMessageType {
		/// <summary>
		/// Invalid Skype API message.
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// Chat message status changed API message type.
		/// </summary>
		ChatMessageStatusChanged = SkypeApiMessageType.Unknown + 1,
		/// <summary>
		/// Current user status changed API message type.
		/// </summary>
		CurrentUserStatusChanged = SkypeApiMessageType.ChatMessageStatusChanged + 1,
		/// <summary>
		/// Contact status changed API message type.
		/// </summary>
		ContactStatusChanged = SkypeApiMessageType.CurrentUserStatusChanged + 1,
		/// <summary>
		/// Contact added API message type.
		/// </summary>
		ContactAdded = SkypeApiMessageType.ContactStatusChanged + 1,
		/// <summary>
		/// Contact removed API message type.
		/// </summary>
		ContactRemoved = SkypeApiMessageType.ContactAdded + 1,
		/// <summary>
		/// Current user connection changed API message type.
		/// </summary>
		CurrentUserConnectionStatusChanged = SkypeApiMessageType.ContactRemoved + 1,
		/// <summary>
		/// Call status changed API message type.
		/// </summary>
		CallStatusChanged = SkypeApiMessageType.CurrentUserConnectionStatusChanged + 1,
		/// <summary>
		/// Search results message type.
		/// </summary>
		SearchResults = SkypeApiMessageType.CallStatusChanged + 1,
		/// <summary>
		/// Error message type.
		/// </summary>
		ErrorMessage = SkypeApiMessageType.SearchResults + 1,
	}

	/// <summary>
	/// Defines Skype's various chat message status states.
	/// </summary>
	public enum SkypeChatMessageStatus {
		/// <summary>
		/// The chat message status is unknown.
		/// </summary>
		Unknown = 0,
		/// <summary> 
		/// The chat message is being sent. 
		/// </summary>
		Sending = SkypeChatMessageStatus.Unknown + 1,
		/// <summary>
		/// The chat message has been sent.
		/// </summary>
		Sent = SkypeChatMessageStatus.Sending + 1,
		/// <summary>
		/// The chat message has been received.
		/// </summary>
		Received = SkypeChatMessageStatus.Sent + 1,
		/// <summary>
		/// The chat message has been read.
		/// </summary>
		Read = SkypeChatMessageStatus.Received + 1		
	}

	/// <summary>
	/// Defines Skype's various online status states.
	/// </summary>
	public enum SkypeOnlineStatus {
		/// <summary>
		/// Skype's online status is undefined.
		/// </summary>
		Undefined = 0,
		/// <summary> 
		/// The Skype online status is unknown. 
		/// </summary>
		Unknown = SkypeOnlineStatus.Undefined + 1,
		/// <summary> 
		/// The Skype online status is offline 
		/// </summary>
		Offline = SkypeOnlineStatus.Unknown + 1,
		/// <summary> 
		/// The Skype online status is online. 
		/// </summary>
		Online = SkypeOnlineStatus.Offline + 1,
		/// <summary> 
		/// The Skype online status is away. 
		/// </summary>
		Away = SkypeOnlineStatus.Online + 1,
		/// <summary> 
		/// The Skype online status is N/A. 
		/// </summary>
		NotAvailable = SkypeOnlineStatus.Away + 1,
		/// <summary> 
		/// The Skype online status is do not disturb. 
		/// </summary>
		DoNotDisturb = SkypeOnlineStatus.NotAvailable + 1,
		/// <summary> 
		/// The Skype online status is invisible. 
		/// </summary>
		Invisible = SkypeOnlineStatus.DoNotDisturb + 1,
		/// <summary> 
		/// The Skype online status is N/A, in the client's word. 
		/// </summary>
		NA = SkypeOnlineStatus.Invisible + 1,
		/// <summary> 
		/// The Skype online status is do not disturb, in the client's word. 
		/// </summary>
		DND = SkypeOnlineStatus.NA + 1,
		/// <summary> 
		/// The Skype online status is Skype Me. 
		/// </summary>
		SkypeMe = SkypeOnlineStatus.DND + 1,
		/// <summary> 
		/// The Skype online status is SkypeOut. 
		/// </summary>
		SkypeOut = SkypeOnlineStatus.SkypeMe + 1,
	}

	/// <summary>
	/// Defines the various service states that Skype may be in for connecting to Skype or
	/// other users on Skype.
	/// </summary>
	public enum SkypeServiceConnectionState {
		/// <summary>
		/// The Skype service connection state is undefined.
		/// </summary>
		Undefined = 0,
		/// <summary> 
		/// The Skype service connection state is unknown. 
		/// </summary>
		Unknown = SkypeServiceConnectionState.Undefined + 1,
		/// <summary> 
		/// The Skype service connection state is connecting. 
		/// </summary>
		Connecting = SkypeServiceConnectionState.Unknown + 1,
		/// <summary>
		/// The Skype service connection state is logging in.
		/// </summary>
		LoggingIn = SkypeServiceConnectionState.Connecting + 1,
		/// <summary> 
		/// The Skype service connection state is logged out. 
		/// </summary>
		LoggedOut = SkypeServiceConnectionState.LoggingIn + 1,
		/// <summary> 
		/// The Skype service connection state is connected. 
		/// </summary>
		Connected = SkypeServiceConnectionState.LoggedOut + 1,
		/// <summary> 
		/// The Skype service connection state is offline. 
		/// </summary>
		Offline = SkypeServiceConnectionState.Connected + 1,
		/// <summary> 
		/// The Skype service connection state is pausing. 
		/// </summary>
		Pausing = SkypeServiceConnectionState.Offline + 1,
		/// <summary> 
		/// The Skype service connection state is online. 
		/// </summary>
		Online = SkypeServiceConnectionState.Pausing + 1,
	}

	/// <summary>
	/// Defines the various connection states that the SkypeManager may be in.  These
	/// states reflect the communication channel between the library and Skype.
	/// </summary>
	public enum SkypeApiConnectionState {
		/// <summary>
		/// The Skype API connection state is disconnected.
		/// </summary>
		Disconnected = 0,
		/// <summary>
		/// The Skype API connection state is pending authorization.
		/// </summary>
		PendingAuthorization = SkypeApiConnectionState.Disconnected + 1,
		/// <summary>
		/// The Skype API connection state is connected.
		/// </summary>
		Connected = SkypeApiConnectionState.PendingAuthorization + 1,
		/// <summary>
		/// The Skype API connection state is refused.
		/// </summary>
		Refused = SkypeApiConnectionState.Connected + 1,
		/// <summary>
		/// The Skype API connection state is available.
		/// </summary>
		Available = SkypeApiConnectionState.Refused + 1,
		/// <summary>
		/// The Skype API connection state is not available.
		/// </summary>
		NotAvailable = SkypeApiConnectionState.Available + 1,
		/// <summary>
		/// The Skype API connection state is undefined.
		/// </summary>
		Undefined = SkypeApiConnectionState.NotAvailable + 1,
	}

	/// <summary>
	/// Defines the various Skype authorization status reasons.
	/// </summary>
	public enum SkypeAuthorizedStatus {
		/// <summary> 
		/// The Skype authorized status is authorized. 
		/// </summary>
		Authorized = 0,
		/// <summary>
		/// The Skype authorized status is not authorized.
		/// </summary>
		NotAuthorized = SkypeAuthorizedStatus.Authorized + 1,
		/// <summary>
		/// The Skype authorized status is undefined.
		/// </summary>
		Undefined = SkypeAuthorizedStatus.NotAuthorized + 1,
	}
	
	/// <summary>
	/// Defines the status for a Skype user blocking status.  This can be blocked 
	/// or not blocked.
	/// </summary>
	public enum SkypeBlockedStatus {
		/// <summary> 
		/// The Skype blocked status is blocked. 
		/// </summary>
		Blocked = 0,
		/// <summary>
		/// The Skype blocked status is not blocked.
		/// </summary>
		NotBlocked = SkypeBlockedStatus.Blocked + 1,
		/// <summary>
		/// The Skype blocked status is undefined.
		/// </summary>
		Undefined = SkypeBlockedStatus.NotBlocked + 1,
	}

	/// <summary>
	/// Defines the various reasons a Skype user may have left a chat group.
	/// </summary>
	public enum SkypeChatMessageLeaveReason {
		/// <summary>
		/// The Skype chat message leave reason is unknown.
		/// </summary>
		Unknown = 0,
		/// <summary> 
		/// The Skype chat message leave reason is user not found. 
		/// </summary>
		UserNotFound = SkypeChatMessageLeaveReason.Unknown + 1,		
		/// <summary>
		/// The Skype chat message leave reason is user incapable.
		/// </summary>
		UserIncapable = SkypeChatMessageLeaveReason.UserNotFound + 1,		
		/// <summary>
		/// The Skype chat message leave reason is adder must be a friend.
		/// </summary>
		AdderMustBeFriend = SkypeChatMessageLeaveReason.UserIncapable + 1,		
		/// <summary>
		/// The Skype chat message leave reason is added must be authorized.
		/// </summary>
		AddedMustBeAuthorized = SkypeChatMessageLeaveReason.AdderMustBeFriend + 1,		
		/// <summary>
		/// The Skype chat message leave reason is decline add.
		/// </summary>
		DeclineAdd = SkypeChatMessageLeaveReason.AddedMustBeAuthorized + 1,		
		/// <summary>
		/// The Skype chat message leave reason is unsubscribe.
		/// </summary>
		Unsubscribe = SkypeChatMessageLeaveReason.DeclineAdd + 1,		
	}

	/// <summary>
	/// Defines the various buddy list states of a Skype user.
	/// </summary>	
	public enum SkypeBuddyStatus {
		/// <summary> 
		/// The Skype buddy status is never been on buddy list. 
		/// </summary>
		NeverBeenOnBuddyList = 0,
		/// <summary>
		/// The Skype buddy status is deleted from buddy list.
		/// </summary>
		DeletedFromBuddyList = SkypeBuddyStatus.NeverBeenOnBuddyList + 1,
		/// <summary>
		/// The Skype buddy status is pending authorization.
		/// </summary>
		PendingAuthorization = SkypeBuddyStatus.DeletedFromBuddyList + 1,
		/// <summary>
		/// The Skype buddy status is on buddy list.
		/// </summary>
		OnBuddyList = SkypeBuddyStatus.PendingAuthorization + 1,
		/// <summary>
		/// The Skype buddy status is undefined.
		/// </summary>
		Undefined = SkypeBuddyStatus.OnBuddyList + 1,
	}

	/// <summary>
	/// Defines the various reasons why a Skype user wouldn't accept a call.
	/// </summary>	
	public enum SkypeCallEquipmentStatus {
		/// <summary> 
		/// The Skype call equipment status has call equipment. 
		/// </summary>
		HasCallEquipment = 0,
		/// <summary>
		/// The Skype call equipment status does not have call equipment.
		/// </summary>
		DoesNotHaveCallEquipment = SkypeCallEquipmentStatus.HasCallEquipment + 1,
		/// <summary>
		/// The Skype call equipment status is undefined.
		/// </summary>
		Undefined = SkypeCallEquipmentStatus.DoesNotHaveCallEquipment + 1,
	}

	/// <summary>
	/// Defines the various call status types used by Skype.
	/// </summary>	
	public enum SkypeCallStatus {
		/// <summary> 
		/// The Skype call status is unplaced. 
		/// </summary>
		Unplaced = 0,
		/// <summary>
		/// The Skype call statis is routing.
		/// </summary>
		Routing = SkypeCallStatus.Unplaced + 1,
		/// <summary>
		/// The Skype call status is early media.
		/// </summary>
		EarlyMedia = SkypeCallStatus.Routing + 1,
		/// <summary>
		/// The Skype call status is failed.
		/// </summary>
		Failed = SkypeCallStatus.EarlyMedia + 1,
		/// <summary>
		/// The Skype call status is ringing.
		/// </summary>
		Ringing = SkypeCallStatus.Failed + 1,
		/// <summary>
		/// The Skype call status is in progress.
		/// </summary>
		InProgress = SkypeCallStatus.Ringing + 1,
		/// <summary>
		/// The Skype call status is on hold.
		/// </summary>
		OnHold = SkypeCallStatus.InProgress + 1,
		/// <summary>
		/// The Skype call status is finished.
		/// </summary>
		Finished = SkypeCallStatus.OnHold + 1,
		/// <summary>
		/// The Skype call status is missed.
		/// </summary>
		Missed = SkypeCallStatus.Finished + 1,
		/// <summary>
		/// The Skype call status is refused.
		/// </summary>
		Refused = SkypeCallStatus.Missed + 1,
		/// <summary>
		/// The Skype call status is busy.
		/// </summary>
		Busy = SkypeCallStatus.Refused + 1,
		/// <summary>
		/// The Skype call status is cancelled.
		/// </summary>
		Cancelled = SkypeCallStatus.Busy + 1,
		/// <summary>
		/// The Skype call status is undefined.
		/// </summary>
		Undefined = SkypeCallStatus.Cancelled + 1,
	}
	
	/// <summary>
	/// Defines the various call types used by Skype.
	/// </summary>
	public enum SkypeCallType {
		/// <summary>
		/// The Skype call type is incoming PSTN.
		/// </summary>
		IncomingPstn = 0,
		/// <summary> 
		/// The Skype call type is outgoing PSTN.
		/// </summary>
		OutgoingPstn = SkypeCallType.IncomingPstn + 1,
		/// <summary>
		/// The Skype call type is incoming P2P.
		/// </summary>
		IncomingP2P = SkypeCallType.OutgoingPstn + 1,
		/// <summary>
		/// The Skype call type is outgoing P2P.
		/// </summary>
		OutgoingP2P = SkypeCallType.IncomingP2P + 1,
		/// <summary>
		/// The Skype call type is undefined.
		/// </summary>
		Undefined = SkypeCallType.OutgoingP2P + 1,
	}
}
