// The host's part, in place of the game and MelonLoader: starts the melons, then runs a frame a command.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using S1API.Shops;
using UnityEngine;

/// <summary>
/// Reads commands from standard input and runs each as one game frame, printing the hint line only
/// when it changes.
/// </summary>
public static class Game
{
    /// <summary>
    /// Starts empty, so a first frame that draws no labels prints no hint.
    /// </summary>
    private static string _hint = "";

    public static void Main(string[] args)
    {
        // The assembly holding HomeBarMod.BarCore is always registered first, then each path given
        // on the command line, so melons run in that order.
        Register(typeof(HomeBarMod.BarCore).Assembly);
        foreach (var path in args) { Register(Assembly.LoadFrom(path)); }
        Start();
        for (string line; (line = Console.ReadLine()) != null;) { Run(line); }
    }

    public static void Register(Assembly assembly)
    {
        // An assembly without MelonInfoAttribute gives null here and the next line throws;
        // SystemType must be a MelonMod with a parameterless constructor.
        var info = assembly.GetCustomAttribute<MelonInfoAttribute>();
        var melon = (MelonMod)Activator.CreateInstance(info.SystemType);
        melon.Info = info;
        MelonMod.RegisteredMelons.Add(melon);
    }

    public static void Start() => Each(m => m.OnInitializeMelon());

    // A command, then a frame.
    public static void Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Keys are cleared before the command adds this frame's key, so a press lasts exactly one
        // frame.
        Input.Down.Clear();
        // A failing command is reported and the frame still runs.
        try { Command(words); }
        catch (Exception e) { Console.WriteLine("can't do that: " + e.Message); }
        // 60 lines make one second of unscaled time.
        Time.unscaledTime += 1f / 60;
        Each(m => m.OnUpdate());
        GUI.Drawn.Clear();
        Each(m => m.OnGUI());
        var hint = string.Join(" | ", GUI.Drawn);
        if (hint != _hint) { Console.WriteLine("hint: " + hint); }
        _hint = hint;
    }

    private static void Command(string[] words)
    {
        // Reads word i with a '.' decimal point whatever the locale; a missing word throws, and
        // Run reports it.
        float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        // Null before "play" and after "quit", so commands that use the player then fail and are
        // reported.
        var player = Player.Local;
        switch (words.FirstOrDefault()?.ToLowerInvariant())
        {
            case null: break;
            case "play": Play(); break;
            case "quit": GameObject.Scene.Clear(); Shop.All.Clear(); Player.Local = null; break;
            case "goto": player.transform.position = new Vector3(Number(1), 0, Number(2)); break;
            case "look":
                var eye = Camera.main.transform;
                var d = new Vector3(Number(1), Number(2), Number(3)) - eye.position;
                // Divides by the length to get a unit direction: from the eye at (0, 1.6, 0)
                // toward (0, 0, 3), d is (0, -1.6, 3) with length 3.4, so forward is about (0,
                // -0.47, 0.88).
                eye.forward = d * (1 / MathF.Sqrt(d.sqrMagnitude));
                break;
            case "equip": player.Inventory.Equipped = words.ElementAtOrDefault(1); break;
            // Any stops at the first shop that sells the id, so one copy is bought even when both
            // shops list it.
            case "buy": Console.WriteLine(Shop.All.Any(s => s.Buy(words[1])) ? "bought" : "not sold"); break;
            case "shops": Shop.All.ForEach(s => Console.WriteLine(s.Name + ": " + string.Join(", ", s.Listings.Select(l => $"{l.Key} {l.Value:0.##}")))); break;
            case "show":
                Console.WriteLine($"health {player.Health.CurrentHealth:0.#}, holding {player.Inventory.Equipped}, inventory: " + string.Join(", ", player.Inventory.Counts));
                foreach (var g in GameObject.Scene.Where(g => g.transform.parent == null)) { Console.WriteLine($"  {g.name} at {g.transform.position}, turned {g.transform.localEulerAngles.y}"); }
                break;
            case "click": Input.Down.Add(KeyCode.Mouse0); break;
            // Any other word is a key name matched ignoring case, so "q" presses KeyCode.Q; an
            // unknown name throws.
            default: Input.Down.Add(Enum.Parse<KeyCode>(words[0], true)); break;
        }
    }

    // The scene: ground, the player (50 health) with a camera at eye height, and the hardware shops.
    private static void Play()
    {
        var ground = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
        (ground.localScale, ground.position) = (new Vector3(200, 1, 200), new Vector3(0, -0.5f, 0));
        Player.Local = new GameObject("Player").AddComponent<Player>();
        Player.Local.Health.CurrentHealth = 50;
        Camera.main = new GameObject("Camera").AddComponent<Camera>();
        // Parented so that "goto" carries the eye along.
        Camera.main.transform.SetParent(Player.Local.transform, false);
        Camera.main.transform.localPosition = new Vector3(0, 1.6f, 0);
        Shop.All.Add(new Shop("Dan's Hardware"));
        Shop.All.Add(new Shop("Handy Hank's Hardware"));
    }

    // As in MelonLoader, a melon that throws doesn't stop the others.
    private static void Each(Action<MelonMod> call)
    {
        foreach (var melon in MelonMod.RegisteredMelons)
        {
            try { call(melon); }
            catch (Exception e) { Console.WriteLine($"[{melon.Info.Name}] {e.Message}"); }
        }
    }
}
