using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Harvester.CoreLocalization;
using HarvesterCore;
using Metro.Dialogs;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Harvester.Windows
{
    /// <summary>
    /// Dialogs, files and cloning shared by the program's models.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The message dialogs; AppViewModel makes them once a window manager is known.
        /// </summary>
        public static WindowsDialogs windowDialogs;

        /// <summary>
        /// Asks a yes/no question titled with the localised key; true for yes.
        /// </summary>
        public static bool AskAreYouSure(string key)
        {
            return windowDialogs.ShowMessageBox(LocalizationCore.GetLocString(key), LocalizationCore.GetLocString("Are you sure?"), MessageBoxIconType.Question,
                new MessageBoxButton<bool>(LocalizationCore.GetLocString("Yes"), true, true, false),
                new MessageBoxButton<bool>(LocalizationCore.GetLocString("No"), false, false, true));
        }

        /// <summary>
        /// The chosen file's path, or null when cancelled. No filter means all files.
        /// </summary>
        public static string ShowOpenFileDialog(string caption, string filter = null, string initialDir = null)
        {
            OpenFileDialog dialog = new OpenFileDialog { Title = caption, Filter = filter ?? GetAllFilesFilter(), InitialDirectory = initialDir };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        /// <summary>
        /// The chosen file's path, with defaultExt added when it has none, or null when cancelled.
        /// </summary>
        public static string ShowSaveFileDialog(string caption, string defaultExt, string filter)
        {
            SaveFileDialog dialog = new SaveFileDialog { Title = caption, DefaultExt = defaultExt, Filter = filter, AddExtension = true };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        /// <summary>
        /// A file dialog filter entry for all files: "All files (*.*)|*.*".
        /// </summary>
        public static string GetAllFilesFilter()
        {
            return string.Concat(LocalizationCore.GetLocString("AllFiles"), " (*.*)|*.*");
        }

        /// <summary>
        /// The file's text, read in the system code page as projects are written; null, with an
        /// error in the log, when it cannot be read.
        /// </summary>
        public static string LoadFile(string path, NLog.Logger log)
        {
            try
            {
                return File.ReadAllText(path, Encoding.Default);
            }
            catch (Exception e)
            {
                log.Error(string.Concat(path, " ", LocalizationCore.GetLocString("not"), " ", LocalizationCore.GetLocString("read"), ": ", e.Message));
                return null;
            }
        }

        /// <summary>
        /// Writes the core's last error, if any, into the log; true when there is one.
        /// </summary>
        public static bool IsError(NLog.Logger log)
        {
            string error = CoreUtils.LastErrorText;
            if (error != null)
            {
                log.Error(error);
            }
            return error != null;
        }

        /// <summary>
        /// A copy made through Json.NET with the core as context, as the models are saved and
        /// loaded, so the copy shares nothing with the original and keeps its runtime type.
        /// </summary>
        public static T DeepClone<T>(T obj, CoreInstance core)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings { Context = new StreamingContext(StreamingContextStates.Clone, core) };
            return (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(obj), obj.GetType(), settings);
        }

        /// <summary>
        /// The enum member of that name, case ignored; throws for an unknown name.
        /// </summary>
        public static T ParseEnum<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
