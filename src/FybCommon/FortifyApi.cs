using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using MelonLoader;
using UnityEngine;
using WoodKit;

namespace FybCommon;

// The few game calls shared by the mods: the log, notifications, the in-game check and the hint label.
internal static class FortifyApi
{
    private static string _icon;

    public static bool InGame => Player.Local != null;

    public static void Log(string text) => MelonLogger.Msg(text);

    public static void SetNotifyIcon(string icon) => _icon = icon;

    public static void Notify(string title, string text) => NotificationsManager.Instance.SendNotification(title, text, _icon);

    public static void Hint(string text) => GUI.Label(new Rect(0, Screen.height - 140, Screen.width, 40), text, Ui.Style);
}
