using System;
using System.Globalization;

namespace ZaldeNo.Skype.ConsoleServerSampleJS {
    public partial class ConsoleServer {
        /// <summary>
        /// Writes each incoming message to the console; the text "close" also ends Run's loop.
        /// </summary>
        public virtual void MyIncomingChatMessageEventHandler(System.Object sender, IncomingChatMessageEventArgs e) {
            string body = e.Message.Body;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: {1}", e.Message.FromHandle, body));
            if (body == "close") {
                this._close = true;
            }
        }
    }
}
