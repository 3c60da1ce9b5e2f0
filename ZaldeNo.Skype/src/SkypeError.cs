/*
 * Turns an error reply from Skype into readable text. The constructor keeps the raw reply, fills
 * three tables that map codes to messages, and parses straight away, so ParsedError is fixed once
 * the object exists. Parsing splits the reply on spaces and commas: the first word chooses the
 * general, call or chat-message table, and a later word is the code looked up in it. A reply that
 * is too short throws SkypeErrorMessageException out of the constructor. A reply whose first word
 * is none of ERROR, CALL or CHATMESSAGE leaves ParsedError null.
 */
using System;
using System.Collections;

namespace ZaldeNo.Skype
{
    /// <summary>
    /// Class representing a Skype request error
    /// </summary>
    public class SkypeError
    {
        /// <summary>
        /// Written only by ParseError, and at most once. It stays null when the reply's first word
        /// matches none of the three handled prefixes.
        /// </summary>
        private String _parsedError;
        /// <summary>
        /// The reply exactly as passed to the constructor, kept unchanged so callers can read it
        /// even when ParsedError is null.
        /// </summary>
        private String _rawError;

        /// <summary>
        /// Each table is keyed by the numeric code as a string. The same key, for example "3",
        /// means something different in each table, so the prefix word must pick the table before
        /// the lookup. Keys must match exactly, so a code sent as "03" would not find "3".
        /// </summary>
        private SortedList _callErrorLookup;
        private SortedList _chatMessageErrorLookup;
        private SortedList _generalErrorLookup;

        /// <summary>
        /// Constructor. Sets up collections, error strings and parses error string
        /// </summary>
        internal SkypeError(String error)
        {
            _rawError = error;
            // The tables are rebuilt for every SkypeError, so no instance shares lookup state with
            // another.
            _callErrorLookup = new SortedList();
            _chatMessageErrorLookup = new SortedList();
            _generalErrorLookup = new SortedList();

            // This must run before ParseError, which reads all three tables. If ParseError throws,
            // the exception leaves the constructor and the caller gets no instance.
            SetupErrorLookup();

            //parse the error string
            ParseError(_rawError);
        }

        /// <summary>
        /// Parsed error message
        /// </summary>
        public String ParsedError
        {
            get
            {
                return _parsedError;
            }
        }

        /// <summary>
        /// Error message as received from Skype
        /// </summary>
        public String RawError
        {
            get
            {
                return _rawError;
            }
        }

        /// <summary>
        /// Set up collections with error strings
        /// </summary>
        private void SetupErrorLookup()
        {
            //Call errors
            _callErrorLookup.Add("1", "CALL: No valid PSTN for current user, but call to phone number is being tried.");
            // SortedList.Add throws ArgumentException on a duplicate key. Adding a code that is
            // already present to any of these tables would make every SkypeError construction
            // fail.
            _callErrorLookup.Add("2", "CALL: User/phone number does not exist. Check phone number prefix (e.g. correct 003725555555, +3725555555; incorrect 3725555555.");
            _callErrorLookup.Add("3", "CALL: User is offline.");
            _callErrorLookup.Add("4", "CALL: No proxy found.");
            _callErrorLookup.Add("5", "CALL: Session terminated.");
            _callErrorLookup.Add("6", "CALL: No common codec found.");
            _callErrorLookup.Add("7", "CALL: Sound I/O error.");
            _callErrorLookup.Add("8", "CALL: Problem with remote sound device.");
            _callErrorLookup.Add("9", "CALL: Call blocked by recipient.");
            _callErrorLookup.Add("10", "CALL: Recipient no a friend.");
            _callErrorLookup.Add("11", "CALL: Current user not authorized by recipient.");

            //Chat message errors
            _chatMessageErrorLookup.Add("1", "CHAT: Miscellaneous error.");
            _chatMessageErrorLookup.Add("2", "CHAT: User does not exist, check username.");
            _chatMessageErrorLookup.Add("3", "CHAT: Trying to send IM to a user who is not online.");
            _chatMessageErrorLookup.Add("4", "CHAT: IM blocked by recipient");
            _chatMessageErrorLookup.Add("5", "CHAT: Type unsupported.");
            _chatMessageErrorLookup.Add("6", "CHAT: Sending IM message to user who has not added you to friends list and has chosen 'only people in my friendslist can start IM'.");
            _chatMessageErrorLookup.Add("7", "CHAT: Sending IM message to user who has not authorized you and has chosen 'only people whom I have authorized can start IM'.");

            //General errors
            _generalErrorLookup.Add("1", "General syntax error: Command missing (e.g. ' ' sent as command)");
            // The general table is used only for replies that start with ERROR, and the second
            // word is its key.
            _generalErrorLookup.Add("2", "Unknown command: Command spelled incorrect (e.g. 'GRT' sent instead of 'GET')");
            _generalErrorLookup.Add("3", "Search: unknown WHAT: Search target is missing or misspelled");
            _generalErrorLookup.Add("4", "Empty target not allowed");
            _generalErrorLookup.Add("5", "Search CALLS: invalid target: Character (e.g. '!', '#', '¤', '€', ' ' (space) etc.) was used in the target username");
            _generalErrorLookup.Add("6", "Target not allowed with MISSEDMESSAGES: Non permitted character was used in search target username (e.g. 'SEARCH MISSEDMESSAGES !'");
            _generalErrorLookup.Add("7", "GET: invalid WHAT: Object/name missing or misspelled");
            _generalErrorLookup.Add("8", "Invalid user handle: USERNAME missing or includes a non permitted character (e.g. 'GET USER ! HANDLE')");
            _generalErrorLookup.Add("9", "Unknown user");
            _generalErrorLookup.Add("10", "Invalid PROP name and/or ID missing or misspelled");
            _generalErrorLookup.Add("11", "Invalid call id: Call ID missing or misspelled (must be a numeric value)");
            _generalErrorLookup.Add("12", "Unknown call: Nonexistant call ID used");
            _generalErrorLookup.Add("13", "Invalid PROP Returned to command GET CALL id PARTNER_DISPLAYNAME. name missing or misspelled");
            _generalErrorLookup.Add("14", "Invalid message id: GET - Message ID missing or misspelled (must be a numeric value)");
            _generalErrorLookup.Add("15", "Unknown message: Nonexistant message ID used");
            _generalErrorLookup.Add("16", "Invalid PROP Returned to command GET MESSAGE id PARTNER_DISPLAYNAME. name missing or misspelled");
            _generalErrorLookup.Add("17", "Not in use");
            _generalErrorLookup.Add("18", "SET: invalid WHAT: name missing or misspelled");
            _generalErrorLookup.Add("19", "Invalid call id: Call ID missing or misspelled (must be a numeric value)");
            _generalErrorLookup.Add("20", "Unknown call Nonexistant call ID used");
            _generalErrorLookup.Add("21", "Unknown/disallowed call prop: SET CALL value incorrect or misspelled (e.g. 'SET CALL 15 STATUS ONHOL')");
            _generalErrorLookup.Add("22", "Cannot hold this call at the moment. Trying to hold a call that is not in progress.");
            _generalErrorLookup.Add("23", "Cannot resume this call at the moment. Trying to resume/answer a call that is not in progress.");
            _generalErrorLookup.Add("24", "Cannot hangup inactive call. Trying to hang up a call that is not in progress.");
            _generalErrorLookup.Add("25", "Unknown WHAT: name missing or misspelled (e.g. 'SET CALL 15 STATU ONHOLD')");
            _generalErrorLookup.Add("26", "Invalid user handle: Target username missing or includes not permitted symbols (e.g. 'MESSAGE ')");
            _generalErrorLookup.Add("27", "Invalid version number");
            _generalErrorLookup.Add("28", "Unknown userstatus: Unknown or misspelled value for user status (e.g. 'SET USERSTATUS RICH')");
            _generalErrorLookup.Add("29", "Target not allowed with MISSEDCALLS: Non permitted characted was used in search target username (e.g. 'SEARCH MISSEDCALLS !')");
            _generalErrorLookup.Add("30", "Invalid message id: SET - Message ID missing or misspelled (must be a numeric value)");
            _generalErrorLookup.Add("31", "Unknown message id: Nonexistant message ID used");
            _generalErrorLookup.Add("32", "Invalid WHAT Prop missing or misspelled");
            _generalErrorLookup.Add("33", "Invalid parameter to SET MUTE: Unknown or misspelled value for mute (e.g. 'SET MUTE O')");
            _generalErrorLookup.Add("34", "Invalid user handle to CALL: Target username/number missing (e.g. 'CALL ')");
            _generalErrorLookup.Add("35", "Not connected");
            _generalErrorLookup.Add("36", "Not online");
            _generalErrorLookup.Add("37", "Not connected");
            _generalErrorLookup.Add("38", "Not online");
            _generalErrorLookup.Add("39", "User blocked Destination user is blocked by caller");
            _generalErrorLookup.Add("40", "Unknown privilege: Privilege is either misspelled or does not exist (e.g. 'GET PRIVILEGE SKYPEOUT')");
            _generalErrorLookup.Add("41", "Call not active Trying to send DTMF, when call is not active.");
            _generalErrorLookup.Add("42", "Invalid DTMF code: Invalid DTMF code is sent. Valid symbols for DTMF codes are {0..9,#,*}");
            // The general codes have gaps, for example 43 to 65, 68 and 102. An ERROR reply
            // carrying one of the missing codes goes to the fallback branch in ParseError.
            _generalErrorLookup.Add("66", "Not connected: Skype is not connected i.e. user status is 'LOGGEDOUT'");
            _generalErrorLookup.Add("67", "Target not allowed with SEARCH FRIENDS: SEARCH FRIENDS had a parameter");
            _generalErrorLookup.Add("69", "Invalid open what OPEN command had missing or misspelled TARGET e.g. 'OPEN IN'");
            _generalErrorLookup.Add("70", "Invalid handle OPEN IM parameter USERNAME is missing or contains non permitted symbol");
            _generalErrorLookup.Add("91", "Internal error: Cannot call an emergency number");
            _generalErrorLookup.Add("92", "Internal error: The called number is not a valid PSTN number");
            _generalErrorLookup.Add("93", "Internal error: Invalid Skype Name");
            _generalErrorLookup.Add("94", "Internal error: Cannot call yourself");
            _generalErrorLookup.Add("95", "Internal error: Destination user is blocked by caller right after call initialization");
            _generalErrorLookup.Add("96", "Internal error: An outgoing call exists in ROUTING/RINGING/EARLYMEDIA state");
            _generalErrorLookup.Add("97", "Internal error: Internal error");
            _generalErrorLookup.Add("98", "Internal error: Internal error");
            _generalErrorLookup.Add("99", "Internal error: Internal error");
            _generalErrorLookup.Add("100", "Internal error: Internal error");
            _generalErrorLookup.Add("101", "Internal error: A call to the destination user is already ongoing");
            _generalErrorLookup.Add("103", "Cannot hold Internal error");
            _generalErrorLookup.Add("104", "Cannot resume Internal error");
            _generalErrorLookup.Add("105", "Invalid chat name: Chat name missing or misspelled");
            _generalErrorLookup.Add("106", "Invalid PROP: name missing or misspelled for CHAT or CHATMESSAGE");
            _generalErrorLookup.Add("107", "Target not allowed with CHATS: No parameters allowed for SEARCH CHAT");

            // Keys are compared as strings, not numbers, so sorting puts "9901" among the other
            // keys by text order. That does not matter here, because lookups are by exact key
            // only.
            _generalErrorLookup.Add("9901", "Internal Error");

        }

        /// <summary>
        /// Parses the error string and sets the ParsedError property with the corresponding error value
        /// </summary>
        /// <remarks>
        /// Expected error format is:
        /// ERROR 2
        /// -or-
        /// CALL 14 FAILUREREASON 11
        /// -or-
        /// CHATMESSAGE 2913177 STATUS FAILED 1
        /// </remarks>
        private void ParseError(String error)
        {
            String[] items;

            // Both space and comma separate words. Two separators in a row produce an empty entry,
            // which still takes an index. For example, "ERROR  2" with two spaces gives ["ERROR",
            // "", "2"], so the code lands in items[2] and not items[1].
            char[] delimiters = " ,".ToCharArray();

            items = error.Split(delimiters);

            // A reply with fewer than two words fails here. "ERROR" on its own gives one item, and
            // an empty string splits into a single empty item, so both throw.
            if (items.Length < 2)
            {
                throw new SkypeErrorMessageException("Invalid error");
            }

            //Perform case-sensitive comparison using the current culture in case
            //Skype changes the events they return at a future date (this may not be appropriate)
            //the string returned by Skype is a hard-coded value so we cannot use a localized
            //resource file to set up strings to compare against

            if (String.Compare("ERROR", items[0]) == 0)
            {
                // ERROR 29
                if (_generalErrorLookup.ContainsKey(items[1]))
                {
                    // Example: "ERROR 29" gives items[1] = "29", which maps to the "Target not
                    // allowed with MISSEDCALLS" message.
                    _parsedError = (String)_generalErrorLookup[items[1]];
                }
                else
                {
                    // The code is not in the table, so the third word becomes the message. Only
                    // that one word is used, because the split has already broken the rest of the
                    // reply at spaces. For example, "ERROR 200 Bad request" gives "Bad", while
                    // "ERROR 200" on its own throws.
                    if (items.Length >= 3)
                    {
                        _parsedError = items[2];
                    }
                    else
                    {
                        throw new SkypeErrorMessageException("Invalid error");
                    }
                }
            }
            else if (String.Compare("CALL", items[0]) == 0)
            {
                // CALL 14 FAILUREREASON 11
                if (items.Length < 4)
                {
                    // A call failure needs at least four words, with the reason code fourth. "CALL
                    // 14 FAILUREREASON" has only three, so it throws.
                    throw new SkypeErrorMessageException("Invalid error");
                }

                // Example: "CALL 14 FAILUREREASON 11" gives items[3] = "11", which maps to "CALL:
                // Current user not authorized by recipient." The call id in items[1] plays no part
                // in the lookup.
                if (_callErrorLookup.ContainsKey(items[3]))
                {
                    _parsedError = (String)_callErrorLookup[items[3]];
                }
                else
                {
                    // The fallback keeps the raw code in the text. "CALL 14 FAILUREREASON 12"
                    // becomes "Unknown call error 12."
                    _parsedError = String.Format("Unknown call error {0}.", items[3]);
                }
            }
            else if (String.Compare("CHATMESSAGE", items[0]) == 0)
            {
                // CHATMESSAGE 2913177 STATUS FAILED 1
                if (items.Length < 4)
                {
                    // This is the same four-word minimum as the CALL branch. Any shorter
                    // CHATMESSAGE reply throws before the lookup.
                    throw new SkypeErrorMessageException("Invalid error");
                }

                // The fourth word is used as the key into the chat-message table, and words after
                // it are ignored.
                if (_chatMessageErrorLookup.ContainsKey(items[3]))
                {
                    _parsedError = (String)_chatMessageErrorLookup[items[3]];
                }
                else
                {
                    // An unmatched key still sets a message, so this branch never throws once the
                    // length check has passed.
                    _parsedError = String.Format("Unknown chatmessage error {0}.", items[3]);
                }
            }
        }

    }   //SkypeError class

}   //namespace
