using UnityEngine;

namespace WoodKit;

internal static class Ui
{
    public static GUIStyle Style;

    // The GUI skin can only be read inside OnGUI, so the style is made on the first draw.
    public static void Capture()
    {
        if (Style == null) { Style = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter }; }
    }
}
