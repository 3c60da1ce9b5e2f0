/*
 * Starts the desktop UI and blocks in Form1's message loop until it closes.
 */
using System;
using System.Windows.Forms;

namespace ZaldeNo.Skype.CallSampleJS
{
  public class Program
  {
    [STAThread]
    public static void Main(string[] args) {
      // Runs before Form1 is created so its controls get visual styles.
      Application.EnableVisualStyles();
      Application.Run(new Form1());
    }
  }
}
