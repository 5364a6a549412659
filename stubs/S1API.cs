// Stand-in for S1API (the game's items and shops), which can't be had here.
using System.Collections.Generic;
using System.Linq;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace S1API.Items
{
    public enum ItemCategory { Furniture = 4 }

    public sealed class ItemDefinition { public string ID; public Sprite Icon; }

    public static class ItemCreator
    {
        public static ItemDefinition CreateItem(string id, string name, string description, ItemCategory category,
            int stackLimit, float basePurchasePrice, float resellMultiplier) => new ItemDefinition { ID = id };
    }
}

namespace S1API.Shops
{
    public sealed class Shop
    {
        public static readonly List<Shop> All = new List<Shop>();
        public readonly string Name;
        public readonly Dictionary<string, float> Listings = new Dictionary<string, float>();
        public Shop(string name) { Name = name; }

        public bool Buy(string id)
        {
            if (Listings.ContainsKey(id)) { Player.Local.Inventory.Add(id); }
            return Listings.ContainsKey(id);
        }
    }

    public static class ShopManager
    {
        public static int AddToShops(Items.ItemDefinition item, float price, params string[] shopNames)
        {
            var shops = Shop.All.Where(s => shopNames.Contains(s.Name)).ToList();
            shops.ForEach(s => s.Listings[item.ID] = price);
            return shops.Count;
        }
    }
}
