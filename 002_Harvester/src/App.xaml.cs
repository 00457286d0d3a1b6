using System.Windows;
using Caliburn.Micro;
using Harvester.core;
using HarvesterCore;

namespace Harvester
{
    /// <summary>
    /// The program's start: the localisation engine, the window manager and the main window model,
    /// read from the settings file when there is one. The model reads the command line (New, or
    /// Open and a project path) itself once its view is attached.
    /// </summary>
    public partial class App : Application
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            // Must come first: the settings being read set Lang, and the models call GetLocString.
            new LocalizationCoreExt();
            // The core's threads raise notices that WPF takes on its own thread only.
            PlatformProvider.Current = new XamlPlatformProvider();
            WindowManager windowManager = new WindowManager();
            AppViewModel model = CoreWorkspace.LocateFile(AppViewModel.getCfgName()) != null
                ? AppViewModel.Load(windowManager)
                : new AppViewModel(windowManager);
            windowManager.ShowWindow(model);
        }
    }
}
