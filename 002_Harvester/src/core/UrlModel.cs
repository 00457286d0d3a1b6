/*
 * Wraps core URL records as bindable view models and keeps a Caliburn collection of them mirrored
 * from a core collection. UrlModel only reads its CoreUrlBase, flattening results into strings for
 * display. UrlBindableList owns a UrlCollectionAdapter that converts between the two element types
 * in both directions.
 */
using BayesClassifier;
using Caliburn.Micro;
using Harvester.CoreLocalization;
using HarvesterCore.dataobjects;
using System;
using System.Linq;
using HarvesterCore;

namespace Harvester.core {
    public class UrlModel : Screen {
        /// <summary>
        /// Assigned only through the object initializer in UrlCollectionAdapter.old2New; every
        /// property below reads through it.
        /// </summary>
        internal CoreUrlBase _urlBase;

        public string Domain {
            get {
                return _urlBase.Domain.Value;
            }
        }
        public string Zone {
            get {
                return _urlBase.Domain.Zone.Value;
            }
        }
        public string Regions {
            get {
                // Each value is followed by ";", so regions A and B give "A;B;" and no regions
                // give "".
                return _urlBase.Results().Regions.Aggregate("", (cur, v) => cur + v + ";");
            }
        }
        public string Categories {
            get {
                return _urlBase.Results().Categories.Aggregate("", (cur, v) => cur + v + ";");
            }
        }
        public string Contacts {
            get {
                String contacts = "";

                // Empty contact groups are skipped; a non-empty group renders as "Name:v1;v2;",
                // and groups are concatenated with no extra separator.
                foreach (var res in _urlBase.Results().Contacts) {
                    if (res.Count > 0) {
                        contacts += res.Name + ":" +res.Aggregate("", (current, value) => current + value.Name + ";");
                    }
                }

                return contacts;
            }
        }
        public bool IsWritten
        {
            get
            {
                return _urlBase.Results().IsWritten;
            }
        }
    }

    public class UrlBindableList : BindableCollection<UrlModel>, ICoreObservableCollection<UrlModel> {
        private UrlCollectionAdapter adapter;
        
        public UrlBindableList() {
            adapter = new UrlCollectionAdapter();
        }

        /// <summary>
        /// The adapter needs both source and target set before CopyListToTarget, so these three
        /// calls must stay in this order.
        /// </summary>
        internal void SetSourceCollection(ICoreObservableCollection<CoreUrlBase> daoUrlList) {
            adapter.setSourceCollection(daoUrlList);
            adapter.SetTargetCollection(this);
            adapter.CopyListToTarget();
        }

        
    }

    internal class UrlCollectionAdapter : ObservableCollectionAdapter<UrlModel, CoreUrlBase> {
        public override UrlModel old2New(CoreUrlBase obj) {
            return new UrlModel {_urlBase = obj};
        }

        /// <summary>
        /// Returns the wrapped instance itself, so new2Old(old2New(x)) yields the same x.
        /// </summary>
        public override CoreUrlBase new2Old(UrlModel urlModel) {
            return urlModel._urlBase;
        }

        internal void SetTargetCollection(UrlBindableList urlBindableList) {
            targetCollection = urlBindableList;
        }
    }
}
