/*
 * Starts a SkypeManager, attaches MyIncomingChatMessageEventHandler to its IncomingChatMessage
 * event, then keeps this thread pumping window messages every 50 ms until _close becomes true.
 */
using ZaldeNo.Skype;
using System;
using System.Windows.Forms;

namespace ZaldeNo.Skype.ConsoleServerSampleJS {
    [com.ms.vjsharp.cor.JavaFlags(32)]
    public partial class ConsoleServer {
        /// <summary>
        /// Stops the Run loop once true; Run resets it to false before looping, so a true set
        /// earlier is lost.
        /// </summary>
        private bool _close;
        private SkypeManager _skype;
        public virtual void Run() {
            Console.WriteLine("Starting server...");
            this._skype = new SkypeManager();
            this._skype.IncomingChatMessage += new IncomingChatMessageEventHandler(MyIncomingChatMessageEventHandler);
            this._close = false;
            while (!this._close) {
                // Handles pending window messages on this thread between sleeps.
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
        }
        [com.ms.vjsharp.cor.JavaFlags(0)]
        public ConsoleServer() {
        }
        [com.ms.vjsharp.cor.JavaFlags(4227077)]
        [com.ms.vjsharp.cor.JavaThrownExceptions("1;java/lang/CloneNotSupportedException;")]
        public virtual System.Object MemberwiseClone() {
            // The result of this call is discarded; the returned copy comes from
            // base.MemberwiseClone.
            com.ms.vjsharp.lang.ObjectImpl.clone(this);
            return base.MemberwiseClone();
        }
        [com.ms.vjsharp.cor.JavaFlags(4227073)]
        public override System.String ToString() {
            return com.ms.vjsharp.lang.ObjectImpl.jloToString(this);
        }
    }
}
