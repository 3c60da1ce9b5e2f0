/*
 * Turns one line of text from the Skype API into a read-only message object. The constructor
 * splits the line on spaces and commas and looks at the first word to choose a private parser.
 * That parser fills in the ID, property, value, user handle or search-result count and sets a
 * SkypeApiMessageType. If no case matches, the type stays Unknown. Three exception types are
 * declared beside the message class, but only SkypeApiMessageException is thrown here, when a
 * CHATMESSAGE line does not match its pattern.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ZaldeNo.Skype
{
    public class SkypeNotAvailableException : Exception
    {
        internal SkypeNotAvailableException(string message, Exception inner)
            : base(message, inner)
        {
        }

        internal SkypeNotAvailableException(string message)
            : base(message)
        {
        }

        internal SkypeNotAvailableException()
        {
        }
    } // public class SkypeNotAvailableException : Exception


    public class SkypeErrorMessageException : Exception
    {
        internal SkypeErrorMessageException(string message, Exception inner)
            : base(message, inner)
        {
        }

        internal SkypeErrorMessageException(string message)
            : base(message)
        {
        }

        internal SkypeErrorMessageException()
        {
        }
    } // public class SkypeErrorMessageException : Exception


    public class SkypeApiMessageException : Exception
    {
        internal SkypeApiMessageException(string message, Exception inner)
            : base(message, inner)
        {
        }

        internal SkypeApiMessageException(string message)
            : base(message)
        {
        }

        internal SkypeApiMessageException()
        {
        }
    } // public class SkypeApiMessageException : Exception


    /// <summary>
    /// All fields are set while the constructor runs and are only read afterwards.
    /// </summary>
    public class SkypeApiMessage
    {
        public
        SkypeApiMessageType Type
        {
            get { return _type; }
        }

        public
        string Message
        {
            get { return _rawMessage; }
        }

        /// <summary>
        /// Holds the object number taken from CHATMESSAGE and CALL lines; for every other kind it
        /// keeps the int default of 0.
        /// </summary>
        public
        int ID
        {
            get { return _ID; }
        }

        public
        string Value
        {
            get { return _value; }
        }

        public
        string Property
        {
            get { return _property; }
        }

        public
        string UserHandle
        {
            get { return _userHandle; }
        }

        public
        int SearchResultsLength
        {
            get { return _searchResultsLength; }
        }

        /// <summary>
        /// Returns the same array the object holds, not a copy, including any empty entries
        /// produced by adjacent separators.
        /// </summary>
        public
        string[] GetRawWords()
        {
            return _words;
        }

        private
        void ParseForChatMessageInfo()
        {
            // Groups are command, id, property and the rest of the line, so a value with spaces or
            // commas stays whole here, unlike in _words; "CHATMESSAGE 42 STATUS SENT" gives ID 42,
            // property STATUS, value SENT.
            Regex pattern = new Regex("^(\\S+)\\s+(\\S+)\\s+(\\S+)\\s+(.+)$");
            Match match = pattern.Match(_rawMessage);
            if (!match.Success || match.Groups.Count < 5)
            {
                throw new SkypeApiMessageException("Error parsing chat message.");
            }

            // Convert.ToInt32 throws FormatException when the second word is not an integer, so
            // the constructor fails for such lines.
            _ID = Convert.ToInt32(match.Groups[2].Captures[0].Value, CultureInfo.InvariantCulture);
            _property = match.Groups[3].Captures[0].Value;
            _value = match.Groups[4].Captures[0].Value;

            // For any other property, ID, property and value are still filled but the type stays
            // Unknown.
            if (string.Compare("STATUS", _property, true) == 0)
                _type = SkypeApiMessageType.ChatMessageStatusChanged;
            else if (string.Compare("FAILUREREASON", _property, true) == 0)
                _type = SkypeApiMessageType.ErrorMessage;
        }

        private
        void ParseForCurrentUserStatus()
        {
            // "USERSTATUS ONLINE" gives property "USERSTATUS" and value "ONLINE"; a line with a
            // single word throws IndexOutOfRangeException.
            _property = _words[0];
            _value = _words[1];
            _type = SkypeApiMessageType.CurrentUserStatusChanged;
        }

        private
        void ParseForContactInfo()
        {
            // "USER bob ONLINESTATUS ONLINE" gives handle bob, property ONLINESTATUS, value
            // ONLINE; only the fourth word becomes the value, and fewer than four words throws
            // IndexOutOfRangeException.
            _userHandle = _words[1];
            _property = _words[2];
            _value = _words[3];

            if (string.Compare("ONLINESTATUS", _property, true) == 0)
            {
                _type = SkypeApiMessageType.ContactStatusChanged;
            }
            else if (string.Compare("BUDDYSTATUS", _property, true) == 0)
            {
                // Only BUDDYSTATUS values 1 and 3 map to a type; any other value leaves the type
                // Unknown.
                if (string.Compare("1", _value, true) == 0)
                    _type = SkypeApiMessageType.ContactRemoved;
                if (string.Compare("3", _value, true) == 0)
                    _type = SkypeApiMessageType.ContactAdded;
            }
        }

        private
        void ParseForConnStatus()
        {
            // "CONNSTATUS ONLINE" gives value ONLINE; the property stays "".
            _value = _words[1];
            _type = SkypeApiMessageType.CurrentUserConnectionStatusChanged;
        }

        private
        void ParseForCallInfo()
        {
            // "CALL 17 STATUS RINGING" gives ID 17, property STATUS, value RINGING; a non-numeric
            // id throws FormatException.
            _ID = Convert.ToInt32(_words[1], CultureInfo.InvariantCulture);
            _property = _words[2];
            _value = _words[3];

            if (string.Compare("STATUS", _property, true) == 0)
                _type = SkypeApiMessageType.CallStatusChanged;
            else if (string.Compare("FAILUREREASON", _property, true) == 0)
                _type = SkypeApiMessageType.ErrorMessage;
        }

        private
        void ParseForErrorInfo()
        {
            _type = SkypeApiMessageType.ErrorMessage;
        }

        private
        void ParseForSearchResults()
        {
            // A bare "USERS" line, in any case, means zero results.
            if (string.Compare(_rawMessage, "USERS", true) == 0)
            {
                _searchResultsLength = 0;
                _type = SkypeApiMessageType.SearchResults;
            }
            else if (_rawMessage.StartsWith("USERS "))
            {
                // "USERS a, b" splits into "USERS", "a", "", "b", so the empty entry from ", " is
                // skipped and the count is 2.
                for (int index = 1; index < _words.Length; index++)
                {
                    if (_words[index].Length > 0)
                        _searchResultsLength++;
                }
                _type = SkypeApiMessageType.SearchResults;
            }
        }

        internal
        SkypeApiMessage(string message)
        {
            // String fields start as "" so the properties return an empty string, not null, when a
            // parser does not set them.
            _rawMessage = message;
            _property = "";
            _type = SkypeApiMessageType.Unknown;
            _userHandle = "";
            _value = "";

            string separators = " ,";
            // Each space or comma ends a word, so consecutive separators leave empty strings in
            // _words, and a null message throws NullReferenceException.
            _words = message.Split(separators.ToCharArray());

            // Split always returns at least one element, so this is safe even for an empty
            // message, which stays Unknown.
            string command = _words[0];
            if (string.Compare("CHATMESSAGE", command, true) == 0)
                ParseForChatMessageInfo();
            else if (string.Compare("USERSTATUS", command, true) == 0)
                ParseForCurrentUserStatus();
            else if (string.Compare("USER", command, true) == 0)
                ParseForContactInfo();
            else if (string.Compare("CONNSTATUS", command, true) == 0)
                ParseForConnStatus();
            else if (string.Compare("CALL", command, true) == 0)
                ParseForCallInfo();
            else if (string.Compare("ERROR", command, true) == 0)
                _type = SkypeApiMessageType.ErrorMessage;
            else if (string.Compare("USERS", command, true) == 0)
                ParseForSearchResults();
        }

        private
        SkypeApiMessageType _type;
        private
        string _rawMessage;
        private
        string[] _words;
        private
        int _ID;
        private
        int _searchResultsLength;
        private
        string _userHandle;
        private
        string _property;
        private
        string _value;
    } // public class SkypeApiMessage
} // namespace ZaldeNo.Skype
