// Stand-in for MelonLoader 0.7, which can't be had here: melons, a console log, preferences from a file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace MelonLoader;

public abstract class MelonMod
{
    public static readonly List<MelonMod> RegisteredMelons = new List<MelonMod>();
    public MelonInfoAttribute Info { get; set; }
    public MelonLogger.Instance LoggerInstance => new MelonLogger.Instance(Info?.Name);
    public virtual void OnInitializeMelon() { }
    public virtual void OnUpdate() { }
    public virtual void OnGUI() { }
}

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class MelonInfoAttribute : Attribute
{
    public readonly Type SystemType;
    public readonly string Name;
    /// <summary>
    /// Version and author are dropped here, where MelonLoader's attribute keeps them in Version and
    /// Author.
    /// </summary>
    public MelonInfoAttribute(Type type, string name, string version, string author) { SystemType = type; Name = name; }
}

public static class MelonLogger
{
    public static void Msg(string text) => Console.WriteLine(text);

    public sealed class Instance
    {
        private readonly string _name;
        public Instance(string name) { _name = name; }
        public void Msg(string text) => Console.WriteLine($"[{_name}] {text}");
        /// <summary>
        /// Here a warning or error is a console line with a text prefix; MelonLoader prints them in
        /// colour and also writes them to its log file.
        /// </summary>
        public void Warning(string text) => Msg("warning: " + text);
        public void Error(string text) => Msg("error: " + text);
    }
}

public static class MelonPreferences
{
    private static readonly Dictionary<string, MelonPreferences_Category> Categories = new Dictionary<string, MelonPreferences_Category>();
    public static MelonPreferences_Category CreateCategory(string identifier, string displayName) => Categories[identifier] = new MelonPreferences_Category { Identifier = identifier };
    public static MelonPreferences_Category GetCategory(string identifier) => Categories.GetValueOrDefault(identifier);
}

public sealed class MelonPreferences_Category
{
    internal string Identifier;

    public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue, string displayName = null, string description = null)
    {
        string path = Path.Combine("UserData", "MelonPreferences.cfg");
        var saved = Regex.Match(File.Exists(path) ? File.ReadAllText(path) : "", $@"^\[{Identifier}\][^\[]*?^\s*{identifier}\s*=\s*(\S+)", RegexOptions.Multiline);
        return new MelonPreferences_Entry<T> { Value = saved.Success ? (T)Convert.ChangeType(saved.Groups[1].Value, typeof(T), CultureInfo.InvariantCulture) : defaultValue };
    }
}

public sealed class MelonPreferences_Entry<T> { public T Value { get; set; } }
