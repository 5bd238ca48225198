using UnityEngine;
using Xunit;

public class EffectsTests
{
    public EffectsTests() { Engine.Reset(); }

    static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Frame(0.1f); }

    [Fact]
    public void RotateObjectTurnsBySpeedTimesDeltaTimeAboutY()
    {
        GameObject go = new GameObject("Sign");
        go.AddComponent<RotateObject>().speed = 30;
        Frames(5);
        Vector3 e = go.transform.eulerAngles;
        Assert.Equal(15f, e.y, 3);
        Assert.Equal(0f, e.x, 3);
    }

    [Fact]
    public void RotationLightGrowsToMaxTurnsAtMinAndHoldsWhileOff()
    {
        GameObject go = new GameObject("RotationLight1");
        Renderer r = go.AddComponent<MeshRenderer>();
        RotationLight light = go.AddComponent<RotationLight>();
        light.minsize = 0.5f; light.maxsize = 1f; light.startsize = 0.5f; light.onoffspeed = 0.02f;
        float max = 0, min = 10;
        for (int i = 0; i < 40; i++)
        {
            Engine.Frame(0.1f);
            max = System.Math.Max(max, go.transform.localScale.x);
            if (max >= 1f) min = System.Math.Min(min, go.transform.localScale.x);
        }
        Assert.InRange(max, 1f, 1.21f);     // grew past maxsize by at most one step, then turned
        Assert.InRange(min, 0.29f, 0.5f);   // shrank to minsize, then turned again
        r.enabled = false;
        Vector3 held = go.transform.localScale;
        Frames(5);
        Assert.Equal(held, go.transform.localScale);
    }
}
