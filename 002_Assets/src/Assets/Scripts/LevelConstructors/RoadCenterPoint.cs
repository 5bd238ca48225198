using UnityEngine;

// A piece of a road's centre line (track type 1091).
public class RoadCenterPoint
{
    public Vector3 p0;
    public Vector3 p1;

    public RoadCenterPoint(int type, Vector3 ap0, Vector3 ap1, float akp0, float akp1)
    {
        p0 = ap0; p1 = ap1;
    }
}
