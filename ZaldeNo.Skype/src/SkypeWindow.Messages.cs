namespace ZaldeNo.Skype
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// The window messages that carry the client API: the attach handshake and WM_COPYDATA.
    /// </summary>
    internal partial class SkypeWindow
    {
        private const int WM_COPYDATA = 0x004A;

        static unsafe SkypeWindow()
        {
            // The attach message's lParam gives the outcome of the handshake.
            SKYPECONTROLAPI_ATTACH_SUCCESS = 0;
            SKYPECONTROLAPI_ATTACH_PENDING_AUTHORIZATION = 1;
            SKYPECONTROLAPI_ATTACH_REFUSED = 2;
            SKYPECONTROLAPI_ATTACH_NOT_AVAILABLE = 3;
            SKYPECONTROLAPI_ATTACH_API_AVAILABLE = 0x8001;
            // The names stay in unmanaged memory for the life of the process.
            _skypeDiscoverWindowMessage = (sbyte*)Marshal.StringToHGlobalAnsi("SkypeControlAPIDiscover").ToPointer();
            _skypeAttachWindowMessage = (sbyte*)Marshal.StringToHGlobalAnsi("SkypeControlAPIAttach").ToPointer();
        }

        /// <summary>
        /// Receives the client's attach answers and its texts.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (_attachMessage != 0 && (uint)m.Msg == _attachMessage)
            {
                int status = m.LParam.ToInt32();
                if (status == SKYPECONTROLAPI_ATTACH_SUCCESS)
                {
                    _skypeWindow = (uint)m.WParam.ToInt64();
                    _skypeAPIConnectionState = "Connected";
                }
                else if (status == SKYPECONTROLAPI_ATTACH_PENDING_AUTHORIZATION)
                {
                    _skypeAPIConnectionState = "PendingAuthorization";
                }
                else if (status == SKYPECONTROLAPI_ATTACH_REFUSED)
                {
                    _skypeAPIConnectionState = "Refused";
                }
                else if (status == SKYPECONTROLAPI_ATTACH_NOT_AVAILABLE)
                {
                    _skypeAPIConnectionState = "NotAvailable";
                }
                else if (status == SKYPECONTROLAPI_ATTACH_API_AVAILABLE)
                {
                    _skypeAPIConnectionState = "Available";
                }
                m.Result = new IntPtr(1);
                OnAPIConnectionStatusChanged(_skypeAPIConnectionState);
                return;
            }

            if (m.Msg == WM_COPYDATA && (uint)m.WParam.ToInt64() == _skypeWindow)
            {
                COPYDATASTRUCT data = (COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(COPYDATASTRUCT));
                _incomingMsgQueue.Enqueue(Marshal.PtrToStringAnsi(data.lpData));
                m.Result = new IntPtr(1);
                ProcessQueuedMessages();
                return;
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Pumps this thread's window messages, then hands on the texts that came.
        /// While a request waits, only its reply or an error is taken; the other texts stay
        /// queued in order, since their handlers may send requests and wait in turn.
        /// </summary>
        private void CheckForAndProcessNextMessage()
        {
            Application.DoEvents();
            if (_waitPattern == null)
            {
                ProcessQueuedMessages();
                return;
            }
            for (int count = _incomingMsgQueue.Count; count > 0; count--)
            {
                string text = (string)_incomingMsgQueue.Dequeue();
                SkypeApiMessage message = new SkypeApiMessage(text);
                if (_returnString == null && (_waitPattern.IsMatch(text) || message.Type == SkypeApiMessageType.ErrorMessage))
                {
                    OnAPIMessageReceived(message);
                }
                else
                {
                    _incomingMsgQueue.Enqueue(text);
                }
            }
            // The texts kept back are handed on at the next pump, once the wait has its answer.
            if (_returnString != null && _incomingMsgQueue.Count > 0)
            {
                BeginInvoke(new MethodInvoker(ProcessQueuedMessages));
            }
        }

        /// <summary>
        /// With no request waiting nothing else reads the queue, so the texts are handed on here,
        /// in the order they came.
        /// </summary>
        private void ProcessQueuedMessages()
        {
            while (_waitPattern == null && _incomingMsgQueue.Count > 0 && !IsDisposed)
            {
                OnAPIMessageReceived(new SkypeApiMessage((string)_incomingMsgQueue.Dequeue()));
            }
        }

        /// <summary>
        /// Sends a NUL-terminated text to the client as WM_COPYDATA.
        /// </summary>
        private unsafe void SendMessageToSkype(sbyte* message)
        {
            int length = 0;
            while (message[length] != 0)
            {
                length++;
            }

            COPYDATASTRUCT data = new COPYDATASTRUCT();
            data.dwData = IntPtr.Zero;
            data.cbData = length + 1;
            data.lpData = new IntPtr(message);
            UnsafeNativeMethods.SendMessageA(new IntPtr(_skypeWindow), WM_COPYDATA, this.Handle, ref data);
        }
    }

    /// <summary>
    /// The data that WM_COPYDATA carries.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }

    /// <summary>
    /// The Windows calls that reach the client.
    /// </summary>
    internal static class UnsafeNativeMethods
    {
        [DllImport("user32.dll")]
        internal static extern unsafe uint RegisterWindowMessageA(sbyte* lpString);

        [DllImport("user32.dll")]
        internal static extern int PostMessageA(int hWnd, uint Msg, uint wParam, int lParam);

        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessageA(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        [DllImport("kernel32.dll")]
        internal static extern void Sleep(uint dwMilliseconds);
    }
}
