/*
 * Reads one contact's profile and status from a running Skype client on demand. Each property
 * getter except Handle and HasCallEquipment formats a "GET USER <handle> <FIELD>" command. It
 * builds a case-insensitive regex for the expected reply prefix and hands both to the shared
 * SkypeWindow, which posts the command and pumps window messages until a matching reply, an error
 * or the window's timeout (10000 ms by default). Text fields come back as everything after the
 * first three reply tokens, while enum fields compare that text with fixed words or digits and
 * fall back to an Unknown or Undefined member. Nothing is cached, so two reads of one property can
 * differ, and status-change notification is separate: internal code calls OnContactStatusChanged
 * to raise ContactStatusChanged.
 */
namespace ZaldeNo.Skype
{
using System;
using System.Text.RegularExpressions;
using System.Globalization;
	/// <summary>
	/// Summary description for SkypeUser.
	/// </summary>
	public class SkypeUser
	{
        /// <summary>
        /// The window's wait state is a single pattern and a single result string shared by every
        /// query. Starting another query while one is still waiting replaces the pattern the first
        /// one is waiting on.
        /// </summary>
        SkypeWindow _skypeWin;
        /// <summary>
        /// The handle goes unchanged into both the command text and the reply pattern. Because the
        /// pattern ignores case, a reply that spells the handle in a different case still matches.
        /// </summary>
        string _handle;

		/// <summary>
		/// Raised only from OnContactStatusChanged, with this user as sender and an empty
		/// EventArgs.
		/// </summary>
		public event ContactStatusChangedEventHandler ContactStatusChanged;

        /// <summary>
        /// A user object only holds the handle and the shared window. Every property sends a fresh
        /// query, so each read blocks and may throw on timeout.
        /// </summary>
        internal SkypeUser(string handle, SkypeWindow skypewin)
        {
            // Neither argument is checked. A null window shows up as a NullReferenceException on
            // the first read of any property that queries the client.
            _skypeWin = skypewin;
            _handle = handle;
        }

        public string Handle
        {
            get
            {
                // Returns the stored handle without contacting the client, so this read never
                // blocks or throws.
                return this._handle;
            }
        }

        public string FullName
        {
            get
            {
                // Built with invariant culture. For handle bob this gives "GET USER bob FULLNAME".
                string message = string.Format(CultureInfo.InvariantCulture, "GET USER {0} FULLNAME", _handle);
                // The reply is expected as "USER <handle> FULLNAME <value>". Index 3 skips those
                // three tokens and returns the value with its inner spaces kept.
                Regex pattern = new Regex(string.Format(CultureInfo.InvariantCulture, @"USER {0} FULLNAME", _handle.ToString(CultureInfo.InvariantCulture)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                // Blocks while pumping messages for up to the window's Timeout. Throws
                // SkypeNotAvailableException when no reply arrives, SkypeErrorMessageException for
                // an ERROR or FAILUREREASON reply, and SkypeApiMessageException for a reply that
                // cannot be parsed.
                return _skypeWin.SendMessageToSkypeAndWait(message, pattern, 3, true);
            }
        }

        public string Language
        {
            get
            {
                string message = string.Format(CultureInfo.InvariantCulture, "GET USER {0} LANGUAGE", _handle);
                // The pattern is not anchored, so IsMatch succeeds wherever "USER <handle>
                // LANGUAGE" appears in the reply. The value after it is not checked.
                Regex pattern = new Regex(string.Format(CultureInfo.InvariantCulture, @"USER {0} LANGUAGE", _handle.ToString(CultureInfo.InvariantCulture)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                // Example: the reply "USER bob LANGUAGE English" has its first three tokens
                // skipped, and the result is "English".
                return _skypeWin.SendMessageToSkypeAndWait(message, pattern, 3, true);
            }
        }

        public string Country
        {
            get
            {
                string message = string.Format(CultureInfo.InvariantCulture, "GET USER {0} COUNTRY", _handle);
                Regex pattern = new Regex(string.Format(CultureInfo.InvariantCulture, @"USER {0} COUNTRY", _handle.ToString(CultureInfo.InvariantCulture)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                return _skypeWin.SendMessageToSkypeAndWait(message, pattern, 3, true);
            }
        }

        public SkypeGender Sex
        {
            get
            {
                string message = string.Format(CultureInfo.InvariantCulture, "GET USER {0} SEX", _handle);
                Regex pattern = new Regex(string.Format(CultureInfo.InvariantCulture, @"USER {0} SEX", _handle.ToString(CultureInfo.InvariantCulture)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                // The result has already had the "USER <handle> SEX" prefix removed, so only the
                // bare word is compared below.
                string result = _skypeWin.SendMessageToSkypeAndWait(message, pattern, 3, true);

                // Any value other than MALE or FEMALE, including unexpected text, maps to Unknown.
                if (string.Compare("UNKNOWN", result, true) == 0)
                {
                    return SkypeGender.Unknown;
                }
                else if (string.Compare("MALE", result, true) == 0)
                {
                    // The comparison is of whole strings, so "FEMALE" does not match this branch
                    // even though it ends in MALE. The order of the checks therefore does not
                    // matter.
                    return SkypeGender.Male;
                }
                else if (string.Compare("FEMALE", result, true) == 0)
                {
                    return SkypeGender.Female;
                }
                else
                {
                    return SkypeGender.Unknown;
                }
            }
        }

        public string Province
        {
            get
            {
                string message = string.Format(CultureInfo.InvariantCulture, "GET USER {0} PROVINCE", _handle);
                Regex pattern = new Regex(string.Format(CultureInfo.InvariantCulture, @"USER {0} PROVINCE", _handle.ToString(CultureInfo.InvariantCulture)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                // Province text with inner spaces, such as two words, is returned whole because
                // the capture runs to the end of the reply.
                return _skypeWin.SendMessageToSkypeAndWait(message, pattern, 3, true);
            }
        }

        public string City
        {
            get
            {
                string message = string.Format(CultureInfo.InvariantCulture, "GET USER {0} CITY", _handle);
                Regex pattern = new Regex(string.Format(CultureInfo.InvariantCulture, @"USER {0} CITY", _handle.ToString(CultureInfo.InvariantCulture)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                return _skypeWin.SendMessageToSkypeAndWait(message, pattern, 3, true);
            }
        }

        public string HomePhone
        {
            get
            {
                string message = string.Format(CultureInfo.InvariantCulture, "GET USER {0} PHONE_HOME", _handle);
                Regex pattern = new Regex(string.Format(CultureInfo.InvariantCulture, @"USER {0} PHONE_HOME", _handle.ToString(CultureInfo.InvariantCulture)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                // The phone number is returned as raw reply text, with no formatting or
                // validation.
                return _skypeWin.SendMessageToSkypeAndWait(message, pattern, 3, true);
            }
        }

        public string OfficePhone
        {
            get
            {
                string message = string.Format(CultureInfo.InvariantCulture, "GET USER {0} PHONE_OFFICE", _handle);
                Regex pattern = new Regex(string.Format(CultureInfo.InvariantCulture, @"USER {0} PHONE_OFFICE", _handle.ToString(CultureInfo.InvariantCulture)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                return _skypeWin.SendMessageToSkypeAndWait(message, pattern, 3, true);
            }
        }

        public string MobilePhone
        {
            get
            {
                string message = string.Format(CultureInfo.InvariantCulture, "GET USER {0} PHONE_MOBILE", _handle);
                Regex pattern = new Regex(string.Format(CultureInfo.InvariantCulture, @"USER {0} PHONE_MOBILE", _handle.ToString(CultureInfo.InvariantCulture)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                // A value containing commas is still returned whole. Commas only affect the token
                // count check, while the capture regex skips whitespace-separated tokens.
                return _skypeWin.SendMessageToSkypeAndWait(message, pattern, 3, true);
            }
        }

        public string Homepage
        {
            get
            {
                string message = string.Format(CultureInfo.InvariantCulture, "GET USER {0} HOMEPAGE", _handle);
                Regex pattern = new Regex(string.Format(CultureInfo.InvariantCulture, @"USER {0} HOMEPAGE", _handle.ToString(CultureInfo.InvariantCulture)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                return _skypeWin.SendMessageToSkypeAndWait(message, pattern, 3, true);
            }
        }

        public string About
        {
            get
            {
                string message = string.Format(CultureInfo.InvariantCulture, "GET USER {0} ABOUT", _handle);
                Regex pattern = new Regex(string.Format(CultureInfo.InvariantCulture, @"USER {0} ABOUT", _handle.ToString(CultureInfo.InvariantCulture)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                // The capture (.+)$ is built without Singleline or Multiline options. An About
                // text containing a line break in the middle therefore fails to match and throws
                // SkypeApiMessageException.
                return _skypeWin.SendMessageToSkypeAndWait(message, pattern, 3, true);
            }
        }

        public SkypeCallEquipmentStatus HasCallEquipment
        {
            get
            {
                // This always returns Undefined without querying the client.
                return SkypeCallEquipmentStatus.Undefined;
            }
        }

        public SkypeBuddyStatus UserBuddyStatus
        {
            get
            {
                string message = string.Format(CultureInfo.InvariantCulture, "GET USER {0} BUDDYSTATUS", _handle);
                Regex pattern = new Regex(string.Format(CultureInfo.InvariantCulture, @"USER {0} BUDDYSTATUS", _handle.ToString(CultureInfo.InvariantCulture)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                // Digits are compared as exact strings, so a reply such as "03" or "3 " with a
                // trailing space maps to Undefined rather than OnBuddyList.
                string result = _skypeWin.SendMessageToSkypeAndWait(message, pattern, 3, true);

                // The client reports buddy status as the digits 0 to 3. Any other reply maps to
                // Undefined instead of throwing.
                if (string.Compare("0", result, true) == 0)
                {
                    return SkypeBuddyStatus.NeverBeenOnBuddyList;
                }
                else if (string.Compare("1", result, true) == 0)
                {
                    return SkypeBuddyStatus.DeletedFromBuddyList;
                }
                else if (string.Compare("2", result, true) == 0)
                {
                    return SkypeBuddyStatus.PendingAuthorization;
                }
                else if (string.Compare("3", result, true) == 0)
                {
                    return SkypeBuddyStatus.OnBuddyList;
                }
                else
                {
                    return SkypeBuddyStatus.Undefined;
                }
            }
        }

        public SkypeBlockedStatus IsBlocked
        {
            get
            {
                string message = string.Format(CultureInfo.InvariantCulture, "GET USER {0} ISBLOCKED", _handle);
                Regex pattern = new Regex(string.Format(CultureInfo.InvariantCulture, @"USER {0} ISBLOCKED", _handle.ToString(CultureInfo.InvariantCulture)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                // string.Compare with ignoreCase true means "true" and "True" both give Blocked.
                string result = _skypeWin.SendMessageToSkypeAndWait(message, pattern, 3, true);

                // Only TRUE and FALSE, in any case, are recognised. Other replies give Undefined.
                if (string.Compare("TRUE", result, true) == 0)
                {
                    return SkypeBlockedStatus.Blocked;
                }
                else if (string.Compare("FALSE", result, true) == 0)
                {
                    return SkypeBlockedStatus.NotBlocked;
                }
                else
                {
                    return SkypeBlockedStatus.Undefined;
                }
            }
        }

        public string DisplayName
        {
            get
            {
                string message = string.Format(CultureInfo.InvariantCulture, "GET USER {0} DISPLAYNAME", _handle);
                // The pattern only matches DISPLAYNAME replies. Any other reply that arrives
                // during the wait, unless it is an error, goes to the out-of-band handlers and the
                // wait continues.
                Regex pattern = new Regex(string.Format(CultureInfo.InvariantCulture, @"USER {0} DISPLAYNAME", _handle.ToString(CultureInfo.InvariantCulture)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                // Like the other string properties, a value with spaces is returned whole. An
                // empty value causes a parse exception.
                return _skypeWin.SendMessageToSkypeAndWait(message, pattern, 3, true);
            }
        }

        public SkypeOnlineStatus UserOnlineStatus
        {
            get
            {
                string message = string.Format(CultureInfo.InvariantCulture, "GET USER {0} ONLINESTATUS", _handle);
                Regex pattern = new Regex(string.Format(CultureInfo.InvariantCulture, @"USER {0} ONLINESTATUS", _handle.ToString(CultureInfo.InvariantCulture)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                // Eight words are recognised: UNKNOWN, OFFLINE, ONLINE, AWAY, NA, DND, SKYPEOUT
                // and SKYPEME. Each is matched as a whole string.
                string result = _skypeWin.SendMessageToSkypeAndWait(message, pattern, 3, true);

                // Online status words are compared case-insensitively. An unrecognised word falls
                // back to Unknown, the same as an explicit UNKNOWN.
                if (string.Compare("UNKNOWN", result, true) == 0)
                {
                    // UNKNOWN is listed separately even though the final else returns the same
                    // value.
                    return SkypeOnlineStatus.Unknown;
                }
                else if (string.Compare("OFFLINE", result, true) == 0)
                {
                    return SkypeOnlineStatus.Offline;
                }
                else if (string.Compare("ONLINE", result, true) == 0)
                {
                    return SkypeOnlineStatus.Online;
                }
                else if (string.Compare("AWAY", result, true) == 0)
                {
                    return SkypeOnlineStatus.Away;
                }
                else if (string.Compare("NA", result, true) == 0)
                {
                    return SkypeOnlineStatus.NA;
                }
                else if (string.Compare("DND", result, true) == 0)
                {
                    return SkypeOnlineStatus.DND;
                }
                else if (string.Compare("SKYPEOUT", result, true) == 0)
                {
                    return SkypeOnlineStatus.SkypeOut;
                }
                else if (string.Compare("SKYPEME", result, true) == 0)
                {
                    return SkypeOnlineStatus.SkypeMe;
                }
                else
                {
                    return SkypeOnlineStatus.Unknown;
                }
            }
        }

        public string LastOnlineTimestamp
        {
            get
            {
                string message = string.Format(CultureInfo.InvariantCulture, "GET USER {0} LASTONLINETIMESTAMP", _handle);
                Regex pattern = new Regex(string.Format(CultureInfo.InvariantCulture, @"USER {0} LASTONLINETIMESTAMP", _handle.ToString(CultureInfo.InvariantCulture)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                // The timestamp is returned as the raw reply text with no conversion.
                string result = _skypeWin.SendMessageToSkypeAndWait(message, pattern, 3, true);
                // Callers must parse the text themselves. This getter performs no numeric or date
                // conversion that could throw.
                return result;
            }
        }

        public SkypeAuthorizedStatus IsAuthorized
        {
            get
            {
                string message = string.Format(CultureInfo.InvariantCulture, "GET USER {0} ISAUTHORIZED", _handle);
                Regex pattern = new Regex(string.Format(CultureInfo.InvariantCulture, @"USER {0} ISAUTHORIZED", _handle.ToString(CultureInfo.InvariantCulture)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                // Like IsBlocked, this depends on the reply word only after the three prefix
                // tokens have been stripped.
                string result = _skypeWin.SendMessageToSkypeAndWait(message, pattern, 3, true);

                // TRUE and FALSE map to the two authorization states. Anything else yields
                // Undefined.
                if (string.Compare("TRUE", result, true) == 0)
                {
                    return SkypeAuthorizedStatus.Authorized;
                }
                else if (string.Compare("FALSE", result, true) == 0)
                {
                    return SkypeAuthorizedStatus.NotAuthorized;
                }
                else
                {
                    return SkypeAuthorizedStatus.Undefined;
                }
            }
        }
        #region SkypeUser Events

		/// <summary>
		/// Sends no query to the client. It only notifies subscribers, and it is internal, so only
		/// code in this assembly can raise the event.
		/// </summary>
		internal void OnContactStatusChanged()
		{
			// Copying the delegate to a local means a handler removed between the null check and
			// the call cannot cause a null invocation.
			ContactStatusChangedEventHandler contactStatusChanged = ContactStatusChanged;
			// The EventArgs object is created even when no handler is attached. It carries no
			// data.
			EventArgs e = new EventArgs();
			if (contactStatusChanged != null)
			{
				// Handlers run synchronously on the caller's thread. An exception from one handler
				// propagates to the caller and stops the remaining handlers in the invocation
				// list.
				contactStatusChanged(this, e);
			}
		}
		#endregion
	}
}
