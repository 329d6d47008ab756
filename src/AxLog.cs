/*
 * Keeps a list of log entries and shows them on a one-second timer: up to the newest 100 as lines
 * in a label, and the newest message in a status control. Callers change Datas and set
 * AdaPerubahan, and the tick redraws only when that flag is set, so UI updates are batched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Obsalin
{
    /// <summary>Shows the session's log: the newest lines in a label, the newest message in the host's status.</summary>
    public class AxLog
    {
        public List<Log> Datas = new List<Log>();
        public bool AdaPerubahan;
        private readonly Control Status;
        private readonly Control Label;
        private readonly Timer Timer = new Timer { Interval = 1000 };

        public AxLog(Control status, Control label)
        {
            Status = status;
            Label = label;
            Timer.Tick += OnTick;
            Timer.Start();
        }

        /// <summary>
        /// Formats a copy of the list as one line per entry: time, type and message.
        /// </summary>
        private IEnumerable<string> Lines => Datas.ToList().Select(l => $"{l.Time:HH:mm:ss} [{l.Type}] {l.Message}");

        private void OnTick(object sender, EventArgs e)
        {
            if (!AdaPerubahan)
                return;
            AdaPerubahan = false;
            // Newest first; with 250 entries the label shows entries 250 down to 151.
            Label.Text = string.Join(Environment.NewLine, Lines.Reverse().Take(100));
            if (Status != null && Datas.Count > 0)
                Status.Text = Datas.Last().Message;
        }

        public void ClearData()
        {
            Datas.Clear();
            AdaPerubahan = true;
        }

        /// <summary>
        /// Writes every line, oldest first, and replaces log.txt in the sessions folder.
        /// </summary>
        public Task SaveData() => Task.Run(() => File.WriteAllLines($"{App.PathSessions}log.txt", Lines));

        public void Stop() => Timer.Stop();
    }
}
