using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sunny.UI;

namespace Obsalin
{
    public partial class FrmAutoscout24Ch
    {
        private UIButton BtnSetting;

        private void InitializeComponent()
        {
            components = new Container();
            MainContainer = new UISplitContainer { Dock = DockStyle.Fill };
            Tab1 = new UITabControl { Dock = DockStyle.Fill };
            TabProcess = new TabPage("Process");
            TabResult = new TabPage("Result");
            TabLogs = new TabPage("Logs");
            LblCategory = new UILabel { Text = "Category" };
            Category = new UIComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            LblSaveToList = new UILabel { Text = "Save to list" };
            SaveToList = new UIComboTreeView { Height = 90 };
            BtnAddList = new UISymbolButton { Text = "Add list" };
            BtnRefreshList = new UISymbolButton { Text = "Refresh list" };
            LblLimitResults = new UILabel { Text = "Limit results" };
            LimitResults = new UITextBox { Text = "10" };
            LblOptions = new UILabel { Text = "Options" };
            IsLoadImages = new UICheckBox { Text = "Load images" };
            IsDebug = new UICheckBox { Text = "Debug" };
            BtnProses = new UIButton { Text = BaseConfig<TranslationText>.Current.Start };
            BtnContinue = new UIButton { Text = "Continue", Visible = false };
            BtnActions = new UIButton { Text = "Actions" };
            BtnOtherOptions = new UIButton { Text = "Other options" };
            BtnSetting = new UIButton { Text = "Settings" };
            BtnExportToExcel = new UIButton { Text = "Export to Excel", Visible = false };
            Progres = new UIProcessBar { Visible = false };
            Waiting = new UIProgressIndicator { Visible = false };
            LblData = new UILabel { Dock = DockStyle.Fill };
            TimerWaiting = new Timer(components);
            MnClearCache = new ToolStripMenuItem("Clear cache");
            MnTest = new ToolStripMenuItem("Test");
            MnActions = new UIContextMenuStrip();
            MnActions.Items.AddRange(new ToolStripItem[] { MnClearCache, MnTest });

            var process = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            process.Controls.AddRange(new Control[] { LblCategory, Category, LblSaveToList, SaveToList, BtnAddList, BtnRefreshList,
                LblLimitResults, LimitResults, LblOptions, IsLoadImages, IsDebug, BtnProses, BtnContinue, BtnActions,
                BtnOtherOptions, BtnSetting, BtnExportToExcel, Progres, Waiting });
            foreach (Control control in process.Controls)
                control.Width = 260;
            TabProcess.Controls.Add(process);
            TabLogs.Controls.Add(LblData);
            Tab1.TabPages.AddRange(new[] { TabProcess, TabResult, TabLogs });
            MainContainer.Panel2.Controls.Add(Tab1);
            Controls.Add(MainContainer);
            ClientSize = new Size(1000, 620);
            MainContainer.SplitterDistance = 640;
            Text = "Autoscout24.ch";

            BtnProses.Click += BtnProses_Click;
            BtnContinue.Click += BtnContinue_Click;
            BtnAddList.Click += BtnAddList_Click;
            BtnRefreshList.Click += BtnRefreshList_Click;
            BtnExportToExcel.Click += BtnExportToExcel_Click;
            BtnActions.Click += BtnActions_Click;
            BtnOtherOptions.Click += BtnOtherOptions_Click;
            BtnSetting.Click += BtnSetting_Click;
            MnClearCache.Click += MnClearCache_Click;
            MnTest.Click += MnTest_Click;
            Category.SelectedIndexChanged += Category_SelectedIndexChanged;
            Category.SelectedIndexChanged += OpenCategoryPage;
            LimitResults.KeyDown += LimitResults_KeyDown;
            LimitResults.TextChanged += LimitResults_TextChanged;
            IsDebug.CheckedChanged += IsDebug_CheckedChanged;
            IsLoadImages.CheckedChanged += IsLoadImages_CheckedChanged;
            TimerWaiting.Tick += TimerWaiting_Tick;
        }
    }
}
