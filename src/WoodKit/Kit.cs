/*
 * Each frame, a 4-unit ray from the camera decides the action. A held catalog item can be turned
 * with Q and placed with a click where the ray lands. A placed item under the ray can be used with
 * E or picked up with F. Each placement and pickup rewrites the save file, which Load reads on
 * entering the game.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace WoodKit;

// Places, uses and picks up the catalog's items, and keeps the placed ones.
internal static class Kit
{
    public static Func<float> PriceMultiplier = () => 1f;
    // By item id: called on E with the placed root and the hit.
    public static readonly Dictionary<string, Func<GameObject, RaycastHit, bool>> Use = new Dictionary<string, Func<GameObject, RaycastHit, bool>>();
    /// <summary>
    /// While true, Update returns at once, leaving Looking and Hint null for the frame.
    /// </summary>
    public static Func<bool> Busy = () => false;
    public static Func<GameObject, bool> CanPickUp = p => true;
    public static KeyCode DevGiveKey = KeyCode.None;
    public static GameObject Looking;
    public static string Hint;
    /// <summary>
    /// Kept in placement order, which is also the order of lines in the save file.
    /// </summary>
    private static readonly List<(string Id, GameObject Root)> Placed = new List<(string, GameObject)>();
    /// <summary>
    /// Kept across placements: with a step of 90, Q goes 0, 90, 180, 270, 0.
    /// </summary>
    private static float _turn;

    private static string SavePath => Path.Combine("UserData", Host.Id + ".txt");

    public static void Update()
    {
        Looking = null;
        Hint = null;
        if (Busy()) { return; }
        var inventory = Player.Local.Inventory;
        if (Input.GetKeyDown(DevGiveKey)) { foreach (var spec in Catalog.Offered) { inventory.Add(spec.Id); } }
        var eye = Camera.main.transform;
        bool hit = Physics.Raycast(eye.position, eye.forward, out var h, 4f);
        var held = Catalog.Get(inventory.Equipped);
        // A held shared item can't be placed; the frame then goes on as if nothing were held.
        if (held != null && !Host.Shared(held.Id))
        {
            Hint = $"Click: place {held.Name} · Q: turn";
            if (Input.GetKeyDown(KeyCode.Q)) { _turn = (_turn + held.RotateStep) % 360f; }
            // Remove runs only after a hit and a click, so a click at nothing keeps the item;
            // saving at once keeps the file equal to Placed.
            if (hit && Input.GetMouseButtonDown(0) && inventory.Remove(held.Id)) { Build(held, h.point, _turn); Save(); }
            return;
        }
        // IsChildOf lets a hit on any part of a model count, and the first placed match wins.
        int i = hit ? Placed.FindIndex(p => h.transform.IsChildOf(p.Root.transform)) : -1;
        if (i < 0) { return; }
        var (id, root) = Placed[i];
        Looking = root;
        Hint = $"E: use {Catalog.Get(id)?.Name} · F: pick up";
        // The handler's result is not used. When E has no handler for the id, F is still checked.
        if (Input.GetKeyDown(KeyCode.E) && Use.TryGetValue(id, out var use)) { use(root, h); }
        else if (Input.GetKeyDown(KeyCode.F) && CanPickUp(root))
        {
            Placed.RemoveAt(i);
            UnityEngine.Object.Destroy(root);
            inventory.Add(id);
            Save();
        }
    }

    private static void Build(ItemSpec spec, Vector3 position, float turn)
    {
        var root = spec.BuildModel();
        root.transform.position = position;
        root.transform.localEulerAngles = new Vector3(0, turn, 0);
        Placed.Add((spec.Id, root));
    }

    private static void Save()
    {
        Directory.CreateDirectory("UserData");
        // Invariant formatting always writes '.' as the decimal point, as in "bar_homebar 0 0 3
        // 90".
        File.WriteAllLines(SavePath, Placed.Select(p => (p.Id, p.Root.transform.position, p.Root.transform.localEulerAngles.y))
            .Select(p => FormattableString.Invariant($"{p.Id} {p.position.x} {p.position.y} {p.position.z} {p.y}")));
    }

    // Builds the saved items again on entering the game: a line is "id x y z turn".
    internal static void Load()
    {
        foreach (var line in File.Exists(SavePath) ? File.ReadAllLines(SavePath) : Array.Empty<string>())
        {
            var f = line.Split(' ').Skip(1).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            var spec = Catalog.Get(line.Split(' ')[0]);
            // Unknown ids and lines without exactly four numbers build nothing; Placed is not
            // cleared first, which leaves that to Forget on leaving.
            if (spec != null && f.Length == 4) { Build(spec, new Vector3(f[0], f[1], f[2]), f[3]); }
        }
    }

    /// <summary>
    /// Drops the list without destroying objects or saving, so the file keeps the last saved set.
    /// </summary>
    internal static void Forget() => Placed.Clear();
}
