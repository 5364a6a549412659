/*
 * Sets up the Home Bar mod and builds its model. Startup registers the mod with the shared host,
 * creates a price preference and adds the bar to the catalog with its use and pick-up rules. Each
 * frame, the mod updates the seated state before the bar itself. The GUI pass then shows the
 * seated hint or the host's hint. BarModels builds the bar from primitives, along with the drinks
 * placed in front of each stool; both use BarStools for stool positions.
 */
using System;
using FybCommon;
using MelonLoader;
using UnityEngine;
using WoodKit;

[assembly: MelonInfo(typeof(HomeBarMod.BarCore), "Home Bar", "1.0.0", null)]

namespace HomeBarMod;

// Home Bar, built on Wood Kit. The bar is sold at the hardware stores. Fortify Your
// Base sells its own home bar under the shared id, so when it is installed this mod
// stays out of the way and only lets the bars you placed pour.
public sealed class BarCore : MelonMod
{
    /// <summary>
    /// Starting at -100 makes the first error log at once, since unscaledTime + 100 is above 30;
    /// after that, warnings are limited to one every 30 seconds.
    /// </summary>
    private static float _warnedAt = -100f;

    internal const string BarId = "bar_homebar";
    private static MelonPreferences_Entry<float> _price;
    /// <summary>
    /// Set each frame by UpdateSitting and read by OnGUI, so the hint shown matches the most recent
    /// sitting update.
    /// </summary>
    private static string _sitHint;

    public override void OnInitializeMelon()
    {
        try
        {
            // The "bar_" prefix, the message about Fortify Your Base and HomeBar.Reset are passed
            // to the host here; the preference category below is looked up under the same
            // "HomeBar" name.
            Host.Init(this, "HomeBar", "Home Bar", "bar_",
                "Fortify Your Base is installed and sells its own home bar, so Home Bar doesn't " +
                "add a second one to the shops. Bars you placed with Home Bar still pour.",
                null, HomeBar.Reset);

            _price = MelonPreferences.GetCategory("HomeBar")
                .CreateEntry("PriceMultiplier", 1f, "Price multiplier",
                    "Multiplies the shop price (1 = normal, 0 = free). Applies after a game restart.");
            // The lambda reads the preference each time it is called, and falls back to 1 if the
            // entry is null.
            Kit.PriceMultiplier = () => _price?.Value ?? 1f;
            FybCommon.FortifyApi.SetNotifyIcon("beer");

            // The price of 900 is before the multiplier; 90-degree steps fit the bar's square
            // footprint.
            Catalog.Add(new ItemSpec
            {
                Id = BarId,
                Name = "Home Bar",
                Kind = PlaceKind.Ground,
                Price = 900f,
                RotateStep = 90f,
                StackLimit = 3,
                IconColor = new Color(0.30f, 0.17f, 0.08f),
                BuildModel = BarModels.HomeBar,
                Description = "A walnut bar with a brass foot rail, three stools and a lit back bar full of bottles. " +
                              "Sit on a stool and press R to pour a drink, or look at the bar: E pours, R picks another drink " +
                              "(whiskey, beer, rum and Cuke, a margarita or a tequila shot). Each one gives you a little health.",
            });
            Kit.Use[BarId] = HomeBar.TryUse;
            Kit.Busy = () => HomeBar.Sitting;
            // While seated, the player can't pick the bar up, which would remove the stool they
            // sit on.
            Kit.CanPickUp = p => !HomeBar.Sitting;
            Kit.DevGiveKey = KeyCode.B;
            // Set last, so it is only true if every registration above succeeded; OnGUI checks it
            // before drawing anything.
            Host.Ok = true;

            LoggerInstance.Msg("Home Bar loaded. The bar is at Dan's Hardware and Handy Hank's Hardware.");
        }
        catch (Exception e) { LoggerInstance.Error("Home Bar couldn't start: " + e.Message + ". It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer."); }
    }

    public override void OnUpdate()
    {
        // Bar logic only runs on frames where Host.Update returns true.
        if (!Host.Update()) { return; }
        try
        {
            // Sitting is updated before HomeBar.Update, so the bar sees this frame's seated state.
            _sitHint = HomeBar.UpdateSitting();
            HomeBar.Update();
        }
        catch (Exception e) { if (Time.unscaledTime - _warnedAt > 30f) { _warnedAt = Time.unscaledTime; LoggerInstance.Warning("Home bar: " + e.Message); } }
    }

    public override void OnGUI()
    {
        if (!Host.Ok || !FybCommon.FortifyApi.InGame) { return; }
        // A failure here is swallowed so the hint below is still drawn.
        try { Ui.Capture(); } catch { }
        if (HomeBar.Sitting)
        {
            try { FybCommon.FortifyApi.Hint(_sitHint); } catch { }
        }
        else { Host.DrawHint(); }
    }
}

internal static class BarModels
{
    // Thin wrappers over the shared model helpers.
    private static Material Mat(string key, Color c, float metallic = 0f, float smoothness = 0.3f, Color? emission = null) => Models.Mat(key, c, metallic, smoothness, emission);
    private static GameObject NewRoot(string name) => Models.NewRoot(name);
    private static void AddPointLight(Transform t, string name, Vector3 local, float range, float intensity, Color color) => Models.AddPointLight(t, name, local, range, intensity, color);
    private static void AddBoxCollider(GameObject go, Vector3 c, Vector3 s) => Models.AddBoxCollider(go, c, s);
    private static void NavBlock(GameObject go, Vector3 c, Vector3 s) => Models.NavBlock(go, c, s);
    /// <summary>
    /// Takes the transform first, unlike Models.Prim, and only renames the object when a name is
    /// given.
    /// </summary>
    private static GameObject Prim(Transform t, PrimitiveType type, Vector3 pos, Vector3 scale, Material m, Vector3? euler = null, bool collider = false, string name = null)
    {
        var g = Models.Prim(type, t, pos, scale, m, euler, collider);
        if (name != null) g.name = name;
        return g;
    }

    // A small bar with three stools and a lit back bar.
    public static GameObject HomeBar()
    {
        var root = NewRoot("BAR_HomeBar");
        var t = root.transform;
        // Walnut cabinetry, a brass foot rail, and a lit back bar of bottles behind.
        Material walnut = Mat("bar_walnut", new Color(0.24f, 0.13f, 0.06f), 0f, 0.55f);
        Material panel = Mat("bar_panel", new Color(0.18f, 0.09f, 0.04f), 0f, 0.45f);
        Material top = Mat("bar_top", new Color(0.12f, 0.06f, 0.03f), 0.10f, 0.85f);
        Material brass = Mat("bar_brass", new Color(0.80f, 0.60f, 0.25f), 1f, 0.75f);
        Material chrome = Mat("bar_chrome", new Color(0.80f, 0.82f, 0.85f), 1f, 0.8f);
        Material leather = Mat("bar_leather", new Color(0.35f, 0.06f, 0.05f), 0f, 0.55f);
        Material glow = Mat("bar_glow", new Color(1f, 0.6f, 0.25f), 0f, 0.5f, new Color(3.0f, 1.6f, 0.5f));
        Material ledSim = Mat("bar_led", new Color(1f, 0.9f, 0.75f), 0f, 0.5f, new Color(2.6f, 2.2f, 1.6f));
        Material mirror = Mat("bar_mirror", new Color(0.20f, 0.22f, 0.24f), 1f, 0.97f);
        Material shelfGlass = Mat("bar_shelfglass", new Color(0.7f, 0.85f, 0.9f), 0.1f, 0.95f);
        // Counter body, bar top, wood panels, glow strip and brass foot rail
        Prim(t, PrimitiveType.Cube, new Vector3(0, 0.52f, 0), new Vector3(2.40f, 1.04f, 0.55f), walnut, null, false, "Counter");
        // The bar top is centred at 1.07 and 0.06 thick, so it spans 1.04 to 1.10 and sits on the
        // counter, which ends at 1.04.
        Prim(t, PrimitiveType.Cube, new Vector3(0, 1.07f, -0.05f), new Vector3(2.52f, 0.06f, 0.72f), top, null, false, "BarTop");
        // Six 0.30 m panels at x = -1.0, -0.6 … 1.0 sit at z -0.28, just in front of the counter
        // face at -0.275.
        for (int px = 0; px < 6; px++) { Prim(t, PrimitiveType.Cube, new Vector3(-1.0f + px * 0.4f, 0.55f, -0.28f), new Vector3(0.30f, 0.78f, 0.015f), panel, null, false, "Panel"); }
        Prim(t, PrimitiveType.Cube, new Vector3(0, 1.02f, -0.36f), new Vector3(2.40f, 0.015f, 0.02f), glow, null, false, "BarGlow");
        // A Unity cylinder is 2 units tall, so a Y scale of 1.2 turned 90 degrees on Z makes a 2.4
        // m rail along X, as wide as the counter.
        Prim(t, PrimitiveType.Cylinder, new Vector3(0, 0.20f, -0.44f), new Vector3(0.05f, 1.2f, 0.05f), brass, new Vector3(0, 0, 90), false, "FootRail");
        foreach (float fx in new[] { -1.05f, 0f, 1.05f })
        { Prim(t, PrimitiveType.Cube, new Vector3(fx, 0.20f, -0.36f), new Vector3(0.03f, 0.03f, 0.16f), brass); }

        // Three stools in front of the counter, seat around y 0.75.
        for (int si = 0; si < BarStools.Length; si++)
        {
            Transform st = new GameObject("Stool_" + si).transform;
            st.SetParent(t, false); st.localPosition = BarStools[si];
            Prim(st, PrimitiveType.Cylinder, new Vector3(0, 0.015f, 0), new Vector3(0.36f, 0.015f, 0.36f), chrome);
            Prim(st, PrimitiveType.Cylinder, new Vector3(0, 0.37f, 0), new Vector3(0.06f, 0.35f, 0.06f), chrome);
            Prim(st, PrimitiveType.Cylinder, new Vector3(0, 0.30f, 0), new Vector3(0.32f, 0.01f, 0.32f), chrome);
            // The seat spans y 0.69 to 0.79, and it is the only stool part with a collider.
            Prim(st, PrimitiveType.Cylinder, new Vector3(0, 0.74f, 0), new Vector3(0.40f, 0.05f, 0.40f), leather, null, true, "StoolSeat");
        }

        // The back bar: a cabinet, a mirror and three rows of bottles, two on lit glass shelves.
        float backZ = 1.15f;
        Prim(t, PrimitiveType.Cube, new Vector3(0f, 0.45f, backZ), new Vector3(2.40f, 0.90f, 0.45f), walnut, null, false, "BackCabinet");
        // This slab's top is at 0.94, the height of the lowest bottle row, so those bottles stand
        // on the cabinet.
        Prim(t, PrimitiveType.Cube, new Vector3(0f, 0.92f, backZ), new Vector3(2.46f, 0.04f, 0.50f), top, null, false, null);
        // The mirror is at backZ + 0.20, behind the bottles at about backZ + 0.07.
        Prim(t, PrimitiveType.Cube, new Vector3(0f, 1.60f, backZ + 0.20f), new Vector3(2.40f, 1.30f, 0.03f), mirror, null, false, "BackMirror");
        Prim(t, PrimitiveType.Cube, new Vector3(0f, 2.28f, backZ + 0.08f), new Vector3(2.50f, 0.08f, 0.3f), walnut, null, false, "Crown");
        foreach (int sx in new[] { -1, 1 })
        { Prim(t, PrimitiveType.Cube, new Vector3(sx * 1.22f, 1.60f, backZ + 0.08f), new Vector3(0.06f, 1.40f, 0.30f), walnut); }
        Material[] liqMats =
        {
            Mat("bar_b_amber", new Color(0.6f, 0.3f, 0.06f), 0.1f, 0.9f),
            Mat("bar_b_green", new Color(0.1f, 0.4f, 0.15f), 0.1f, 0.9f),
            Mat("bar_b_clear", new Color(0.85f, 0.9f, 0.92f), 0.1f, 0.95f),
            Mat("bar_b_dark", new Color(0.18f, 0.08f, 0.04f), 0.1f, 0.9f),
            Mat("bar_b_red", new Color(0.55f, 0.06f, 0.08f), 0.1f, 0.9f),
            Mat("bar_b_blue", new Color(0.12f, 0.25f, 0.6f), 0.1f, 0.9f),
        };
        Material capMat = Mat("bar_caps", new Color(0.15f, 0.15f, 0.15f), 0.6f, 0.6f);
        // The fixed seed gives every bar the same bottle layout; adding or reordering random draws
        // below changes it.
        var shelfRandom = new System.Random(11);
        foreach (float shelfY in new[] { 0.94f, 1.37f, 1.80f })
        {
            // Only the rows at 1.37 and 1.80 get a glass shelf and an LED strip.
            if (shelfY > 1.0f)
            {
                Prim(t, PrimitiveType.Cube, new Vector3(0, shelfY - 0.015f, backZ + 0.07f),
                    new Vector3(2.36f, 0.02f, 0.26f), shelfGlass, null, false, "Shelf");
                Prim(t, PrimitiveType.Cube, new Vector3(0, shelfY - 0.035f, backZ - 0.04f),
                    new Vector3(2.30f, 0.012f, 0.012f), ledSim, null, false, "ShelfLed");
            }
            // Bottles are 0.135 m apart across 2.16 m; float stepping decides whether the last one
            // at 1.08 is placed.
            for (float bx = -1.08f; bx <= 1.08f; bx += 0.135f)
            {
                // Heights run from 0.20 to 0.30 m, and radius scales from 0.07 to 0.09.
                float h = 0.20f + (float)shelfRandom.NextDouble() * 0.10f;
                float r = 0.070f + (float)shelfRandom.NextDouble() * 0.020f;
                var liq = liqMats[shelfRandom.Next(liqMats.Length)];
                Vector3 bp = new Vector3(bx, shelfY, backZ + 0.07f + ((float)shelfRandom.NextDouble() - 0.5f) * 0.06f);
                // Centred at h/2 with a Y scale of h/2, the body is h tall and rests on the shelf.
                Prim(t, PrimitiveType.Cylinder, bp + new Vector3(0, h * 0.5f, 0),
                    new Vector3(r, h * 0.5f, r), liq);
                // The neck spans h to h + 0.09, and the cap at h + 0.095 is 0.016 thick, so it
                // sits on top of the neck.
                Prim(t, PrimitiveType.Cylinder, bp + new Vector3(0, h + 0.045f, 0),
                    new Vector3(0.026f, 0.045f, 0.026f), liq);
                Prim(t, PrimitiveType.Cylinder, bp + new Vector3(0, h + 0.095f, 0),
                    new Vector3(0.03f, 0.008f, 0.03f), capMat);
            }
        }

        AddPointLight(t, "BAR_Glow", new Vector3(0f, 1.7f, backZ - 0.3f), 4f, 1.4f, new Color(1f, 0.78f, 0.5f));
        AddPointLight(t, "BAR_Glow2", new Vector3(0f, 0.85f, -0.6f), 2.5f, 0.6f, new Color(1f, 0.6f, 0.25f));
        // This collider covers the counter and bar top; the next one covers the back bar up to the
        // crown.
        AddBoxCollider(root, new Vector3(0f, 0.55f, -0.05f), new Vector3(2.50f, 1.10f, 0.72f));
        AddBoxCollider(root, new Vector3(0f, 1.15f, backZ + 0.05f), new Vector3(2.50f, 2.30f, 0.55f));
        NavBlock(root, new Vector3(0f, 0.6f, 0.55f), new Vector3(2.50f, 1.20f, 1.90f));
        return root;
    }

    // A drink on the bar top in front of the given stool. It is a child of the bar,
    // so it goes when the bar is picked up.
    internal static GameObject BarDrink(Transform bar, int stool, Color liquid, bool beer)
    {
        var root = new GameObject("BAR_Drink");
        root.transform.SetParent(bar, false);
        // The index is clamped, so a stool of 5 uses stool 2, giving x = 0.75 + 0.12 = 0.87. A y
        // of 1.10 is the bar top's surface.
        root.transform.localPosition = new Vector3(BarStools[Mathf.Clamp(stool, 0, BarStools.Length - 1)].x + 0.12f, 1.10f, -0.22f);
        Material glass = Mat("bar_glass", new Color(0.85f, 0.92f, 0.95f), 0.1f, 0.97f);
        // Each drink gets its own copy of the material, coloured directly, so it carries its own
        // liquid colour.
        Material liquidMat = new Material(Mat("bar_liquid", liquid, 0f, 0.9f)) { color = liquid };
        // Shaders with _BaseColor don't take Material.color, which sets _Color, so the colour is
        // set here as well.
        if (liquidMat.HasProperty("_BaseColor"))
        {
            liquidMat.SetColor("_BaseColor", liquid);
        }
        // A beer is 0.16 m tall; other drinks are 0.09 m.
        float height = beer ? 0.16f : 0.09f;
        float radius = beer ? 0.080f : 0.075f;
        Prim(root.transform, PrimitiveType.Cylinder, new Vector3(0, 0.004f, 0), new Vector3(radius, 0.004f, radius), glass);
        // The liquid is 90% of the glass width and 84% of its height, so it stays inside the glass
        // shell.
        Prim(root.transform, PrimitiveType.Cylinder, new Vector3(0, height * 0.45f, 0), new Vector3(radius * 0.9f, height * 0.42f, radius * 0.9f), liquidMat);
        Prim(root.transform, PrimitiveType.Cylinder, new Vector3(0, height * 0.50f, 0), new Vector3(radius, height * 0.50f, radius),
            Mat("bar_glass_shell", new Color(0.8f, 0.9f, 0.95f), 0.2f, 0.98f));
        if (beer)
        {
            // Foam sits at 90% of the glass height, on top of the liquid, which ends at 0.87 of
            // that height.
            Prim(root.transform, PrimitiveType.Cylinder, new Vector3(0, height * 0.9f, 0), new Vector3(radius * 0.92f, 0.012f, radius * 0.92f),
                Mat("bar_foam", new Color(0.97f, 0.95f, 0.88f), 0f, 0.3f));
        }
        return root;
    }

    // Stool positions in bar-local space, 0.75 m apart in front of the counter.
    public static readonly Vector3[] BarStools =
    {
        new Vector3(-0.75f, 0f, -0.78f),
        new Vector3(0f, 0f, -0.78f),
        new Vector3(0.75f, 0f, -0.78f),
    };
}
