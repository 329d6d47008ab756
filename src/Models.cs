/*
 * Plain data types: the account being worked for, one log entry, a scraped lead, a listing address
 * still to be read, the browser's settings, and event data that carries a loaded address.
 */
using System;
using System.Windows.Forms;

namespace Obsalin
{
    public class Account
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The control whose text shows the account's state. The sign-in helpers set it to Login
        /// and Ready, and AxLog sets it to the newest log message.
        /// </summary>
        public Control Status { get; set; }
    }

    public class Log
    {
        public DateTime Time { get; set; }
        public string Type { get; set; }
        public string Message { get; set; }
    }

    public class Lead
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Price { get; set; }
        public string Seller { get; set; }
        public string Phone { get; set; }
        public string City { get; set; }
    }

    /// <summary>
    /// A listing found on a search page; a Lead with the same Url marks it as done.
    /// </summary>
    public class LeadTarget
    {
        public string Url { get; set; }
        public string Title { get; set; }
    }

    public class ObsalinBrowserConfig
    {
        public bool IsDefaultImageDetection { get; set; }
        public string SessionFolder { get; set; }
        public string OpeningUrl { get; set; }
        public bool AutoInitBrowser { get; set; }
        public bool AutoInitDriver { get; set; }
        public bool AutoOpenDevTools { get; set; }
        public bool IsAllowImages { get; set; }
        public bool DeleteFolderBeforeStart { get; set; }
        public bool IsDebug { get; set; }
    }

    public class ObsalinEventArgs : EventArgs
    {
        public string Url { get; set; }
    }
}
