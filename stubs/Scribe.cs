/*
 * Stand-in for the game's save system (RimWorld's Scribe), written for ColonistEvolution: values,
 * def references, lists and dictionaries written to and read back from real XML files, for mod
 * settings and for a saved game. A label missing from the file loads its default value, or null
 * for a list or a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Verse
{
    public interface IExposable
    {
        void ExposeData();
    }

    public enum LookMode { Undefined, Value, Deep, Def }

    /// <summary>
    /// Loading here is one LoadingVars pass. The game follows it with ResolvingCrossRefs and
    /// PostLoadInit passes, which this stub never enters.
    /// </summary>
    public enum LoadSaveMode { Inactive, Saving, LoadingVars }

    public static class Scribe
    {
        public static LoadSaveMode mode = LoadSaveMode.Inactive;
        private static XmlElement curParent;

        public static void SaveToFile(string path, string rootName, Action expose)
        {
            var doc = new XmlDocument();
            curParent = (XmlElement)doc.AppendChild(doc.CreateElement(rootName));
            Run(LoadSaveMode.Saving, expose);
            doc.Save(path);
        }

        public static void LoadFromFile(string path, Action expose)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            curParent = doc.DocumentElement;
            Run(LoadSaveMode.LoadingVars, expose);
        }

        private static void Run(LoadSaveMode newMode, Action expose)
        {
            mode = newMode;
            try { expose(); }
            finally { mode = LoadSaveMode.Inactive; }
        }

        /// <summary>Saving makes the child node and enters it; loading enters it, or answers false when
        /// the file has none.</summary>
        internal static bool EnterNode(string name)
        {
            XmlElement child = mode == LoadSaveMode.Saving
                ? (XmlElement)curParent.AppendChild(curParent.OwnerDocument.CreateElement(name))
                : curParent[name];
            if (child == null) return false;
            curParent = child;
            return true;
        }

        internal static void ExitNode() => curParent = (XmlElement)curParent.ParentNode;

        internal static object FromText(string text, Type type) =>
            type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

        /// <summary>Writes or reads one labelled node; on loading a missing node gives <paramref name="missing"/>.</summary>
        internal static void Look<T>(ref T value, string label, LookMode lookMode, T missing)
        {
            if (mode == LoadSaveMode.Saving && value != null)
            {
                EnterNode(label);
                Item(value, typeof(T), lookMode);
                ExitNode();
            }
            else if (mode == LoadSaveMode.LoadingVars)
            {
                if (!EnterNode(label))
                {
                    value = missing;
                    return;
                }
                value = (T)Item(null, typeof(T), lookMode);
                ExitNode();
            }
        }

        /// <summary>The current node's content: text for a value, a def name, or an exposed object.</summary>
        private static object Item(object item, Type type, LookMode lookMode)
        {
            if (lookMode == LookMode.Undefined)
                lookMode = typeof(IExposable).IsAssignableFrom(type) ? LookMode.Deep
                    : typeof(Def).IsAssignableFrom(type) ? LookMode.Def : LookMode.Value;
            if (lookMode == LookMode.Deep)
            {
                item = item ?? Activator.CreateInstance(type, true);
                ((IExposable)item).ExposeData();
                return item;
            }
            if (mode == LoadSaveMode.Saving)
            {
                curParent.InnerText = lookMode == LookMode.Def ? ((Def)item).defName : Convert.ToString(item, CultureInfo.InvariantCulture);
                return item;
            }
            return lookMode == LookMode.Def ? PlayDataLoader.GetDef(type, curParent.InnerText) : FromText(curParent.InnerText, type);
        }

        internal static void LookList<T>(ref List<T> list, string label, LookMode lookMode)
        {
            if (mode == LoadSaveMode.Saving && list == null) return;
            if (!EnterNode(label))
            {
                list = null;
                return;
            }
            XmlElement parent = curParent;
            if (mode == LoadSaveMode.Saving)
            {
                foreach (T item in list)
                {
                    EnterNode("li");
                    Item(item, typeof(T), lookMode);
                    curParent = parent;
                }
            }
            else
            {
                list = new List<T>();
                foreach (XmlElement li in parent.ChildNodes.OfType<XmlElement>())
                {
                    curParent = li;
                    list.Add((T)Item(null, typeof(T), lookMode));
                }
                curParent = parent;
            }
            ExitNode();
        }
    }

    public static class Scribe_Values
    {
        /// <summary>
        /// forceSave is ignored, and a value equal to defaultValue is still written, while the game
        /// leaves such a value out unless forceSave is set. On loading, a missing label gives
        /// defaultValue in both.
        /// </summary>
        public static void Look<T>(ref T value, string label, T defaultValue = default, bool forceSave = false) =>
            Scribe.Look(ref value, label, LookMode.Value, defaultValue);
    }

    public static class Scribe_Defs
    {
        public static void Look<T>(ref T value, string label) where T : Def =>
            Scribe.Look(ref value, label, LookMode.Def, null);
    }

    public static class Scribe_Collections
    {
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode = LookMode.Undefined) =>
            Scribe.LookList(ref list, label, lookMode);

        /// <summary>Kept as two lists, keys and values, in the same order.</summary>
        public static void Look<K, V>(ref Dictionary<K, V> dict, string label, LookMode keyLookMode, LookMode valueLookMode)
        {
            if (Scribe.mode == LoadSaveMode.Saving && dict == null) return;
            if (!Scribe.EnterNode(label))
            {
                dict = null;
                return;
            }
            List<K> keys = dict?.Keys.ToList();
            List<V> values = dict?.Values.ToList();
            Scribe.LookList(ref keys, "keys", keyLookMode);
            Scribe.LookList(ref values, "values", valueLookMode);
            Scribe.ExitNode();
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                dict = new Dictionary<K, V>();
                for (int i = 0; i < keys.Count; i++)
                    dict[keys[i]] = values[i];
            }
        }
    }
}
