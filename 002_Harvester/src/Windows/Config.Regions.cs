/*
 * Edits region definitions held in config and shows how they match a test text. A ResolverRegion
 * bound to config.Filters.ClassifierRegions holds RegionResult items whose storage is a region's
 * configuration, and Process matches them against RegionTest. Each change to the base, the test
 * text, the selection, a mask or the list runs Process again and notifies RegionsResult, so the
 * result list is rebuilt.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using BayesClassifier;
using Gma.CodeCloud.Base;
using Harvester.Controls;
using HarvesterCore;
using HarvesterCore.database;

namespace Harvester.Windows
{
    public class PConfigRegionsViewModel : ConfigApplicationViewModelBase
    {
        private readonly ResolverRegion _resolverRegion = new ResolverRegion();
        private BayesClassifier.IItemValue _selectedRegion;
        private string _regionMask;
        private string _regionTest = "";

        [DataMember]
        public string RegionsBase
        {
            // The setter writes the base into config first, then rebinds the resolver, so the test
            // runs against the new base.
            get { return config.Filters.ClassifierRegions.Base; }
            set
            {
                config.Filters.ClassifierRegions.Base = value;
                bindRegionsList();
                _resolverRegion.Process(RegionTest);
                NotifyOfPropertyChange(() => RegionsResult);
            }
        }

        [DataMember]
        public string RegionTest
        {
            get { return _regionTest; }
            set
            {
                _regionTest = value;
                _resolverRegion.Process(RegionTest);
                NotifyOfPropertyChange(() => RegionsResult);
            }
        }

        [DataMember]
        public FilterCollection<RegionResult, CoreRegionConfiguration> Regions
        {
            get
            {
                return _resolverRegion.RegionItems;
            }
            set
            {
                _resolverRegion.RegionItems = value;
            }
        }

        [DataMember]
        public bool IsExpandedControls { get; set; }

        [DataMember]
        public bool IsExpandedMask { get; set; }

        [DataMember]
        public bool IsExpandedTest { get; set; }

        [DataMember]
        public GridLength HeightMask { get; set; }

        [DataMember]
        public GridLength HeightTest { get; set; }

        public bool IsRegionSelected
        {
            get { return SelectedRegion != null; }
        }

        public BayesClassifier.IItemValue SelectedRegion
        {
            get
            {
                return _selectedRegion;
            }
            // Caches the selected region's mask for the editor, or an empty string when nothing is
            // selected; the selected item must be a RegionResult.
            set
            {
                _selectedRegion = value;
                _regionMask = _selectedRegion == null ? "" : ((RegionResult)_selectedRegion).Mask;
                _resolverRegion.Process(RegionTest);
                NotifyOfPropertyChange(() => RegionsResult);
                NotifyOfPropertyChange(() => RegionMask);
                NotifyOfPropertyChange(() => IsRegionSelected);
                NotifyOfPropertyChange(() => SelectedRegion);
            }
        }

        public string RegionMask
        {
            get { return _regionMask; }
            // Writes through to the selected RegionResult and runs the test again, so the results
            // follow each edit.
            set
            {
                ((RegionResult)_selectedRegion).Mask = value;
                _regionMask = value;
                _resolverRegion.Process(RegionTest);
                NotifyOfPropertyChange(() => RegionsResult);
            }
        }

        public ItemValuesList RegionsResult
        {
            get
            {
                // A new ItemValuesList is built from the resolver's items on each read.
                return _resolverRegion != null ? ItemValuesList.GetListFrom(_resolverRegion.Items) : ItemValuesList.EmptyList;
            }
        }

        /// <summary>
        /// After the region is added to config, the resolver item whose storage is the new region
        /// is selected; if none matches, FirstOrDefault gives null and the selection is cleared.
        /// </summary>
        public void RegionAdd()
        {
            string regionName;
            if (NewItemDialog("Region",out regionName))
            {
                var region = new CoreRegionConfiguration { Name = regionName };
                config.Filters.ClassifierRegions.Add(region);
                SelectedRegion = _resolverRegion.RegionItems.FirstOrDefault(o => o.storage.Equals(region));
            }
        }

        /// <summary>
        /// Removes the region's configuration from config and leaves the selection as it is.
        /// </summary>
        public void RegionDelete(ItemsController.EventDeleteItem item)
        {
            config.Filters.ClassifierRegions.Remove(((RegionResult)item.Item).storage);
            _resolverRegion.Process(RegionTest);
            NotifyOfPropertyChange(() => RegionsResult);
        }

        /// <summary>
        /// The test text is run once the list is bound to the regions of config.
        /// </summary>
        public override void setParent(IParentedModel parentModel)
        {
            base.setParent(parentModel);
            bindRegionsList();
            _resolverRegion.Process(RegionTest);
            NotifyOfPropertyChange(() => RegionsResult);
        }

        /// <summary>
        /// Points the resolver at config's region list; called at setup and whenever the base
        /// changes.
        /// </summary>
        private void bindRegionsList()
        {
            _resolverRegion.setBase(config.Filters.ClassifierRegions);
        }
    }
}
