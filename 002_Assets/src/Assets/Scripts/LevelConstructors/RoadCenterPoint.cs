using UnityEngine;

// A piece of a road's centre line (track type 1091), with the chainage (kp) of its two ends.
public class RoadCenterPoint
{
    public int Type;
    public Vector3 p0;
    public Vector3 p1;
    public float kp0;
    public float kp1;

    public RoadCenterPoint(int type, Vector3 ap0, Vector3 ap1, float akp0, float akp1)
    {
        Type = type; p0 = ap0; p1 = ap1; kp0 = akp0; kp1 = akp1;
    }
}
