/*
 * Holds a localization table as named groups of key-to-text entries. It reads and writes the table
 * as XML: a language root with the locale in its id attribute, one element per group, and an
 * optional characterset element. ILocaManager.Instance lazily creates a single LocaManager, and
 * both the read-only view and the editing view from GetEditor share it. Texts are addressed as
 * group.key. Loading clears the table before parsing. Saving rebuilds the XML from memory and
 * recomputes the sorted set of unique characters used by all texts.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Text;

namespace GarvoMex
{
    /// <summary> 
    /// Read only interface to LocaManager
    /// </summary>
    public abstract class ILocaManager
    {
        /// <summary> 
        /// Instance of underlaying singleton
        /// </summary>
        public static ILocaManager Instance()
        {
            // Created on the first call; every later call returns the same object.
            if (s_instance == null)
            {
                s_instance = new LocaManager();
            }
            return s_instance;
        }

        public static ILocaEdit GetEditor()
        {
            // The cast holds because the only instance is a LocaManager, which implements
            // ILocaEdit.
            return (ILocaEdit)Instance();
        }

        /// <summary> 
        /// Load localization file
        /// </summary>
        public abstract bool Load(string filename);

        /// <summary> 
        /// Load localization file
        /// </summary>
        public abstract bool LoadFromText(byte[] xmlBytes);

        /// <summary> 
        /// Current locale id
        /// </summary>
        public abstract string CurrentLocale { get; }

        /// <summary>
        /// Localized string accessor
        /// </summary>
        public abstract string this[string key] { get; }

        /// <summary>
        /// Returns all characters that have been used
        /// in all assets in the database during last save.
        /// </summary>
        public abstract string GetUsedCharacterSet();

        /// <summary> 
        /// Return all keys
        /// </summary>
        public abstract IList<string> GetKeys();

        /// <summary> 
        /// Return keys of a group
        /// </summary>
        public abstract IList<string> GetKeys(string group);

        /// <summary>
        /// Returns number of available id => string pairs.
        /// </summary>
        public abstract int NumEntries { get; }

        private static LocaManager s_instance = null;
    }

    /// <summary>
    /// One group's entries. In XML, each entry is a child element whose name is the key and whose
    /// inner text is the value.
    /// </summary>
    internal class LocaGroup
    {
        private readonly string group;

        private Dictionary<string, string> entries = new Dictionary<string, string>();

        public LocaGroup(string group)
        {
            this.group = group;
        }

        public void Load(XmlNode xmlNode)
        {
            // Load replaces the entries rather than merging them. A repeated element name within
            // one group makes Add throw.
            entries.Clear();

            foreach (XmlNode entryNode in xmlNode)
            {
                // Skips text, comment and other non-element children.
                if (entryNode.NodeType != XmlNodeType.Element)
                    continue;
                entries.Add(entryNode.Name, entryNode.InnerText);
            }
        }

        public void Save(XmlDocument xmlDoc, XmlNode xmlNode)
        {
            foreach (var e in entries)
            {
                // Keys become element names, so a key that is not a valid XML name makes
                // CreateElement throw on save.
                XmlElement newNode  = xmlDoc.CreateElement(e.Key);
                newNode.InnerText = e.Value;
                xmlNode.AppendChild(newNode);
            }
        }

        public string this[string key]
        {
            // A missing key returns null instead of throwing.
            get { string s; return entries.TryGetValue(key, out s) ? s : null; }
        }

        public void Set(string key, string value)
        {
            // A null or empty value removes the key, so no stored text is empty. For example,
            // Set("OK", "") deletes OK if present and otherwise changes nothing.
            if(value != null && value.Length > 0)
            {
                if(entries.ContainsKey(key))
                {
                    entries[key] = value;
                }
                else
                {
                    entries.Add(key, value);
                }
            }
            else
            {
                entries.Remove(key);
            }
        }

        public IList<string> GetIDs()
        {
            List<string> result = new List<string>();

            foreach (var e in entries)
            {
                result.Add(e.Key);
            }

            return result;
        }

        //ID-String entry pair count
        public int NumEntries
        {
            get { return entries.Keys.Count; }
        }

        public void CollectUniqueCharacters(StringBuilder sb)
        {
            foreach(KeyValuePair<string, string> kvp in entries)
            {
                CollectUniqueCharacters(sb, kvp.Value);
            }
        }

        /// <summary>
        /// Linear search of the builder for each character. The builder is shared across all
        /// groups, so a character already taken from an earlier group is skipped too.
        /// </summary>
        private void CollectUniqueCharacters(StringBuilder sb, string text)
        {
            foreach (char c in text.ToCharArray())
            {
                bool hasDuplicate = false;
                for (int index = 0; index < sb.Length; ++ index)
                {
                    if (sb[index] == c)
                    {
                        hasDuplicate = true;
                        break;
                    }
                }

                if (!hasDuplicate)
                {
                    sb.Append(c);
                }
            }
        }
    }

    internal class LocaManager : ILocaManager, ILocaEdit
    {
		/// <summary>
		/// Keys split at every dot, but only the first two parts are used.
		/// </summary>
		private static char[] KeySplitter = new char[]{ '.' };

        private string currentLocale;

		/// <summary>
		/// Cached character set. It is null after a load until a characterset element is read, and
		/// it is recomputed by CreateXML or by GetUsedCharacterSet when empty.
		/// </summary>
		private string usedCharacters;

        private Dictionary<string, LocaGroup> locaGroup = new Dictionary<string, LocaGroup>();

		/// <summary> 
		/// Load localization file
		/// </summary>
		public override bool Load(string filename)
        {
            // Clearing first means a load that throws or returns false leaves an empty or partial
            // table, not the previous one. A null XmlResolver stops external resources from being
            // fetched.
            locaGroup.Clear();
			usedCharacters = null;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(filename);			

			return ReadXML(xmlDoc);
		}

		public override bool LoadFromText(byte[] xmlBytes) 
		{
            locaGroup.Clear();
            usedCharacters = null;

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;

			// StreamReader detects a byte order mark and otherwise decodes the bytes as UTF-8.
			using (var loader = new MemoryStream(xmlBytes))
			{
				var reader = new StreamReader(loader);
				string result = reader.ReadToEnd();
				reader.Close();

				xmlDoc.LoadXml(result);
			}

			return ReadXML(xmlDoc);
		}

		private bool ReadXML(XmlDocument xmlDoc)
		{
			XmlNode rootNode = xmlDoc.DocumentElement;

			if (rootNode == null)
				return false;

			// The root must be named exactly language; otherwise the result is false and the table
			// stays empty.
			if (rootNode.Name.CompareTo("language") != 0)
				return false;

			// A missing id attribute makes the indexer return null, and this line throws.
			currentLocale = rootNode.Attributes["id"].InnerText;

			foreach (XmlNode groupNode in rootNode.ChildNodes)
			{
				// Comments and other non-element nodes are no groups.
				if (groupNode.NodeType != XmlNodeType.Element)
					continue;

				// The characterset element is not a group; its text becomes the cached character
				// set.
				if (groupNode.Name.CompareTo("characterset") == 0)
				{
					usedCharacters = groupNode.InnerText;
					continue;
				}

				LocaGroup newLocaGroup = new LocaGroup(groupNode.Name);
				newLocaGroup.Load(groupNode);
				// A second group element with the same name makes Add throw.
				locaGroup.Add(groupNode.Name, newLocaGroup);
			}

			return true;
		}

		/// <summary> 
		/// Save localization database to XML file;
		/// returns a string of all characters that were used on
		/// any assets during saving.
		/// </summary>
        public string Save(string filename)
        {
			// CreateXML refreshes usedCharacters, so the returned string matches the characterset
			// that was written.
			XmlDocument xmlDoc = new XmlDocument();
			CreateXML(xmlDoc);
            xmlDoc.Save(filename);
			return usedCharacters;
        }

		public string SaveToText()
		{
			XmlDocument xmlDoc = new XmlDocument();
			CreateXML(xmlDoc);

			// Produces the same document as Save, as a string instead of a file.
			StringWriter writer = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(writer);
			xmlDoc.WriteTo(xmlWriter);

			return writer.ToString();
		}

		private void CreateXML(XmlDocument xmlDoc)
		{
			// Groups are added first, then the characterset, then the root is attached. The
			// declaration is inserted before the root last, so it still ends up first in the
			// document.
			XmlNode rootNode = xmlDoc.CreateElement("language");
			
			XmlNode idNode = rootNode.Attributes.Append(xmlDoc.CreateAttribute("id"));
			idNode.InnerText = currentLocale;
			
			foreach (KeyValuePair<string, LocaGroup> group in locaGroup)
			{
				string groupName = group.Key;
				LocaGroup groupObj = group.Value;
				
				XmlNode groupNode = xmlDoc.CreateElement(groupName);				
				groupObj.Save(xmlDoc, groupNode);				
				rootNode.AppendChild(groupNode);
			}
			
			// Recomputed from the current texts, replacing any set that was loaded.
			usedCharacters = CollectUniqueCharacters();
			
			// An empty table writes no characterset element.
			if(usedCharacters != null && usedCharacters.Length > 0)
			{
				XmlNode characterSetNode = xmlDoc.CreateElement("characterset");
				characterSetNode.InnerText = usedCharacters;
				rootNode.AppendChild(characterSetNode);
			}
			
			xmlDoc.AppendChild(rootNode);
			
			XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", null, null);
			xmldecl.Encoding = "UTF-8";
			xmldecl.Standalone = null;
			xmlDoc.InsertBefore(xmldecl, rootNode);
		}

		/// <summary> 
		/// Returns all characters that have been used
		/// in all assets in the database during last save.
		/// </summary>
		public override string GetUsedCharacterSet()
		{
			// After a load without a characterset element, the first call computes the set and
			// caches it. An empty table yields an empty string, so it is recomputed on every call.
			if (usedCharacters == null || usedCharacters.Length == 0)
			{
				usedCharacters = CollectUniqueCharacters();
			}
			
			return usedCharacters;
		}

		/// <summary> 
		/// Current locale id
		/// </summary>
        public override string CurrentLocale
        {
            get { return currentLocale; }
        }

		/// <summary>
		/// Localized string accessor
		/// </summary>
		public override string this[string key]
		{
			get { return GetLocaString(key); }
		}

        public override IList<string> GetKeys()
        {
            IList<string> result = new List<string>();

            foreach (var insideDict in locaGroup)
            {
                var keyList = insideDict.Value.GetIDs();

                foreach (var item in keyList)
                {
                    // Rebuilds full keys in the group.key form that the indexer accepts.
                    result.Add(insideDict.Key + "." + item);
                }
            }

            return result;
        }

        public override IList<string> GetKeys(string group)
        {
			LocaGroup locaGrp = null;
			if (locaGroup.TryGetValue(group, out locaGrp))
			{
				return locaGrp.GetIDs();
			}
			// An unknown group gives null, not an empty list.
			return null;
        }

		private string GetLocaString(string key)
		{
            // For example, "menu.start" reads entry start of group menu, and "a.b.c" reads key b
            // of group a. A key without a dot, an unknown group or an unknown key gives null.
            var result = key.Split(KeySplitter);

            if(result != null && result.Length >= 2)
			{
				LocaGroup locaGrp = null;
				if (!locaGroup.TryGetValue(result[0], out locaGrp))
					return null;

				if(locaGrp != null)
				{
					return locaGrp[result[1]];
				}
			}

			return null;
		}

		/// <summary>
		/// Returns true whenever an existing group is addressed, even if clearing removed nothing.
		/// Returns false when the key's first part is empty, or when a new group would be needed
		/// but the key part or the value is empty.
		/// </summary>
		public bool Set(string key, string value)
		{
			bool retVal = false;
			
			string[] locaGroupID = key.Split(KeySplitter);
			if(locaGroupID != null && locaGroupID[0].Length > 0)
			{
				LocaGroup locaGrp = null;
				if(locaGroup.ContainsKey(locaGroupID[0]))
				{
					locaGrp = locaGroup[locaGroupID[0]];
				}
				
				if(locaGrp != null)
				{
					// A key without a second part, such as "menu" or "menu.", removes the whole
					// group and its entries.
					if(locaGroupID.Length == 1 || locaGroupID[1] == null || locaGroupID[1].Length == 0)
					{
						locaGroup.Remove(locaGroupID[0]);
						retVal = true;
					}
					else
					{
						// Sets or replaces the entry, or removes it when value is null or empty.
						locaGrp.Set(locaGroupID[1], value);
						retVal = true;
					}
				}
				else if(locaGroupID.Length > 1 && locaGroupID[1].Length > 0 && value != null && value.Length > 0)
				{
					locaGrp = new LocaGroup(locaGroupID[0]);
					locaGrp.Set(locaGroupID[1], value);
					locaGroup.Add(locaGroupID[0], locaGrp);
					retVal = true;
				}
			}
			
			return retVal;
		}

		/// <summary>
		/// Starts an empty table for the given locale; usedCharacters keeps its cached value until
		/// the next load or save.
		/// </summary>
		public void InitNewLocaTable(string locale)
		{
			currentLocale = locale;
			locaGroup.Clear();
		}

		public IList<string> GetLocaGroupNames()
		{
			List<string> result = new List<string> ();
			
			foreach (var locaGrp in locaGroup)
			{
			    result.Add(locaGrp.Key);
			}
			
			return result;
		}

		public IList<string> GetLocaIDs(string groupName)
		{
			if(!locaGroup.ContainsKey(groupName))
				return null;
			
			LocaGroup locaGrp = locaGroup [groupName];
			
			return locaGrp.GetIDs();
		}

        public override int NumEntries
        {
            get
            {
                int retVal = 0;
                // Total across all groups; entries with the same key in different groups are
                // counted separately.
                foreach (var entry in locaGroup)
                {
                    retVal += entry.Value.NumEntries;
                }
                return retVal;
            }
        }

		/// <summary>
		/// Collects all unique characters.
		/// </summary>
		private string CollectUniqueCharacters()
		{
			// Gathers unique characters across all groups, then sorts them by char code. For
			// example, groups with texts "ba" and "ca" collect "bac", which sorts to "abc".
			var sb = new StringBuilder();

		    foreach (var locaGrp in locaGroup)
		    {
		        locaGrp.Value.CollectUniqueCharacters(sb);
		    }

		    string characters = sb.ToString();
		    char[] clist = characters.ToCharArray();
		    System.Array.Sort(clist);
		    return new string(clist);
		}
    }
}
