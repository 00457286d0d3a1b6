using System.Runtime.Serialization;
using Caliburn.Micro;

namespace Harvester.Windows
{
    /// <summary>
    /// A settings window with tabs of child models. The window owns its children and is their
    /// parent: their config and project are the window's, which it takes from its own parent, or
    /// while it is deserialized, from the CoreInstance in the serializer context. Only [DataMember]
    /// members are written (Caliburn's PropertyChangedBase is a [DataContract]).
    /// </summary>
    public abstract class WConfigModelBase : Screen, IParentedModel
    {
        private IParentedModel _parentModel;

        private HarvesterCore.CoreInstance _core;

        protected WConfigModelBase()
        {
            IsCancelled = true;
        }

        /// <summary>
        /// The tab shown.
        /// </summary>
        public int SelectedIndex { get; set; }

        /// <summary>
        /// True until the window is accepted, so closing it any other way cancels.
        /// </summary>
        public bool IsCancelled { get; set; }

        public string AuthState
        {
            get { return _parentModel.AuthState; }
        }

        public HarvesterCore.CoreInstance Core
        {
            get { return _parentModel == null ? _core : _parentModel.Core; }
        }

        public virtual HarvesterCore.CoreConfiguration config
        {
            get { return Core.Config; }
        }

        public virtual HarvesterCore.CoreProject project
        {
            get { return Core.Project; }
        }

        public NLog.Logger Log
        {
            get { return _parentModel == null ? null : _parentModel.Log; }
        }

        /// <summary>
        /// The child models, linked to this window by setParent.
        /// </summary>
        protected abstract IParentedModel[] Children { get; }

        /// <summary>
        /// Links the children again, so they rebuild what they read from config and project.
        /// </summary>
        public void setParent(IParentedModel parentModel)
        {
            _parentModel = parentModel;
            LinkChildren();
        }

        private void LinkChildren()
        {
            foreach (IParentedModel child in Children)
            {
                child.setParent(this);
            }
        }

        /// <summary>
        /// The children's setters write through config and project, so they get this window as
        /// parent, with the core from the context, before Json.NET populates them.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            _core = (HarvesterCore.CoreInstance)context.Context;
            LinkChildren();
        }
    }
}
