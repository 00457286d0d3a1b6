#pragma warning disable 1587

using Caliburn.Micro;
using Harvester.CoreLocalization;

namespace Harvester.Windows
{
    /// <summary>
    /// classe di base per i modelli di configurazione collegati a un parent
    /// </summary>
    public class ConfigApplicationViewModelBase : PropertyChangedBase, IParentedModel
    {
        #pragma warning disable 1591
        /// <summary>
        /// Every property below delegates to the parent, so reading one before setParent throws
        /// NullReferenceException.
        /// </summary>
        protected IParentedModel _parentModel;

        public IParentedModel ParentModel
        {
            get { return _parentModel; }
        }

        public string AuthState
        {
            get { return _parentModel. AuthState; }
        }

        public HarvesterCore.CoreInstance Core
        {
            get { return _parentModel.Core; }
        }

        public HarvesterCore.CoreConfiguration config
        {
            get { return _parentModel.config; }
        }

        public HarvesterCore.CoreProject project
        {
            get { return _parentModel.project; }
        }

        public NLog.Logger Log
        {
            get { return _parentModel.Log; }
        }
        #pragma warning restore 1591

        /// <summary>
        /// inizializza il riferimento al parent
        /// </summary>
        /// <param name="parentModel">the instance of the parent to set as parent manager</param>
        public virtual void setParent(IParentedModel parentModel)
        {
            // The delegating properties read the new parent at once, but no change notification is
            // raised for them.
            _parentModel = parentModel;
        }

        /// <summary>
        /// Creates a new item after asking for it's name
        /// </summary>
        /// <param name="itemType">the type of item to add</param>
        /// <param name="value">the newly created name</param>
        /// <returns>true if new element has been set, false if operation is aborted</returns>
        protected bool NewItemDialog(string itemType, out string value)
        {
            // The title key is "New" + itemType, e.g. "Project" looks up "NewProject"; "Ok" goes
            // untranslated. Only a result equal to true counts as confirmed; anything else returns
            // false.
            return Utils.windowDialogs.AskUserValue(LocalizationCore.GetLocString("New" + itemType), LocalizationCore.GetLocString("Name"), out value,
                "Ok", LocalizationCore.GetLocString("Cancel")).Equals(true);
        }
    }
}
