/*
 * Shows a window that lists contact handles and places or answers calls through SkypeManager. The
 * constructor builds the controls, subscribes to IncomingCall, then fills the list from Contacts.
 * The button calls the selected handle, and an incoming call raises a Yes/No box that answers or
 * hangs up.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZaldeNo.Skype.CallSampleJS
{
  public class Form1 : Form
  {
    private System.Windows.Forms.Button StartCallButton;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.ListBox _contactsListBox;
    private System.ComponentModel.IContainer components;
    private SkypeManager _skype;

    public Form1()
    {
      // Must run before the loop below, which adds items to the list box created here.
      InitializeComponent();
      _skype = new SkypeManager();
      _skype.IncomingCall += new IncomingCallEventHandler(_skype_IncomingCall);
      // The list is filled only once, so contacts added later never appear in it.
      foreach (var user in _skype.Contacts)
        _contactsListBox.Items.Add(user.Handle);
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      StartCallButton = new System.Windows.Forms.Button();
      groupBox1 = new System.Windows.Forms.GroupBox();
      _contactsListBox = new System.Windows.Forms.ListBox();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // StartCallButton
      // 
      this.StartCallButton.Location = new System.Drawing.Point(13, 233);
      this.StartCallButton.Name = "StartCallButton";
      this.StartCallButton.Size = new System.Drawing.Size(267, 23);
      this.StartCallButton.TabIndex = 3;
      this.StartCallButton.Text = "Start Call";
      this.StartCallButton.Click += new System.EventHandler(this.StartCallButton_Click);
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this._contactsListBox);
      this.groupBox1.Location = new System.Drawing.Point(12, 10);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(268, 216);
      this.groupBox1.TabIndex = 2;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Contacts";
      // 
      // _contactsListBox
      // 
      this._contactsListBox.FormattingEnabled = true;
      this._contactsListBox.Location = new System.Drawing.Point(7, 20);
      this._contactsListBox.Name = "_contactsListBox";
      this._contactsListBox.Size = new System.Drawing.Size(255, 186);
      this._contactsListBox.TabIndex = 0;
      // 
      // Form1
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(292, 266);
      this.Controls.Add(this.StartCallButton);
      this.Controls.Add(this.groupBox1);
      this.Name = "Form1";
      this.Text = "Call Sample";
      this.groupBox1.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    public virtual void _skype_IncomingCall(object sender, IncomingCallEventArgs e) {
      string question = string.Format("Incoming call from {0}", e.Call.PartnerDisplayName);
      // The box blocks until answered, and any result other than Yes hangs up.
      if (!MessageBox.Show(question, "Accept?", MessageBoxButtons.YesNo).Equals(DialogResult.Yes))
        e.Call.HangUp();
      else
        e.Call.Answer();
    }

    private void StartCallButton_Click(object sender, EventArgs e) {
      // With nothing selected the index is -1 and SelectedItem would be null.
      if (_contactsListBox.SelectedIndex < 0)
        return;
      // Items hold the contact handles added in the constructor, so this text is the handle to
      // call.
      var user = _contactsListBox.SelectedItem.ToString();
      _skype.Call(user);
    }
  }
}
