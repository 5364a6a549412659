/*
 * xUnit tests that drive the Home Bar mod through the example host the way a player would, with
 * text commands that each run one frame. They check the scene, inventory, shops, save file,
 * console log and hints. The tests share static state (the scene, melons, shops and files under
 * UserData), so parallel running is off. Each test begins with Start, which quits the last game,
 * writes the preferences, registers the mod again and enters play.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FybCommon;
using HomeBarMod;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.Instancing;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using S1API.Shops;
using UnityEngine;
using WoodKit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HomeBarTests
{
    /// <summary>
    /// Start sends the console here just before the melons start, so log checks see the mod's own
    /// start messages.
    /// </summary>
    private readonly StringWriter _log = new StringWriter();
    private static GameObject Bar => GameObject.Scene.FirstOrDefault(g => g.name == "BAR_HomeBar");
    private static int BarsHeld => Player.Local.Inventory.Counts.GetValueOrDefault(BarCore.BarId);
    /// <summary>
    /// Play starts health at 50, and the tests expect each pour to add 5.
    /// </summary>
    private static (int, float) DrinksAndHealth => (GameObject.Scene.Count(g => g.name == "BAR_Drink"), Player.Local.Health.CurrentHealth);
    private static void Run(params string[] commands) => Array.ForEach(commands, Game.Run);

    private class FortifyYourBase : MelonMod { }

    // Leaves the last game, then starts the mod afresh and enters the game.
    private void Start(string preferences = "", bool fortify = false)
    {
        Run("quit");
        Directory.CreateDirectory("UserData");
        File.WriteAllText("UserData/MelonPreferences.cfg", preferences);
        File.Delete("UserData/HomeBar.txt");
        MelonMod.RegisteredMelons.Clear();
        // Static, so it would otherwise carry over from the last test.
        Host.Ok = false;
        Game.Register(typeof(BarCore).Assembly);
        // Added after the mod but before Game.Start, so the mod's start sees it among the
        // registered melons.
        if (fortify) { MelonMod.RegisteredMelons.Add(new FortifyYourBase { Info = new MelonInfoAttribute(null, "Fortify Your Base", "1", null) }); }
        Console.SetOut(_log);
        Game.Start();
        Run("play");
    }

    // Places a bar at (0, 0, 3), turned once more.
    private static void Place()
    {
        Player.Local.Inventory.Add(BarCore.BarId);
        // The eye at (0, 1.6, 0) aims at (0, 0, 3); the ray meets the ground's top there, 3.4
        // units away, within the 4-unit reach. Q turns one step in the frame before the click.
        Run("equip bar_homebar", "look 0 0 3", "Q", "click");
    }

    [Fact]
    public void Start_RegistersTheBar_AndAFailedStartDoesNothing()
    {
        Start();
        Assert.Contains("[Home Bar] Home Bar loaded.", _log.ToString());
        // "cheap" is not a number, so the mod fails to start. B, the dev give key as
        // DevKey_GivesOneOfEachItem shows, then gives nothing, and no hint is drawn.
        Start("[HomeBar]\nPriceMultiplier = cheap");
        Run("B");
        Assert.Contains("Home Bar couldn't start", _log.ToString());
        Assert.Equal(0, BarsHeld);
        Assert.Empty(GUI.Drawn);
    }

    [Fact]
    public void Shops_ListTheBarAtThePreferredPrice_AndSellIt()
    {
        Start("[HomeBar]\nPriceMultiplier = 0.5");
        // 450 at a multiplier of 0.5 means the bar's base price is 900, in both hardware shops.
        Assert.Equal(new[] { 450f, 450f }, Shop.All.Select(s => s.Listings[BarCore.BarId]));
        Run("buy bar_homebar");
        Assert.Equal(1, BarsHeld);
    }

    [Fact]
    public void Click_PlacesTheHeldBar_TurnedByQ()
    {
        Start();
        Place();
        // The turn carries over from earlier placements, so the test reads it instead of expecting
        // a fixed angle.
        float turn = Bar.transform.localEulerAngles.y;
        Run("F");
        Place();
        // The second placement is one step further, and a step of 90 is expected; Place added a
        // second bar, so one is left after placing.
        Assert.Equal(("(0, 0, 3)", (turn + 90) % 360), (Bar.transform.position.ToString(), Bar.transform.localEulerAngles.y));
        Assert.Equal(1, BarsHeld);
    }

    [Fact]
    public void E_PoursAtTheNearestStool_AndRPicksTheNextDrink()
    {
        Start();
        Place();
        Run("look 0 1.1 2.5", "E");
        Assert.Equal((1, 55f), DrinksAndHealth);
        Run("R", "E");
        // A beer (with foam) takes the whiskey's place.
        Assert.Equal((1, 60f), DrinksAndHealth);
        Assert.Equal(4, GameObject.Scene.Count(g => g.transform.parent?.name == "BAR_Drink"));
    }

    [Fact]
    public void E_SitsOnAStool_ThenRPours_FPicksNothingUp_AndEStands()
    {
        Start();
        Place();
        Run("look 0 0.75 2.2", "E");
        Assert.True(HomeBar.Sitting);
        Assert.Matches("^R: pour a .+ · E: stand up$", GUI.Drawn.Single());
        // While seated, F leaves the bar in place and R pours the one drink counted below.
        Run("F", "R");
        Assert.NotNull(Bar);
        Run("E");
        Assert.False(HomeBar.Sitting);
        // The E that stood the player up poured nothing.
        Assert.Equal((1, 55f), DrinksAndHealth);
    }

    [Fact]
    public void F_PicksUpThePlacedBar()
    {
        Start();
        Place();
        Run("F");
        Assert.Null(Bar);
        Assert.Equal(1, BarsHeld);
    }

    [Fact]
    public void PlacedBars_AreSaved_AndBuiltAgainOnEnteringTheGame()
    {
        Start();
        Place();
        float turn = Bar.transform.localEulerAngles.y;
        // The pattern allows a sign, digits, a point and an exponent for y, so any formatting of a
        // value near 0 matches.
        Assert.Matches($@"^bar_homebar 0 [-.\dE]+ 3 {turn}\s*$", File.ReadAllText("UserData/HomeBar.txt"));
        Run("quit", "play");
        Assert.Equal(("(0, 0, 3)", turn), (Bar.transform.position.ToString(), Bar.transform.localEulerAngles.y));
    }

    [Fact]
    public void DevKey_GivesOneOfEachItem()
    {
        Start();
        Run("B");
        Assert.Equal(1, BarsHeld);
    }

    [Fact]
    public void Hints_FollowWhatIsHeldAndLookedAt()
    {
        Start();
        Place();
        // The click frame drew the hint before placing; Place used the only bar, so the next frame
        // sees nothing held and the ray lands on the bar.
        Assert.Equal("Click: place Home Bar · Q: turn", GUI.Drawn.Single());
        Run("");
        Assert.Equal("E: use Home Bar · F: pick up", GUI.Drawn.Single());
    }

    [Fact]
    public void FortifyYourBase_GetsTheSharedIds_NoticedOnce_WhileSavedBarsStillPour()
    {
        Start(fortify: true);
        // With Fortify Your Base installed, the bar's id is shared: B gives nothing, Place has
        // nothing to place, and no shop lists it.
        Run("B");
        Place();
        Assert.Null(Bar);
        Assert.Empty(Shop.All.SelectMany(s => s.Listings));
        // A save line written by hand is still rebuilt on entering, and that bar pours.
        File.WriteAllText("UserData/HomeBar.txt", "bar_homebar 0 0 3 0");
        Run("quit", "play", "look 0 1.1 2.5", "E");
        Assert.Equal((1, 55f), DrinksAndHealth);
        Assert.Single(_log.ToString().Split('\n'), l => l.StartsWith("[notification beer] Home Bar: Fortify Your Base is installed"));
    }

    [Fact]
    public void LeavingTheGame_StandsThePlayerUp()
    {
        Start();
        Place();
        Run("look 0 0.75 2.2", "E", "quit");
        Assert.False(HomeBar.Sitting);
    }

    [Fact]
    public void UpdateErrors_AreWarnedAtMostEvery30Seconds()
    {
        Start();
        Place();
        Run("look 0 0.75 2.2", "E");
        Player.Local.Health = null;
        Time.unscaledTime = 1000f;
        // Health set to null makes the mod's work fail. Both R frames fall within 30 seconds of
        // each other and give one warning; R at 1031 gives the second.
        Run("R", "R");
        Time.unscaledTime = 1031f;
        Run("R");
        Assert.Equal(2, _log.ToString().Split("[Home Bar] warning: ").Length - 1);
    }

    // Instanced trees: x, y, z and scale each.
    private static Texture2D Trees(int count, params float[] trees)
    {
        // Each tree takes one RGBAFloat pixel of 16 bytes, so the width is the number of floats
        // over 4.
        var texture = new Texture2D(trees.Length / 4, 1, TextureFormat.RGBAFloat, false);
        texture.LoadRawTextureData(new Il2CppStructArray<byte>(trees.SelectMany(BitConverter.GetBytes).ToArray()));
        new GameObject("Instancing").AddComponent<InstancingManager>().BackedInstanceObjects
            .Add(new InstanceObjectData { Id = "Tree_Oak", PositionData = texture, InstanceCount = count });
        return texture;
    }

    private static float[] Scales(Texture2D texture)
    {
        var raw = texture.GetRawTextureData();
        // Reads the fourth float of each pixel, at byte 12, which is the tree's scale.
        return Enumerable.Range(0, raw.Length).Select(i => raw[i]).Chunk(16).Select(tree => BitConverter.ToSingle(tree, 12)).ToArray();
    }

    [Fact]
    public void Trees_InsideThePaddedClearing_AreHidden_AndComeBack()
    {
        Start();
        // Two trees sit at (10, 0, 7) and (20, 0, 20) around a clearing of radius 10 at the
        // origin. The first is about 12.2 away and is hidden only because of the padding. The
        // second, about 28 away, is kept.
        var texture = Trees(2, 10, 0, 7, 1, 20, 0, 20, 1);
        var trunk = new GameObject("Tree_Trunk").AddComponent<FoliageRustleSound>();
        TreeCut.Add("lot", new Vector3(0, 0, 0), 10);
        Run("");
        Assert.Equal(new[] { 0f, 1f }, Scales(texture));
        Assert.False(trunk.gameObject.activeSelf);
        Assert.Contains("Trees: 1 tree(s) cleared off the lot (1 trunk(s)).", _log.ToString());
        TreeCut.Remove("lot");
        Run("");
        Assert.Equal(new[] { 1f, 1f }, Scales(texture));
        Assert.True(trunk.gameObject.activeSelf);
    }

    [Fact]
    public void Trees_HiddenOrPastTheData_AreNotCounted_AndTheFirstCopyIsKept()
    {
        Start();
        // The count says 5, but the data holds three trees; the first already has scale 0 and is
        // not counted.
        var texture = Trees(5, 0, 0, 0, 0, 1, 0, 0, 1, 2, 0, 0, 1);
        TreeCut.Add("lot", new Vector3(0, 0, 0), 10);
        Run("");
        Assert.Contains("Trees: 2 tree(s) cleared", _log.ToString());
        TreeCut.Add("other", new Vector3(50, 0, 50), 1);
        Run("");
        TreeCut.Reset();
        // Reset restores the scales from the copy taken before any clearing, which the second Add
        // did not replace. The first tree stays 0, and the two cleared trees come back as 1.
        Assert.Equal(new[] { 0f, 1f, 1f }, Scales(texture));
    }
}
