// Stand-in for Il2CppInterop and the game's own types, which can't be had here.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public sealed class Il2CppStructArray<T> where T : unmanaged
    {
        internal readonly T[] Array;
        public Il2CppStructArray(T[] array) { Array = array; }
        /// <summary>
        /// The indexer here only reads from a managed array, while Il2CppInterop's
        /// Il2CppStructArray reads and writes elements of an array held in IL2CPP memory.
        /// </summary>
        public T this[int index] => Array[index];
        public int Length => Array.Length;
    }
}

namespace Il2CppScheduleOne.Instancing
{
    public class InstancingManager : MonoBehaviour { public readonly List<InstanceObjectData> BackedInstanceObjects = new List<InstanceObjectData>(); }

    public class InstanceObjectData
    {
        public string Id;
        public Texture2D PositionData;
        public int InstanceCount;
    }
}

namespace Il2CppScheduleOne.Map
{
    public class FoliageRustleSound : MonoBehaviour { }
}

namespace Il2CppScheduleOne.PlayerScripts
{
    public class Player : MonoBehaviour
    {
        public static Player Local;
        public PlayerHealth Health = new PlayerHealth();
        public readonly PlayerInventory Inventory = new PlayerInventory();
    }

    public class PlayerHealth
    {
        public float CurrentHealth = 100f;
        public void RecoverHealth(float amount) => CurrentHealth = Math.Min(100f, CurrentHealth + amount);
    }

    public class PlayerInventory
    {
        public readonly Dictionary<string, int> Counts = new Dictionary<string, int>();
        public string Equipped;
        public void Add(string id) => Counts[id] = Counts.GetValueOrDefault(id) + 1;

        // Takes one away; the last one leaves the player's hands too.
        public bool Remove(string id)
        {
            if (!Counts.ContainsKey(id)) { return false; }
            if (--Counts[id] == 0) { Counts.Remove(id); Equipped = Equipped == id ? null : Equipped; }
            return true;
        }
    }
}

namespace Il2CppScheduleOne.UI
{
    public class NotificationsManager
    {
        public static readonly NotificationsManager Instance = new NotificationsManager();
        public void SendNotification(string title, string subtitle, string icon) => Console.WriteLine($"[notification {icon}] {title}: {subtitle}");
    }
}
