/*
 * Prepares the form when it loads and offers to resume an unfinished session. Resuming binds the
 * stored logs and results to the views, sends the result count to the menu form and starts the
 * browser driver. Declining resets every session field first. Both paths turn on the save timer
 * before the driver starts. The file also has helpers that show the wait timer and reset the
 * progress bar.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.CSharp.RuntimeBinder;
using Sunny.UI;

namespace Obsalin
{
    public partial class FrmAutoscout24Ch : FrmWithCallBack
    {
        #region Load
        private async void FrmAutoscout24Ch_Load()
        {
            BtnProses.Enabled = true;
            BtnActions.Enabled = true;
            AddLog(BaseConfig<TranslationText>.Current.ReadyToStart, "Waiting...", true);
            if (IsLastSessionNotCompleted)
            {
                // The flag is cleared before the dialog, so the question is asked only once even
                // if the user declines.
                IsLastSessionNotCompleted = false;
                var isCompleted = ShowAskDialog(a15.da13.s("QtJuqdbHQSyYOyHndfpnjaGA75dQAb9N2X7+CNFInI62mAsbya5w4waILkzO/9EP"),
                    BaseConfig<TranslationText>.Current.SessionNotCompleted.Replace(a15.da13.s("NzKIySLe6Mo+/r2GgMrNB3XQEZEvPTuDzf6DLWXZSbE36+LnC5swd8uRPkvKa54F"), ToolName), UIStyle.Orange, true);
                if (isCompleted)
                {
                    BtnContinue.Visible = true;
                    // The saved lists become the views' data, and AdaPerubahan is set after each
                    // assignment.
                    Log.Datas = Session.Logs;
                    Log.AdaPerubahan = true;
                    Result.Datas = Session.Results;
                    Result.AdaPerubahan = true;
                    // The dynamic call site is built only on first use and then reused. It invokes
                    // a member on FrmMenu with the Account and the result count as a string, and
                    // discards the result.
                    if (AccountNameCallSites.NameSetSite == null) AccountNameCallSites.NameSetSite = CallSite<Action<CallSite, object, Account, string>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, a15.da13.s("ER/DbOoXYPGFjqzIEvT8vkelxu7AOAT5/uxBApGdhBc="), null, typeof(FrmAutoscout24Ch), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
                    AccountNameCallSites.NameSetSite.Target(AccountNameCallSites.NameSetSite, FrmMenu, Account, Result.Datas.Count.ToString());
                    timerSaveSetting.Enabled = true;

                    await Browser.InitDriver("");
                }
                else
                {
                    BtnContinue.Visible = false;
                    // Paging and scrolling restart at 1 and every list is replaced with an empty
                    // one, so nothing from the old run stays bound to the views.
                    Session.Page = 1;
                    Session.ScrollKe = 1;
                    Session.IsProcessing = false;
                    Session.IsStopScroll = false;
                    Session.Targets = new List<LeadTarget>();
                    Session.Logs = new List<Log>();
                    Session.Results = new List<Lead>();
                    Log.Datas = Session.Logs;
                    Log.AdaPerubahan = true;
                    Result.Datas = Session.Results;
                    Result.AdaPerubahan = true;
                    Session.LastUpdate = DateTime.UtcNow;
                    timerSaveSetting.Enabled = true;
                    await Browser.InitDriver("");
                }
            }
        }
        private async Task<bool> GetLogin()
        {
            int AttemptIndex = 0;
            var Completed = false;
            try
            {
            }
            catch (Exception ex)
            {
                // The attempt index and the exception message go into the log. Completed is still
                // false here, so the method returns false.
                AddLog(string.Format(a15.da13.s("b9DhWuXNRMq2KPJ89gzyOw=="), AttemptIndex, ex.Message), a15.da13.s("Zk98MIaB0ivj3NlSbyZ65w=="), true);
            }
            return Completed;
        }
        #endregion

        #region Timer
        public void StartTimerWaiting(int inSecond)
        {
            Waiting.Visible = true;
            // The seconds are converted to milliseconds, so 5 becomes 5000.
            TimerWaiting.Interval = inSecond * 1000;
            TimerWaiting.Start();
        }
        #endregion

        public void StartProgress(int Total)
        {
            // Value is set to 0 before Maximum changes, so the bar always starts empty.
            Progres.Value = 0;
            Progres.Maximum = Total;
            Progres.Visible = true;
        }
    }
}
