using System.Runtime.Serialization;
using Harvester.models;

namespace Harvester.Windows
{
    /// <summary>
    /// The project window: the general settings and the start list. It edits its own project,
    /// which AppViewModel hands to the core; it is written as the project file.
    /// </summary>
    public class WConfigProjectViewModel : WConfigModelBase
    {
        private readonly HarvesterCore.CoreProject _coreProject = new HarvesterCore.CoreProject();

        public WConfigProjectViewModel()
        {
            General = new PConfigProjectGeneralModel();
            UrlImport = new PProjectUrlImportModel();
        }

        public HarvesterCore.CoreProject coreProject
        {
            get { return _coreProject; }
        }

        public override HarvesterCore.CoreProject project
        {
            get { return _coreProject; }
        }

        /// <summary>
        /// How far through the start list the crawl has come, 0..100.
        /// </summary>
        [DataMember]
        public double Progress
        {
            get { return _coreProject.Progress; }
            set { _coreProject.Progress = value; }
        }

        [DataMember]
        public PConfigProjectGeneralModel General { get; set; }

        [DataMember]
        public PProjectUrlImportModel UrlImport { get; set; }

        protected override IParentedModel[] Children
        {
            get { return new IParentedModel[] { General, UrlImport }; }
        }
    }
}
