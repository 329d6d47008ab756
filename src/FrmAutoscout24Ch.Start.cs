/*
 * Starts a scraping run from the form. InitializeControl loads the data list, waits for the
 * Browser field to be set and then initialises it. BtnStart_Click checks that a target list is
 * chosen, copies the form's options into Session, makes one late-bound call on FrmMenu, clears
 * earlier output, locks the option controls, resets the run counters and enables the save timers.
 * It then initialises the driver and hands over to StartScrape. Both handlers record a step number
 * so a caught exception can be logged together with the stage that failed.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Sunny.UI;

using AngleSharp;
using AngleSharp.Html.Dom;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace Obsalin
{
    public partial class FrmAutoscout24Ch : FrmWithCallBack
    {
        private static CallSite<Action<CallSite, object, Account, string>> CodeSetSite;

        /// <summary>
        /// This is async void, so callers cannot await it or observe its failures; the catch block
        /// logs them instead.
        /// </summary>
        private async void InitializeControl()
        {
            int step = 0;
            try
            {
                step = 1;
                await this.SetDataList(false);

                step = 2;
                int timeoutMs = 10000;
                for (int attempt = 0; attempt < timeoutMs / 100; attempt++)
                {
                    if (this.Browser != null)
                        break;
                    await Task.Delay(100);
                }

                step = 3;
                await this.Browser.InitBrowser();
            }
            catch (Exception ex)
            {
                this.AddLog(string.Format("", step, ex.Message), Module1.SERT("슦슁슉슀", 1593361135), true);
            }
        }
        private async void BtnStart_Click(object sender, EventArgs e)
        {
            int step = 0;
            try
            {
                step = 1;
                if (string.IsNullOrEmpty(SaveToList.Text))
                {
                    // With no list selected the handler only warns, and no Session state is
                    // changed.
                    this.ShowWarningDialog(Sunny.UI.BaseConfig<TranslationText>.Current.SelectListBeforeStart);
                }
                else
                {
                    step = 2;
                    // Disabling the button blocks a second click while setup awaits. The catch
                    // block turns it back on.
                    this.BtnProses.Enabled = false;

                    step = 3;
                    this.Session.Category = this.Category.Text;
                    // Convert.ToInt32 throws on non-numeric text. That exception lands in the
                    // catch block with step 3.
                    this.Session.TargetLimit = Convert.ToInt32(this.LimitResults.Text);
                    this.Session.IsDebug = this.IsDebug.Checked;
                    this.Session.IsLoadImage = this.IsLoadImages.Checked;

                    step = 4;
                    this.Session.LastProcess = "";
                    this.AddLog(Sunny.UI.BaseConfig<TranslationText>.Current.Starting, Module1.SERT("乇习乨乡", 1802522126), true);


                    // The argument flags mark the receiver as dynamic, Account as compile-time
                    // typed, and the third argument as a compile-time constant.
                    if (FrmAutoscout24Ch.CodeSetSite == null)
                    {
                        var args = new CSharpArgumentInfo[3];
                        args[0] = CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null);
                        args[1] = CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null);
                        args[2] = CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null);

                        FrmAutoscout24Ch.CodeSetSite = CallSite<Action<CallSite, object, Account, string>>.Create(
                            Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, "#=z35enMUTIEM$kls7sPe2whNHdVPzzFK1w==", null, typeof(FrmAutoscout24Ch), args));
                    }
                    FrmAutoscout24Ch.CodeSetSite.Target(FrmAutoscout24Ch.CodeSetSite, FrmMenu, Account, Module1.SERT("ﾅ", 1847918517));

                    this.Log.ClearData();
                    this.Result.ClearData();
                    this.Session.Targets.Clear();
                    if (this.LimitResults.Text == Module1.SERT("⻮", 1521626846))
                        this.LimitResults.Text = Module1.SERT("垳垲", 1097357186);
                    this.Session.SearchKeyword = "";
                    this.Session.Category = this.Category.Text;
                    this.Session.TargetLimit = Convert.ToInt32(this.LimitResults.Text);

                    // Both lists use the same traversal and filter, so index i in ListIds (node
                    // names) and index i in ListIdsStr (node texts) describe the same checked
                    // node.
                    this.Session.ListIds = this.SaveToList.Nodes.Descendants().Where(n => n.Checked).Select(n => n.Name).ToList();
                    this.Session.ListIdsStr = this.SaveToList.Nodes.Descendants().Where(n => n.Checked).Select(n => n.Text).ToList();
                    this.Session.IsDebug = this.IsDebug.Checked;

                    this.Category.Enabled = false;
                    this.LimitResults.Enabled = false;
                    this.SaveToList.Enabled = false;
                    this.BtnAddList.Enabled = false;
                    this.BtnRefreshList.Enabled = false;
                    this.BtnOtherOptions.Enabled = false;
                    this.BtnActions.Enabled = false;

                    this.Progres.Visible = false;
                    this.BtnExportToExcel.Visible = this.Result.Datas.Count > 0;

                    this.Session.Page = 1;
                    this.Session.ScrollKe = 1;
                    this.Session.IsProcessing = true;
                    this.Session.IsStopScroll = false;
                    this.BtnProses.Text = Sunny.UI.BaseConfig<TranslationText>.Current.Stop;

                    // The insert, update and ignore counters start at zero for each run.
                    this.Session.JmlInsert = 0;
                    this.Session.JmlUpdate = 0;
                    this.Session.JmlIgnored = 0;

                    step = 5;
                    // The timers are switched on only after Session has been filled, so their
                    // first ticks see this run's settings.
                    this.timerSaveSetting.Enabled = true;
                    this.timerSaveToDb.Enabled = true;
                    this.Session.LastUpdate = DateTime.Now;

                    this.SaveSession(false);

                    step = 6;
                    // StartScrape runs only when InitDriver returns true.
                    if (!await this.Browser.InitDriver(""))
                        return;
                    this.BtnProses.Enabled = true;
                    this.StartScrape();
                }
            }
            catch (Exception ex)
            {
                this.BtnProses.Enabled = true;
                this.AddLog(string.Format("", step, ex.Message), Module1.SERT("꾝꾪꾪꾷꾪", 1275310040), true);
            }
        }
    }
}
