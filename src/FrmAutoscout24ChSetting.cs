/*
 * Shows the session's settings in a property grid and writes them back on OK. Render must run
 * before the form is shown: it puts a copy, made by a JSON round trip, into the grid, so edits
 * change only that copy. OK swaps the copy into the session and sets IsOK, while Cancel closes and
 * leaves the session unchanged.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using Sunny.UI;

namespace Obsalin
{
    /// <summary>Edits a copy of the session's settings; OK puts the copy back into the session.</summary>
    public class FrmAutoscout24ChSetting : UIForm
    {
        private readonly AppSession Session;
        private readonly PropertyGrid Grid = new PropertyGrid { Dock = DockStyle.Fill };
        private readonly UIButton BtnOK = new UIButton { Text = "OK", Dock = DockStyle.Bottom };
        private readonly UIButton BtnCancel = new UIButton { Text = "Cancel", Dock = DockStyle.Bottom };
        public bool IsOK;

        public FrmAutoscout24ChSetting(AppSession session)
        {
            Session = session;
            Text = "Settings";
            ClientSize = new System.Drawing.Size(420, 400);
            Controls.AddRange(new Control[] { Grid, BtnOK, BtnCancel });
            BtnOK.Click += BtnOK_Click;
            BtnCancel.Click += (s, e) => Close();
        }

        public void Render() =>
            Grid.SelectedObject = JsonConvert.DeserializeObject<AppSettings>(JsonConvert.SerializeObject(Session.Cfg));

        private void BtnOK_Click(object sender, EventArgs e)
        {
            // Replaces the whole settings object, so any reference to the previous object keeps
            // the old values.
            Session.Cfg = (AppSettings)Grid.SelectedObject;
            IsOK = true;
            Close();
        }
    }
}
