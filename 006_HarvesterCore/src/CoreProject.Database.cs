using HarvesterCore.database;

namespace HarvesterCore
{
    public partial class CoreProject
    {
        /// <summary>
        /// The crawl results of the open project, shared by every CoreInstance of the process.
        /// </summary>
        public static readonly CoreDatabase Database = new CoreDatabase();
    }
}
