/*
 * Holds the gathered leads and mirrors them into a read-only grid placed in the host control.
 * Callers change Datas and set AdaPerubahan, and a one-second timer rebinds the grid only when
 * that flag is set. Double-clicking a row raises OpenUrl with that lead's address. The list can
 * also be saved as JSON or exported to an Excel file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using MiniExcelLibs;
using Newtonsoft.Json;

namespace Obsalin
{
    /// <summary>Shows the gathered leads in a grid, saves and exports them.</summary>
    public class AxScrape
    {
        public List<Lead> Datas = new List<Lead>();
        public bool AdaPerubahan;
        public bool IsAllowSaveToFile;
        public event EventHandler<string> OpenUrl;
        private readonly DataGridView Grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        private readonly Timer Timer = new Timer { Interval = 1000 };

        public AxScrape(Control host)
        {
            host.Controls.Add(Grid);
            Grid.CellDoubleClick += (s, e) =>
            {
                // Header cells report row index -1 and are ignored.
                if (e.RowIndex >= 0)
                    OpenUrl?.Invoke(this, ((Lead)Grid.Rows[e.RowIndex].DataBoundItem).Url);
            };
            Timer.Tick += (s, e) =>
            {
                if (!AdaPerubahan)
                    return;
                AdaPerubahan = false;
                // Binds a copy of the list, so the grid shows the leads as they were at this tick.
                Grid.DataSource = Datas.ToList();
            };
            Timer.Start();
        }

        public Task SaveData() => Task.Run(() =>
        {
            // Nothing is written unless IsAllowSaveToFile is set; otherwise the task simply
            // completes.
            if (IsAllowSaveToFile)
                File.WriteAllText($"{App.PathSessions}results.json", JsonConvert.SerializeObject(Datas, Formatting.Indented));
        });

        public void ExportData(string fileName)
        {
            // With no file name given, the user picks one, and cancelling the dialog exports
            // nothing.
            if (string.IsNullOrEmpty(fileName))
                using (var dialog = new SaveFileDialog { Filter = "Excel|*.xlsx", FileName = "results.xlsx" })
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return;
                    fileName = dialog.FileName;
                }
            MiniExcel.SaveAs(fileName, Datas, overwriteFile: true);
        }

        public void ClearData()
        {
            Datas.Clear();
            AdaPerubahan = true;
        }

        public void Stop() => Timer.Stop();
    }
}
