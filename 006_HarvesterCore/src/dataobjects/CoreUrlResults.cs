using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace HarvesterCore.dataobjects
{
    /// <summary>
    /// What the crawl found on a page: its region and category names and one contact group per
    /// allowed mask, in the order of General.MasksAllow.
    /// </summary>
    public class CoreUrlResults
    {
        public List<String> Regions = new List<String>();

        public List<String> Categories = new List<String>();

        public List<CoreUrlContacts> Contacts = new List<CoreUrlContacts>();

        /// <summary>
        /// True once the page is in the project database file. Not stored: whatever is read back
        /// from the file is written.
        /// </summary>
        [JsonIgnore]
        public Boolean IsWritten;
    }

    /// <summary>
    /// The contacts one mask found on a page; Name is the mask's name.
    /// </summary>
    [JsonObject]
    public class CoreUrlContacts : IEnumerable<CoreUrlContact>
    {
        public String Name;

        public List<CoreUrlContact> Items = new List<CoreUrlContact>();

        [JsonIgnore]
        public Int32 Count
        {
            get { return Items.Count; }
        }

        public IEnumerator<CoreUrlContact> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// One contact: the text a mask matched (after its substitution).
    /// </summary>
    public class CoreUrlContact
    {
        public String Name;
    }
}
