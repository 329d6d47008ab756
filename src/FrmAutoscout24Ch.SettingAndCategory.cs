/*
 * Lets the user edit settings and switch categories from this form. The settings dialog edits
 * Session directly; on OK the session is saved, and the driver and browser are rebuilt only when
 * the filter URLs changed. The refresh button reloads the data list. Changing the category stores
 * it in Session, then sends the browser to that category's form page, logging failures.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WebView2.DevTools.Dom;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sunny.UI;
using Microsoft.Web.WebView2.Core;
using System.Net;
using AngleSharp.Html.Dom;
using static System.Net.WebRequestMethods;

namespace Obsalin
{
    public partial class FrmAutoscout24Ch : FrmWithCallBack
    {

        private async void BtnSetting_Click(object sender, EventArgs e)
        {
            // Read before the dialog opens so it can be compared with the value the dialog leaves
            // in Session.
            var lastFilterUrls = Session.Cfg.FilterUrls;
            using (var frm = new FrmAutoscout24ChSetting(Session))
            {
                frm.Render();
                frm.ShowDialog();

                if (frm.IsOK)
                {
                    SaveSession(true);

                    var newFilterUrls = Session.Cfg.FilterUrls;
                    // Other setting changes keep the current browser and page.
                    if (lastFilterUrls != newFilterUrls)
                    {
                        if (Driver != null)
                            await Driver.DisposeAsync();
                        Browser?.DisposeBrowser();
                        SetupBrowser();
                        await Browser.InitBrowser();
                    }
                }
            }
        }

        private async void UiSymbolButton1_Click(object sender, EventArgs e)
        {
            await SetDataList(true);
        }

        private async void OpenCategoryPage(object sender, EventArgs e)
        {
            // Marks the stage reached, so a failed category lookup is logged as step 2.
            var step = 0;
            try
            {
                step = 1;
                Session.Category = Category.Text;
                step = 2;
                var cId = GetCategoryId(Session.Category);
                step = 3;
                var url = UrlUtama + "/pendaftaran-minat/form/" + cId;
                step = 4;
                // With no browser, the category is still stored in Session, but no page is loaded.
                if (Browser != null)
                {
                    // Stops any page load in progress before waiting up to 30000 ms for the
                    // category page.
                    Browser.WebView.Stop();
                    await Browser.NavigateAndWaitAsync(url, 30000);
                }
            }
            catch (Exception ex)
            {
                AddLog(string.Format("Category change failed at step {0}: {1}", step, ex.Message), "Error", true);
            }
        }
    }
}
