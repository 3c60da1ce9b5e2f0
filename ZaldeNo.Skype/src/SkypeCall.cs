using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ZaldeNo.Skype
{
    /// <summary>
    /// Represents a Skype Call
    /// </summary>
    public class SkypeCall
    {
        private int _callId;
        private SkypeWindow _skypeWin;

        /// <summary>
        /// Occurs when a Skype Call status changes
        /// </summary>
        public event CallStatusChangedEventHandler CallStatusChanged;

        /// <summary>
        /// Constructor. Sets private fields
        /// </summary>
        /// <param name="callId">Call id</param>
        /// <param name="skypewin">SkypeWindow object</param>
        internal SkypeCall(int callId, SkypeWindow skypewin)
        {
            _callId = callId;
            _skypeWin = skypewin;
        }

        /// <summary>
        /// Answer an incoming call
        /// </summary>
        public void Answer()
        {
            //set up parse string
            String skypeRequest = String.Format(CultureInfo.InvariantCulture, "SET CALL {0} STATUS INPROGRESS", _callId.ToString(CultureInfo.InvariantCulture));

            //parse what we send to skype
            _skypeWin.SendMessageToSkype(skypeRequest);
        }

        /// <summary>
        /// Puts call on hold
        /// </summary>
        /// <remarks>Call Hold() to move a call into the background and talk with someone else on the phone or chat. 
        /// You will continue hearing music and see Call On Hold screen until the call owner resumes the conversation. Call Answer()</remarks>
        public void Hold()
        {
            //set up parse string
            String skypeRequest = String.Format(CultureInfo.InvariantCulture, "SET CALL {0} STATUS ONHOLD", _callId.ToString(CultureInfo.InvariantCulture));

            //parse what we send to skype
            _skypeWin.SendMessageToSkype(skypeRequest);
        }

        /// <summary>
        /// Hang up a call
        /// </summary>
        public void HangUp()
        {
            //set up parse string
            String skypeRequest = String.Format(CultureInfo.InvariantCulture, "SET CALL {0} STATUS FINISHED", _callId.ToString(CultureInfo.InvariantCulture));

            //parse what we send to skype
            _skypeWin.SendMessageToSkype(skypeRequest);
        }

        /// <summary>
        /// Call Id associated with this call
        /// </summary>
        public int CallId
        {
            get
            {
                return _callId;
            }
        }

        /// <summary>
        /// User handle of call recepient
        /// </summary>
        public String PartnerHandle
        {
            get
            {
                //set up parse string
                String skypeRequest = String.Format(CultureInfo.InvariantCulture, "GET CALL {0} PARTNER_HANDLE", _callId.ToString(CultureInfo.InvariantCulture));

                //set up regular expression to parse the message that gets sent back
                String skypeRegex = String.Format(CultureInfo.InvariantCulture, "CALL {0} PARTNER_HANDLE", _callId.ToString(CultureInfo.InvariantCulture));
                // The pattern matches only the echoed prefix "CALL <id> PARTNER_HANDLE", so a
                // reply for another call id or another property never satisfies this request; the
                // trailing 3 is passed through to SendMessageToSkypeAndWait unchanged.
                Regex getPartnerHandleRegex = new Regex(skypeRegex, (RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));

                //parse what we send to skype
                return _skypeWin.SendMessageToSkypeAndWait(skypeRequest, getPartnerHandleRegex, 3);
            }
        }

        /// <summary>
        /// Display Name of call recepient
        /// </summary>
        public String PartnerDisplayName
        {
            get
            {
                //set up parse string
                String skypeRequest = String.Format(CultureInfo.InvariantCulture, "GET CALL {0} PARTNER_DISPNAME", _callId.ToString(CultureInfo.InvariantCulture));

                //set up regular expression to parse the message that gets sent back
                String skypeRegex = String.Format(CultureInfo.InvariantCulture, "CALL {0} PARTNER_DISPNAME", _callId.ToString(CultureInfo.InvariantCulture));
                // Same scheme as PartnerHandle: the reply is recognised by its "CALL <id>
                // PARTNER_DISPNAME" prefix, compared without regard to case and with invariant
                // culture so the user's locale cannot change the match.
                Regex getPartnerDNRegex = new Regex(skypeRegex, (RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));

                //parse what we send to skype
                return _skypeWin.SendMessageToSkypeAndWait(skypeRequest, getPartnerDNRegex, 3);
            }
        }

        /// <summary>
        /// Id of conference that this call is a part of
        /// </summary>
        /// <remarks>You can only obtain a valid conference ID for a call if the call is currently in a conference</remarks>
        public int ConferenceId
        {
            get
            {
                //set up parse string
                String skypeRequest = String.Format(CultureInfo.InvariantCulture, "GET CALL {0} CONF_ID", _callId.ToString(CultureInfo.InvariantCulture));

                //set up regular expression to parse the message that gets sent back
                String skypeRegex = String.Format(CultureInfo.InvariantCulture, "CALL {0} CONF_ID", _callId.ToString(CultureInfo.InvariantCulture));
                // The value after "CALL <id> CONF_ID" is converted with Convert.ToInt32 below, so
                // a reply that is not a plain integer throws FormatException, and a null reply
                // yields 0.
                Regex getConfIdRegex = new Regex(skypeRegex, (RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));

                //parse what we send to skype
                return Convert.ToInt32(_skypeWin.SendMessageToSkypeAndWait(skypeRequest, getConfIdRegex, 3), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The type of call
        /// </summary>
        public SkypeCallType Type
        {
            get
            {
                //set up parse string
                String skypeRequest = String.Format(CultureInfo.InvariantCulture, "GET CALL {0} TYPE", _callId.ToString(CultureInfo.InvariantCulture));

                //set up regular expression to parse the message that gets sent back
                String skypeRegex = String.Format(CultureInfo.InvariantCulture, "CALL {0} TYPE", _callId.ToString(CultureInfo.InvariantCulture));
                // The reply text is mapped to SkypeCallType below by case-insensitive invariant
                // comparison, so "incoming_pstn" and "INCOMING_PSTN" give the same result.
                Regex getTypeRegex = new Regex(skypeRegex, (RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));

                //parse what we send to skype
                String retString = _skypeWin.SendMessageToSkypeAndWait(skypeRequest, getTypeRegex, 3);

                // Any reply not among the four known type strings, including null or empty, falls
                // through to SkypeCallType.Undefined rather than throwing.
                if (String.Compare("INCOMING_PSTN", retString, true, CultureInfo.InvariantCulture) == 0)
                {
                    return SkypeCallType.IncomingPstn;
                }
                else if (String.Compare("OUTGOING_PSTN", retString, true, CultureInfo.InvariantCulture) == 0)
                {
                    return SkypeCallType.OutgoingPstn;
                }
                else if (String.Compare("INCOMING_P2P", retString, true, CultureInfo.InvariantCulture) == 0)
                {
                    return SkypeCallType.IncomingP2P;
                }
                else if (String.Compare("OUTGOING_P2P", retString, true, CultureInfo.InvariantCulture) == 0)
                {
                    return SkypeCallType.OutgoingP2P;
                }
                else
                {
                    return SkypeCallType.Undefined;
                }
            }
        }

        /// <summary>
        /// The status of a call
        /// </summary>
        public SkypeCallStatus Status
        {
            get
            {
                //set up parse string
                String skypeRequest = String.Format(CultureInfo.InvariantCulture, "GET CALL {0} STATUS", _callId.ToString(CultureInfo.InvariantCulture));

                //set up regular expression to parse the message that gets sent back
                String skypeRegex = String.Format(CultureInfo.InvariantCulture, "CALL {0} STATUS", _callId.ToString(CultureInfo.InvariantCulture));
                // The reply is mapped to SkypeCallStatus below; the branches are exact
                // whole-string comparisons, so their order does not affect the result.
                Regex getStatusRegex = new Regex(skypeRegex, (RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));

                //parse what we send to skype
                string retString = _skypeWin.SendMessageToSkypeAndWait(skypeRequest, getStatusRegex, 3);

                if (String.Compare("UNPLACED", retString, true, CultureInfo.InvariantCulture) == 0)
                {
                    return SkypeCallStatus.Unplaced;
                }
                else if (String.Compare("ROUTING", retString, true, CultureInfo.InvariantCulture) == 0)
                {
                    return SkypeCallStatus.Routing;
                }
                else if (String.Compare("EARLYMEDIA", retString, true, CultureInfo.InvariantCulture) == 0)
                {
                    return SkypeCallStatus.EarlyMedia;
                }
                else if (String.Compare("FAILED", retString, true, CultureInfo.InvariantCulture) == 0)
                {
                    return SkypeCallStatus.Failed;
                }
                else if (String.Compare("RINGING", retString, true, CultureInfo.InvariantCulture) == 0)
                {
                    return SkypeCallStatus.Ringing;
                }
                else if (String.Compare("INPROGRESS", retString, true, CultureInfo.InvariantCulture) == 0)
                {
                    return SkypeCallStatus.InProgress;
                }
                else if (String.Compare("LOCALHOLD", retString, true, CultureInfo.InvariantCulture) == 0 || String.Compare("REMOTEHOLD", retString, true, CultureInfo.InvariantCulture) == 0)
                {
                    return SkypeCallStatus.OnHold;
                }
                else if (String.Compare("FINISHED", retString, true, CultureInfo.InvariantCulture) == 0)
                {
                    return SkypeCallStatus.Finished;
                }
                else if (String.Compare("MISSED", retString, true, CultureInfo.InvariantCulture) == 0)
                {
                    return SkypeCallStatus.Missed;
                }
                else if (String.Compare("REFUSED", retString, true, CultureInfo.InvariantCulture) == 0)
                {
                    return SkypeCallStatus.Refused;
                }
                else if (String.Compare("BUSY", retString, true, CultureInfo.InvariantCulture) == 0)
                {
                    return SkypeCallStatus.Busy;
                }
                else if (String.Compare("CANCELLED", retString, true, CultureInfo.InvariantCulture) == 0)
                {
                    return SkypeCallStatus.Cancelled;
                }
                else
                {
                    // Unrecognised status strings, including null or empty replies, map to
                    // Undefined instead of throwing.
                    return SkypeCallStatus.Undefined;
                }
            }
        }

        /// <summary>
        /// Reason why a call failed
        /// </summary>
        public int FailureReason
        {
            get
            {
                //set up parse string
                String skypeRequest = String.Format(CultureInfo.InvariantCulture, "GET CALL {0} FAILUREREASON", _callId.ToString(CultureInfo.InvariantCulture));

                //set up regular expression to parse the message that gets sent back
                String skypeRegex = String.Format(CultureInfo.InvariantCulture, "CALL {0} FAILUREREASON", _callId.ToString(CultureInfo.InvariantCulture));
                // The numeric failure code returned here is the raw value; the CALL lookup in
                // SkypeError turns codes 1 to 11 into text.
                Regex getFailureReasonRegex = new Regex(skypeRegex, (RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));

                //parse what we send to skype
                return Convert.ToInt32(_skypeWin.SendMessageToSkypeAndWait(skypeRequest, getFailureReasonRegex, 3), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Subject of the call
        /// </summary>
        /// <remarks>Set initially via SkypeSendCall() command</remarks>
        public String Subject
        {
            get
            {
                //set up parse string
                String skypeRequest = String.Format(CultureInfo.InvariantCulture, "GET CALL {0} SUBJECT", _callId.ToString(CultureInfo.InvariantCulture));

                //set up regular expression to parse the message that gets sent back
                String skypeRegex = String.Format(CultureInfo.InvariantCulture, "CALL {0} SUBJECT", _callId.ToString(CultureInfo.InvariantCulture));
                Regex getSubjectRegex = new Regex(skypeRegex, (RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));

                //parse what we send to skype
                return _skypeWin.SendMessageToSkypeAndWait(skypeRequest, getSubjectRegex, 3);
            }
        }

        /// <summary>
        /// Pstn number of the call recepient
        /// </summary>
        /// <remarks>
        /// PartnerHandle may return 'echo123', but this property would return the associated PSTN number 
        /// as follows +3725555555
        /// PartnerHandle may also return a SkypeOut name such as 'bob_smith' for which this property 
        /// would return the corresponding PSTN number
        /// </remarks>
        public String PstnNumber
        {
            get
            {
                //set up parse string
                String skypeRequest = String.Format(CultureInfo.InvariantCulture, "GET CALL {0} PSTN_NUMBER", _callId.ToString(CultureInfo.InvariantCulture));

                //set up regular expression to parse the message that gets sent back
                String skypeRegex = String.Format(CultureInfo.InvariantCulture, "CALL {0} PSTN_NUMBER", _callId.ToString(CultureInfo.InvariantCulture));
                Regex getPstnRegex = new Regex(skypeRegex, (RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));

                //parse what we send to skype
                return _skypeWin.SendMessageToSkypeAndWait(skypeRequest, getPstnRegex, 3);
            }
        }

        /// <summary>
        /// The duration of a call after it has finished in seconds
        /// </summary>
        public int Duration
        {
            get
            {
                //set up parse string
                String skypeRequest = String.Format(CultureInfo.InvariantCulture, "GET CALL {0} DURATION", _callId.ToString(CultureInfo.InvariantCulture));

                //set up regular expression to parse the message that gets sent back
                String skypeRegex = String.Format(CultureInfo.InvariantCulture, "CALL {0} DURATION", _callId.ToString(CultureInfo.InvariantCulture));
                // Duration is parsed as a whole number of seconds; a non-numeric reply throws
                // FormatException.
                Regex getDurationRegex = new Regex(skypeRegex, (RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));

                //parse what we send to skype
                return Convert.ToInt32(_skypeWin.SendMessageToSkypeAndWait(skypeRequest, getDurationRegex, 3), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns additional information to Type when the call type is Pstn
        /// </summary>
        public String PstnStatus
        {
            get
            {
                //set up parse string
                String skypeRequest = String.Format(CultureInfo.InvariantCulture, "GET CALL {0} PSTN_STATUS", _callId.ToString(CultureInfo.InvariantCulture));

                //set up regular expression to parse the message that gets sent back
                String skypeRegex = String.Format(CultureInfo.InvariantCulture, "CALL {0} PSTN_STATUS", _callId.ToString(CultureInfo.InvariantCulture));
                Regex getPstnStatusRegex = new Regex(skypeRegex, (RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));

                //parse what we send to skype
                return _skypeWin.SendMessageToSkypeAndWait(skypeRequest, getPstnStatusRegex, 3);
            }
        }

        /// <summary>
        /// Event raising method for CallStatuschanged
        /// </summary>
        internal void OnCallStatusChanged()
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null test and the call cannot cause a NullReferenceException.
            CallStatusChangedEventHandler handler = CallStatusChanged;
            // A fresh empty EventArgs is passed on every raise; the event carries no status, so
            // handlers read Status themselves, which sends a new request.
            EventArgs e = new EventArgs();
            if (handler != null)
            {
                handler(this, e);
            }
        }
    
    }   //SkypeCall class

}   //namespace
