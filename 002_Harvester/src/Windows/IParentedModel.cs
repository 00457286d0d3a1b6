namespace Harvester.Windows
{
    /// <summary>
    /// A model linked to a parent: it reaches the core, its configuration and project, and the log
    /// through it.
    /// </summary>
    public interface IParentedModel
    {
        /// <summary>
        /// The licence state as shown (localised).
        /// </summary>
        string AuthState { get; }

        HarvesterCore.CoreInstance Core { get; }

        HarvesterCore.CoreConfiguration config { get; }

        HarvesterCore.CoreProject project { get; }

        NLog.Logger Log { get; }

        /// <summary>
        /// Links the model to its parent; models with children link them to themselves again.
        /// </summary>
        void setParent(IParentedModel parentModel);
    }
}
