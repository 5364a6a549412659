/*
 * Keeps item specs by id, a later spec replacing an earlier one with the same id. On entering the
 * game, each offered spec becomes a game item with a one-colour 64 by 64 icon, listed in the given
 * shops at its price times Kit.PriceMultiplier. Shared ids stay in the dictionary, so Get still
 * finds them to rebuild saved items, but they are neither created nor listed.
 */
using System.Collections.Generic;
using System.Linq;
using S1API.Items;
using S1API.Shops;
using UnityEngine;

namespace WoodKit;

internal static class Catalog
{
    private static readonly Dictionary<string, ItemSpec> Items = new Dictionary<string, ItemSpec>();

    public static void Add(ItemSpec spec) => Items[spec.Id] = spec;

    public static ItemSpec Get(string id) => Items.GetValueOrDefault(id ?? "");

    // The items this mod creates, lists and gives.
    internal static IEnumerable<ItemSpec> Offered => Items.Values.Where(s => !Host.Shared(s.Id));

    internal static void Create(string[] shops)
    {
        foreach (var spec in Offered)
        {
            var item = ItemCreator.CreateItem(spec.Id, spec.Name, spec.Description, ItemCategory.Furniture, spec.StackLimit, spec.Price, 0.5f);
            var icon = new Texture2D(64, 64);
            icon.SetPixels(Enumerable.Repeat(spec.IconColor, 64 * 64).ToArray());
            icon.Apply();
            item.Icon = Sprite.Create(icon, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
            ShopManager.AddToShops(item, spec.Price * Kit.PriceMultiplier(), shops);
        }
    }
}
