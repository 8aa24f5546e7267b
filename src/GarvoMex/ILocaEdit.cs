/*
 * Declares how the language table is edited, written to a file or text, started afresh for one
 * locale and browsed by group.
 */
using System.Collections.Generic;

namespace GarvoMex
{
    /// <summary>
    /// Editing interface to LocaManager
    /// </summary>
    public interface ILocaEdit
    {
        bool Set(string key, string value);

        string Save(string filename);

        string SaveToText();

        void InitNewLocaTable(string locale);

        IList<string> GetLocaGroupNames();

        IList<string> GetLocaIDs(string groupName);
    }
}
