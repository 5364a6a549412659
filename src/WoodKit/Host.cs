/*
 * Watches FortifyApi.InGame and acts on its changes. Entering creates and lists the items,
 * rebuilds saved ones and sends the Fortify Your Base notice once; leaving forgets placed items,
 * then runs the mod's reset and TreeCut.Reset. Init must run first. Update does nothing until Ok
 * is set, and it returns whether the in-game work ran this frame.
 */
using System;
using System.Linq;
using FybCommon;
using MelonLoader;

namespace WoodKit;

// Runs the kit for one mod: entering and leaving the game, and the frame update.
internal static class Host
{
    public static bool Ok;
    public static string Id;
    private static string _name, _sharedPrefix, _fybNotice;
    private static string[] _shops;
    private static Action _reset;
    private static bool _fyb, _inGame, _noticeSent;

    public static void Init(MelonMod mod, string id, string name, string sharedPrefix, string fybNotice, string[] shops, Action reset)
    {
        (Id, _name, _sharedPrefix, _fybNotice, _reset) = (id, name, sharedPrefix, fybNotice, reset);
        _shops = shops ?? new[] { "Dan's Hardware", "Handy Hank's Hardware" };
        MelonPreferences.CreateCategory(id, name);
        // Checked only here, so Fortify Your Base must be registered before this melon
        // initializes.
        _fyb = MelonMod.RegisteredMelons.Any(m => m.Info?.Name == "Fortify Your Base");
        if (_fyb) { FortifyApi.Log(fybNotice); }
    }

    // Ids that Fortify Your Base sells itself while it is installed.
    internal static bool Shared(string id) => _fyb && id.StartsWith(_sharedPrefix, StringComparison.Ordinal);

    public static bool Update()
    {
        if (!Ok) { return false; }
        if (_inGame && !FortifyApi.InGame)
        {
            Kit.Forget();
            _reset?.Invoke();
            TreeCut.Reset();
        }
        else if (!_inGame && FortifyApi.InGame)
        {
            Catalog.Create(_shops);
            Kit.Load();
            // _noticeSent is never cleared, so leaving and entering again sends no second notice.
            if (_fyb && !_noticeSent) { _noticeSent = true; FortifyApi.Notify(_name, _fybNotice); }
        }
        _inGame = FortifyApi.InGame;
        if (!_inGame) { return false; }
        TreeCut.Update();
        Kit.Update();
        return true;
    }

    public static void DrawHint()
    {
        if (Kit.Hint != null) { FortifyApi.Hint(Kit.Hint); }
    }
}
