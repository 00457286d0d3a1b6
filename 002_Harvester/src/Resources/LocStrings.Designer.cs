using System.Resources;

namespace Harvester.Resources
{
    /// <summary>
    /// The program's localised strings (LocStrings.resx, English, and its cultures). Keys are
    /// looked up by name through ResourceManager, in the current UI culture.
    /// </summary>
    public class LocStrings
    {
        private static ResourceManager resourceMan;

        internal LocStrings()
        {
        }

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Harvester.Resources.LocStrings", typeof(LocStrings).Assembly);
                    // Keys differing only in case ("Loaded" state, "loaded" message) share one string.
                    resourceMan.IgnoreCase = true;
                }
                return resourceMan;
            }
        }
    }
}
