// Test helper: starts the game as the example does and types the player's commands.
using UnityEngine;

static class Play
{
    static readonly int[] DemoLevels = (int[])TextControl.MissionDemoLevels.Clone();
    static readonly int[] TotalLevels = (int[])TextControl.MissionTotalLevels.Clone();
    static readonly string[] MissionNames = (string[])TextControl.MissionNames.Clone();
    static readonly int MissionCount = TextControl.MissionCount;

    // A fresh player: empty preferences (prefs sets some first), the menu's statics as shipped.
    public static void Start(System.Action prefs = null)
    {
        Engine.Reset();
        DemoLevels.CopyTo(TextControl.MissionDemoLevels, 0);
        TotalLevels.CopyTo(TextControl.MissionTotalLevels, 0);
        MissionNames.CopyTo(TextControl.MissionNames, 0);
        TextControl.MissionCount = MissionCount;
        TextControl.VersionType = 3;
        TextControl.IsLevelSelected = 0;
        TextControl.MissionIndex = 1;
        TouchControl.LastTouch = System.DateTime.MinValue;
        if (prefs != null) prefs();
        Program.Start();
    }

    public static void Do(params string[] lines) { foreach (string l in lines) Host.Run(l); }
    public static GameObject Find(string name) { return GameObject.Find(name); }
    public static T Get<T>(string name) { return GameObject.Find(name).GetComponent<T>(); }
    public static string Text(string name) { return Get<TextMesh>(name).text; }
    public static Vector3 Pos(string name) { return Find(name).transform.position; }
}
