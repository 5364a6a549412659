using System.Collections.Generic;
using System.Linq;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using WoodKit;

namespace HomeBarMod;

// Sitting at a placed bar and pouring drinks at its stools.
internal static class HomeBar
{
    private static readonly (string Name, Color Liquid)[] Drinks =
    {
        ("Whiskey", new Color(0.60f, 0.32f, 0.08f)),
        ("Beer", new Color(0.95f, 0.70f, 0.15f)),
        ("Rum and Cuke", new Color(0.30f, 0.15f, 0.07f)),
        ("Margarita", new Color(0.75f, 0.90f, 0.45f)),
        ("Tequila Shot", new Color(0.95f, 0.85f, 0.55f)),
    };
    // By bar and stool.
    private static readonly Dictionary<(int, int), GameObject> Poured = new Dictionary<(int, int), GameObject>();
    private static int _drink;
    private static GameObject _bar;
    private static Transform _seat;
    private static bool _justSat;

    public static bool Sitting => _seat != null;

    // A stool seat sits the player down; the rest of the bar pours at the stool nearest the player.
    public static bool TryUse(GameObject bar, RaycastHit hit)
    {
        if (hit.collider.name != "StoolSeat") { Pour(bar, Player.Local.transform.position); }
        else { (_bar, _seat, _justSat) = (bar, hit.transform, true); }
        return true;
    }

    private static void Pour(GameObject bar, Vector3 near)
    {
        int stool = Enumerable.Range(0, BarModels.BarStools.Length)
            .OrderBy(i => (bar.transform.TransformPoint(BarModels.BarStools[i]) - near).sqrMagnitude).First();
        if (Poured.TryGetValue((bar.GetInstanceID(), stool), out var old)) { Object.Destroy(old); }
        Poured[(bar.GetInstanceID(), stool)] = BarModels.BarDrink(bar.transform, stool, Drinks[_drink].Liquid, Drinks[_drink].Name == "Beer");
        Player.Local.Health.RecoverHealth(5f);
    }

    // Keeps the player on the seat; returns the sitting hint, or null when not sitting.
    public static string UpdateSitting()
    {
        // The E that sat the player down doesn't also stand them up.
        if (!Sitting || (!_justSat && Input.GetKeyDown(KeyCode.E))) { _seat = null; return null; }
        _justSat = false;
        Player.Local.transform.position = _seat.position;
        return $"R: pour a {Drinks[_drink].Name} · E: stand up";
    }

    // R pours while sitting, and picks the next drink while looking at a bar.
    public static void Update()
    {
        if (!Input.GetKeyDown(KeyCode.R)) { return; }
        if (Sitting) { Pour(_bar, _seat.position); }
        else if (Kit.Looking != null) { _drink = (_drink + 1) % Drinks.Length; }
    }

    public static void Reset()
    {
        _seat = null;
        Poured.Clear();
    }
}
