/*
 * Stand-in for the game's start-up (RimWorld), written for ColonistEvolution: it loads a mod
 * folder as the game does (content pack, Mod subclasses, core and mod defs, [DefOf] classes, then
 * [StaticConstructorOnStartup] classes), finds textures in the content packs, and keeps the log
 * and the on-screen messages, which it also writes to standard output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using RimWorld;
using UnityEngine;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute { }

    public class ModContentPack
    {
        public readonly string RootDir;
        public readonly List<Assembly> assemblies = new List<Assembly>();

        public ModContentPack(string rootDir) { RootDir = Path.GetFullPath(rootDir); }

        public string FolderName => Path.GetFileName(RootDir.TrimEnd(Path.DirectorySeparatorChar));
    }

    public abstract class Mod
    {
        private ModSettings modSettings;

        public ModContentPack Content { get; }

        public Mod(ModContentPack content) { Content = content; }

        /// <summary>Made once per mod, filled from the mod's settings file when one was written.</summary>
        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = new T { Mod = this };
                string file = modSettings.FilePath;
                if (File.Exists(file))
                    Scribe.LoadFromFile(file, modSettings.ExposeData);
            }
            return (T)modSettings;
        }

        public void WriteSettings() => modSettings?.Write();

        public virtual string SettingsCategory() => "";

        public virtual void DoSettingsWindowContents(Rect inRect) { }
    }

    public abstract class ModSettings : IExposable
    {
        public Mod Mod;

        /// <summary>
        /// Here the file is named after the settings class, while the game names it after the Mod
        /// subclass. So a settings file written by the game is not found when the two class names
        /// differ.
        /// </summary>
        internal string FilePath => Path.Combine(PlayDataLoader.settingsFolder, $"Mod_{Mod.Content.FolderName}_{GetType().Name}.xml");

        public virtual void ExposeData() { }

        public void Write()
        {
            Directory.CreateDirectory(PlayDataLoader.settingsFolder);
            // The fields are written straight under the SettingsBlock root and read back from
            // there, whereas the game nests them in a ModSettings node.
            Scribe.SaveToFile(FilePath, "SettingsBlock", ExposeData);
        }
    }

    public static class PlayDataLoader
    {
        public static readonly List<ModContentPack> contentPacks = new List<ModContentPack>();
        public static readonly List<Assembly> assemblies = new List<Assembly> { typeof(Def).Assembly };
        public static readonly List<Mod> mods = new List<Mod>();
        public static string settingsFolder;

        public static IEnumerable<Type> AllTypes => assemblies.SelectMany(a => a.GetTypes());

        /// <summary>Walks up from a folder to the first one holding About/About.xml.</summary>
        public static string FindModFolder(string start)
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "About", "About.xml")))
                    return dir.FullName;
            throw new DirectoryNotFoundException("No mod folder above " + start);
        }

        /// <summary>Loads the core data and one mod folder, once per process, in the game's order.</summary>
        public static void LoadAllPlayData(string modFolder, string settingsFolder)
        {
            if (contentPacks.Count > 0) return;
            PlayDataLoader.settingsFolder = Path.GetFullPath(settingsFolder);
            var core = new ModContentPack(Path.Combine(Path.GetDirectoryName(new Uri(typeof(Def).Assembly.CodeBase).LocalPath), "Core"));
            var mod = new ModContentPack(modFolder);
            contentPacks.Add(core);
            contentPacks.Add(mod);

            string assemblyDir = Path.Combine(mod.RootDir, "Assemblies");
            if (Directory.Exists(assemblyDir))
                foreach (string file in Directory.GetFiles(assemblyDir, "*.dll"))
                    mod.assemblies.Add(LoadAssembly(file));
            assemblies.AddRange(mod.assemblies);

            foreach (Type type in mod.assemblies.SelectMany(a => a.GetTypes()))
                if (typeof(Mod).IsAssignableFrom(type) && !type.IsAbstract)
                    mods.Add((Mod)Activator.CreateInstance(type, mod));

            LoadDefs();

            foreach (Type type in AllTypes.Where(t => t.IsDefined(typeof(DefOf), false)))
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    field.SetValue(null, GetDef(field.FieldType, field.Name));

            foreach (Type type in AllTypes.Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        /// <summary>An assembly the process has already loaded or can find by name is used as it is, so
        /// no type is loaded twice; otherwise the file itself is loaded.</summary>
        private static Assembly LoadAssembly(string file)
        {
            try
            {
                return Assembly.Load(AssemblyName.GetAssemblyName(file).FullName);
            }
            catch (FileNotFoundException)
            {
                return Assembly.LoadFrom(file);
            }
        }

        private static void LoadDefs()
        {
            var loaded = new List<(Def def, XmlElement node)>();
            foreach (ModContentPack pack in contentPacks)
            {
                string defsDir = Path.Combine(pack.RootDir, "Defs");
                if (!Directory.Exists(defsDir)) continue;
                foreach (string file in Directory.GetFiles(defsDir, "*.xml", SearchOption.AllDirectories).OrderBy(f => f))
                {
                    var doc = new XmlDocument();
                    doc.Load(file);
                    // Each element becomes a def as written, and Abstract and ParentName
                    // attributes are ignored. The game instead merges a def with its parent and
                    // registers no abstract def.
                    foreach (XmlElement node in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
                    {
                        Type type = FindType(node.Name);
                        if (type == null || !typeof(Def).IsAssignableFrom(type))
                        {
                            Log.Warning($"Unknown def class {node.Name} in {file}");
                            continue;
                        }
                        var def = (Def)Activator.CreateInstance(type);
                        def.defName = node["defName"]?.InnerText;
                        typeof(DefDatabase<>).MakeGenericType(type).GetMethod("Add").Invoke(null, new object[] { def });
                        loaded.Add((def, node));
                    }
                }
            }
            // Fields are filled once every def is registered, so a def may name one from a later file.
            foreach (var (def, node) in loaded)
                Fill(def, node);
            foreach (var (def, _) in loaded)
                def.ResolveReferences();
        }

        /// <summary>Child elements set the public fields of the same name; unknown ones are ignored.</summary>
        private static void Fill(object obj, XmlElement node)
        {
            foreach (XmlElement child in node.ChildNodes.OfType<XmlElement>())
            {
                FieldInfo field = obj.GetType().GetField(child.Name, BindingFlags.Public | BindingFlags.Instance);
                // A child that names no public field is skipped silently, where the game logs an
                // XML error for it.
                if (field != null)
                    field.SetValue(obj, Parse(child, field.FieldType));
            }
        }

        private static object Parse(XmlElement node, Type type)
        {
            // The game's short form for stat lists: <statFactors><StatName>1.1</StatName></statFactors>.
            if (type == typeof(List<StatModifier>))
                return node.ChildNodes.OfType<XmlElement>().Select(c => new StatModifier
                {
                    stat = DefDatabase<StatDef>.GetNamed(c.Name),
                    value = (float)Scribe.FromText(c.InnerText, typeof(float))
                }).ToList();
            if (typeof(Def).IsAssignableFrom(type))
                return GetDef(type, node.InnerText);
            if (type == typeof(Type))
                return FindType(node.InnerText);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (XmlElement li in node.ChildNodes.OfType<XmlElement>())
                    list.Add(Parse(li, type.GetGenericArguments()[0]));
                return list;
            }
            if (type.IsClass && type != typeof(string))
            {
                object obj = Activator.CreateInstance(type);
                Fill(obj, node);
                return obj;
            }
            return Scribe.FromText(node.InnerText, type);
        }

        private static Type FindType(string name) =>
            AllTypes.FirstOrDefault(t => t.FullName == name) ?? AllTypes.FirstOrDefault(t => t.Name == name);

        internal static Def GetDef(Type defType, string defName) =>
            (Def)typeof(DefDatabase<>).MakeGenericType(defType).GetMethod("GetNamed").Invoke(null, new object[] { defName, true });
    }

    /// <summary>Finds a texture by path under each content pack's Textures folder; null when no file
    /// is there.</summary>
    public static class ContentFinder<T> where T : class
    {
        private static readonly Dictionary<string, T> cache = new Dictionary<string, T>();

        public static T Get(string itemPath, bool reportFailure = true)
        {
            if (cache.TryGetValue(itemPath, out T found)) return found;
            foreach (ModContentPack pack in PlayDataLoader.contentPacks)
            {
                if (File.Exists(Path.Combine(pack.RootDir, "Textures", itemPath + ".png")))
                {
                    // Finding the file makes an empty texture that carries only the path as its
                    // name and reads no image, unlike the game, which loads the picture.
                    T texture = new Texture2D { name = itemPath } as T;
                    cache[itemPath] = texture;
                    return texture;
                }
            }
            if (reportFailure)
                Log.Error($"Could not load {typeof(T).Name} at {itemPath}");
            return null;
        }
    }

    public static class BaseContent
    {
        public static readonly Texture2D BadTex = new Texture2D { name = "BadTex" };
        public static readonly Texture2D WhiteTex = new Texture2D { name = "WhiteTex" };
    }

    public static class Log
    {
        public static readonly List<string> Messages = new List<string>();

        public static void Message(string text) => Write(text);
        public static void Warning(string text) => Write("Warning: " + text);
        public static void Error(string text) => Write("Error: " + text);

        private static void Write(string line)
        {
            Messages.Add(line);
            Console.WriteLine(line);
        }
    }

    public static class Messages
    {
        public static readonly List<string> liveMessages = new List<string>();

        public static void Message(string text, MessageTypeDef def, bool historical = true)
        {
            // The historical flag is ignored in this stub, while the game uses it to decide
            // whether the message is kept in its message history.
            liveMessages.Add(text);
            Console.WriteLine($"[{def?.defName}] {text}");
        }
    }
}
