/*
 * Makes a Windows Forms window the endpoint for Skype's window-message API. It registers the
 * discover and attach messages, broadcasts discovery with its own handle, and polls
 * CheckForAndProcessNextMessage until the connection state changes or a tick-count deadline
 * passes. SendMessageToSkypeAndWait sends a command and sets _waitPattern and _returnString;
 * OnAPIMessageReceived fills _returnString when a matching or error reply arrives, and the wait
 * then cuts leading words off that reply with a generated regex. Replies that no wait claims are
 * raised through ApiOutOfBandMessageReceived, and status changes lead to reconnection, protocol
 * negotiation or ApiConnectionStatusChanged. Only one wait can be active at a time, because the
 * pattern and result are single fields.
 */
namespace ZaldeNo.Skype
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Diagnostics;
    using Microsoft.Win32;
	/// <summary>
	/// Summary description for SkypeWindow.
	/// </summary>
	internal partial class SkypeWindow : System.Windows.Forms.Form
	{
        /// <summary>
        /// Win32 target handle that makes PostMessage deliver to every top-level window, so
        /// discovery reaches the Skype window without knowing its handle.
        /// </summary>
        private const int HWND_BROADCAST = 0xFFFF;

        private static int SKYPECONTROLAPI_ATTACH_SUCCESS;
        private static int SKYPECONTROLAPI_ATTACH_PENDING_AUTHORIZATION;
        private static int SKYPECONTROLAPI_ATTACH_REFUSED;
        private static int SKYPECONTROLAPI_ATTACH_NOT_AVAILABLE;
        private static int SKYPECONTROLAPI_ATTACH_API_AVAILABLE;
        /// <summary>
        /// Null-terminated ANSI names passed to RegisterWindowMessageA in Connect; both must be set
        /// before Connect runs.
        /// </summary>
        private static unsafe sbyte* _skypeDiscoverWindowMessage;
        private static unsafe sbyte* _skypeAttachWindowMessage;

        /// <summary> Required designer variable. </summary>
		private System.ComponentModel.Container components = null;
				
		private IntPtr hInit_ProcessHandle = IntPtr.Zero;
		private ValueType acInit_WindowClassName = null;
        private uint _skypeWindow;
        private uint _discoverMessage;
        private uint _attachMessage;
        /// <summary>
        /// Connection state compared case-insensitively against "Disconnected",
        /// "PendingAuthorization" and "Connected"; Connect resets it to "Disconnected" before each
        /// attempt.
        /// </summary>
        private string _skypeAPIConnectionState;
        private string _skypeVersion;

        private int _timeOutValue;
        /// <summary>
        /// Absolute Environment.TickCount deadline written by StartTimer and read by IsTimeOut;
        /// both wait loops share it.
        /// </summary>
        private int _endTime;
        private bool _timeout;

        private Queue _incomingMsgQueue;
        /// <summary>
        /// Reply slot for the active wait: SendMessageToSkypeAndWait clears it,
        /// OnAPIMessageReceived fills it, and a non-null value ends the wait loop.
        /// </summary>
        private string _returnString;
        /// <summary>
        /// Non-null only while SendMessageToSkypeAndWait is waiting; every exit path from that
        /// method sets it back to null so later messages count as out of band.
        /// </summary>
        private Regex _waitPattern;

        private int _protocol;

		
		public SkypeWindow() 
		{
            // If construction fails, the base form is disposed before the exception is rethrown,
            // so a half-built window does not keep its resources.
            try
            {
                //
                // Required for Windows Form Designer support
                //
                InitializeComponent();

                _incomingMsgQueue = new Queue();
                // Default wait of 10,000 ms (10 seconds), used by Connect() and by every
                // SendMessageToSkypeAndWait call.
                _timeOutValue = 10000;

                _returnString = null;
                _waitPattern = null;
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
		}

		/// <summary> Clean up any resources being used. </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only on an explicit Dispose; the finalizer path goes
			// straight to the base class.
			if( disposing )
			{
				try
				{
					
					if (components != null) 
					{
                        components.Dispose();
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
			else
			{
				base.Dispose(disposing);
			}
		}

        private unsafe string Connect(int timeoutInMilliseconds)
        {
            _skypeAPIConnectionState = "Disconnected";

            // RegisterWindowMessageA returns the same system-wide id for the same string in every
            // process, so Skype and this window agree on the message numbers.
            _discoverMessage = UnsafeNativeMethods.RegisterWindowMessageA(_skypeDiscoverWindowMessage);
            System.Diagnostics.Debug.WriteLine(_discoverMessage.ToString("X8"));

            _attachMessage = UnsafeNativeMethods.RegisterWindowMessageA(_skypeAttachWindowMessage);
            System.Diagnostics.Debug.WriteLine(_attachMessage.ToString("X8"));

            // First we try discovering the API by posting this message,
            // then we wait for a response by calling CheckForAndProcessNextMessage
			System.Diagnostics.Debug.WriteLine(this.Handle.ToString("X8"));

            // Broadcasts discovery with this window's handle in wParam; a zero return from
            // PostMessageA means the post failed, and this is reported as Skype being unavailable.
            if (UnsafeNativeMethods.PostMessageA(HWND_BROADCAST, _discoverMessage, (uint)(this.Handle.ToInt32()), 0) == 0)
            {
                throw new SkypeNotAvailableException("PostMessage failed.");
            }
            StartTimer(timeoutInMilliseconds);

            // Only CheckForAndProcessNextMessage can change _skypeAPIConnectionState inside this
            // loop; the loop exits as soon as the state is neither "Disconnected" nor
            // "PendingAuthorization".
            while (true)
            {
                bool timeout = IsTimeOut();
                _timeout = timeout;
                // A timeout is ignored while authorization is pending, so the loop keeps waiting
                // for as long as the user takes to answer Skype's prompt.
                if (timeout && string.Compare(_skypeAPIConnectionState, "PendingAuthorization", true) != 0)
                {
                    break;
                }

                // We should replace this with a modal window and do it in the 
                // classic pump mode, instead of calling it here.
                CheckForAndProcessNextMessage();

                // Sleep(0) gives up the rest of the time slice so this polling loop does not hold
                // the CPU.
                UnsafeNativeMethods.Sleep(0);

                if (string.Compare(_skypeAPIConnectionState, "Disconnected", true) != 0 && string.Compare(_skypeAPIConnectionState, "PendingAuthorization", true) != 0)
                {
                    return _skypeAPIConnectionState;
                }
            }

            // Reached only on timeout while the state was not pending authorization.
            return "Disconnected";
        }

        public string Connect()
        {
            // A "Disconnected" answer leads to ConnectedToSkype, which tries once more and then
            // tries to launch Skype; the first answer is still returned.
            string answer = this.Connect(_timeOutValue);
            if (string.Compare(answer, "Disconnected", true) == 0)
            {
                ConnectedToSkype();
            }

            return answer;
        }

        public string SkypeApiState
        {
            get
            {
                return _skypeAPIConnectionState;
            }
        }

        public int Timeout
        {
            get
            {
                return _timeOutValue;
            }

            set
            {
                // Zero or negative values are ignored, so for example Timeout = 0 keeps the
                // previous value.
                if (value > 0)
                {
                    _timeOutValue = value;
                }
            }
        }

        /// <summary>
        /// Sends message and waits until a reply matches pattern or an error arrives, then returns
        /// the reply minus its first resultIndexStart words. For example, with resultIndexStart 3
        /// and the reply "USER u1 FULLNAME A B", the built regex is ^\S+\s+\S+\s+\S+\s+(.+)$ and
        /// the result is "A B".
        /// </summary>
        public string SendMessageToSkypeAndWait(string message, Regex pattern, int resultIndexStart, bool toEnd)
        {
            _waitPattern = pattern;
            _returnString = null;
            System.Diagnostics.Debug.WriteLine("===SMandWait Start==================================================");
            SendMessageToSkype(message);

            // The deadline starts after the send, so the full timeout applies to waiting for the
            // reply.
            StartTimer(_timeOutValue);

            while (true)
            {
                bool timeout = IsTimeOut();
                _timeout = timeout;
                if (timeout)
                {
                    break;
                }

                // Replies reach _returnString only through OnAPIMessageReceived while this loop
                // calls CheckForAndProcessNextMessage.
                CheckForAndProcessNextMessage();

                if (_returnString != null)
                {
                    break;
                }
            }

            if (_returnString == null)
            // we exited without getting a message of any type
            {
                _waitPattern = null;
                throw new SkypeNotAvailableException("Communication timeout. This often occurs when Skype is not running, or if Skype is unable to connect to its server.");
            }
            else
            // We received something - but is it an error or a valid answer
            {
                // resultParts is used only to bound resultIndexStart and to find "FAILUREREASON"
                // as the third token; the answer itself is cut out by the regex.
                char[] seps = " ,".ToCharArray();

                string[] resultParts = _returnString.Split(seps);

                // _returnString may hold an error reply rather than a match, so the pattern is
                // tested again to tell the two apart.
                if (_waitPattern.IsMatch(_returnString))
                {
                    _waitPattern = null;
                    if (resultIndexStart > resultParts.Length)
                    {
                        throw new SkypeApiMessageException("SendMessageToSkypeAndWait: resultIndexEnd too large.");
                    }
                    StringBuilder answerPattern = new StringBuilder("^");

                    // Each pass adds one "word then whitespace" step, so runs of spaces between
                    // words are skipped as well as single ones.
                    for (int i = 0; i < resultIndexStart; i++)
                    {
                        answerPattern.AppendFormat(@"\S+\s+", resultParts[i]);
                    }

                    // The final group takes everything after the skipped words, including any
                    // later spaces and commas.
                    answerPattern.Append(@"(.+)$");

                    Regex answerRegex = new Regex(answerPattern.ToString());

                    Match answer = answerRegex.Match(_returnString);
                    if (answer.Success)
                    {
                        if (answer.Groups.Count >= 2)
                        {
                            _returnString = answer.Groups[1].Captures[0].Value;

                            System.Diagnostics.Debug.WriteLine(string.Format("returnString: {0}", _returnString));
                            System.Diagnostics.Debug.WriteLine("===SMandWait End==================================================");
                            return _returnString;
                        }
                    }
                    throw new SkypeApiMessageException("Error parsing incoming message.");
                }
                else if (_returnString.StartsWith("ERROR") || (string.Compare(resultParts[2], "FAILUREREASON", true) == 0))
                // an error message was received.
                {
                    System.Diagnostics.Debug.WriteLine(string.Format("errorString: {0}", _returnString));
                    _waitPattern = null;
                    System.Diagnostics.Debug.WriteLine("===SMandWait End==================================================");
                    throw new SkypeErrorMessageException(_returnString);
                }
                else
                {
                    // some completely unknown/unexpected answer returned
                    System.Diagnostics.Debug.WriteLine("Unexpected results.");
                    System.Diagnostics.Debug.WriteLine("===SMandWait End==================================================");
                    _waitPattern = null;
                    throw new SkypeApiMessageException("SendMessageToSkypeAndWait: Unexpected results received from SkypeApi");
                }
            }
        }

        /// <summary>
        /// Same as the four-argument overload, with false for toEnd.
        /// </summary>
        public string SendMessageToSkypeAndWait(string message, Regex pattern, int resultIndexStart)
        {
            return SendMessageToSkypeAndWait(message, pattern, resultIndexStart, false);
        }

        /// <summary>
        /// Copies the string to unmanaged ANSI memory for the pointer overload, and frees the copy
        /// after that call returns.
        /// </summary>
        public void SendMessageToSkype(string message)
        {
            unsafe
            {
                // copy the message into unmanaged ANSI memory
                IntPtr ptr = Marshal.StringToHGlobalAnsi(message);

                sbyte* ptr2 = ((sbyte*)(ptr.ToPointer()));

                SendMessageToSkype(ptr2);

                // release the memory
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Decides where an incoming message goes: to the active wait, if it matches the wait's
        /// pattern or is an error, or otherwise to the out-of-band event.
        /// </summary>
        private void OnAPIMessageReceived(SkypeApiMessage msg)
        {
            // there are two options:
            // 1) someone is interested in the response (_waitPattern != null)
            // 2) there is no one waiting, so the message will be sent to handler
            // 
            // second thing: either we received a message or a request for readiness
            if (_waitPattern != null)
            {
                // First: check if this message corresponds to the one waiting for
                if (_waitPattern.IsMatch(msg.Message))
                {
                    System.Diagnostics.Debug.WriteLine(string.Format("OMR_Waiting_Results: {0}", msg.Message));
                    _returnString = msg.Message;
                }
                else if (msg.Type == SkypeApiMessageType.ErrorMessage)
                {
                    System.Diagnostics.Debug.WriteLine(string.Format("OMR_Waiting_Error: {0}", msg.Message));
                    _returnString = msg.Message;
                }
                else        // someone is waiting, but the message was out of sequence
                {
                    System.Diagnostics.Debug.WriteLine(string.Format("OMR_NotWaiting_OutOfBand: {0}", msg.Message));
                    // A non-matching message leaves the current wait running; it is passed to
                    // out-of-band handlers.
                    this.OnApiOutOfBandMessageReceived(msg);
                }
            }
            else                    // normal (out of band) message received
            {
                System.Diagnostics.Debug.WriteLine(string.Format("OMR_NotWaiting_OutOfBand: {0}", msg.Message));
                // SendMessageToSkypeAndWait clears _returnString before each send, so this value
                // is replaced when the next wait begins.
                _returnString = "ERROR";
                this.OnApiOutOfBandMessageReceived(msg);
            }
        }

        /// <summary>
        /// "Available" starts a new attach attempt. "Connected" first negotiates protocol 3 and
        /// then raises the event. "Disconnected" is only raised, and any other status is ignored.
        /// </summary>
        private void OnAPIConnectionStatusChanged(string status)
        {
            if (string.Compare("Available", status, true) == 0)
            {
                this.Connect();
            }
            else if (string.Compare("Connected", status, true) == 0)
            {
                // Runs a blocking SendMessageToSkypeAndWait before subscribers hear "Connected",
                // so they see a negotiated protocol.
                this.SetProtocol(3);
                this.OnApiConnectionStatusChanged(status);
            }
            else if (string.Compare("Disconnected", status, true) == 0)
            {
                this.OnApiConnectionStatusChanged(status);
            }
        }


        /// <summary>
        /// Sends "PROTOCOL n" and stores the version Skype replies with. For example, the reply
        /// "PROTOCOL 3" with resultIndexStart 1 yields "3", and _protocol becomes 3; any reply that
        /// does not convert to a number raises SkypeApiMessageException.
        /// </summary>
        private void SetProtocol(int number)
        {
            // Once Skype is in control, we should exchange versions and tell Skype what protocol to use
            string message = string.Format("PROTOCOL {0}", number);
            Regex pattern = new Regex(@"PROTOCOL [0-9]+");

            string result = SendMessageToSkypeAndWait(message, pattern, 1);

            char[] seps = " ,".ToCharArray();
            string[] resultParts = result.Split(seps);

            try
            {
                _protocol = Convert.ToInt32(resultParts[0], System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                throw new SkypeApiMessageException("Protocol: conversion failed.");
            }
        }

        /// <summary>
        /// Returns true when already connected, or when a new attempt connects. Otherwise it
        /// launches Skype from the SkypePath value under HKCU\SOFTWARE\Skype\Phone and returns true
        /// without waiting for it to attach.
        /// </summary>
        bool ConnectedToSkype()
        {
            // If we're connected, we're connected. Otherwise, let's make a connection attempt and start Skype if that fails
            if (string.Compare(_skypeAPIConnectionState, "Connected", true) == 0)
            {
                return true;
            }

            if (string.Compare(Connect(_timeOutValue), "Connected", true) == 0)
            {
                return true;
            }
            else
            {
                RegistryKey skypeKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Skype\Phone");

                if (skypeKey == null)
                {
                    throw new SkypeNotAvailableException("Skype is not installed correctly.");
                }

                string setting = (string)skypeKey.GetValue("SkypePath");
                // The key is closed before the path is checked, so both the success and the
                // failure path release it.
                skypeKey.Close();

                if (setting != null)
                {
                    // execute skype!
                    Process.Start(setting);
                    return true;
                }
                else
                {
                    throw new SkypeNotAvailableException("Skype is not installed correctly.");
                }
            }
        }

        private void StartTimer(int timeout)
        {
            // For example, a TickCount of 5,000 and a timeout of 10,000 give an _endTime of
            // 15,000.
            _endTime = Environment.TickCount + timeout;
        }

        private bool IsTimeOut()
        {
            // The comparison is strict, so the deadline counts as passed only once TickCount is
            // beyond _endTime.
            if (Environment.TickCount > _endTime)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.Size = new System.Drawing.Size(300,300);
			this.Text = "MessageWindow";
		}
		#endregion
        #region SkypeWindow Events

        internal event SkypeApiConnectionEventHandler ApiConnectionStatusChanged;
		/// <summary>
		/// Raises the event with this window as sender, and only when at least one handler is
		/// attached.
		/// </summary>
		protected void OnApiConnectionStatusChanged(string status)
		{
			if (this.ApiConnectionStatusChanged != null)
			{
				ApiConnectionStatusChanged(this, new SkypeApiConnectionEventArgs(status));
			}
		}

        internal event SkypeApiOutOfBandMessageEventHandler ApiOutOfBandMessageReceived;
        /// <summary>
        /// Wraps the message in event args; it is raised both for replies that no wait is looking
        /// for and for messages that arrive when nothing is waiting.
        /// </summary>
        private void OnApiOutOfBandMessageReceived(SkypeApiMessage message)
		{
			if (this.ApiOutOfBandMessageReceived != null)
			{
                ApiOutOfBandMessageReceived(this, new SkypeApiOutOfBandMessageEventArgs(message));
			}
		}
        #endregion
	}
}
