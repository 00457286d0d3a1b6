using System.Runtime.Serialization;

namespace Harvester.Windows
{
    /// <summary>
    /// The settings window: masks, regions, categories and batch learning. It edits its own
    /// configuration, which AppViewModel hands to the core when the window is accepted.
    /// </summary>
    public class WConfigViewModel : WConfigModelBase
    {
        private readonly HarvesterCore.CoreConfiguration _coreConfig = new HarvesterCore.CoreConfiguration();

        public WConfigViewModel()
        {
            Masks = new PConfigMasksViewModel();
            Regions = new PConfigRegionsViewModel();
            Categories = new PConfigCategoriesViewModel();
        }

        public HarvesterCore.CoreConfiguration coreConfig
        {
            get { return _coreConfig; }
        }

        public override HarvesterCore.CoreConfiguration config
        {
            get { return _coreConfig; }
        }

        [DataMember]
        public PConfigMasksViewModel Masks { get; set; }

        [DataMember]
        public PConfigRegionsViewModel Regions { get; set; }

        [DataMember]
        public PConfigCategoriesViewModel Categories { get; set; }

        /// <summary>
        /// The batch learning tab; the categories model owns it.
        /// </summary>
        public PConfigCategoriesBatchModel CategoriesBatch
        {
            get { return Categories.CategoriesBatch; }
        }

        protected override IParentedModel[] Children
        {
            get { return new IParentedModel[] { Masks, Regions, Categories }; }
        }
    }
}
