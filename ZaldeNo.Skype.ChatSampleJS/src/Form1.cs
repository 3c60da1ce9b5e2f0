/*
 * A Windows Forms window that lists contact handles from a SkypeManager in a drop-down, sends the
 * typed text as a chat message to the chosen handle, and shows each incoming chat message in a
 * message box. The constructor builds the controls first, because the contact loop fills the
 * drop-down. It then creates the SkypeManager, subscribes to its IncomingChatMessage event and
 * reads its Contacts.
 */
namespace ZaldeNo.Skype.ChatSampleJS {
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    
    
    public class Form1 : System.Windows.Forms.Form {
        
        private System.Windows.Forms.Button _sendMessage;
        
        private System.Windows.Forms.TextBox _messageTextBox;
        
        private System.Windows.Forms.ComboBox _contactsComboBox;

        private System.ComponentModel.IContainer components;
        
        public SkypeManager _skype;
        
        public Form1() {
            this.InitializeComponent();
            
            #region Creating Instance And Hooking up Events
            this._skype = new SkypeManager();
            this._skype.IncomingChatMessage += new IncomingChatMessageEventHandler(this._skype_IncomingChatMessage);
            #endregion
            
            // Adds each contact's handle in Contacts order; with no contacts the list stays empty.
            for (int i = 0; (_skype.Contacts.Length > i); i = (i + 1)) {
                SkypeUser current = this._skype.Contacts[i];
                this._contactsComboBox.Items.Add(current.Handle);
            }
            // Selecting the first handle lets Send work at once; the DropDownList style limits
            // choices to these handles.
            if ((this._contactsComboBox.Items.Count > 0)) {
                this._contactsComboBox.SelectedIndex = 0;
            }
        }

        protected override void Dispose(bool disposing) {
            if ((disposing && (this.components != null))) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent() {
            this._sendMessage = new System.Windows.Forms.Button();
            this._messageTextBox = new System.Windows.Forms.TextBox();
            this._contactsComboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // _sendMessage
            // 
            this._sendMessage.Location = new System.Drawing.Point(13, 231);
            this._sendMessage.Name = "_sendMessage";
            this._sendMessage.Size = new System.Drawing.Size(267, 23);
            this._sendMessage.TabIndex = 5;
            this._sendMessage.Text = "Send Message";
            this._sendMessage.Click += new System.EventHandler(this._sendMessage_Click);
            // 
            // _messageTextBox
            // 
            this._messageTextBox.Location = new System.Drawing.Point(13, 41);
            this._messageTextBox.Multiline = true;
            this._messageTextBox.Name = "_messageTextBox";
            this._messageTextBox.Size = new System.Drawing.Size(267, 183);
            this._messageTextBox.TabIndex = 4;
            // 
            // _contactsComboBox
            // 
            this._contactsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._contactsComboBox.FormattingEnabled = true;
            this._contactsComboBox.Location = new System.Drawing.Point(13, 13);
            this._contactsComboBox.Name = "_contactsComboBox";
            this._contactsComboBox.Size = new System.Drawing.Size(267, 21);
            this._contactsComboBox.TabIndex = 3;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this._sendMessage);
            this.Controls.Add(this._messageTextBox);
            this.Controls.Add(this._contactsComboBox);
            this.Name = "Form1";
            this.Text = "Form1";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        
        /// <summary>
        /// Event handler that is called when incoming message received
        /// </summary>
        /// <param name="sender"> sender object </param>
        /// <param name="e"> IncomingChatMessageEventArgs object with properties/methods related to the incoming chat message </param>
        public virtual void _skype_IncomingChatMessage(Object sender, IncomingChatMessageEventArgs e) {
            String caption = String.Format("Incoming message from {0}", e.Message.FromHandle);
            System.Windows.Forms.MessageBox.Show(e.Message.Body, caption);
        }
        
        private void _sendMessage_Click(Object sender, System.EventArgs e) {
            // A negative index means no handle is selected, for example when the contact list was
            // empty, so nothing is sent.
            if ((this._contactsComboBox.SelectedIndex < 0)) {
                return ;
            }
            // The selected item is a handle string added in the constructor; the text box content
            // is passed as it is.
            this._skype.SendChatMessage(this._contactsComboBox.SelectedItem.ToString(), this._messageTextBox.Text);
        }
    }
}
