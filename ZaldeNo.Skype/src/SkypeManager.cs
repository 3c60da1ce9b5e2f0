using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;


namespace ZaldeNo.Skype {
    /// <summary>
    /// The main class for the ZaldeNo.Skype Library. All interactions with the Skype client should
    /// be conducted through this class.
    /// </summary>
    /// <example> This sample examines the ZaldeNo.Skype.SkypeManager in
    /// order to output the handle of the contact whose full screen name is 'Somebody'.
    /// <code>
    /// using System; 
    /// using ZaldeNo.Skype;</code> 
    /// 
    /// <code>
    /// namespace SkypeLibExamples {
    /// class SkypeManagerGetContactHandle {</code>
    ///
    /// <code>
    /// // The main entry point for the application.
    /// [STAThread] 
    /// static void Main(string[] args) 
    /// {
    ///     SkypeManager skypeManager = new SkypeManager();
    ///     Console.Write("Handle for Somebody is " + FindHandle(skypeManager, "Somebody") + ".");
    ///     System.Environment.Exit(0);
    /// }</code>
    /// 
    /// <code>
    /// /// <summary>
    /// /// Returns the Skype handle of the first contact that has the same full name as the one given.
    /// /// If no contacts are found, the empty string is returned.
    /// /// </summary>
    /// /// <param name="skypeManager"> The SkypeManager to use.</param> 
    /// /// <param name="contactName"> The full name of the person whose handle you want.</param> 
    /// /// <returns> The Handle (Skype Name) of the first contact that has
    /// /// a matching full name. If no contacts are found, the empty string is returned.</returns> 
    /// static string FindHandle(SkypeManager skypeManager, string contactName) 
    /// {
    ///     SkypeUser[] skypeUserArray = skypeManager.Contacts; 
    ///     try 
    ///     {
    ///         foreach(SkypeUser s in skypeUserArray) 
    ///         {
    ///             if(s.FullName == contactName) 
    ///             {
    ///                 return s.Handle;
    ///             }
    ///         }
    ///     } 
    ///     catch(Exception e) 
    ///     {
    ///         Console.Write(e);
    ///     }
    ///     return string.Empty; 
    /// } 
    /// } 
    /// } </code> 
    /// </example>
    public class SkypeManager : IDisposable {

        //Hash Tables for dynamic objects currently referenced to Skype.
        private Hashtable _callHashtable;
        /// <summary>
        /// The table is keyed by handle string, and one SkypeUser is kept per handle while it is
        /// tracked.
        /// </summary>
        private Hashtable _userHashtable;
        /// <summary>
        /// The table is keyed by message ID in invariant decimal form. Entries are added and never
        /// removed here.
        /// </summary>
        private Hashtable _chatMessageHashtable;

        /// <summary>
        /// Returns the SkypeManager's connection state with the Skype client.
        /// </summary>
        /// <example>
        /// [C#]
        /// <code>
        /// if (skypeManager.SkypeServiceState == SkypeServiceConnectionState.Connected) {
        ///     System.Console.WriteLine("Skype is connected.");
        /// }
        /// </code>
        /// </example>
        public SkypeServiceConnectionState SkypeServiceState { 
            get { 
                const string message = "GET CONNSTATUS"; 
                // The reply is matched case-insensitively by keyword, and the text after it is
                // parsed. A reply that does not parse gives Undefined.
                Regex pattern = new Regex("CONNSTATUS", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase); 
                return ConvertStringToSkypeServiceConnectionState(_skypeWin.SendMessageToSkypeAndWait(message, pattern, 1));
            } 
        } 
                
        /// <summary>
        /// Returns the SkypeManager's connections state with the Skype client API.
        /// </summary>
        /// <example>
        /// [C#]
        /// <code>
        /// if (skypeManager.SkypeApiState == SkypeApiConnectionState.Connected) {
        ///     System.Console.WriteLine("Skype API is connected.");
        /// }
        /// </code>
        /// </example>
        public SkypeApiConnectionState SkypeApiState {
            get { 
                // This state is kept by the window from connection events, so no request is sent
                // to the client here.
                return ConvertStringToSkypeApiConnectionState(_skypeWin.SkypeApiState);
            }
        }             

        /// <summary>
        /// Gets the SkypeManager's version number.
        /// </summary>
        /// <example>
        /// [C#]
        /// <code>
        /// System.Console.WriteLine("Skype is version"+skypeManager.SkypeVersion+".");
        /// </code>
        /// </example>
        public string SkypeVersion { 
            get { 
                const string message = "GET SKYPEVERSION";                 
                Regex pattern = new Regex("SKYPEVERSION", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase); 
                return _skypeWin.SendMessageToSkypeAndWait(message, pattern, 1);
            } 
        } 
        
        /// <summary>
        /// Gets/sets the online status offered by the current user
        /// to its contacts via the Skype client.
        /// </summary>
        /// <example>
        /// [C#]
        /// <code>
        /// skypeManager.UserStatus = SkypeOnlineStatus.DoNotDisturb;
        /// </code>
        /// </example>
        public SkypeOnlineStatus UserStatus { 
            set { 
                // The enum name is sent as it stands, so DoNotDisturb becomes "SET USERSTATUS
                // DoNotDisturb".
                string message = string.Format(CultureInfo.InvariantCulture, "SET USERSTATUS {0}", value.ToString());
                Regex pattern = new Regex("USERSTATUS", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                _skypeWin.SendMessageToSkypeAndWait(message, pattern, 1);
            } 
            get { 
                const string message = "GET USERSTATUS";                 
                Regex pattern = new Regex("USERSTATUS", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase); 
                return ConvertStringToSkypeOnlineStatus(_skypeWin.SendMessageToSkypeAndWait(message, pattern, 1));
            } 
        }
                
        /// <summary>
        /// Gets/sets the current user of the Skype client,
        /// via the current user's Handle. As a consequence
        /// of changing the current user,
        /// the status of the client becomes SkypeOnlineStatus.Offline and each of the
        /// properties that return properties of the object must be accessed before it gives
        /// valid values.
        /// </summary>
        /// <example>
        /// [C#]
        /// <code>
        /// skypeManager.CurrentUserHandle = "contact.handle"; 
        /// </code>
        /// </example>
        public string CurrentUserHandle { 
            set {                 
                // The handle is inserted unescaped, so any spaces in it become part of the command
                // text.
                string message = string.Format(CultureInfo.InvariantCulture, "SET CURRENTUSERHANDLE {0}", value);
                Regex pattern = new Regex("CURRENTUSERHANDLE", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                _skypeWin.SendMessageToSkypeAndWait(message, pattern, 1);
            } 
            get { 
                string message = "GET CURRENTUSERHANDLE";
                Regex pattern = new Regex("CURRENTUSERHANDLE", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                return _skypeWin.SendMessageToSkypeAndWait(message, pattern, 1);
            }
        }        

        /// <summary>
        /// Allows a search for all of the user contacts who are authenticated and added to the
        /// user's contact list.
        /// If the user has no contacts, an empty SkypeUser array results
        /// Use this method sparingly, as it will launch the skype client in non-minimized mode if it
        /// is not already active.
        /// </summary>
        /// <example>
        /// [C#]
        /// <code>
        /// SkypeUser[] contacts = skypeManager.Contacts;
        /// // display contact handles in console
        /// for (int i = 0; i < contacts.Length; i++) {
        ///     System.Console.WriteLine(contacts[i].Handle);
        /// }
        /// </code>
        /// </example>
        public SkypeUser[] Contacts { 
            get {                
                const string message = "SEARCH FRIENDS";                 
                // The trailing space makes the pattern match "USERS " as a word in the reply, not
                // any text that merely contains USERS.
                Regex pattern = new Regex("USERS ", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase); 
                
                // Make sure we wait until we get the contact list back
                string reply = _skypeWin.SendMessageToSkypeAndWait(message, pattern, 1, true); 
                                    
                string[] users = ParseUserList(reply);

                // An empty reply means no contacts, so an empty array is returned rather than
                // null; ParseUserList would give zero entries for it as well.
                if (0 == string.Compare(reply, string.Empty, true)) {
                    return new SkypeUser[0];
                }

                // Every non-empty handle fills one slot, so q moves in step with i and the array
                // has no gaps.
                SkypeUser[] contacts = new SkypeUser[users.Length];            
                int q = 0; 
                for (int i = 0; i < users.Length; i++) { 
                    string userhandle = users[i];                                        
                    // An already tracked SkypeUser is handed back, so ContactStatusChanged
                    // messages reach the same object the caller holds.
                    if (!_userHashtable.ContainsKey(userhandle)) { 
                        contacts[q] = new SkypeUser(userhandle ,_skypeWin);                        
                        // Hashtable.Add throws on a duplicate key, and the ContainsKey check above
                        // keeps a handle from being added twice.
                        _userHashtable.Add(userhandle, contacts[q]);                        
                        q++;
                    } else {                         
                        contacts[q] = (SkypeUser) _userHashtable[userhandle];                        
                        q++;
                    }                    
                } 

                return contacts; 
            } 
        }             

        /// <summary>
        /// Searches for the specified system user.  This method can be called
        /// from another message pump and does not begin properly until
        /// control is returned to the main Form message pump.
        /// </summary>
        /// <param name="target">Full Name of contact to create.</param>
        public void SearchUsers(string target) {            
            // This sends without waiting. Results come back later as a SearchResults message and
            // are raised through the SearchResults event.
            string message = string.Format(CultureInfo.InvariantCulture, "SEARCH USERS {0}", target);            
            _skypeWin.SendMessageToSkype(message);
        }
        
        /// <summary>
        /// Show the overlay box. Used to add a new contact.  
        /// </summary>
        /// <example>
        /// [C#]
        /// <code>
        /// skypeManager.AddContact();
        /// </code>
        /// </example>
        public void AddContact() { 
            // This also sends without waiting. Any contact the user adds arrives later as a
            // ContactAdded message.
            string message = "OPEN ADDAFRIEND";
            _skypeWin.SendMessageToSkype(message);        
        }      
         
        /// <summary>
        /// Begins a call to a specified contact, via the specified user.
        /// </summary>
        /// <param name="handle">Skype Name (Handle) of user to call.</param>
        /// <returns>Returns a SkypeCall associated with the call.</returns>
        /// <example><code>
        /// SkypeCall call = skypeManager.Call("contact.handle");</code></example>
        public SkypeCall Call(string handle) {
            const int CALL_TIMEOUT = 3000;
            SkypeCall call;        
            int callID;        
            string message = string.Format(CultureInfo.InvariantCulture, "CALL {0}", handle);
            Regex pattern = new Regex("CALL [0-9]+ STATUS ROUTING",RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            
            // These calls to skype tend to need a big longer since skype throws up
            // a window....
            //
            int oldTimeout = _skypeWin.Timeout;
            // The longer wait applies only to this one request and is put back straight after it,
            // so later requests keep the caller's timeout.
            _skypeWin.Timeout = CALL_TIMEOUT;

            string reply = _skypeWin.SendMessageToSkypeAndWait(message, pattern, 1);
            _skypeWin.Timeout = oldTimeout;

            string separators = " ,";            
            // The first word of the reply is read as the numeric call ID; for a reply of "42
            // STATUS ROUTING" the ID is 42. Convert.ToInt32 throws a FormatException if that word
            // is not a number.
            string[] words = reply.Split(separators.ToCharArray());
            if (words.Length > 0) {                
                callID = Convert.ToInt32(words[0], CultureInfo.InvariantCulture);
                call = new SkypeCall(callID ,_skypeWin);                
                // The call is registered under its invariant decimal ID before control returns.
                // Later CallStatusChanged messages for it are then routed to this object rather
                // than raised as an incoming call. Add throws if the ID is already present.
                _callHashtable.Add(callID.ToString(CultureInfo.InvariantCulture), call);
                return call;
            } else {                
                throw new SkypeErrorMessageException("Call: conversion to call ID failed.");
            }            
        }        
      
        /// <summary>
        /// Begins a call to a specified contact, via the specified user.
        /// </summary>
        /// <param name="user">User to connect to.</param>
        /// <returns> SkypeCall object associated with the call.</returns>
        public SkypeCall Call(SkypeUser user) {
            return Call(user.Handle);            
        }        
     
        /// <summary>
        /// Sends a chat message to the user specified. If
        /// the user isn't online, the message will be delivered
        /// once the user logs in.
        /// </summary>
        /// <param name="handle">Skype Name (Handle) to send message to.</param>
        /// <param name="message">Message to send.</param>
        /// <returns>Returns a SkypeChatMessage object associated with the message.</returns>
        public SkypeChatMessage SendChatMessage(string handle, string message) {                   
            SkypeChatMessage mesg;
            int chatMessageId;
            // The message text follows the handle after one space, and the whole line goes to the
            // client as one command.
            string apiMessage = string.Format(CultureInfo.InvariantCulture, "MESSAGE {0} {1}", handle, message);
            Regex pattern = new Regex("CHATMESSAGE [0-9]+ STATUS SENDING",RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            string reply = _skypeWin.SendMessageToSkypeAndWait(apiMessage, pattern, 1);

            string separators = " ,";            
            // As in Call, the first word must be the numeric message ID, for example 17 from "17
            // STATUS SENDING".
            string[] words = reply.Split(separators.ToCharArray());            
            if (words.Length > 0) {                
                chatMessageId = Convert.ToInt32(words[0], CultureInfo.InvariantCulture);
                mesg = new SkypeChatMessage(chatMessageId ,_skypeWin);                
                // This registration marks the message as ours, so its later status changes update
                // this object and are not raised as incoming.
                _chatMessageHashtable.Add(chatMessageId.ToString(CultureInfo.InvariantCulture), mesg);    
                return mesg;
            } else {                
                throw new SkypeErrorMessageException("SendChatMessage: conversion to message ID failed.");
            }
        }        

        /// <summary>
        /// Sends a chat message to the specified user. If
        /// the user isn't online, the message will be delivered
        /// once the user logs in.
        /// </summary>
        /// <param name="user">User to send chat message to.</param>
        /// <param name="message">Message to send.</param>
        /// <returns>Returns a SkypeChatMessage object associated with the message.</returns>
        public SkypeChatMessage SendChatMessage(SkypeUser user, string message) {
            return SendChatMessage(user.Handle, message);
        }        
        
        /// <summary>
        /// The window reports the state as text. Text that does not parse reaches listeners as
        /// Undefined.
        /// </summary>
        private void OnSkypeApiConnectionStatus(object sender, SkypeApiConnectionEventArgs e) {
            SkypeApiConnectionChangedEventArgs args = new SkypeApiConnectionChangedEventArgs(ConvertStringToSkypeApiConnectionState(e.Status));
            if(SkypeApiConnectionStatusChanged != null) {
                SkypeApiConnectionStatusChanged(this, args);
            }
        }

        private void OnSkypeApiMessage(object sender, SkypeApiOutOfBandMessageEventArgs e) {            
            SkypeApiMessage message = e.Message;            
            int argIndex;
            string[] args;
            SkypeCall skypeCall;
            int callID;
            string hashKey;
            SkypeChatMessage skypeMsg;
            switch (message.Type) {
                case SkypeApiMessageType.ChatMessageStatusChanged:
                    hashKey = message.ID.ToString(CultureInfo.InvariantCulture);
                    // Message IDs are stored as invariant decimal strings, the same form used by
                    // SendChatMessage, so the lookup finds messages this library sent.
                    if (_chatMessageHashtable.ContainsKey(hashKey)) {
                        //ChatMessage already exists in hashtable.
                        ((SkypeChatMessage) _chatMessageHashtable[hashKey]).OnChatMessageStatusChanged();
                    } else {                        
                        //ChatMessage does not exist, but we've already arrived and therefore were
                        //not the cause of the message.  This is an incoming message, so we must
                        //notify the client of the incomming message.
                        skypeMsg = new SkypeChatMessage(message.ID, _skypeWin);
                        // Only Said messages become incoming messages. Other types are neither
                        // tracked nor raised, so each new status change for them builds a fresh
                        // SkypeChatMessage and checks again.
                        if (skypeMsg.Type == SkypeChatMessageType.Said) {
                            //Inform Skype that the message has been read.
                            ChatMessageStatusRead(message.ID); 

                            // The message is marked seen first, then added before the event is
                            // raised, so any further status change for the same ID goes to
                            // OnChatMessageStatusChanged and does not raise the event again.
                            _chatMessageHashtable.Add(hashKey, skypeMsg);
                            OnIncomingChatMessage(skypeMsg);
                        } else {
                            //Do nothing, since this is a message that was sent by the
                            //SkypeLib.
                        }
                    }
                    break;
                case SkypeApiMessageType.CurrentUserStatusChanged:
                    SkypeOnlineStatus status;                    
                    // An unrecognised status value is raised as Undefined instead of being
                    // dropped.
                    status = ConvertStringToSkypeOnlineStatus(message.Value);
                    OnCurrentUserStatusChanged(status);
                    break;
                case SkypeApiMessageType.ContactStatusChanged:
                    string userHandle;                    
                    userHandle = message.UserHandle;
                    // Status changes for handles that were never listed or added are ignored.
                    if(_userHashtable.ContainsKey(userHandle)) {
                        ((SkypeUser)_userHashtable[userHandle]).OnContactStatusChanged();
                    } else {
                        //contact isn't tracked.                        
                    }                                                
                    break;
                case SkypeApiMessageType.ContactAdded:
                    SkypeUser newUser;                   
                    // A ContactAdded for a handle that is already tracked raises no event.
                    if (!_userHashtable.ContainsKey(message.UserHandle)) {                        
                        //add the contact to our tracking collection and raise an event 
                        newUser = new SkypeUser(message.UserHandle, _skypeWin);
                        _userHashtable.Add(message.UserHandle, newUser);
                        OnContactAdded(newUser);
                    } else {                        
                        //contact already exists in hashtable. 
                    }                            
                    break;
                case SkypeApiMessageType.ContactRemoved:
                    SkypeUser oldUser;                   
                    if (_userHashtable.ContainsKey(message.UserHandle)) {                        
                        //remove the contact to our tracking collection and raise an event 
                        oldUser = (SkypeUser) _userHashtable[message.UserHandle];
                        // The contact leaves the table before handlers run, so a handler that
                        // reads Contacts gets a fresh SkypeUser for that handle if the client
                        // still lists it.
                        _userHashtable.Remove(message.UserHandle);
                        //give Skype a moment to take a breath...
                        Thread.Sleep(50);
                        //now notify the app of the removal.
                        OnContactRemoved(oldUser);
                    } else {                        
                        //contact not handled. 
                    }                            
                    break;
                case SkypeApiMessageType.CurrentUserConnectionStatusChanged:
                    SkypeServiceConnectionState serviceState;                    
                    serviceState = ConvertStringToSkypeServiceConnectionState(message.Value);
                    OnConnectionStatusChanged(serviceState);
                    break;
                case SkypeApiMessageType.CallStatusChanged:
                    callID = message.ID;
                    // The key uses the same invariant decimal form as Call, so calls placed here
                    // are found.
                    hashKey = callID.ToString(CultureInfo.InvariantCulture);
                    if (_callHashtable.ContainsKey(hashKey)) {
                        //Call already exists in hashtable.
                        ((SkypeCall) _callHashtable[hashKey]).OnCallStatusChanged();
                    } else {                        
                        //Call does not exist, but we've already arrived and therefore were
                        //not the cause of the message.  This is an incoming call, so we must
                        //notify the client of the incoming call.
                        skypeCall = new SkypeCall(message.ID, _skypeWin);
                        // This SkypeUser is built fresh from the partner handle and is not taken
                        // from or added to the user table.
                        SkypeUser partner = new SkypeUser(skypeCall.PartnerHandle, _skypeWin);                                                

                        // The call is tracked before its type is checked, so later messages for
                        // it, of any type, only update this object. An incoming call is raised
                        // once, on the first status message with an unknown ID.
                        _callHashtable.Add(hashKey, skypeCall);
                        SkypeCallType callType = skypeCall.Type;
                        // Only IncomingPstn and IncomingP2P raise IncomingCall. Outgoing or
                        // Undefined calls started elsewhere are tracked silently.
                        switch (callType) {
                            case SkypeCallType.IncomingPstn:
                            case SkypeCallType.IncomingP2P:
                                OnIncomingCall(skypeCall, partner);
                                break;
                            default:
                                break;
                        }                  
                    }                    
                    break;
                case SkypeApiMessageType.SearchResults:
                    int resultCount;
                    resultCount = message.SearchResultsLength;
                    args = message.GetRawWords();
                    // A zero count still raises SearchResults, with an empty array, so listeners
                    // always get an answer.
                    if (resultCount == 0) {
                        OnSearchResults(new SkypeUser[0]);
                    } else {
                        // The array is sized by the reported count. Slots stay null when fewer
                        // non-empty names follow, and the number of non-empty names must not go
                        // past the count.
                        SkypeUser[] userList = new SkypeUser[resultCount];                    
                        // Word 0 is skipped and names are read from word 1 on; empty words left by
                        // repeated separators are skipped.
                        argIndex = 1;
                        int found = 0;
                        if (1 < args.Length)
                        {
                            do
                            {
                                if (0 < args[argIndex].Length)
                                {
                                    userList[found] = new SkypeUser(args[argIndex], _skypeWin);
                                    found++;
                                }
                                argIndex = argIndex + 1;
                            } while (argIndex < args.Length);
                        }

                        SearchResultsEventArgs eventArgs = new SearchResultsEventArgs(userList);
                        // This raises the event directly, with the same effect as OnSearchResults.
                        if(SearchResults != null) {
                            SearchResults(this, eventArgs);
                        } else {
                            //Handle requests that don't have an event, just for completeness.                        
                        }
                    }
                    break;  
                case SkypeApiMessageType.ErrorMessage:                                                         
                    SkypeError error = new SkypeError(message.Message);                    
                    OnErrorMessage(error);
                    break;
                default:                    
                    break;
            }
        }

        private void ChatMessageStatusRead(int ID) {
            // Marking the message seen waits until the client reports that ID as READ.
            string message = string.Format(CultureInfo.InvariantCulture, "SET CHATMESSAGE {0} SEEN", ID.ToString(CultureInfo.InvariantCulture));
            // The ID is part of the pattern, so a READ notice for another message does not end the
            // wait.
            Regex pattern = new Regex(string.Format(CultureInfo.InvariantCulture, "CHATMESSAGE {0} STATUS READ",ID.ToString(CultureInfo.InvariantCulture)), RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            _skypeWin.SendMessageToSkypeAndWait(message, pattern, 1);
        }

        /// <summary>
        /// Connect to Skype Client and receive window messages.
        /// </summary>
        /// <returns>SkypeApiConnectionState.</returns>
        private SkypeApiConnectionState Connect() { 
            return ConvertStringToSkypeApiConnectionState(_skypeWin.Connect()); 
        }
        
        /// <summary>
        /// Raised when Skype has available contact search results to show to the client.
        /// </summary>
        public event SearchResultsEventHandler SearchResults;
            
        /// <summary>
        /// Raised when Skype calls OnConnectionStatusChanged.
        /// </summary>
        public event ConnectionStatusChangedEventHandler ConnectionStatusChanged;
        
        /// <summary>
        /// Raised when Skype calls OnCurrentUserStatusChanged.
        /// </summary>
        public event CurrentUserStatusChangedEventHandler CurrentUserStatusChanged;
        
        /// <summary>
        /// Raised when Skype raises incoming calls.
        /// </summary>
        public event IncomingCallEventHandler IncomingCall;

        /// <summary>
        /// Raised when skype receives a chat message.
        /// </summary>
        public event IncomingChatMessageEventHandler IncomingChatMessage;        
                                
        /// <summary>
        /// Raised when skype sends an error message.
        /// NOTE: Very rarely is anything sent, as Skype tends to 
        /// pop up dialogs for errors.
        /// </summary>
        public event ErrorMessageEventHandler ErrorMessage;  
                
        /// <summary>
        /// Raised when skype receives an add contact notice.
        /// </summary>
        public event ContactAddedEventHandler ContactAdded;

        /// <summary>
        /// Raised when skype received a remove contact notice.
        /// </summary>
        public event ContactRemovedEventHandler ContactRemoved;
        
        /// <summary>
        /// Raised when Skype calls ProtocolStatusChanged.
        /// </summary>
        public event SkypeApiConnectionChangedEventHandler SkypeApiConnectionStatusChanged;

        /// <summary>
        /// Raises Contact Search Results event when Skype returns 
        /// from a User search query.
        /// </summary>
        /// <param name="userList">Array of returned SkypeUsers.</param>
        private void OnSearchResults(SkypeUser[] userList) {            
            SearchResultsEventArgs args = new SearchResultsEventArgs(userList);
            if (SearchResults != null) {
                SearchResults(this, args);
            }
        }        

        /// <summary>
        /// Raises Incoming Call event when Skype receives
        /// an incoming call.
        /// </summary>
        /// <param name="call">SkypeCall object.</param>
        private void OnIncomingCall(SkypeCall call, SkypeUser user) {
            IncomingCallEventArgs args = new IncomingCallEventArgs(user, call);
            if (IncomingCall != null) {
                IncomingCall(this, args);
            }                            
        }                

        /// <summary>
        /// Raises the Current User Status Changed event when
        /// the Skype CurrentUserOnlineStatus is changed.
        /// </summary>
        /// <param name="status">Skype Current User Status</param>
        private void OnCurrentUserStatusChanged(SkypeOnlineStatus status) {
            CurrentUserStatusChangedEventArgs args = new CurrentUserStatusChangedEventArgs(status);
            if (CurrentUserStatusChanged != null) {
                CurrentUserStatusChanged(this, args);
            }
        }
        
        /// <summary>
        /// Raises Connection Status Changed event when Skype raises a
        /// ConnectionStatusChange event.
        /// </summary>
        /// <param name="state">Current Service state.</param>
        private void OnConnectionStatusChanged(SkypeServiceConnectionState state) {
            ConnectionStatusChangedEventArgs args = new ConnectionStatusChangedEventArgs(state);
            if (ConnectionStatusChanged != null) {
                ConnectionStatusChanged(this, args);
            }        
        }                

        /// <summary>
        /// Raises the Incoming Chat Message event, when the Skype client has received
        /// a new incoming chat message.
        /// </summary>
        /// <param name="message">SkypeChatMessage object.</param>
        private void OnIncomingChatMessage(SkypeChatMessage message) {
            IncomingChatMessageEventArgs args = new IncomingChatMessageEventArgs(message);
            if (IncomingChatMessage != null) {
                IncomingChatMessage(this, args);
            }                        
        }                        
                
        /// <summary>
        /// Raises the Error Message event.  Used when an error message is returned
        /// from the Skype client.
        /// </summary>
        /// <param name="message">The error returned by the Skype client.</param>
        private void OnErrorMessage(SkypeError message) {
            SkypeErrorMessageEventArgs args = new SkypeErrorMessageEventArgs(message);
            if (ErrorMessage != null) {
                ErrorMessage(this, args);
            }        
        }                

        /// <summary>
        /// Raises the Contact Added event.  Used when a contact was added to list.
        /// </summary>
        /// <param name="user">The added contact.</param>
        private void OnContactAdded(SkypeUser user) {
            ContactAddedEventArgs args = new ContactAddedEventArgs(user);
            if (ContactAdded != null) {
                ContactAdded(this, args);
            }        
        }                

        /// <summary>
        /// Raises the Contact Removed event.  Used when a contact has been removed from list.
        /// </summary>
        /// <param name="user">The removed contact.</param>
        private void OnContactRemoved(SkypeUser user) {
            ContactRemovedEventArgs args = new ContactRemovedEventArgs(user);
            if (ContactRemoved != null) {
                ContactRemoved(this, args);
            }        
        }                
        
        //Parses the user list returned by Skype into an array of listed users
        private static string[] ParseUserList(string userList) {
            string separators = " ,";
            // Spaces and commas both split names, and the empty words they leave are dropped. For
            // example, "a, b" splits into "a", "" and "b", and gives ["a", "b"].
            string[] users = userList.Split(separators.ToCharArray());

            string[] realUsers = new string[users.Length];            
            int q = 0; 
            for (int i = 0; i < users.Length; i++) { 
                if (users[i].Length > 0) { 
                    realUsers[q] = users[i]; 
                    q++; 
                } 
            }             

            // The result is trimmed to the q names kept, so it never holds null entries.
            string[] result = new string[q];
            Array.Copy(realUsers, result, q);
            return result;
        }               
        
        /// <summary>
        /// Safely converts a string to the online status enumerator.
        /// </summary>
        /// <param name="status">String to convert.</param>
        /// <returns>Related SkypeOnlineStatus.</returns>
        public static SkypeOnlineStatus ConvertStringToSkypeOnlineStatus(string status) {            
            try {
                // Parsing ignores case, so "ONLINE" and "online" both give Online. Numeric text is
                // also accepted by Enum.Parse: "3" gives Online, because the values run 0 for
                // Undefined and rise by one in declared order. Null or unknown text gives
                // Undefined instead of an exception.
                return (SkypeOnlineStatus)Enum.Parse(typeof(SkypeOnlineStatus), status, true);
            } catch (Exception) {
                return SkypeOnlineStatus.Undefined;
            }            
        }
        
        /// <summary>
        /// Safely converts a string to the service connection state enumerator.
        /// </summary>
        /// <param name="state">String to convert.</param>
        /// <returns>Related SkypeServiceConnectionState.</returns>
        public static SkypeServiceConnectionState ConvertStringToSkypeServiceConnectionState(string state) {            
            try {
                // The same rules as ConvertStringToSkypeOnlineStatus apply: case is ignored, and
                // null or unknown text gives Undefined.
                return (SkypeServiceConnectionState)Enum.Parse(typeof(SkypeServiceConnectionState), state, true);
            } catch (Exception) {
                return SkypeServiceConnectionState.Undefined;
            }            
        }
        
        /// <summary>
        /// Safely converts a string to the API connection state enumerator.
        /// </summary>
        /// <param name="state">String to convert.</param>
        /// <returns>Related SkypeApiConnectionState.</returns>
        public static SkypeApiConnectionState ConvertStringToSkypeApiConnectionState(string state) {            
            try {
                // Null or unrecognised text gives Undefined. For this enum Undefined is the last
                // value, not 0, which is Disconnected.
                return (SkypeApiConnectionState)Enum.Parse(typeof(SkypeApiConnectionState), state, true);
            } catch (Exception ) {
                return SkypeApiConnectionState.Undefined;
            }            
        }

        private SkypeWindow _skypeWin;
         
        /// <summary>
        /// Object destruction.
        /// </summary>
        /// <param name="disposing">Whether object is Being deleted.</param>
        protected virtual void Dispose(bool disposing) {
            // Only the window is released, and only on an explicit Dispose. The class has no
            // finalizer, so the false path does nothing.
            if (disposing) {
                if (_skypeWin != null) {
                    _skypeWin.Dispose();
                }
            }
        }

        /// <summary>
        /// Disposes all objects.
        /// </summary>
        public void Dispose() {            
            Dispose(true);
            // This tells the runtime no finalizer run is needed once disposal is done.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Initializes the SkypeManager object.
        /// This must be called prior to use.
        /// </summary>
        public SkypeManager() {            
            _skypeWin = new SkypeWindow();
            // All three tables must exist before the handlers are attached, because
            // OnSkypeApiMessage reads them on the first message.
            _callHashtable = new Hashtable();
            _userHashtable = new Hashtable();
            _chatMessageHashtable = new Hashtable();
            // Both handlers are attached before Connect, so messages and status changes raised
            // while connecting are not lost.
            _skypeWin.ApiOutOfBandMessageReceived += new SkypeApiOutOfBandMessageEventHandler(this.OnSkypeApiMessage);
            _skypeWin.ApiConnectionStatusChanged += new SkypeApiConnectionEventHandler(this.OnSkypeApiConnectionStatus);
            // The state returned by Connect is not kept here. Callers read SkypeApiState or listen
            // to SkypeApiConnectionStatusChanged.
            ConvertStringToSkypeApiConnectionState(_skypeWin.Connect());            
        }

    }    
}
