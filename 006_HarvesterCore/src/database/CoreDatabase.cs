using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using HarvesterCore.dataobjects;
using Newtonsoft.Json;

namespace HarvesterCore.database
{
    /// <summary>
    /// The crawl results of the project. The file beside the project ("a.json.db") holds one JSON
    /// line per kept page. UrlList is mirrored into that file: an added page is appended, any other
    /// change (Clear, Remove) rewrites the file.
    /// </summary>
    public class CoreDatabase
    {
        private readonly Object _lock = new Object();
        private String _path;
        private Boolean _reading;

        public CoreObservableCollection<CoreUrlBase> UrlList { get; private set; }

        public CoreDatabase()
        {
            UrlList = new CoreObservableCollection<CoreUrlBase>(new CoreUrlBase[0]);
            UrlList.CollectionChanged += UrlListChanged;
        }

        /// <summary>
        /// Reads the file into list, or into UrlList when list is null; UrlList then writes to this
        /// file. A missing file gives an empty list.
        /// </summary>
        public void Read(String path, ICoreObservableCollection<CoreUrlBase> list)
        {
            lock (_lock)
            {
                _reading = true;
                try
                {
                    if (list == null)
                    {
                        _path = path;
                        list = UrlList;
                    }
                    list.Clear();
                    if (File.Exists(path))
                        foreach (String line in File.ReadLines(path, Encoding.UTF8).Where(l => l.Trim().Length > 0))
                        {
                            CoreUrlBase url = JsonConvert.DeserializeObject<CoreUrlBase>(line);
                            url.Results().IsWritten = true;
                            list.Add(url);
                        }
                }
                finally
                {
                    _reading = false;
                }
            }
        }

        /// <summary>
        /// Writes every result to path, which then takes the later ones.
        /// </summary>
        public void SaveAs(String path)
        {
            lock (_lock)
            {
                _path = path;
                Write(false, UrlList.ToArray());
            }
        }

        private void UrlListChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            lock (_lock)
            {
                if (_reading || _path == null)
                    return;
                if (e.Action == NotifyCollectionChangedAction.Add)
                    Write(true, e.NewItems.Cast<CoreUrlBase>().ToArray());
                else
                    Write(false, UrlList.ToArray());
            }
        }

        /// <summary>
        /// A page that could not be written keeps IsWritten false.
        /// </summary>
        private void Write(Boolean append, CoreUrlBase[] urls)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(_path, append, Encoding.UTF8))
                    foreach (CoreUrlBase url in urls)
                        writer.WriteLine(JsonConvert.SerializeObject(url));
            }
            catch (IOException)
            {
                return;
            }
            foreach (CoreUrlBase url in urls)
                url.Results().IsWritten = true;
        }
    }
}
