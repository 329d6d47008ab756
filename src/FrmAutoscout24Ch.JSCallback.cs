/*
 * Handles a callback from page script by dumping the current page HTML for debugging, then running
 * the step method that matches Step, logging errors instead of throwing.
 */
using Newtonsoft.Json;
using System;
using System.Windows.Forms;

namespace Obsalin
{
    public partial class FrmAutoscout24Ch : FrmWithCallBack
    {
        private async void h_JSCallback(object arg)
        {
            try
            {
                // Invoke runs the lambda on the form's UI thread; as an async void lambda, it
                // returns to Invoke at its first await.
                Invoke(new Action(async () =>
                {
                    try
                    {
                        // A separate try means a failed HTML fetch or dump is logged without
                        // skipping the step dispatch.
                        var src = await GetHtml();
                        Config.Debug(src, 0, 0);
                    }
                    catch (Exception ex)
                    {
                        AddLog(ex.Message, AppLogLevel.Error.ToString(), true);
                    }

                    try
                    {
                        // If Step matches none of the three constants, nothing runs.
                        if (Step == Step1_Navigation)
                        {
                            await Step1();
                        }
                        else if (Step == Step2_Content)
                        {
                            await Step2();
                        }
                        else if (Step == Step3_Save)
                        {
                            await Step3();
                        }
                    }
                    catch (Exception ex)
                    {
                        AddLog(ex.Message, AppLogLevel.Error.ToString(), true);
                    }
                }));
            }
            catch (Exception ex)
            {
                // Only catches errors from Invoke itself; errors after the lambda's first await
                // are caught inside it.
                AddLog(ex.Message, AppLogLevel.Error.ToString(), true);
            }
        }
    }
}
