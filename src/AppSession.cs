/*
 * Holds the state of one session as a mutable object, with string settings, paging counters,
 * insert/update/ignore counts, timestamps and lists of targets, results, logs and ids. The
 * constructor fills every backing field with a default and leaves the auto-properties at their
 * type defaults apart from State. AddLog appends an entry to Logs and raises IsChanged. SetData
 * swaps in new Results and Logs lists and stamps LastUpdate. OlxUser is a separate holder that
 * wraps a single OlxUserData value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Obsalin
{
	/// <summary>
	/// Each property reads and writes its own field with no checks, so any value, including null or
	/// a negative count, is stored as given.
	/// </summary>
	public class AppSession
	{
		/// <summary>
		/// Hiding every backing field from debugger windows means each value shows once there,
		/// under its property.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string code;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string name;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string lastProcess;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string searchKeyword;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string category;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int targetLimit;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isDebug;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isLoadImage;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int page;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int scrollKe;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isProcessing;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isStopScroll;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private AppSettings cfg;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<LeadTarget> targets;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<Lead> results;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<Log> logs;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<string> listIds;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<string> listIdsStr;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int jmlInsert;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int jmlUpdate;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int jmlIgnored;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DateTime lastUpdate;

		public string Code
		{
			get
			{
				return this.code;
			}
			set
			{
				this.code = value;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public string LastProcess
		{
			get
			{
				return this.lastProcess;
			}
			set
			{
				this.lastProcess = value;
			}
		}

		public string SearchKeyword
		{
			get
			{
				return this.searchKeyword;
			}
			set
			{
				this.searchKeyword = value;
			}
		}

		public string Category
		{
			get
			{
				return this.category;
			}
			set
			{
				this.category = value;
			}
		}

		public int TargetLimit
		{
			get
			{
				return this.targetLimit;
			}
			set
			{
				this.targetLimit = value;
			}
		}

		public bool IsDebug
		{
			get
			{
				return this.isDebug;
			}
			set
			{
				this.isDebug = value;
			}
		}

		public bool IsLoadImage
		{
			get
			{
				return this.isLoadImage;
			}
			set
			{
				this.isLoadImage = value;
			}
		}

		public int Page
		{
			get
			{
				return this.page;
			}
			set
			{
				this.page = value;
			}
		}

		public int ScrollKe
		{
			get
			{
				return this.scrollKe;
			}
			set
			{
				this.scrollKe = value;
			}
		}

		public bool IsProcessing
		{
			get
			{
				return this.isProcessing;
			}
			set
			{
				this.isProcessing = value;
			}
		}

		public bool IsStopScroll
		{
			get
			{
				return this.isStopScroll;
			}
			set
			{
				this.isStopScroll = value;
			}
		}

		public AppSettings Cfg { 
			get 
			{ 
				return this.cfg; 
			} 
			set 
			{ 
				this.cfg = value; 
			} 
		}

		public List<LeadTarget> Targets { 
			get 
			{ 
				return this.targets; 
			} 
			set 
			{ 
				this.targets = value; 
			} 
		}

		public List<Lead> Results { 
			get 
			{ 
				return this.results; 
			} 
			set 
			{ 
				this.results = value; 
			} 
		}

		public List<Log> Logs { 
			get 
			{ 
				return this.logs; 
			} 
			set 
			{ 
				this.logs = value; 
			} 
		}

		public List<string> ListIds { 
			get 
			{ 
				return this.listIds; 
			} 
			set 
			{ 
				this.listIds = value; 
			} 
		}

		public List<string> ListIdsStr { 
			get 
			{ 
				return this.listIdsStr; 
			} 
			set 
			{ 
				this.listIdsStr = value; 
			} 
		}

		public int JmlInsert { 
			get 
			{ 
				return this.jmlInsert; 
			} 
			set 
			{ 
				this.jmlInsert = value; 
			} 
		}

		public int JmlUpdate { 
			get 
			{ 
				return this.jmlUpdate; 
			} 
			set 
			{ 
				this.jmlUpdate = value; 
			} 
		}

		public int JmlIgnored { 
			get 
			{ 
				return this.jmlIgnored; 
			} 
			set 
			{ 
				this.jmlIgnored = value; 
			} 
		}

		public DateTime LastUpdate { 
			get 
			{ 
				return this.lastUpdate; 
			} 
			set 
			{ 
				this.lastUpdate = value; 
			} 
		}

		/// <summary>
		/// The constructor sets only State, to "NewSession". Id and Url start null, StartTime
		/// starts as DateTime.MinValue, IsChanged starts false, and ResultCount and ResultSent
		/// start at 0.
		/// </summary>
		public string State { get; set; }

		public string Id { get; set; }

		public string Url { get; set; }

		public DateTime StartTime { get; set; }

		public bool IsChanged { get; set; }

		public int ResultCount { get; set; }

		public int ResultSent { get; set; }

        /// <summary>
        /// Passing a null code, name or cfg is stored as is.
        /// </summary>
        public AppSession(string code, string name, AppSettings cfg)
		{
			this.Code = code;
			this.Name = name;
			// The string settings start as empty strings rather than null.
			this.LastProcess = "";
			this.SearchKeyword = "";
			this.Category = "";
			// TargetLimit starts at 10, and Page and ScrollKe both start at 1 rather than 0.
			this.TargetLimit = 10;
			this.IsDebug = false;
			this.IsLoadImage = false;
			this.Page = 1;
			this.ScrollKe = 1;
			this.IsProcessing = false;
			this.IsStopScroll = false;
			this.Cfg = cfg;
			// Each session gets its own new empty lists, so Add works at once and no two sessions
			// share a list.
			this.Targets = new List<LeadTarget>();
			this.Results = new List<Lead>();
			this.Logs = new List<Log>();
			this.ListIds = new List<string>();
			this.ListIdsStr = new List<string>();
			this.JmlInsert = 0;
			this.JmlUpdate = 0;
			this.JmlIgnored = 0;
			// LastUpdate is in UTC, while AddLog stamps entries with local time.
			this.LastUpdate = DateTime.UtcNow;
			this.State = "NewSession";
		}

		/// <summary>
		/// The new Log records local time, type and message, and isShow is not read here. Setting
		/// IsChanged marks unsaved change, but LastUpdate is not touched. If SetData earlier stored
		/// a null logs list, the Add call throws a NullReferenceException.
		/// </summary>
		public void AddLog(string type, string message, bool isShow)
		{
			this.Logs.Add(new Log { Time = DateTime.Now, Type = type, Message = message });
			this.IsChanged = true;
		}

		/// <summary>
		/// Stores the caller's list references and does not copy them, so later edits to those
		/// lists show up in this session. It refreshes LastUpdate in UTC but leaves IsChanged as it
		/// was.
		/// </summary>
		public void SetData(List<Lead> results, List<Log> logs)
		{
			this.Results = results;
			this.Logs = logs;
			this.LastUpdate = DateTime.UtcNow;
		}
	}

	/// <summary>
	/// The constructor does nothing, so Data stays null until it is assigned.
	/// </summary>
	public class OlxUser
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private OlxUserData data;

		public OlxUserData Data
		{
			get
			{
				return this.data;
			}
			set
			{
				this.data = value;
			}
		}

		public OlxUser()
		{
		}
	}
}
