/*
 * Serves as the main window's view model: it owns one harvesting core, ties the core's events to
 * the on-screen progress, speed points, log and title, and keeps window layout and settings as
 * JSON. Load deserializes with a fresh core passed through the streaming context, and
 * OnDeserializingMethod installs that core and copies its proxy settings. The ConfigCommon,
 * ConfigProject and LogCommonName setters are then run again so the core holds the loaded values.
 * The nested toolbar model reads and writes the project JSON and its ".db" database, and
 * recomputes which buttons are enabled from its unsaved and new flags and the core's started
 * state.
 */
using BayesClassifier;
using Caliburn.Micro;
using Harvester.core;
using Harvester.CoreLocalization;
using Harvester.Logger;
using Harvester.Windows;
using HarvesterBrowser;
using HarvesterCore;
using Metro.Dialogs;
using Newtonsoft.Json;
using NLog;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Harvester
{
	public class AppViewModel : Screen, IParentedModel
	{
		[DllImport("ole32.dll")]
		private static extern void CoFreeUnusedLibraries();

		/// <summary>
		/// gcTick passes -1 for both sizes, which asks Windows to trim the process working set as
		/// far as it can.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError=true)]
		private static extern int SetProcessWorkingSetSize(IntPtr process, int minimumWorkingSetSize, int maximumWorkingSetSize);

		protected System.Windows.Window _Window;

		/// <summary>
		/// Set by the Core setter from the core's statistics; _pagesCount also serves as the lock
		/// object in CoreProgressChanged.
		/// </summary>
		private BayesClassifier.IItemValue _pagesCount;

		private BayesClassifier.IItemValue _linksCount;

		/// <summary>
		/// Holds this model except while OpenTabsWindow shows a config dialog; the activation
		/// warning is shown only when it is this model.
		/// </summary>
		private IParentedModel _activeModel;

		private string _projectName;

		private string _logConnectionName;

		private string _logCommonName;

		private core.ConnectionModel _selectedConnection;

		private WConfigViewModel _configCommon;

		private WConfigProjectViewModel _configProject;

		private IWindowManager _windowManager;

		private AppViewModel.WToolBarViewModel _toolBar;

		private NLog.Logger _log;

		private HarvesterCore.CoreInstance _core;

		/// <summary>
		/// Appended to the type name by preCreate to form the logger name.
		/// </summary>
		private int _instanceCount;

		/// <summary>
		/// Keeps the activation-failed message from being shown again until the auth state returns
		/// to Ok.
		/// </summary>
		private bool _authWarningShown;

		[DataMember]
		public string ProjectName
		{
			get
			{
				return this._projectName;
			}
			set
			{
				this._projectName = value;
				base.NotifyOfPropertyChange<string>(() => this.ProjectName);
				base.NotifyOfPropertyChange<string>(() => this.DisplayName);
			}
		}

		[DataMember]
		public double ProjectWindowWidth
		{
			get;
			set;
		}

		[DataMember]
		public double ProjectWindowHeight
		{
			get;
			set;
		}

		[DataMember]
		public double WindowWidth
		{
			get;
			set;
		}

		[DataMember]
		public double WindowHeight
		{
			get;
			set;
		}

		[DataMember]
		public bool IsExpandedContactDetails
		{
			get;
			set;
		}

		[DataMember]
		public bool IsExpandedProgress
		{
			get;
			set;
		}

		[DataMember]
		public bool IsExpandedConnectionLog
		{
			get;
			set;
		}

		[DataMember]
		public bool IsExpandedCommonLog
		{
			get;
			set;
		}

		[DataMember]
		public bool IsExpandedProjectStat
		{
			get;
			set;
		}

		[DataMember]
		public bool IsExpandedStatGeneral
		{
			get;
			set;
		}

		[DataMember]
		public bool IsExpandedStatMask
		{
			get;
			set;
		}

		[DataMember]
		public bool IsExpandedStatRegion
		{
			get;
			set;
		}

		[DataMember]
		public bool IsExpandedStatCategory
		{
			get;
			set;
		}

		[DataMember]
		public int HeightCommonLog
		{
			get;
			set;
		}

		[DataMember]
		public int HeightProgress
		{
			get;
			set;
		}

		[DataMember]
		public int HeightConnectionLog
		{
			get;
			set;
		}

		[DataMember]
		public string Lang
		{
			get
			{
				return LocalizationCore.Lang;
			}
			set
			{
				LocalizationCore.Lang = value;
			}
		}

		[DataMember]
		public WConfigViewModel ConfigCommon
		{
			get
			{
				return this._configCommon;
			}
			set
			{
				this._configCommon = value;
				this.Core.Config = this._configCommon.coreConfig;
			}
		}

		/// <summary>
		/// Replacing the core disposes the old one, subscribes to the new one's events, fetches its
		/// page and link counters and rebinds the URL list to its database. Connections and
		/// UrlResults must already exist, and a null value cannot be subscribed to.
		/// </summary>
		public HarvesterCore.CoreInstance Core
		{
			get
			{
				return this._core;
			}
			set
			{
				if (this._core == value)
				{
					return;
				}
				if (this._core != null)
				{
					this._core.Dispose();
				}
				this._core = value;
				this._core.OnExecutionStateChanged += new EventHandler<object>(this.CoreExecutionStateChanged);
				this._core.OnProgressChanged += new EventHandler<object>(this.CoreProgressChanged);
				this._core.OnAuthStateChanged += new EventHandler<object>(this._core_OnAuthStateChanged);
				this._core.OnUrlStateChanged += new EventHandler<object>(this.Connections.UrlStateChanged);
				this._pagesCount = this._core.CoreStat.GetStatValue("PagesCount");
				this._linksCount = this._core.CoreStat.GetStatValue("LinksCount");
				this.UrlResults.SetSourceCollection(this._core.Database.UrlList);
			}
		}

		/// <summary>
		/// Stored in the project config, so progress is saved and loaded with the project file.
		/// </summary>
		public double Progress
		{
			get
			{
				return this.ConfigProject.Progress;
			}
			set
			{
				this.ConfigProject.Progress = value;
			}
		}

		/// <summary>
		/// Grows by 10 on each progress event and is never reset.
		/// </summary>
		public double Angle
		{
			get;
			set;
		}

		public string AuthState
		{
			get
			{
				// Shows the descriptive text of the core's auth state enum value, not its name.
				return (new EnumerationExtension(typeof(HarvesterCore.activation.CoreAuthorize.AuthState))).GetDescription(this.Core.AuthState);
			}
		}

		public WConfigProjectViewModel ConfigProject
		{
			get
			{
				return this._configProject;
			}
			// The setter pushes the project into Core, so Core must already be set, and shows its
			// progress.
			set
			{
				this._configProject = value;
				this.Core.Project = this._configProject.coreProject;
				base.NotifyOfPropertyChange<double>(() => this.Progress);
			}
		}

		public AppViewModel.WToolBarViewModel ToolBar
		{
			get
			{
				return this._toolBar;
			}
		}

		public override string DisplayName
		{
			get
			{
				FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
				return string.Concat(new string[] { versionInfo.ProductName, ":", versionInfo.ProductVersion, (this.Core.IsActivated ? "" : string.Concat("(", LocalizationCore.GetLocString("Demo"), ")")), ":", (this.IsUnsaved ? "*" : ""), this.ProjectName });
			}
			// Assignments are ignored, so the title is always the built value.
			set
			{
			}
		}

		public bool IsUnsaved
		{
			get
			{
				return this._toolBar.IsUnsaved;
			}
			set
			{
				this._toolBar.IsUnsaved = value;
				base.NotifyOfPropertyChange<string>(() => this.DisplayName);
			}
		}

		public bool IsNew
		{
			get
			{
				return this._toolBar.IsNew;
			}
			set
			{
				this._toolBar.IsNew = value;
			}
		}

		public core.ConnectionModel SelectedConnection
		{
			get
			{
				return this._selectedConnection;
			}
			set
			{
				this._selectedConnection = value;
				this.LogConnectionName = (value == null ? null : value.LogName);
			}
		}

		public string LogCommonName
		{
			get
			{
				return this._logCommonName;
			}
			set
			{
				this._core.LogCommonName = value;
				this._logCommonName = value;
				base.NotifyOfPropertyChange<string>(() => this.LogCommonName);
			}
		}

		public string LogConnectionName
		{
			get
			{
				return this._logConnectionName;
			}
			set
			{
				this._logConnectionName = value;
				base.NotifyOfPropertyChange<string>(() => this.LogConnectionName);
			}
		}

		public UrlBindableList UrlResults
		{
			get;
			set;
		}

		public ConnectionsList Connections
		{
			get;
			set;
		}

		public SpeedPoints ConnectionPoints
		{
			get;
			set;
		}

		public SpeedPoints LinksPoints
		{
			get;
			set;
		}

		/// <summary>
		/// A default construction runs preCreate and a Windows Forms timer that calls gcTick every
		/// 5000 ms on the UI message loop. Json.NET uses this constructor in Load, so a loaded
		/// model also has this timer.
		/// </summary>
		public AppViewModel()
		{
			this._activeModel = this;
			this.preCreate();
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer()
			{
				Interval = 5000
			};
			timer.Tick += new EventHandler(this.gcTick);
			timer.Start();
		}

		/// <summary>
		/// Forces a full collection, waits for finalizers, lets COM unload unused DLLs and then
		/// trims the working set.
		/// </summary>
		private void gcTick(object sender, EventArgs e)
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			AppViewModel.CoFreeUnusedLibraries();
			AppViewModel.SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
		}

		public AppViewModel(IWindowManager windowManager)
		{
			// The window manager is set before preCreate so that restoreChildLinks can build the
			// dialog service the auth handler needs. The handler is called once to show the
			// initial activation state.
			this._windowManager = windowManager;
			this.preCreate();
			this._core_OnAuthStateChanged(this._core, null);
		}

		/// <summary>
		/// Reads the property named by window through reflection, for example "ConfigCommon", and
		/// edits a deep clone of it in a modal dialog, opened on the tab at index. Only when the
		/// dialog was not cancelled is the clone assigned back through the setter, which pushes it
		/// into the core, and the project saved. A cancel leaves the original untouched. The
		/// property must hold a WConfigModelBase, or the cast fails.
		/// </summary>
		public void OpenTabsWindow(string window, int index)
		{
			PropertyInfo property = base.GetType().GetProperty(window);
			object value = property.GetValue(this, null);
			this._activeModel = (WConfigModelBase)Utils.DeepClone<object>(value, this.Core);
			this._activeModel.setParent(this);
			((WConfigModelBase)this._activeModel).SelectedIndex = index;
			this._windowManager.ShowDialog(this._activeModel, null, null);
			if (!((WConfigModelBase)this._activeModel).IsCancelled)
			{
				property.SetValue(this, this._activeModel);
				this._toolBar.SaveProject();
			}
			// Auth warnings can show again once no dialog is open.
			this._activeModel = this;
			this.config.Activation.Activate();
		}

		public void OpenNewWindow()
		{
			// The settings are saved first, so the new process starts with the current layout; it
			// runs the same executable with the "New" command.
			this.Save();
			Process process = new Process()
			{
				StartInfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location, StartCommands.New.ToString())
			};
			process.Start();
		}

		/// <summary>
		/// Exits only after confirmation: it stores the window size, saves settings, disposes and
		/// shuts down the core, and then kills its own process.
		/// </summary>
		public override System.Threading.Tasks.Task<bool> CanCloseAsync(System.Threading.CancellationToken cancellationToken)
		{
			if (!Utils.AskAreYouSure("Really exit?"))
			{
				return System.Threading.Tasks.Task.FromResult(false);
			}
			this.WindowWidth = this._Window.Width;
			this.WindowHeight = this._Window.Height;
			this.Save();
			this.Core.Dispose();
			CoreInstance.ShutDown();
			Process.GetCurrentProcess().Kill();
			return System.Threading.Tasks.Task.FromResult(true);
		}

		public void Save()
		{
			// The same JSON goes to the application settings and to the workspace .cfg file; Load
			// reads the file.
			string json = JsonConvert.SerializeObject(this, Formatting.Indented);
			Properties.Settings.Default.ApplicationSettings = json;
			Properties.Settings.Default.Save();
			System.IO.File.WriteAllText(CoreWorkspace.GetFile(AppViewModel.getCfgName()), json);
		}

		/// <summary>
		/// Parent references of the child models are not part of the JSON and are set again here
		/// after loading or replacing them. The dialog service is rebuilt only when a window
		/// manager is known.
		/// </summary>
		public void restoreChildLinks()
		{
			if (this._windowManager != null)
			{
				Utils.windowDialogs = new WindowsDialogs(this._windowManager);
			}
			this._configCommon.setParent(this);
			this._configProject.setParent(this);
			this._toolBar.SetParent(this);
		}

		/// <summary>
		/// Runs before Json.NET fills the properties. The core passed through the context replaces,
		/// and so disposes, the core that preCreate made. A system proxy takes precedence, and the
		/// manual proxy fields are copied only when proxy use is on.
		/// </summary>
		[OnDeserializing]
		internal void OnDeserializingMethod(StreamingContext context)
		{
			this.Core = (HarvesterCore.CoreInstance)context.Context;
			PoolBrowsersProxy.System = this.Core.Config.Network.ProxySystem;
			if (!PoolBrowsersProxy.System)
			{
				PoolBrowsersProxy.Use = this.Core.Config.Network.ProxyUse;
				if (PoolBrowsersProxy.Use)
				{
					PoolBrowsersProxy.Type = this.Core.Config.Network.ProxyType;
					PoolBrowsersProxy.Address = this.Core.Config.Network.ProxyAddress;
					PoolBrowsersProxy.Port = this.Core.Config.Network.ProxyPort;
				}
			}
		}

		/// <summary>
		/// Uses the calling assembly's name, so an assembly named Harvester gives "Harvester.cfg".
		/// </summary>
		public static string getCfgName()
		{
			return String.Concat(Assembly.GetCallingAssembly().GetName().Name, ".cfg");
		}

		/// <summary>
		/// The order matters: deserialize, set the window manager, run the setters again, and only
		/// then restore child links, which need the window manager to build the dialog service.
		/// </summary>
		public static AppViewModel Load(IWindowManager windowManager)
		{
			JsonSerializerSettings jsonSerializerSetting = new JsonSerializerSettings()
			{
				Context = new StreamingContext(StreamingContextStates.Other, new HarvesterCore.CoreInstance())
			};
			string name = AppViewModel.getCfgName();
			CoreWorkspace.LocateFile(name);
			AppViewModel appViewModel = (AppViewModel)JsonConvert.DeserializeObject(System.IO.File.ReadAllText(CoreWorkspace.GetFile(name)), typeof(AppViewModel), jsonSerializerSetting);
			appViewModel._windowManager = windowManager;
			// These self-assignments rerun the setters so the core holds the deserialized config
			// and project, and writes to the common log.
			appViewModel.ConfigCommon = appViewModel.ConfigCommon;
			appViewModel.ConfigProject = appViewModel.ConfigProject;
			appViewModel.LogCommonName = appViewModel.LogCommonName;
			appViewModel.restoreChildLinks();
			return appViewModel;
		}

		public void LangClick(string lang)
		{
			this.Lang = lang;
			// The texts built with GetLocString are read again in the new language.
			this.Refresh();
			// Connection models are separate screens, so each is refreshed by itself.
			foreach (ConnectionModel connection in this.Connections)
			{
				connection.Refresh();
			}
		}

		protected override void OnViewAttached(object view, object context)
		{
			base.OnViewAttached(view, context);
			this._log.Info(LocalizationCore.GetLocString("Program started"));
			// The first argument is parsed as a StartCommands value: New clears the project name,
			// and Open takes the project path from the second argument.
			string[] commandLineArgs = Environment.GetCommandLineArgs();
			if (commandLineArgs.Length > 1)
			{
				StartCommands command = Utils.ParseEnum<StartCommands>(commandLineArgs[1]);
				if (command == StartCommands.New)
				{
					this.ProjectName = null;
				}
				else if (command == StartCommands.Open)
				{
					this.ProjectName = commandLineArgs[2];
				}
			}
			// An empty name becomes the localized "NewProject.json", marked new. Otherwise the
			// project is read, and a failed read also leaves it marked new.
			if (string.IsNullOrEmpty(this.ProjectName))
			{
				this.ProjectName = string.Concat(LocalizationCore.GetLocString("NewProject"), ".json");
				this.IsNew = true;
			}
			else
			{
				this.IsNew = !this._toolBar.ReadProject();
			}
			// A new project counts as unsaved, so Start stays disabled until it is saved.
			this.IsUnsaved = this.IsNew;
			this._Window = System.Windows.Window.GetWindow((DependencyObject)view);
			this._Window.Width = this.WindowWidth;
			this._Window.Height = this.WindowHeight;
			this._toolBar.NotifyButtons();
		}

		/// <summary>
		/// The order matters: UrlResults and Connections must exist before Core is set, and Core
		/// must exist before the config, project and log name setters push into it.
		/// </summary>
		private void preCreate()
		{
			this.UrlResults = new UrlBindableList();
			this._configCommon = new WConfigViewModel();
			this._configProject = new WConfigProjectViewModel();
			this._toolBar = new AppViewModel.WToolBarViewModel();
			this.Connections = new ConnectionsList();
			string logName = String.Concat(base.GetType().Name, this._instanceCount++);
			this._log = RichLoggers.GetLogger(logName);
			this.Core = new HarvesterCore.CoreInstance();
			// The core works on the models' own config and project, as after Load.
			this.ConfigCommon = this._configCommon;
			this.ConfigProject = this._configProject;
			this.LogCommonName = logName;
			this.ConnectionPoints = new SpeedPoints();
			this.LinksPoints = new SpeedPoints();
			this.restoreChildLinks();
		}

		public void CoreExecutionStateChanged(object sender, object args)
		{
			// An event raised by the browser pool only renumbers the connections.
			if (sender is IPoolBrowsers)
			{
				this.Connections.ResetIds();
				return;
			}
			if (this.Core.IsStarted)
			{
				StatList.Frozen = false;
				this.ConnectionPoints.Init(60000);
				this.LinksPoints.Init(60000);
				this.Log.Info(string.Concat(LocalizationCore.GetLocString("Work"), ": ", LocalizationCore.GetLocString("Started")));
			}
			else
			{
				StatList.Frozen = true;
				this.Log.Info(string.Concat(LocalizationCore.GetLocString("Work"), ": ", LocalizationCore.GetLocString("Stopped")));
			}
			// Unless the log reports an error, the project is written on each start and stop.
			// WriteProject clears the unsaved flag it briefly set.
			if (!Utils.IsError(this.Log))
			{
				this._toolBar.IsUnsaved = true;
				this._toolBar.NotifyButtons();
				this._toolBar.WriteProject();
			}
		}

		/// <summary>
		/// Dragging on the progress bar sets the progress, but only when Start is enabled, that is
		/// while stopped and saved. For example, x = 150 on a 300-wide bar with range 0 to 100
		/// gives 50.
		/// </summary>
		public void ProgressBar_MouseMove(object sender, MouseEventArgs e)
		{
			if (this._toolBar.IsProjectStartEnabled && e.LeftButton == MouseButtonState.Pressed)
			{
				ProgressBar progressBar = (ProgressBar)sender;
				progressBar.Value = e.GetPosition(progressBar).X / progressBar.ActualWidth * (progressBar.Maximum - progressBar.Minimum);
				this._toolBar.NotifyButtons();
			}
		}

		public void CoreProgressChanged(object sender, object args)
		{
			// Both counters are read under the same lock, so one point of each speed series comes
			// from the same moment.
			lock (this._pagesCount)
			{
				base.NotifyOfPropertyChange<double>(() => this.Progress);
				this.ConnectionPoints.AddPoint(this._pagesCount.Value);
				this.LinksPoints.AddPoint(this._linksCount.Value);
			}
			this.Angle += 10;
			base.NotifyOfPropertyChange<double>(() => this.Angle);
		}

		private void _core_OnAuthStateChanged(object sender, object e)
		{
			base.NotifyOfPropertyChange<string>(() => this.DisplayName);
			base.NotifyOfPropertyChange<string>(() => this.AuthState);
			// The warning is shown only when activation failed, no config dialog is open and it
			// has not been shown yet. Choosing the "Buy" button, which returns true, opens the
			// product page.
			if ((this.Core.AuthState != HarvesterCore.activation.CoreAuthorize.AuthState.Failed || this._activeModel != this ? false : !this._authWarningShown))
			{
				this._authWarningShown = true;
				bool? nullable = true;
				if (nullable.Equals(Utils.windowDialogs.ShowMessageBox<bool?>(LocalizationCore.GetLocString("ActivationFailed"), LocalizationCore.GetLocString("ActivationFailedExt"), MessageBoxIconType.Warning, new MessageBoxButton<bool?>[] { new MessageBoxButton<bool?>(LocalizationCore.GetLocString("Ok"), new bool?(false), true, true), new MessageBoxButton<bool?>(LocalizationCore.GetLocString("Buy"), new bool?(true), true, false) })))
				{
					System.Diagnostics.Process.Start("http://vendor.example/product");
				}
			}
			else if (this.Core.AuthState == HarvesterCore.activation.CoreAuthorize.AuthState.Ok)
			{
				// A successful activation rearms the warning for a later failure.
				this._authWarningShown = false;
			}
			this.Log.Info(string.Concat(LocalizationCore.GetLocString("Activation"), ":", this.AuthState));
		}

		/// <summary>
		/// Used by the toolbar and by OpenTabsWindow to reach the core's config and project.
		/// </summary>
		public HarvesterCore.CoreConfiguration config
		{
			get
			{
				return this.Core.Config;
			}
		}

		public HarvesterCore.CoreProject project
		{
			get
			{
				return this.Core.Project;
			}
		}

		/// <summary>
		/// The root model has no parent, so there is nothing to store.
		/// </summary>
		public void setParent(IParentedModel parentModel)
		{
		}

		public NLog.Logger Log
		{
			get
			{
				return this._log;
			}
		}

		/// <summary>
		/// Every flag goes through ParentModel to the core, so SetParent must run before the
		/// bindings read any of them.
		/// </summary>
		public class WToolBarViewModel : Screen
		{
			public AppViewModel ParentModel;

			private bool _isUnsaved;

			private bool _isNew;

			public bool IsUnsaved
			{
				get
				{
					return this._isUnsaved;
				}
				set
				{
					this._isUnsaved = value;
					this.NotifyButtons();
				}
			}

			public bool IsNew
			{
				get
				{
					return this._isNew;
				}
				set
				{
					this._isNew = value;
					this.NotifyButtons();
				}
			}

			/// <summary>
			/// A new project has no chosen file yet and is saved through Save As instead.
			/// </summary>
			public bool IsSaveEnabled
			{
				get
				{
					return this.IsUnsaved && !this.IsNew;
				}
			}

			public bool IsConfigEnabled
			{
				get
				{
					return !this.IsStarted;
				}
			}

			/// <summary>
			/// Continue needs the Start conditions as well as progress above zero.
			/// </summary>
			public bool IsProjectContinueEnabled
			{
				get
				{
					return this.IsProjectStartEnabled && this.ParentModel.project.Progress > 0;
				}
			}

			public bool IsProjectStartEnabled
			{
				get
				{
					return !this.IsStarted && !this.IsUnsaved;
				}
			}

			public bool IsProjectStopEnabled
			{
				get
				{
					return this.IsStarted;
				}
			}

			public bool IsStarted
			{
				get
				{
					return this.ParentModel.Core.IsStarted;
				}
			}

			public WToolBarViewModel()
			{
			}

			/// <summary>
			/// Every flag here derives from the others, so all of them are re-raised together, with
			/// the title that marks unsaved work.
			/// </summary>
			public void NotifyButtons()
			{
				this.ParentModel.NotifyOfPropertyChange<string>(() => this.ParentModel.DisplayName);
				base.NotifyOfPropertyChange<bool>(() => this.IsConfigEnabled);
				base.NotifyOfPropertyChange<bool>(() => this.IsProjectStartEnabled);
				base.NotifyOfPropertyChange<bool>(() => this.IsProjectStopEnabled);
				base.NotifyOfPropertyChange<bool>(() => this.IsProjectContinueEnabled);
				base.NotifyOfPropertyChange<bool>(() => this.IsNew);
				base.NotifyOfPropertyChange<bool>(() => this.IsSaveEnabled);
				base.NotifyOfPropertyChange<bool>(() => this.IsUnsaved);
			}

			internal void SetParent(AppViewModel parent)
			{
				this.ParentModel = parent;
			}

			public string GetProjectFilter()
			{
				return string.Concat(LocalizationCore.GetLocString("ProjectFiles"), " (.json)|*.json|", Utils.GetAllFilesFilter());
			}

			/// <summary>
			/// Returns false when the file is missing, cannot be loaded or is not valid JSON; only
			/// JsonException is caught. The current core goes through the context so the loaded
			/// project binds to it. On success the project replaces the current one in the core,
			/// the child links are rewired and the database is read from the project name plus
			/// ".db", for example "a.json.db".
			/// </summary>
			public bool ReadProject()
			{
				if (!System.IO.File.Exists(this.ParentModel.ProjectName))
				{
					return false;
				}
				JsonSerializerSettings jsonSerializerSetting = new JsonSerializerSettings()
				{
					Context = new StreamingContext(StreamingContextStates.Other, this.ParentModel.Core)
				};
				string json = Utils.LoadFile(this.ParentModel.ProjectName, this.ParentModel.Log);
				if (json == null)
				{
					return false;
				}
				WConfigProjectViewModel project;
				try
				{
					project = (WConfigProjectViewModel)JsonConvert.DeserializeObject(json, this.ParentModel.ConfigProject.GetType(), jsonSerializerSetting);
				}
				catch (JsonException)
				{
					return false;
				}
				this.ParentModel.ConfigProject = project;
				this.ParentModel.restoreChildLinks();
				HarvesterCore.CoreProject.Database.Read(String.Concat(this.ParentModel.ProjectName, ".db"), null);
				this.IsUnsaved = false;
				this.IsNew = false;
				this.ParentModel.Log.Info(LocalizationCore.GetLocString("Project") + ":" + this.ParentModel.ProjectName + " " + LocalizationCore.GetLocString("loaded"));
				return true;
			}

			/// <summary>
			/// Asks for confirmation only when there is unsaved work.
			/// </summary>
			public void OpenProject()
			{
				if (this.IsUnsaved && !Utils.AskAreYouSure("Not saved"))
				{
					return;
				}
				string fileName = Utils.ShowOpenFileDialog(LocalizationCore.GetLocString("OpenProject"), this.GetProjectFilter());
				if (fileName != null)
				{
					// A file that does not load leaves the current project under its own name.
					string current = this.ParentModel.ProjectName;
					this.ParentModel.ProjectName = fileName;
					if (!this.ReadProject())
					{
						this.ParentModel.ProjectName = current;
					}
				}
			}

			/// <summary>
			/// True when the project file was written.
			/// </summary>
			public bool SaveProject()
			{
				// Any exception from WriteProject is logged as "not saved" and gives false.
				try
				{
					this.WriteProject();
					this.ParentModel.Log.Info(LocalizationCore.GetLocString("Project") + ":" + this.ParentModel.ProjectName + " " + LocalizationCore.GetLocString("saved"));
					return true;
				}
				catch
				{
					this.ParentModel.Log.Error(LocalizationCore.GetLocString("Project") + ":" + this.ParentModel.ProjectName + " " + LocalizationCore.GetLocString("not") + " " + LocalizationCore.GetLocString("saved"));
					return false;
				}
			}

			/// <summary>
			/// Writes the project config as indented JSON in the system's default encoding and then
			/// clears both flags.
			/// </summary>
			public void WriteProject()
			{
				System.IO.File.WriteAllText(this.ParentModel.ProjectName, JsonConvert.SerializeObject(this.ParentModel.ConfigProject, Formatting.Indented), System.Text.Encoding.Default);
				// A new project's database goes beside its first file, as with Save As.
				if (this.IsNew)
				{
					HarvesterCore.CoreProject.Database.SaveAs(String.Concat(this.ParentModel.ProjectName, ".db"));
				}
				this.IsUnsaved = false;
				this.IsNew = false;
			}

			/// <summary>
			/// A new name is tried, and the project is saved under it.
			/// </summary>
			public void SaveProjectAs()
			{
				string fileName = Utils.ShowSaveFileDialog(LocalizationCore.GetLocString("SaveProjectAs"), ".json", this.GetProjectFilter());
				if (fileName != null)
				{
					string current = this.ParentModel.ProjectName;
					this.ParentModel.ProjectName = fileName;
					// The database is copied to the new name plus ".db"; a file not written keeps the
					// current name.
					if (this.SaveProject())
					{
						HarvesterCore.CoreProject.Database.SaveAs(String.Concat(this.ParentModel.ProjectName, ".db"));
					}
					else
					{
						this.ParentModel.ProjectName = current;
					}
				}
			}

			/// <summary>
			/// A start clears the statistics, the last error and the URL results; ProjectContinue
			/// keeps the results and continues the statistics.
			/// </summary>
			public void ProjectStart()
			{
				this.ParentModel.Log.Info(string.Concat(LocalizationCore.GetLocString("Work"), ": ", LocalizationCore.GetLocString("start requested")));
				StatList.ResetStats();
				CoreUtils.LastErrorClear();
				this.ParentModel.UrlResults.Clear();
				this.ParentModel.Core.Start();
			}

			public void ProjectStop()
			{
				this.ParentModel.Log.Info(string.Concat(LocalizationCore.GetLocString("Work"), ": ", LocalizationCore.GetLocString("stop requested")));
				this.ParentModel.Core.Stop();
			}

			public void ProjectContinue()
			{
				this.ParentModel.Log.Info(string.Concat(LocalizationCore.GetLocString("Work"), ": ", LocalizationCore.GetLocString("continue requested")));
				CoreUtils.LastErrorClear();
				StatList.ContinueStats();
				this.ParentModel.Core.Continue();
			}
		}
	}
}
