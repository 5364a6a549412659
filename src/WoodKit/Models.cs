/*
 * Builds item models from Unity primitives: cached lit materials, parts placed in the parent's
 * local space, point lights, box colliders and carving navmesh obstacles. Parts hang off a root
 * from NewRoot and share materials through the cache.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace WoodKit;

internal static class Models
{
    private static readonly Dictionary<string, Material> Materials = new Dictionary<string, Material>();

    public static Material Mat(string key, Color color, float metallic, float smoothness, Color? emission)
    {
        // The cache is keyed by name alone, so a later call with the same key but other colours
        // returns the first material unchanged.
        if (Materials.TryGetValue(key, out var m)) { return m; }
        m = new Material(Shader.Find("Universal Render Pipeline/Lit")) { color = color };
        // The colour is set both as the material's color and as _BaseColor, which the Universal
        // Render Pipeline Lit shader reads.
        if (m.HasProperty("_BaseColor")) { m.SetColor("_BaseColor", color); }
        m.SetFloat("_Metallic", metallic);
        m.SetFloat("_Smoothness", smoothness);
        // The _EMISSION keyword turns emission on in the Lit shader; without it the emission
        // colour would not show.
        if (emission.HasValue) { m.EnableKeyword("_EMISSION"); m.SetColor("_EmissionColor", emission.Value); }
        return Materials[key] = m;
    }

    public static GameObject NewRoot(string name) => new GameObject(name);

    private static GameObject Child(GameObject g, Transform parent, Vector3 local)
    {
        // false keeps the local values, so pos is measured from the parent.
        g.transform.SetParent(parent, false);
        g.transform.localPosition = local;
        return g;
    }

    // A primitive under the parent; its collider is removed unless asked for.
    public static GameObject Prim(PrimitiveType type, Transform parent, Vector3 pos, Vector3 scale, Material mat, Vector3? euler, bool collider)
    {
        var g = Child(GameObject.CreatePrimitive(type), parent, pos);
        // Parts without colliders can't be hit by raycasts, so only the parts asked for catch the
        // player's aim.
        if (!collider) { Object.Destroy(g.GetComponent<Collider>()); }
        g.transform.localScale = scale;
        if (euler.HasValue) { g.transform.localEulerAngles = euler.Value; }
        // sharedMaterial assigns the cached material itself; material would give each renderer its
        // own copy.
        g.GetComponent<MeshRenderer>().sharedMaterial = mat;
        return g;
    }

    public static void AddPointLight(Transform parent, string name, Vector3 local, float range, float intensity, Color color)
    {
        var light = Child(new GameObject(name), parent, local).AddComponent<Light>();
        (light.range, light.intensity, light.color) = (range, intensity, color);
    }

    public static void AddBoxCollider(GameObject go, Vector3 center, Vector3 size)
    {
        var box = go.AddComponent<BoxCollider>();
        (box.center, box.size) = (center, size);
    }

    public static void NavBlock(GameObject go, Vector3 center, Vector3 size)
    {
        var block = go.AddComponent<NavMeshObstacle>();
        (block.shape, block.center, block.size, block.carving) = (NavMeshObstacleShape.Box, center, size, true);
    }
}
