/*
 * Starts the tool window for one account taken from the command line, or for a demo account with
 * id 1.
 */
using System;
using System.Windows.Forms;

namespace Obsalin
{
    /// <summary>Example host: runs the tool window as the menu program does.</summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // The arguments are id, code and name, in that order; a non-numeric id makes int.Parse
            // throw.
            var account = new Account
            {
                Id = args.Length > 0 ? int.Parse(args[0]) : 1,
                Code = args.Length > 1 ? args[1] : "demo",
                Name = args.Length > 2 ? args[2] : "demo",
                Status = new Label()
            };
            var form = new FrmAutoscout24Ch(account, new FrmMenu());
            form.ResetCount();
            // Start runs once the window is first shown, and Stop runs when it closes.
            form.Shown += (s, e) => form.Start();
            form.FormClosed += (s, e) => form.Stop();
            Application.Run(form);
        }
    }
}
