namespace Harvester
{
    /// <summary>
    /// What the command line asks at start: args[1] names one of these; Open takes the project
    /// path in args[2].
    /// </summary>
    public enum StartCommands
    {
        /// <summary>
        /// Starts with a new project.
        /// </summary>
        New,

        /// <summary>
        /// Opens the project file given next.
        /// </summary>
        Open
    }
}
