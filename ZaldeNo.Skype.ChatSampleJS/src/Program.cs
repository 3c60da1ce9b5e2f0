/*
 * Starts the application by enabling visual styles, then runs Form1 as the main window until it
 * closes.
 */
namespace ZaldeNo.Skype.ChatSampleJS {
    using System;
    using System.Windows.Forms;
    
    
    public class Program {

        [System.STAThread()]
        public static void Main(System.String[] args) {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.Run(new Form1());
        }
    }
}
