/*
 * A settings view model for importing URLs into a project, where every persisted property reads
 * and writes the project directly. LinkCollect is a boolean view of LinkMaxDepth, and each of the
 * two raises a change notification for the other. ImportUrls appends the text of a chosen file to
 * the URL list.
 */
using Harvester.Windows;
using HarvesterCore;
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Harvester.models {
    public class PProjectUrlImportModel : ConfigApplicationViewModelBase { 
        
        [DataMember]
        public string UrlTxtBase {
            get { return project.UrlTxtBase; }
            set { project.UrlTxtBase = value; }
        }
        [DataMember]
        public int LinkMaxCount {
            get { return project.LinkMaxCount; }
            set { project.LinkMaxCount = value; }
        }
        [DataMember]
        public int LinkMaxDepth {
            get { return project.LinkMaxDepth; }
            // LinkCollect is derived from the depth, so the UI must refresh it whenever the depth
            // changes.
            set { project.LinkMaxDepth = value; NotifyOfPropertyChange(() => LinkCollect); }
        }
        [DataMember]
        public LinkFilterType LinkFilter { get { return project.LinkFilter; } set{ project.LinkFilter = value;} }

        public bool LinkCollect {
            get { return LinkMaxDepth > 0; }
            set {
                // Acts only on an actual change, so enabling collection while the depth is 3 keeps
                // it at 3, and enabling from 0 sets it to 1.
                if (value != LinkCollect)
                {
                    if (value)
                        LinkMaxDepth = 1;
                    else
                        LinkMaxDepth = 0;
                    NotifyOfPropertyChange(() => LinkMaxDepth);
                }
            }
        }

        public void ImportUrls() {
           String sourcePath = Utils.ShowOpenFileDialog(Harvester.CoreLocalization.LocalizationCore.GetLocString("ImportBase"), null, null);
            if (sourcePath != null)
            {
                // Adds the file text after a newline, then trims the result, which drops the
                // leading newline when the list was empty.
                UrlTxtBase = String.Concat(UrlTxtBase, Environment.NewLine, File.ReadAllText(sourcePath)).Trim();
            }
        }
    }
}
