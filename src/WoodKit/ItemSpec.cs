using System;
using UnityEngine;

namespace WoodKit;

internal enum PlaceKind { Ground }

// An item that the kit sells and places.
internal sealed class ItemSpec
{
    public string Id, Name, Description;
    public PlaceKind Kind;
    public float Price, RotateStep;
    public int StackLimit;
    public Color IconColor;
    public Func<GameObject> BuildModel;
}
