using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.Instancing;
using Il2CppScheduleOne.Map;
using UnityEngine;

namespace FybCommon;

// Clears trees from a lot. Instanced trees keep their positions in a float texture
// (x, y, z and scale per instance); a tree inside a clearing is hidden by setting its
// scale to zero and sending the texture back. Tree trunks that exist as scene
// objects are switched off. Trees come back when the lot is gone, or on a reset.
internal static class TreeCut
{
    private static readonly Dictionary<string, (Vector3, float)> Clearings = new Dictionary<string, (Vector3, float)>();
    private static readonly Dictionary<int, (Texture2D, byte[], int)> Textures = new Dictionary<int, (Texture2D, byte[], int)>();
    private static readonly List<GameObject> Trunks = new List<GameObject>();
    private static bool _dirty;

    // Clearings are keyed by area id.
    public static void Add(string key, Vector3 centre, float radius)
    {
        if (key == null) { return; }
        Clearings[key] = (centre, radius);
        _dirty = true;
    }

    public static void Remove(string key)
    {
        // A key that isn't present changes nothing and queues no pass.
        if (key != null && Clearings.Remove(key)) { _dirty = true; }
    }

    public static void Update()
    {
        if (_dirty) { _dirty = false; Apply(); }
    }

    private static bool Cleared(float x, float z, float pad)
    {
        foreach (var (centre, radius) in Clearings.Values)
        {
            // The pad widens every clearing, and only x and z count. Radius 10 with pad 2.5 clears
            // a tree 10 across and 7 along (149 < 156.25).
            float dx = x - centre.x, dz = z - centre.z, r = radius + pad;
            if (dx * dx + dz * dz < r * r) { return true; }
        }
        return false;
    }

    private static void Apply()
    {
        int trees = 0, trunks = 0;
        try
        {
            Find();
            // Start from the untouched copy each time, so trees on lots that are
            // gone come back.
            foreach (var entry in Textures)
            {
                var (tex, backup, count) = entry.Value;
                if (tex == null) { continue; }
                var floats = new float[backup.Length / 4];
                Buffer.BlockCopy(backup, 0, floats, 0, backup.Length);
                for (int i = 0; i < count; i++)
                {
                    int o = i * 4;
                    // Instances already at zero scale stay hidden and are not counted.
                    if (floats[o + 3] <= 0f) { continue; }
                    if (Cleared(floats[o], floats[o + 2], 2.5f))
                    {
                        floats[o + 3] = 0f;
                        trees++;
                    }
                }
                var bytes = new byte[backup.Length];
                Buffer.BlockCopy(floats, 0, bytes, 0, bytes.Length);
                tex.LoadRawTextureData(new Il2CppStructArray<byte>(bytes));
                // The second false keeps the texture readable, which Find requires.
                tex.Apply(false, false);
            }

            // Bring back every trunk that was put away, then switch off the ones
            // on a lot that is still there.
            foreach (var trunk in Trunks)
            {
                if (trunk != null) { trunk.SetActive(true); }
            }
            // After this the list holds only trunks hidden by this pass.
            Trunks.Clear();
            if (Clearings.Count > 0)
            {
                foreach (var rustle in UnityEngine.Object.FindObjectsOfType<FoliageRustleSound>())
                {
                    if (rustle == null || !rustle.name.StartsWith("Tree", StringComparison.OrdinalIgnoreCase)) { continue; }
                    var p = rustle.transform.position;
                    if (!Cleared(p.x, p.z, 2.5f)) { continue; }
                    rustle.gameObject.SetActive(false);
                    Trunks.Add(rustle.gameObject);
                    trunks++;
                }
            }
        }
        catch (Exception e)
        {
            // A failure stops the pass part way, and trees and trunks already handled stay as they
            // are until the next change.
            FortifyApi.Log("Trees: couldn't clear the lot (" + e.Message + ").");
            return;
        }
        if (Clearings.Count > 0)
        {
            // Say what was done to the trees, so the log shows whether they were found.
            FortifyApi.Log($"Trees: {trees} tree(s) cleared off the lot ({trunks} trunk(s)).");
        }
    }

    private static void Find()
    {
        var objects = new List<InstanceObjectData>();
        try
        {
            var manager = UnityEngine.Object.FindObjectOfType<InstancingManager>();
            var list = manager != null ? manager.BackedInstanceObjects : null;
            for (int i = 0; list != null && i < list.Count; i++)
            {
                if (list[i] != null) { objects.Add(list[i]); }
            }
        }
        catch { }
        foreach (var obj in objects)
        {
            try
            {
                if ((obj.Id ?? "").IndexOf("tree", StringComparison.OrdinalIgnoreCase) < 0) { continue; }
                var tex = obj.PositionData;
                // Position maps hold four floats per instance; ignore anything else
                // rather than misreading it.
                if (tex == null || !tex.isReadable || tex.format != TextureFormat.RGBAFloat) { continue; }
                int id = tex.GetInstanceID();
                // A texture that was already captured keeps its first copy, so a copy with trees
                // already hidden is never taken as the untouched state.
                if (Textures.ContainsKey(id)) { continue; }
                var raw = tex.GetRawTextureData();
                var backup = new byte[raw.Length];
                for (int i = 0; i < backup.Length; i++) { backup[i] = raw[i]; }
                // Each instance takes 16 bytes (four floats), so the count is capped to what the
                // data holds: 1000 instances over 12,800 bytes gives 800.
                Textures[id] = (tex, backup, Math.Min(obj.InstanceCount, backup.Length / 16));
            }
            catch { }
        }
    }

    // Put everything back as it was.
    public static void Reset()
    {
        try
        {
            foreach (var entry in Textures)
            {
                var (tex, backup, count) = entry.Value;
                if (tex == null) { continue; }
                tex.LoadRawTextureData(new Il2CppStructArray<byte>(backup));
                tex.Apply(false, false);
            }
        }
        catch { }
        foreach (var trunk in Trunks)
        {
            if (trunk != null) { trunk.SetActive(true); }
        }
        Trunks.Clear();
        // Dropping the textures makes the next pass take fresh copies.
        Textures.Clear();
        Clearings.Clear();
        // Clearing the flag stops a pending pass from hiding trees again straight after the reset.
        _dirty = false;
    }
}
