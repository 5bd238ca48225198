// One road segment: a "roadpoint;" line of a cell (ends as fractions of the object, placed in a sub-cell
// like PolySimple), or a segment in world space.
public class RoadPoint
{
	public int Type;
	public UnityEngine.Vector3 p0;
	public UnityEngine.Vector3 p1;
	public int SubCellX;
	public int SubCellZ;

	public RoadPoint(int type, UnityEngine.Vector3 ap0, UnityEngine.Vector3 ap1, int objectSizeX = 20, int objectSizeZ = 20)
	{
		Type = type;
		float nx = objectSizeX / 20f;
		float nz = objectSizeZ / 20f;
		SubCellX = PolySimple.SubCell((ap0.x + ap1.x) / 2 * nx, nx);
		SubCellZ = PolySimple.SubCell((ap0.z + ap1.z) / 2 * nz, nz);
		p0 = new UnityEngine.Vector3(ap0.x * nx - SubCellX, ap0.y, ap0.z * nz - SubCellZ);
		p1 = new UnityEngine.Vector3(ap1.x * nx - SubCellX, ap1.y, ap1.z * nz - SubCellZ);
	}
}
