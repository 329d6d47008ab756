using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Obsalin
{
	/// <summary>
	/// Holds the mutable state of one gathering session; every member is a plain get/set with no
	/// validation or locking.
	/// </summary>
	public class AppSession
	{
		/// <summary>
		/// Backing fields are hidden from the debugger so variable views show only the public
		/// properties.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string oi;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string oj;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string ok;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string ol;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string om;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int oo;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool op;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool oq;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int os;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int ot;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool ou;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool ov;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private AppSettings ow;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<LeadTarget> ox;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<Lead> oy;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<Log> oz;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<string> pa;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<string> pb;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int pc;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int pd;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int pe;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DateTime pf;

		public string Code
		{
			get
			{
				return this.oi;
			}
			set
			{
				this.oi = value;
			}
		}

		public string Name
		{
			get
			{
				return this.oj;
			}
			set
			{
				this.oj = value;
			}
		}

		public string LastProcess
		{
			get
			{
				return this.ok;
			}
			set
			{
				this.ok = value;
			}
		}

		public string SearchKeyword
		{
			get
			{
				return this.ol;
			}
			set
			{
				this.ol = value;
			}
		}

		public string Category
		{
			get
			{
				return this.om;
			}
			set
			{
				this.om = value;
			}
		}

		public int TargetLimit
		{
			get
			{
				return this.oo;
			}
			set
			{
				this.oo = value;
			}
		}

		public bool IsDebug
		{
			get
			{
				return this.op;
			}
			set
			{
				this.op = value;
			}
		}

		public bool IsLoadImage
		{
			get
			{
				return this.oq;
			}
			set
			{
				this.oq = value;
			}
		}

		public int Page
		{
			get
			{
				return this.os;
			}
			set
			{
				this.os = value;
			}
		}

		public int ScrollKe
		{
			get
			{
				return this.ot;
			}
			set
			{
				this.ot = value;
			}
		}

		public bool IsProcessing
		{
			get
			{
				return this.ou;
			}
			set
			{
				this.ou = value;
			}
		}

		public bool IsStopScroll
		{
			get
			{
				return this.ov;
			}
			set
			{
				this.ov = value;
			}
		}

		public AppSettings Cfg { 
			get 
			{ 
				return this.ow; 
			} 
			set 
			{ 
				this.ow = value; 
			} 
		}

		public List<LeadTarget> Targets { 
			get 
			{ 
				return this.ox; 
			} 
			set 
			{ 
				this.ox = value; 
			} 
		}

		public List<Lead> Results { 
			get 
			{ 
				return this.oy; 
			} 
			set 
			{ 
				this.oy = value; 
			} 
		}

		public List<Log> Logs { 
			get 
			{ 
				return this.oz; 
			} 
			set 
			{ 
				this.oz = value; 
			} 
		}

		public List<string> ListIds { 
			get 
			{ 
				return this.pa; 
			} 
			set 
			{ 
				this.pa = value; 
			} 
		}

		public List<string> ListIdsStr { 
			get 
			{ 
				return this.pb; 
			} 
			set 
			{ 
				this.pb = value; 
			} 
		}

		public int JmlInsert { 
			get 
			{ 
				return this.pc; 
			} 
			set 
			{ 
				this.pc = value; 
			} 
		}

		public int JmlUpdate { 
			get 
			{ 
				return this.pd; 
			} 
			set 
			{ 
				this.pd = value; 
			} 
		}

		public int JmlIgnored { 
			get 
			{ 
				return this.pe; 
			} 
			set 
			{ 
				this.pe = value; 
			} 
		}

		public DateTime LastUpdate { 
			get 
			{ 
				return this.pf; 
			} 
			set 
			{ 
				this.pf = value; 
			} 
		}

		public string State { get; set; }

		public string Id { get; set; }

		public string Url { get; set; }

		public DateTime StartTime { get; set; }

		public bool IsChanged { get; set; }

		public int ResultCount { get; set; }

		public int ResultSent { get; set; }

        /// <summary>
        /// Every list starts empty and non-null, so callers can add to them without a null check.
        /// </summary>
        public AppSession(string code, string name, AppSettings cfg)
		{
			this.Code = code;
			this.Name = name;
			this.LastProcess = "";
			this.SearchKeyword = "";
			this.Category = "";
			// Default cap of 10 applies until the caller sets another TargetLimit.
			this.TargetLimit = 10;
			this.IsDebug = false;
			this.IsLoadImage = false;
			// Page and ScrollKe count from 1, not 0.
			this.Page = 1;
			this.ScrollKe = 1;
			this.IsProcessing = false;
			this.IsStopScroll = false;
			this.Cfg = cfg;
			this.Targets = new List<LeadTarget>();
			this.Results = new List<Lead>();
			this.Logs = new List<Log>();
			this.ListIds = new List<string>();
			this.ListIdsStr = new List<string>();
			this.JmlInsert = 0;
			this.JmlUpdate = 0;
			this.JmlIgnored = 0;
			// Times are kept in UTC; convert before showing them as local time.
			this.LastUpdate = DateTime.UtcNow;
			this.State = "NewSession";
		}

		public void AddLog(string type, string message, bool isShow)
		{
			this.Logs.Add(new Log { Time = DateTime.Now, Type = type, Message = message });
			this.IsChanged = true;
		}

		/// <summary>
		/// Swaps in whole result and log lists and marks the session as just updated.
		/// </summary>
		public void SetData(List<Lead> results, List<Log> logs)
		{
			// The given list objects are stored, not copied, so later changes made through the
			// caller's references appear here. A null argument is stored as null, unlike the
			// constructor's empty lists.
			this.Results = results;
			this.Logs = logs;
			this.LastUpdate = DateTime.UtcNow;
		}
	}

	/// <summary>
	/// Wrapper around one marketplace user's data record.
	/// </summary>
	public class OlxUser
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private OlxUserData pg;

		public OlxUserData Data
		{
			get
			{
				return this.pg;
			}
			set
			{
				this.pg = value;
			}
		}

		/// <summary>
		/// Data stays null until it is assigned.
		/// </summary>
		public OlxUser()
		{
		}
	}
}
