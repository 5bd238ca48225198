/*
 * Builds the level's static mesh geometry at scene start from placeholder tile objects under
 * "_World". Each tile's name picks a text cell file from Resources. The cell's quads are mapped
 * onto the tile's square footprint, optionally bent by a sine warp or laid along a spline through
 * road nodes, and collected into one buffer per material. CreateRoadCurve drives the build: it
 * collects road nodes and their scaled cumulative distances, registers the material buffers, then
 * sorts, snaps and processes every tile. It then hands the chained road centre segments to
 * RoadManager and starts TileGenerator. State is shared through static lists: roadnodes/roadkp
 * (read by TransformCoord), Polys/CellTracks (the cached cell) and MaterialBuffers.
 */
using FyberPlugin;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// CreateRoadCurve fetches this component from the "_World" object to read GenerationMode and
/// CreationOrder, so "_World" must carry it.
/// </summary>
public class WorldConstructor : MonoBehaviour
{
    /// <summary>
    /// Cleared at the start of each build and copied into RoadManager's PointsFrom, PointsTo and
    /// PointsType lists.
    /// </summary>
    public static List<RoadPoint> WorldTracks = new List<RoadPoint>();
    /// <summary>
    /// Road points of the currently cached cell, in the cell's normalized coordinates (x and z are
    /// blend factors across the tile, y is a height offset). Refilled only when a different cell
    /// file is loaded.
    /// </summary>
    public static List<RoadPoint> CellTracks = new List<RoadPoint>();
    /// <summary>
    /// One entry per type-1091 road point met while processing tiles, holding world-space ends
    /// after TransformCoord. RoadManager receives these and chains them starting from
    /// InitialTrackPos.
    /// </summary>
    public static List<RoadCenterPoint> RoadCenterPoints = new List<RoadCenterPoint>();

    /// <summary>
    /// Quads of the currently cached cell. Each corner's x/z is a 0..1 blend across the tile
    /// footprint and its y is a height offset passed to GetHeight.
    /// </summary>
    public static List<PolySimple> Polys = new List<PolySimple>();

    /// <summary>
    /// Cache key for Polys and CellTracks. ProcessTile reloads a cell file only when the requested
    /// resource path differs from this value, so consecutive tiles of the same type parse the file
    /// once.
    /// </summary>
    public static string LastCellType = string.Empty;

    /// <summary>
    /// Passed as the Mode of TransformCoord for every vertex. 0 keeps coordinates as they are, 1 to
    /// 6 and 13/14 apply sine warps, and 7 lays geometry along the road spline.
    /// </summary>
    public int GenerationMode = 0;
    /// <summary>
    /// 0 inserts each found road node at the front of roadnodes, which reverses hierarchy order;
    /// any other value appends in hierarchy order.
    /// </summary>
    public int CreationOrder = 0;
    public int Randomizer = 0;
    /// <summary>
    /// Reset to extreme values before tiles are processed so that the first mode-7 lookup replaces
    /// both. Afterwards they hold the smallest and largest along-road distance that was requested.
    /// </summary>
    public static float MinPosY = 0;
    public static float MaxPosY = 0;
    /// <summary>
    /// Incremented once per frame by Update.
    /// </summary>
    public static int Counter = 0;
    /// <summary>
    /// Set only when the scene has an active terrain; otherwise these terrain fields keep whatever
    /// they held before.
    /// </summary>
    public static Terrain terr;
    public static Terrain terComponent;
    public static TerrainData terData;

    public static GameObject terrainObj;

    /// <summary>
    /// Taken from the last type-1092 road point processed, after TransformCoord; becomes the
    /// starting point for chaining road centre segments.
    /// </summary>
    public static Vector3 InitialTrackPos = Vector3.zero;
    /// <summary>
    /// Full heightmap read from the active terrain, indexed [row, column] as returned by
    /// GetHeights.
    /// </summary>
    public static float[,] terrainHeights;
    public static float[,] originalHeights;

    /// <summary>
    /// Control points of the road spline used by TransformCoord mode 7; kept index-aligned with
    /// roadkp.
    /// </summary>
    public static List<Vector3> roadnodes = new List<Vector3>();
    /// <summary>
    /// roadkp[n] is the cumulative distance from node 0 to node n, scaled by the ratio computed in
    /// CreateRoadCurve.
    /// </summary>
    public static List<float> roadkp = new List<float>();
    public static List<GameObject> tiles = new List<GameObject>();
    /// <summary>
    /// Indexed directly by a poly's MaterialIndex, so list position must equal each buffer's first
    /// constructor argument (0..116).
    /// </summary>
    private static List<MaterialBufferx> MaterialBuffers = new List<MaterialBufferx>();



    /// <summary>
    /// Runs the whole build once and measures wall-clock time with DateTime.Now. The elapsed
    /// milliseconds are logged and handed to MissionControl.
    /// </summary>
    void Start()
    {
        Debug.Log("Start World Constructor ################################!");
        // Mutes all audio globally through the shared listener volume.
        AudioListener.volume = 0;
        DateTime t1;
        TimeSpan res;
        t1 = DateTime.Now;

        Debug.Log("BUILD WORLD ################################!");
        // CreateRoadCurve must run first: it fills roadnodes/roadkp and the material buffers, and
        // it processes the tiles.
        CreateRoadCurve();
        DisableEdit();
        CreateListOfTiles();
        UpdateTiles();
        Debug.Log("END WORLD ################################!");


        res = DateTime.Now - t1;
        Debug.Log("Builded in: " + ((int)res.TotalMilliseconds).ToString() + " ms");

        // GameObject.Find returns null when "_Main" is absent, so the scene must contain it with a
        // MissionControl component.
        GameObject MainManager = GameObject.Find("_Main");
        MissionControl missioncontrol = MainManager.GetComponent<MissionControl>();
        missioncontrol.SetLoadingTime((int)res.TotalMilliseconds);

        // Road nodes were already copied into roadnodes, so the node container is switched off
        // once the build is done.
        GameObject trackManager = GameObject.Find("_NewTrack");
        if (trackManager != null)
        {
            trackManager.SetActive(false);
        }
    }


    /// <summary>
    /// Counts frames and calls the per-frame tile hook each frame.
    /// </summary>
    void Update()
    {
        Counter++;
        UpdateTiles();
    }


    static void CreateListOfTiles()
    {
    }


    static void UpdateTiles()
    {
    }

    /// <summary>
    /// Returns the corner's interpolated tile height P.y plus the cell's own height offset p.y,
    /// except for the marker value, which yields a fixed -50. The exact float compare works because
    /// parsing "-1.11" yields the same float as the literal. Example: P.y 10 and p.y 2.5 give 12.5.
    /// </summary>
    static float GetHeight(Vector3 P, Vector3 p, int HeightMode, float f0, float f1)
    {
        if (p.y == -1.11f) // Value that indicates TERRAIN
        {
            return -50;
        }
        else
        {
            return P.y + p.y;
        }

    }

    /// <summary>
    /// Maps a tile-space point into the chosen world shape. Mode 0, or any mode not listed, returns
    /// the point unchanged. Modes 1, 3, 5 and 13 shift z and y by sines of x, and modes 2, 4, 6 and
    /// 14 shift x and y by sines of z. Mode 7 places the point along the road spline.
    /// </summary>
    static Vector3 TransformCoord(int Mode, Vector3 source)
    {
        Vector3 dest = source;

        // Example for mode 1 with source (100, 0, 20): sin(0.9) is about 0.783, giving z of about
        // 20 + 19.58 = 39.58; y becomes 5 × sin(2.0), about 4.55.
        if (Mode == 1)
        {
            dest.z = source.z + 15.0f * Mathf.Sin(source.x * 0.006f);
            dest.z = source.z + 25.0f * Mathf.Sin(source.x * 0.009f);
            dest.y = source.y + 5.0f * Mathf.Sin(source.x * 0.02f);
        }
        else if (Mode == 2)
        {
            dest.x = source.x + 15.0f * Mathf.Sin(source.z * 0.006f);
            dest.x = source.x + 25.0f * Mathf.Sin(source.z * 0.009f);
            dest.y = source.y + 5.0f * Mathf.Sin(source.z * 0.02f);
        }

        // A second if/else chain starts here, so modes 1 and 2 are still tested against 3 onward
        // but match none of them.
        if (Mode == 3)
        {
            dest.z = source.z + 15.0f * Mathf.Sin(source.x * 0.016f);
            dest.z = source.z + 25.0f * Mathf.Sin(source.x * 0.019f);
            dest.y = source.y + 5.0f * Mathf.Sin(source.x * 0.03f);
        }
        else if (Mode == 4)
        {
            dest.x = source.x + 15.0f * Mathf.Sin(source.z * 0.016f);
            dest.x = source.x + 25.0f * Mathf.Sin(source.z * 0.019f);
            dest.y = source.y + 5.0f * Mathf.Sin(source.z * 0.03f);
        }
        else if (Mode == 5)
        {
            dest.z = source.z + 11.0f * Mathf.Sin(source.x * 0.016f);
            dest.z = source.z + 11.0f * Mathf.Sin(source.x * 0.019f);
            dest.y = source.y + 1.0f * Mathf.Sin(source.x * 0.03f);
        }
        else if (Mode == 6)
        {
            dest.x = source.x + 15.0f * Mathf.Sin(source.z * 0.016f);
            dest.x = source.x + 25.0f * Mathf.Sin(source.z * 0.019f);
            dest.y = source.y + 1.0f * Mathf.Sin(source.z * 0.03f);
        }
        else if (Mode == 13)
        {
            dest.z = source.z + 15.0f * Mathf.Sin(source.x * 0.011f);
            dest.z = source.z + 25.0f * Mathf.Sin(source.x * 0.011f);
            dest.y = source.y + 2.0f * Mathf.Sin(source.x * 0.03f);
        }
        else if (Mode == 14)
        {
            dest.x = source.x + 15.0f * Mathf.Sin(source.z * 0.011f);
            dest.x = source.x + 25.0f * Mathf.Sin(source.z * 0.011f);
            dest.y = source.y + 2.0f * Mathf.Sin(source.z * 0.03f);
        }
        else if (Mode == 7) // AMAZING :: Interpolate beacuse RoadNodes are not equidistant
        {
            // z is read as distance along the road, offset by 50, and looked up against roadkp. x
            // becomes a sideways offset from the centreline and y a height above it.
            float FVal1 = source.z - 50.0f;
            if (FVal1 < MinPosY) MinPosY = FVal1;
            if (FVal1 > MaxPosY) MaxPosY = FVal1;
            // The loop stops at Count-3 so that i3 = n+2 stays in range; a distance beyond
            // roadkp[Count-2] matches no segment and the point stays unchanged. With roadkp NaN,
            // every comparison fails the same way.
            for (int n = 0; n < roadnodes.Count - 2; n++)
            {
                if (FVal1 >= roadkp[n] && FVal1 < roadkp[n + 1])
                {
                    // t is the fraction of the way through segment n. Example: roadkp [0, 100,
                    // 200, 300, 400] and FVal1 = 150 select n = 1 with t = 0.5.
                    float t = (FVal1 - roadkp[n]) / (roadkp[n + 1] - roadkp[n]);

                    int i0 = n - 1;
                    int i1 = n;
                    int i2 = n + 1;
                    int i3 = n + 2;
                    // For the first segment the previous control point is taken from Count-4
                    // instead of index -1.
                    if (i0 < 0)
                    {
                        i0 = roadnodes.Count - 4;
                    }
                    Vector3 pp0 = roadnodes[i0];
                    Vector3 pp1 = roadnodes[i1];
                    Vector3 pp2 = roadnodes[i2];
                    Vector3 pp3 = roadnodes[i3];
                    // Catmull-Rom segment written as a cubic Bezier from pp1 to pp2: inner control
                    // points sit a sixth of the neighbour span away. Those are then turned into
                    // power-basis coefficients a, b and c.
                    const double oneSixth = 1.0 / 6;
                    double xc1 = pp1.x + (pp2.x - pp0.x) * oneSixth;
                    double xc2 = pp2.x - (pp3.x - pp1.x) * oneSixth;
                    // With these coefficients, c + b + a + pp1 equals pp2, so t = 0 gives node i1
                    // and t = 1 gives node i2 exactly.
                    double ax = 3 * (xc1 - pp1.x);
                    double bx = 3 * (xc2 - xc1) - ax;
                    double cx = pp2.x - pp1.x - ax - bx;

                    double yc1 = pp1.y + (pp2.y - pp0.y) * oneSixth;
                    double yc2 = pp2.y - (pp3.y - pp1.y) * oneSixth;
                    double ay = 3 * (yc1 - pp1.y);
                    double by = 3 * (yc2 - yc1) - ay;
                    double cy = pp2.y - pp1.y - ay - by;

                    double zc1 = pp1.z + (pp2.z - pp0.z) * oneSixth;
                    double zc2 = pp2.z - (pp3.z - pp1.z) * oneSixth;
                    double az = 3 * (zc1 - pp1.z);
                    double bz = 3 * (zc2 - zc1) - az;
                    double cz = pp2.z - pp1.z - az - bz;

                    float posx = (float)((cx * t * t * t) + (bx * t * t) + (ax * t) + pp1.x);
                    float posy = (float)((cy * t * t * t) + (by * t * t) + (ay * t) + pp1.y);
                    float posz = (float)((cz * t * t * t) + (bz * t * t) + (az * t) + pp1.z);

                    // A second sample 0.1 further along the same cubic gives the local heading
                    // direction.
                    float t2 = t + 0.1f;
                    float posx2 = (float)((cx * t2 * t2 * t2) + (bx * t2 * t2) + (ax * t2) + pp1.x);
                    float posy2 = (float)((cy * t2 * t2 * t2) + (by * t2 * t2) + (ay * t2) + pp1.y);
                    float posz2 = (float)((cz * t2 * t2 * t2) + (bz * t2 * t2) + (az * t2) + pp1.z);


                    // ang is the negated heading angle in the x-z plane, used below to build a
                    // vector perpendicular to the road.
                    float ang = -Mathf.Atan2(posz2 - posz, posx2 - posx);

                    // The offset (sin ang, cos ang) × -source.x is perpendicular to the heading.
                    // Example: heading along +x gives ang 0, so a source.x of 5 moves the point to
                    // posz - 5, the right-hand side when travelling +x.
                    dest.x = posx + Mathf.Sin(ang) * -source.x;
                    dest.y = posy + source.y; // interpolate with kp in road node
                    dest.z = posz + Mathf.Cos(ang) * -source.x;
                    // Points with zero height are placed at y = 0 rather than at the spline's
                    // height.
                    if (source.y == 0)
                    {
                        dest.y = 0;
                    }
                    break;
                }
            }
        }

        return dest;
    }

    /// <summary>
    /// Builds the mesh data for one placed tile. It parses the tile code into a cell number, loads
    /// or reuses that cell's quads and road points, and maps each onto the footprint corners p0..p3
    /// given by CreateRoadCurve. Each quad becomes two triangles in its material buffer. Road
    /// points feed RoadCenterPoints or InitialTrackPos.
    /// </summary>
    static void ProcessTile(int GenerationMode, GameObject parent, string tiletype, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        // Accepted codes: "rand;?;first;count", "big;?;id" and "id;...". int.Parse throws on
        // non-numeric fields.
        string[] itemInfoS = tiletype.Split(';');
        int tiletype_id = 0;

        if (itemInfoS[0] == "rand")
        {
            if (itemInfoS.Length >= 4)
            {
                int FirstIndex = int.Parse(itemInfoS[2]);
                int LastIndex = int.Parse(itemInfoS[3]);
                // Seeding from the tile's corner position makes the random pick repeat for the
                // same placement. Example: p0 (100, 0, 200) gives seed 1234567 + 17900 + 36600 =
                // 1289067.
                UnityEngine.Random.seed = 1234567 + ((int)p0.x) * 179 + ((int)p0.z) * 183;
                // The integer Range excludes its upper bound, so "rand;a;1010;3" yields an id from
                // 1010 to 1012.
                tiletype_id = FirstIndex + UnityEngine.Random.Range(0, LastIndex);
            }
            else
            {
                return;
            }
        }
        else if (itemInfoS[0] == "big")
        {
            tiletype_id = int.Parse(itemInfoS[2]);
        }
        else
        {
            tiletype_id = int.Parse(itemInfoS[0]);
        }
        // An id of 0 or less produces no geometry for this tile.
        if (tiletype_id <= 0)
            return;

        // Codes with a single field are skipped as well, so a plain id needs at least one extra
        // field, as in "1010;x".
        if (itemInfoS.Length < 2)
            return;

        // The id is zero-padded to four digits: 1010 gives "Cells/Cell1010", and 7 gives
        // "Cells/Cell0007".
        string celltype = "Cells/Cell" + tiletype_id.ToString("0000");
        // Reload only on a change of cell; the caller's sorted tile order keeps tiles with
        // identical names next to each other.
        if (celltype != LastCellType)
        {
            Polys.Clear();
            CellTracks.Clear();

            // The path is relative to a Resources folder and names a text asset without its
            // extension.
            TextAsset cellsStatic = (TextAsset)Resources.Load(celltype, typeof(TextAsset));
            StringReader reader = new StringReader(cellsStatic.text);
            using (reader)
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line != null)
                    {
                        // One record per line, fields separated by ';'; lines with any other first
                        // field are ignored.
                        string[] itemInfo = line.Split(';');

                        // A poly line has 22 fields: tag, an integer, four corner vectors (fields
                        // 2–13) and four UV pairs (fields 14–21). Invariant culture keeps '.' as
                        // the decimal separator on every device locale.
                        if (itemInfo[0] == "poly")
                        {
                            Polys.Add(new PolySimple(int.Parse(itemInfo[1]),
                                new Vector3(float.Parse(itemInfo[2], CultureInfo.InvariantCulture), float.Parse(itemInfo[3], CultureInfo.InvariantCulture), float.Parse(itemInfo[4], CultureInfo.InvariantCulture)),
                                new Vector3(float.Parse(itemInfo[5], CultureInfo.InvariantCulture), float.Parse(itemInfo[6], CultureInfo.InvariantCulture), float.Parse(itemInfo[7], CultureInfo.InvariantCulture)),
                                new Vector3(float.Parse(itemInfo[8], CultureInfo.InvariantCulture), float.Parse(itemInfo[9], CultureInfo.InvariantCulture), float.Parse(itemInfo[10], CultureInfo.InvariantCulture)),
                                new Vector3(float.Parse(itemInfo[11], CultureInfo.InvariantCulture), float.Parse(itemInfo[12], CultureInfo.InvariantCulture), float.Parse(itemInfo[13], CultureInfo.InvariantCulture)),
                                new Vector2(float.Parse(itemInfo[14], CultureInfo.InvariantCulture), float.Parse(itemInfo[15], CultureInfo.InvariantCulture)),
                                new Vector2(float.Parse(itemInfo[16], CultureInfo.InvariantCulture), float.Parse(itemInfo[17], CultureInfo.InvariantCulture)),
                                new Vector2(float.Parse(itemInfo[18], CultureInfo.InvariantCulture), float.Parse(itemInfo[19], CultureInfo.InvariantCulture)),
                                new Vector2(float.Parse(itemInfo[20], CultureInfo.InvariantCulture), float.Parse(itemInfo[21], CultureInfo.InvariantCulture)),
                                0, 1, 1, 1, 1));

                        }
                        else if (itemInfo[0] == "roadpoint")
                        {
                            // A roadpoint line has 8 fields: tag, integer type, then start and end
                            // vectors in the cell's normalized coordinates.
                            int t = int.Parse(itemInfo[1]);
                            CellTracks.Add(new RoadPoint(t, new Vector3(float.Parse(itemInfo[2], CultureInfo.InvariantCulture), float.Parse(itemInfo[3], CultureInfo.InvariantCulture), float.Parse(itemInfo[4], CultureInfo.InvariantCulture)), new Vector3(float.Parse(itemInfo[5], CultureInfo.InvariantCulture), float.Parse(itemInfo[6], CultureInfo.InvariantCulture), float.Parse(itemInfo[7], CultureInfo.InvariantCulture))));
                        }
                    }
                }
                reader.Close();
            }
        }

        LastCellType = celltype;

        float tileEdgeSize = 1;
        float p0_y = 0;
        // Default origin for this tile's vertices is the midpoint of opposite corners p0 and p2,
        // which is the tile centre for every rotation.
        Vector3 basevector = 0.5f * p0 + 0.5f * p2;

        for (int n = 0; n < Polys.Count; n++)
        {
            // Must lie in 0..116, the range of MaterialBuffers, or the indexing below throws.
            int index = Polys[n].MaterialIndex;

            float p0_u = Polys[n].p0.x;
            float p0_v = Polys[n].p0.z;
            // Bilinear blend over the footprint: u goes from p0 toward p1 and from p3 toward p2,
            // then v blends between those two. Example: tile at (500, 0, 300), 0°, corner u 0.5, v
            // 0.25 gives (475, 0, 300).
            Vector3 _p0 = p0_u * p1 + (1 - p0_u) * p0;
            Vector3 _p2 = p0_u * p2 + (1 - p0_u) * p3;
            Vector3 _p = p0_v * _p2 + (1 - p0_v) * _p0;

            // The blended y is the tile's own height, so the vertex height becomes tile height
            // plus the poly's y.
            _p.y = GetHeight(_p, Polys[n].p0, Polys[n].Height0, tileEdgeSize, p0_y); //HEIGHT
            _p = TransformCoord(GenerationMode, _p);

            // In any warped mode, the first quad's first transformed corner becomes the origin, so
            // stored vertices stay small near the warped position.
            if ((GenerationMode != 0) && (n == 0))
            {
                basevector = _p;
            }



            float p1_u = Polys[n].p1.x;
            float p1_v = Polys[n].p1.z;
            Vector3 p1_0 = p1_u * p1 + (1 - p1_u) * p0;
            Vector3 p1_2 = p1_u * p2 + (1 - p1_u) * p3;
            Vector3 p1_p = p1_v * p1_2 + (1 - p1_v) * p1_0;
            p1_p.y = GetHeight(p1_p, Polys[n].p1, Polys[n].Height1, tileEdgeSize, p0_y);
            p1_p = TransformCoord(GenerationMode, p1_p);

            float p2_u = Polys[n].p2.x;
            float p2_v = Polys[n].p2.z;
            Vector3 p2_0 = p2_u * p1 + (1 - p2_u) * p0;
            Vector3 p2_2 = p2_u * p2 + (1 - p2_u) * p3;
            Vector3 p2_p = p2_v * p2_2 + (1 - p2_v) * p2_0;
            p2_p.y = GetHeight(p2_p, Polys[n].p2, Polys[n].Height2, tileEdgeSize, p0_y);
            p2_p = TransformCoord(GenerationMode, p2_p);

            float p3_u = Polys[n].p3.x;
            float p3_v = Polys[n].p3.z;
            Vector3 p3_0 = p3_u * p1 + (1 - p3_u) * p0;
            Vector3 p3_2 = p3_u * p2 + (1 - p3_u) * p3;
            Vector3 p3_p = p3_v * p3_2 + (1 - p3_v) * p3_0;
            p3_p.y = GetHeight(p3_p, Polys[n].p3, Polys[n].Height3, tileEdgeSize, p0_y);
            p3_p = TransformCoord(GenerationMode, p3_p);

            // Each quad is written as two triangles (0, 1, 2) and (0, 2, 3) with six unshared
            // vertices, all relative to basevector. Example: (475, y, 300) is stored as (-25, y,
            // 0).
            MaterialBuffers[index].vectorlist.Add(_p - basevector);
            MaterialBuffers[index].vectorlist.Add(p1_p - basevector);
            MaterialBuffers[index].vectorlist.Add(p2_p - basevector);
            MaterialBuffers[index].vectorlist.Add(_p - basevector);
            MaterialBuffers[index].vectorlist.Add(p2_p - basevector);
            MaterialBuffers[index].vectorlist.Add(p3_p - basevector);

            // WrappingMode 0 keeps the UVs authored in the cell file.
            if (MaterialBuffers[index].WrappingMode == 0)
            {
                MaterialBuffers[index].uvlist.Add(Polys[n].uv0);
                MaterialBuffers[index].uvlist.Add(Polys[n].uv1);
                MaterialBuffers[index].uvlist.Add(Polys[n].uv2);
                MaterialBuffers[index].uvlist.Add(Polys[n].uv0);
                MaterialBuffers[index].uvlist.Add(Polys[n].uv2);
                MaterialBuffers[index].uvlist.Add(Polys[n].uv3);
            }
            else if (MaterialBuffers[index].WrappingMode == 1)
            {
                // WrappingMode 1 projects UVs from world x/z with one texture repeat per 10 units.
                float size = 0.1f;
                float offsetx = _p.x;
                float offsetz = _p.z;
                if (p1_p.x < offsetx) offsetx = p1_p.x;
                if (p2_p.x < offsetx) offsetx = p2_p.x;
                if (p3_p.x < offsetx) offsetx = p3_p.x;
                if (p1_p.z < offsetz) offsetz = p1_p.z;
                if (p2_p.z < offsetz) offsetz = p2_p.z;
                if (p3_p.z < offsetz) offsetz = p3_p.z;
                // The offset is the quad's minimum x/z rounded down to a multiple of 10. Because
                // the repeat is also 10, neighbouring quads get matching fractional UVs while the
                // values stay small. Example: minimum x 473.2 gives offset 470.
                offsetx = Mathf.Floor(offsetx * 0.1f) * 10;
                offsetz = Mathf.Floor(offsetz * 0.1f) * 10;

                // Example: a corner at x 478 with offset 470 gets u = (478 - 470) × 0.1 = 0.8.
                MaterialBuffers[index].uvlist.Add(new Vector2((_p.x - offsetx) * size, (_p.z - offsetz) * size));
                MaterialBuffers[index].uvlist.Add(new Vector2((p1_p.x - offsetx) * size, (p1_p.z - offsetz) * size));
                MaterialBuffers[index].uvlist.Add(new Vector2((p2_p.x - offsetx) * size, (p2_p.z - offsetz) * size));
                MaterialBuffers[index].uvlist.Add(new Vector2((_p.x - offsetx) * size, (_p.z - offsetz) * size));
                MaterialBuffers[index].uvlist.Add(new Vector2((p2_p.x - offsetx) * size, (p2_p.z - offsetz) * size));
                MaterialBuffers[index].uvlist.Add(new Vector2((p3_p.x - offsetx) * size, (p3_p.z - offsetz) * size));
            }
            // Records the first tile corner x seen by this buffer while Kp is still 0.
            if (MaterialBuffers[index].Kp == 0)
            {
                MaterialBuffers[index].Kp = p0.x;
            }

            // Hands the buffer to Finalize once it holds more than 2590 triangles. Vertices arrive
            // in groups of six, so this first happens at 7776 vertices (2592 triangles).
            if (MaterialBuffers[index].vectorlist.Count / 3 > 2590)
            {
                MaterialBuffers[index].Finalize(parent, basevector);

            }
        }
        // The tile object is moved through the same transform as its vertices, in the same
        // GenerationMode.
        parent.transform.position = TransformCoord(GenerationMode, parent.transform.position);

        // Road points use the same footprint blend as quad corners. Height mode 0 is passed, and
        // no basevector is subtracted, so results stay in world space.
        for (int n = 0; n < CellTracks.Count; n++)
        {
            float p0_u = CellTracks[n].p0.x;
            float p0_v = CellTracks[n].p0.z;
            Vector3 _p0 = p0_u * p1 + (1 - p0_u) * p0;
            Vector3 _p2 = p0_u * p2 + (1 - p0_u) * p3;
            Vector3 _p = p0_v * _p2 + (1 - p0_v) * _p0;

            _p.y = GetHeight(_p, CellTracks[n].p0, 0, tileEdgeSize, p0_y);
            // P0 and P1 keep the untransformed positions; only their z values are passed to
            // RoadCenterPoint, alongside the transformed ends.
            Vector3 P0 = _p;
            _p = TransformCoord(GenerationMode, _p);

            float p1_u = CellTracks[n].p1.x;
            float p1_v = CellTracks[n].p1.z;
            Vector3 p1_0 = p1_u * p1 + (1 - p1_u) * p0;
            Vector3 p1_2 = p1_u * p2 + (1 - p1_u) * p3;
            Vector3 p1_p = p1_v * p1_2 + (1 - p1_v) * p1_0;
            p1_p.y = GetHeight(p1_p, CellTracks[n].p1, 0, tileEdgeSize, p0_y);
            Vector3 P1 = p1_p;
            p1_p = TransformCoord(GenerationMode, p1_p);

            // Type 1091 adds a centre segment, and type 1092 sets the start position; any other
            // type is only logged.
            if (CellTracks[n].Type == 1091)
            {
                RoadCenterPoints.Add(new RoadCenterPoint(CellTracks[n].Type, _p, p1_p, P0.z, P1.z));
            }
            else if (CellTracks[n].Type == 1092)
            {
                // Overwritten by each later 1092 point, so the last one processed in sorted tile
                // order wins.
                InitialTrackPos = _p;

                Debug.Log("!!!!!!!!--- 1092 Start Point " + _p + " / " + p1_p);
            }
            else
            {
                Debug.LogError("Ovo sam zakomentiral");
            }
        }

        // Every non-empty buffer is handed to Finalize with this tile's parent and basevector
        // before the next tile is processed.
        for (int n = 0; n < MaterialBuffers.Count; n++)
        {
            if (MaterialBuffers[n].vectorlist.Count > 0)
            {
                MaterialBuffers[n].Finalize(parent, basevector);
            }
        }
    }


    /// <summary>
    /// Runs the full build in a fixed order. It reads road nodes, computes scaled chainage and
    /// registers material buffers, then removes old generated meshes and processes sorted tiles.
    /// Finally it passes road data to RoadManager and starts TileGenerator. Mode-7 transforms
    /// depend on roadnodes/roadkp being complete before the tile loop.
    /// </summary>
    static void CreateRoadCurve()
    {
        Debug.Log("Create World");
        GameObject world = GameObject.Find("_World");
        // The method is static, so it reaches the instance settings GenerationMode and
        // CreationOrder through the component on "_World".
        WorldConstructor wc = world.GetComponent<WorldConstructor>();

        // With no active terrain, the terrain fields are left untouched.
        terr = Terrain.activeTerrain;
        if (terr != null)
        {
            terComponent = Terrain.activeTerrain.transform.GetComponent(typeof(Terrain)) as Terrain;
            terData = terComponent.terrainData;
            int hmWidth = terr.terrainData.heightmapWidth;
            int hmHeight = terr.terrainData.heightmapHeight;
            terrainHeights = terr.terrainData.GetHeights(0, 0, hmWidth, hmHeight);//This returns an array based on terrain starting at 0,0.
        }

        GameObject newtrackmanager = GameObject.Find("_NewTrack");
        GameObject randomtrackmanager = GameObject.Find("_RandomTrack");
        // roadkp is cleared for every branch and refilled with one zero per node, so it always
        // ends index-aligned with roadnodes.
        roadkp.Clear();

        if (newtrackmanager != null)
        {
            roadnodes.Clear();
            Transform[] tiles = newtrackmanager.GetComponentsInChildren<Transform>();
            if (tiles != null)
            {
                foreach (Transform tile in tiles)
                {
                    if (tile != null)
                    {
                        // Only transforms whose names start with "RoadNode" count as nodes.
                        // GetComponentsInChildren also returns the container itself and nested
                        // descendants.
                        if (tile.name.IndexOf("RoadNode") == 0)
                        {
                            // With CreationOrder 0, nodes end up in reverse hierarchy order;
                            // otherwise they keep hierarchy order.
                            if (wc.CreationOrder == 0)
                            {
                                roadnodes.Insert(0, new Vector3(tile.transform.position.x, tile.transform.position.y, tile.transform.position.z));
                                roadkp.Insert(0, 0);
                            }
                            else
                            {
                                roadnodes.Add(new Vector3(tile.transform.position.x, tile.transform.position.y, tile.transform.position.z));
                                roadkp.Add(0);
                            }

                        }

                    }

                }

            }
            int NumberOfPoints = roadnodes.Count;

        }
        else if (randomtrackmanager != null)
        {
            roadnodes.Clear();
            Transform[] tiles = randomtrackmanager.GetComponentsInChildren<Transform>();
            if (tiles != null)
            {
                foreach (Transform tile in tiles)
                {
                    if (tile != null)
                    {
                        if (tile.name.IndexOf("RoadNode") == 0)
                        {
                            Debug.Log(" - using object " + tile.name);
                            roadnodes.Insert(0, new Vector3(tile.transform.position.x, tile.transform.position.y, tile.transform.position.z));
                            roadkp.Insert(0, 0);

                            // Random-track nodes are always inserted at the front. Their renderers
                            // and colliders are disabled so the markers neither show nor collide.
                            tile.gameObject.GetComponent<Renderer>().enabled = false;
                            tile.gameObject.GetComponent<Collider>().enabled = false;

                        }

                    }

                }

            }
            if (roadnodes.Count > 0)
            {
                Debug.Log(" - Using existing nodes");

            }
            if (roadnodes.Count == 0)
            {
                Debug.LogError(" - Create new nodes ");
            }


        }
        else
        {
            // With no track container, the road is a single node at the origin.
            roadnodes.Clear();


            roadnodes.Insert(0, new Vector3(0, 0, 0));
            roadkp.Insert(0, 0);


        }

        // Sentinels chosen so that the first mode-7 lookup overwrites both bounds.
        MinPosY = 1000000;
        MaxPosY = -100000;

        float rlength = 0;
        float rlength_without_last_section = 0;
        if (roadkp.Count > 0)
        {
            roadkp[0] = 0;

            // roadkp[n] becomes the running sum of segment lengths. Example: segments 120, 130,
            // 140, 90 and 80 give 0, 120, 250, 390, 480, 560.
            for (int n = 1; n < roadnodes.Count; n++)
            {
                float pom = Vector3.Distance(roadnodes[n], roadnodes[n - 1]);
                rlength = rlength + pom;
                // Only segments ending at nodes 1..Count-3 are summed, leaving out the final two
                // segments. In the example this gives 390.
                if (n < roadnodes.Count - 2)
                    rlength_without_last_section = rlength_without_last_section + pom;

                roadkp[n] = rlength;

            }
            // Rounds the partial length to the nearest multiple of 100 (half rounds up): 390 gives
            // (int)(3.9 + 0.5) × 100 = 400.
            float G100 = (int)((rlength_without_last_section / 100) + 0.5f) * 100.0f;

            // Example ratio 400 / 390 ≈ 1.0256. With fewer than four nodes the partial length is
            // 0, so Ratio is 0/0 = NaN and every scaled roadkp becomes NaN.
            float Ratio = G100 / rlength_without_last_section;
            Debug.Log("RATIO = " + Ratio);

            // Scaling every distance makes roadkp[Count-3] land exactly on the rounded value; in
            // the example, 390 becomes 400.
            for (int n = 0; n < roadnodes.Count; n++)
            {
                roadkp[n] = Ratio * roadkp[n];
            }
        }

        GameObject roadmanager = GameObject.Find("_Roads");
        // rm is null when "_Roads" is missing, in which case road track buffers are built with
        // flag 0.
        RoadManager rm = roadmanager != null ? roadmanager.GetComponent<RoadManager>() : null;

        int trackHasCollider = 0; // Optimization
        // RoadManager's MakeRoadCollider setting decides the second constructor argument of the
        // road track buffers 11 and 101.
        if (rm != null && rm.MakeRoadCollider == 1)
        {
            trackHasCollider = 1;
        }

        //************************************* MATERIALS ***************************************//
        MaterialBuffers.Clear();

        // Buffers are added in order 0..116 so that list position equals the material index used
        // by cell polys. The second argument comes from trackHasCollider for the road track
        // buffers, and the third is 1 only for the ground textures.
        MaterialBuffers.Add(new MaterialBufferx(0, 1, 0, "Materials/grass"));

        MaterialBuffers.Add(new MaterialBufferx(1, 1, 0, "Materials/1001) RoadTextures"));
        MaterialBuffers.Add(new MaterialBufferx(2, 1, 0, "Materials/1002) Collider"));
        MaterialBuffers.Add(new MaterialBufferx(3, 1, 0, "Materials/1023) Mud"));
        MaterialBuffers.Add(new MaterialBufferx(4, 1, 1, "Materials/1004) Grass"));
        MaterialBuffers.Add(new MaterialBufferx(5, 0, 0, "Materials/1005) Vegetation"));
        MaterialBuffers.Add(new MaterialBufferx(6, 1, 0, "Materials/1006) Pavement"));
        MaterialBuffers.Add(new MaterialBufferx(7, 1, 0, "Materials/1007) RoadShoulders"));
        MaterialBuffers.Add(new MaterialBufferx(8, 1, 0, "Materials/1008) Building"));
        MaterialBuffers.Add(new MaterialBufferx(9, 1, 0, "Materials/1009) Building"));
        MaterialBuffers.Add(new MaterialBufferx(10, 1, 0, "Materials/1010) Building"));
        MaterialBuffers.Add(new MaterialBufferx(11, trackHasCollider, 0, "Materials/1011) RoadTrack"));
        MaterialBuffers.Add(new MaterialBufferx(12, 1, 0, "Materials/1012) Signs"));
        MaterialBuffers.Add(new MaterialBufferx(13, 1, 0, "Materials/1013) Corn"));
        MaterialBuffers.Add(new MaterialBufferx(14, 1, 0, "Materials/1014) Road"));
        MaterialBuffers.Add(new MaterialBufferx(15, 1, 0, "Materials/1015) RoadShoulders"));
        MaterialBuffers.Add(new MaterialBufferx(16, 1, 0, "Materials/1016) ChainFence"));
        MaterialBuffers.Add(new MaterialBufferx(17, 1, 0, "Materials/1017) CementWall"));
        MaterialBuffers.Add(new MaterialBufferx(18, 1, 0, "Materials/1018) Village1"));
        MaterialBuffers.Add(new MaterialBufferx(19, 1, 0, "Materials/1019) Village2"));
        MaterialBuffers.Add(new MaterialBufferx(20, 1, 0, "Materials/1020) Village3"));
        MaterialBuffers.Add(new MaterialBufferx(21, 1, 0, "Materials/1021) Asphalt"));
        MaterialBuffers.Add(new MaterialBufferx(22, 1, 1, "Materials/1022) Dirt"));
        MaterialBuffers.Add(new MaterialBufferx(23, 1, 0, "Materials/1023) Mud"));
        MaterialBuffers.Add(new MaterialBufferx(24, 1, 0, "Materials/1024) Highway"));
        MaterialBuffers.Add(new MaterialBufferx(25, 1, 0, "Materials/1025) RoadFence"));
        MaterialBuffers.Add(new MaterialBufferx(26, 1, 0, "Materials/1026) WallBrick"));
        MaterialBuffers.Add(new MaterialBufferx(27, 1, 0, "Materials/1027) WallCement"));
        MaterialBuffers.Add(new MaterialBufferx(28, 1, 0, "Materials/1028) RockWall"));
        MaterialBuffers.Add(new MaterialBufferx(29, 1, 0, "Materials/1029) WoodTile"));
        MaterialBuffers.Add(new MaterialBufferx(30, 0, 0, "Materials/1030) Signs"));
        MaterialBuffers.Add(new MaterialBufferx(31, 1, 0, "Materials/1031) Building03"));
        MaterialBuffers.Add(new MaterialBufferx(32, 1, 0, "Materials/1032) AtlasIndustry"));
        MaterialBuffers.Add(new MaterialBufferx(33, 1, 0, "Materials/1033) Tunnel"));
        MaterialBuffers.Add(new MaterialBufferx(34, 1, 0, "Materials/1034) Containers"));
        MaterialBuffers.Add(new MaterialBufferx(35, 1, 0, "Materials/1035) Fences"));
        MaterialBuffers.Add(new MaterialBufferx(36, 1, 0, "Materials/1036) Water"));
        MaterialBuffers.Add(new MaterialBufferx(37, 1, 0, "Materials/1037) Rock"));
        MaterialBuffers.Add(new MaterialBufferx(38, 1, 0, "Materials/1038) Hedge"));
        MaterialBuffers.Add(new MaterialBufferx(39, 1, 1, "Materials/1039) Sand"));
        MaterialBuffers.Add(new MaterialBufferx(40, 1, 1, "Materials/1040) Straw"));
        MaterialBuffers.Add(new MaterialBufferx(41, 1, 0, "Materials/1041) PoliceVan"));
        MaterialBuffers.Add(new MaterialBufferx(42, 1, 0, "Materials/1042) Wall"));
        MaterialBuffers.Add(new MaterialBufferx(43, 1, 0, "Materials/1043) Wood"));
        MaterialBuffers.Add(new MaterialBufferx(44, 1, 0, "Materials/1044) Ads1"));
        MaterialBuffers.Add(new MaterialBufferx(45, 1, 0, "Materials/1045) House1"));
        MaterialBuffers.Add(new MaterialBufferx(46, 1, 0, "Materials/1046) House2"));
        MaterialBuffers.Add(new MaterialBufferx(47, 1, 0, "Materials/1047) House3"));
        MaterialBuffers.Add(new MaterialBufferx(48, 1, 0, "Materials/1048) Roof1"));
        MaterialBuffers.Add(new MaterialBufferx(49, 1, 0, "Materials/1049) Garage1"));
        MaterialBuffers.Add(new MaterialBufferx(50, 1, 0, "Materials/1050) Skyscapers1"));
        MaterialBuffers.Add(new MaterialBufferx(51, 1, 0, "Materials/1051) Warehouse"));
        MaterialBuffers.Add(new MaterialBufferx(52, 1, 0, "Materials/1052) Rock"));
        MaterialBuffers.Add(new MaterialBufferx(53, 1, 0, "Materials/1053) MountainRoad"));
        MaterialBuffers.Add(new MaterialBufferx(54, 1, 0, "Materials/1054) Tran"));
        MaterialBuffers.Add(new MaterialBufferx(55, 1, 0, "Materials/1055) Bark"));
        MaterialBuffers.Add(new MaterialBufferx(56, 0, 0, "Materials/1056) Green"));
        MaterialBuffers.Add(new MaterialBufferx(57, 0, 0, "Materials/1056) Green"));
        MaterialBuffers.Add(new MaterialBufferx(58, 1, 0, "Materials/1058) Ind1"));
        MaterialBuffers.Add(new MaterialBufferx(59, 0, 0, "Materials/1059) Ind2"));
        MaterialBuffers.Add(new MaterialBufferx(60, 1, 0, "Materials/1060) CityWooden"));
        MaterialBuffers.Add(new MaterialBufferx(61, 1, 0, "Materials/1061) ParkingPlace"));
        MaterialBuffers.Add(new MaterialBufferx(62, 1, 0, "Materials/1062) BrickHouse"));
        MaterialBuffers.Add(new MaterialBufferx(63, 1, 0, "Materials/1063) Square1"));
        MaterialBuffers.Add(new MaterialBufferx(64, 1, 0, "Materials/1064) Square2"));
        MaterialBuffers.Add(new MaterialBufferx(65, 1, 0, "Materials/1065) Crossing"));
        MaterialBuffers.Add(new MaterialBufferx(66, 0, 0, "Materials/1066) Plants"));
        MaterialBuffers.Add(new MaterialBufferx(67, 0, 0, "Materials/1067) Plants"));
        MaterialBuffers.Add(new MaterialBufferx(68, 1, 0, "Materials/1068) Highrise"));
        MaterialBuffers.Add(new MaterialBufferx(69, 1, 0, "Materials/1069) Geto"));
        MaterialBuffers.Add(new MaterialBufferx(70, 1, 0, "Materials/1070) Warehouse"));
        MaterialBuffers.Add(new MaterialBufferx(71, 1, 0, "Materials/1071) Parkhouse"));
        MaterialBuffers.Add(new MaterialBufferx(72, 1, 0, "Materials/1072) Industry"));
        MaterialBuffers.Add(new MaterialBufferx(73, 1, 0, "Materials/1073) GarageDoor"));
        MaterialBuffers.Add(new MaterialBufferx(74, 1, 0, "Materials/1074) MetalRoof"));
        MaterialBuffers.Add(new MaterialBufferx(75, 1, 0, "Materials/1075) Concrete"));
        MaterialBuffers.Add(new MaterialBufferx(76, 1, 0, "Materials/1076) Bricks"));
        MaterialBuffers.Add(new MaterialBufferx(77, 1, 0, "Materials/1077) IndProps"));
        MaterialBuffers.Add(new MaterialBufferx(78, 1, 0, "Materials/1078) Shops"));
        MaterialBuffers.Add(new MaterialBufferx(79, 1, 0, "Materials/1079) TrafficLights"));
        MaterialBuffers.Add(new MaterialBufferx(80, 0, 0, "Materials/1080) LightRed"));
        MaterialBuffers.Add(new MaterialBufferx(81, 1, 0, "Materials/1081) WrongWay"));
        MaterialBuffers.Add(new MaterialBufferx(82, 1, 0, "Materials/1082) LightGreen"));
        MaterialBuffers.Add(new MaterialBufferx(83, 1, 0, "Materials/1083) Tende"));
        MaterialBuffers.Add(new MaterialBufferx(84, 1, 0, "Materials/1084) Logos"));
        MaterialBuffers.Add(new MaterialBufferx(85, 1, 0, "Materials/1085) Dirt1"));
        MaterialBuffers.Add(new MaterialBufferx(86, 1, 0, "Materials/1086) Dirt2"));
        MaterialBuffers.Add(new MaterialBufferx(87, 1, 0, "Materials/1087) Dirt3"));
        MaterialBuffers.Add(new MaterialBufferx(88, 1, 0, "Materials/1088) Farmland"));
        MaterialBuffers.Add(new MaterialBufferx(89, 1, 0, "Materials/1089) Flowers"));
        MaterialBuffers.Add(new MaterialBufferx(90, 1, 0, "Materials/1090) WoodHouse"));
        MaterialBuffers.Add(new MaterialBufferx(91, 1, 0, "Materials/1091) Stripes1"));
        MaterialBuffers.Add(new MaterialBufferx(92, 1, 0, "Materials/1092) SkyscapersA"));
        MaterialBuffers.Add(new MaterialBufferx(93, 1, 0, "Materials/1093) SkyscapersB"));
        MaterialBuffers.Add(new MaterialBufferx(94, 1, 0, "Materials/1094) SkyscapersC"));
        MaterialBuffers.Add(new MaterialBufferx(95, 1, 0, "Materials/1095) SkyscapersD"));
        MaterialBuffers.Add(new MaterialBufferx(96, 1, 0, "Materials/1096) SkyscapersE"));
        MaterialBuffers.Add(new MaterialBufferx(97, 1, 0, "Materials/1097) SkyscapersF"));
        MaterialBuffers.Add(new MaterialBufferx(98, 1, 0, "Materials/1098) SkyscapersG"));
        MaterialBuffers.Add(new MaterialBufferx(99, 1, 0, "Materials/1099) SkyscapersH"));
        MaterialBuffers.Add(new MaterialBufferx(100, 1, 0, "Materials/1100) WhiteHouse"));
        MaterialBuffers.Add(new MaterialBufferx(101, trackHasCollider, 0, "Materials/1101) RoadElement1"));
        MaterialBuffers.Add(new MaterialBufferx(102, 1, 0, "Materials/1102) GasStation"));
        MaterialBuffers.Add(new MaterialBufferx(103, 1, 0, "Materials/1091) Stripes1"));
        MaterialBuffers.Add(new MaterialBufferx(104, 1, 0, "Materials/1104) FireStation"));
        MaterialBuffers.Add(new MaterialBufferx(105, 1, 0, "Materials/1105) Windows1"));
        MaterialBuffers.Add(new MaterialBufferx(106, 1, 0, "Materials/1106) Windows2"));
        MaterialBuffers.Add(new MaterialBufferx(107, 1, 0, "Materials/1107) Windows3"));
        MaterialBuffers.Add(new MaterialBufferx(108, 1, 0, "Materials/1108) RolloDoors"));
        MaterialBuffers.Add(new MaterialBufferx(109, 1, 0, "Materials/1109) Sidewalk"));
        MaterialBuffers.Add(new MaterialBufferx(110, 1, 0, "Materials/1110) Wall"));
        MaterialBuffers.Add(new MaterialBufferx(111, 1, 0, "Materials/1111) Road"));
        MaterialBuffers.Add(new MaterialBufferx(112, 1, 0, "Materials/1112) NY"));
        MaterialBuffers.Add(new MaterialBufferx(113, 1, 0, "Materials/1113) Sydney"));
        MaterialBuffers.Add(new MaterialBufferx(114, 1, 0, "Materials/1115) RoadToGrass"));
        MaterialBuffers.Add(new MaterialBufferx(115, 1, 0, "Materials/1115) RoadToGrass"));
        MaterialBuffers.Add(new MaterialBufferx(116, 1, 0, "Materials/1116) Grass"));




        //************************************* MATERIALS END ***************************************//

        WorldTracks.Clear();
        // Centre segments are collected fresh from every tile of this build.
        RoadCenterPoints.Clear();

        // Read once from the component and applied to every tile.
        int generate_mode = wc.GenerationMode;

        // Includes all descendants of "_World"; only those whose names start with "Tile" are
        // collected.
        Transform[] walls = world.GetComponentsInChildren<Transform>();
        SortedList<string, Transform> sortedwalls = new SortedList<string, Transform>();
        if (walls != null)
        {
            foreach (Transform wall in walls)
            {
                if (wall != null)
                {
                    if (wall.name.IndexOf("Tile") == 0)
                    {
                        // Key is the name, then z and x rounded and padded to five digits, e.g.
                        // "Tile (1010;a) 00300 -00050". Sorting groups identical tile names for
                        // the cell cache. SortedList.Add throws on a duplicate key, so two
                        // same-named tiles at the same rounded spot fail.
                        sortedwalls.Add(wall.name + " " + wall.transform.position.z.ToString("00000") + " " + wall.transform.position.x.ToString("00000"), wall);
                    }
                }
            }

            // Transforms in key order, which sets the order tiles are processed.
            List<Transform> result = new List<Transform>(sortedwalls.Values);
            int m = 0;
            foreach (Transform t in result)
            {
                m = m + 1;
            }

            // Previously generated meshes are removed before new geometry is added.
            Clear();
            m = 0;

            foreach (Transform wall in result)
            {
                if (wall != null)
                {
                    if (wall.name.IndexOf("Tile") == 0)
                    {
                        m = m + 1;
                        // Local position snaps to a 100-unit grid in x/z and 10 units in y.
                        // Example: (148, 7, 251) becomes (100, 10, 300). RoundToInt sends .5 to
                        // the even integer, so 150 gives 200 and 250 gives 200.
                        float x = Mathf.RoundToInt(wall.localPosition.x / 100) * 100;
                        float y = Mathf.RoundToInt(wall.localPosition.y / 10) * 10;
                        float z = Mathf.RoundToInt(wall.localPosition.z / 100) * 100;

                        wall.localPosition = new Vector3(x, y, z);

                        // Marks the tile as static so Unity may batch it.
                        wall.gameObject.isStatic = true;

                        string s = wall.name;
                        int s1 = s.IndexOf("(");
                        int s2 = s.IndexOf(")");

                        if (s1 >= 0 && s2 >= 0)
                        {
                            // Text between the first '(' and first ')' is the tile code, e.g.
                            // "Tile (rand;a;1010;3)" gives "rand;a;1010;3".
                            string InfoS = s.Substring(s1 + 1, s2 - s1 - 1);
                            string[] InfoA = InfoS.Split(';');
                            Vector3 p0;
                            Vector3 p1;
                            Vector3 p2;
                            Vector3 p3;
                            // Footprints are 100 × 100 units, or 500 × 500 for codes starting with
                            // "big".
                            float XSize = 50;
                            float ZSize = 50;
                            if (InfoA[0] == "big")
                            {
                                XSize = 250;
                                ZSize = 250;
                            }

                            // Unrotated layout: p0 at (-x, -z), p1 at (-x, +z), p2 at (+x, +z) and
                            // p3 at (+x, -z) around the tile's world position.
                            p0 = new Vector3(wall.position.x - XSize, wall.position.y, wall.position.z - ZSize);
                            p1 = new Vector3(wall.position.x - XSize, wall.position.y, wall.position.z + ZSize);
                            p2 = new Vector3(wall.position.x + XSize, wall.position.y, wall.position.z + ZSize);
                            p3 = new Vector3(wall.position.x + XSize, wall.position.y, wall.position.z - ZSize);
                            // eulerAngles reports y in 0..360, so a -90 rotation arrives as 270.
                            // Each right angle shifts the corner labels one step so the cell turns
                            // with the tile. Other angles keep the unrotated layout.
                            int deg = Mathf.RoundToInt(wall.eulerAngles.y);
                            if (deg == 90)
                            {
                                p3 = new Vector3(wall.position.x - XSize, wall.position.y, wall.position.z - ZSize);
                                p0 = new Vector3(wall.position.x - XSize, wall.position.y, wall.position.z + ZSize);
                                p1 = new Vector3(wall.position.x + XSize, wall.position.y, wall.position.z + ZSize);
                                p2 = new Vector3(wall.position.x + XSize, wall.position.y, wall.position.z - ZSize);
                            }
                            else if (deg == 180)
                            {
                                p2 = new Vector3(wall.position.x - XSize, wall.position.y, wall.position.z - ZSize);
                                p3 = new Vector3(wall.position.x - XSize, wall.position.y, wall.position.z + ZSize);
                                p0 = new Vector3(wall.position.x + XSize, wall.position.y, wall.position.z + ZSize);
                                p1 = new Vector3(wall.position.x + XSize, wall.position.y, wall.position.z - ZSize);
                            }
                            else if (deg == 270)
                            {
                                p1 = new Vector3(wall.position.x - XSize, wall.position.y, wall.position.z - ZSize);
                                p2 = new Vector3(wall.position.x - XSize, wall.position.y, wall.position.z + ZSize);
                                p3 = new Vector3(wall.position.x + XSize, wall.position.y, wall.position.z + ZSize);
                                p0 = new Vector3(wall.position.x + XSize, wall.position.y, wall.position.z - ZSize);
                            }
                            // Corners use world position after the snap above.
                            ProcessTile(generate_mode, wall.gameObject, InfoS, p0, p1, p2, p3);
                        }
                        else
                        {
                            // Tiles without a parenthesized code are skipped with this log.
                            Debug.Log("Objects under _World transform must be called: 'Tile (name_of_tile)'");
                        }


                    }
                }
            }
        }

        // rm must be non-null here, so "_Roads" needs a RoadManager whenever it exists.
        if (roadmanager != null)
        {
            Debug.Log("Total roadpoints in the world: " + WorldTracks.Count);

            rm.PointsFrom.Clear();
            rm.PointsTo.Clear();
            rm.PointsType.Clear();
            rm.CenterNodes.Clear();
            rm.CenterFrom.Clear();
            rm.CenterTo.Clear();
            rm.SortedCenterFrom.Clear();
            rm.SortedCenterTo.Clear();

            // Each world track contributes one from point, one to point and one type at the same
            // index.
            for (int n = 0; n < WorldTracks.Count; n++)
            {
                rm.PointsFrom.Add(WorldTracks[n].p0);
                rm.PointsTo.Add(WorldTracks[n].p1);
                rm.PointsType.Add(WorldTracks[n].Type);
            }



            for (int n = 0; n < RoadCenterPoints.Count; n++)
            {
                rm.CenterFrom.Add(RoadCenterPoints[n].p0);
                rm.CenterTo.Add(RoadCenterPoints[n].p1);
            }

            // RESORT ROAD CENTER POINTS!!!

            rm.InitialTrackPos = InitialTrackPos;
            // Chain walk: starting at InitialTrackPos, each segment whose end equals the current
            // position is appended facing away from it, and the walk moves to its other end.
            // Vector3 == in Unity matches within a tiny tolerance.
            Vector3 search_pos = rm.InitialTrackPos;
            Debug.Log("Start search pos = " + rm.InitialTrackPos + "!");
            int TheGreatestNumberOfIteration = 0;
            int Itertions = 0;
            // Itertions counts matches. The 1000-pass cap ends the loop when no endpoint matches,
            // which would otherwise repeat forever.
            while ((Itertions < rm.CenterFrom.Count) && (TheGreatestNumberOfIteration < 1000))
            {
                TheGreatestNumberOfIteration++;
                for (int n = 0; n < rm.CenterFrom.Count; n++)
                {
                    // A match on CenterFrom keeps the segment's direction; the else branch
                    // reverses a segment matched by its CenterTo.
                    if (search_pos == rm.CenterFrom[n])
                    {
                        rm.SortedCenterFrom.Add(rm.CenterFrom[n]);
                        rm.SortedCenterTo.Add(rm.CenterTo[n]);
                        search_pos = rm.CenterTo[n];
                        Itertions++;
                    }
                    else if (search_pos == rm.CenterTo[n])
                    {
                        rm.SortedCenterFrom.Add(rm.CenterTo[n]);
                        rm.SortedCenterTo.Add(rm.CenterFrom[n]);
                        search_pos = rm.CenterFrom[n];
                        Itertions++;
                    }
                }
            }

            Debug.LogError("Now start Traffic Manager");
            // RoadManager is started only after its point and sorted centre lists are filled.
            rm.StartManager();
            Debug.Log("Road manager started");
        }

        // TileGenerator on "_World" is started last, after all tile geometry and road data exist.
        GameObject terrmanager = GameObject.Find("_World");
        if (terrmanager != null)
        {
            TileGenerator tg = terrmanager.GetComponent<TileGenerator>();
            if (tg != null)
            {
                tg.StartManager();
            }
        }
    }


    /// <summary>
    /// Removes generated mesh objects under "_World" whose names start with "WorldElementMat" or
    /// "RoadElementMat".
    /// </summary>
    static void Clear()
    {
        GameObject world = GameObject.Find("_World");
        Transform[] walls = world.GetComponentsInChildren<Transform>();
        if (walls != null)
        {
            foreach (Transform wall in walls)
            {
                if (wall != null)
                {
                    if (wall.name.IndexOf("WorldElementMat") == 0 || wall.name.IndexOf("RoadElementMat") == 0)
                    {
                        // DestroyImmediate removes them at once rather than at frame end, so they
                        // are gone before new geometry is created in the same call.
                        DestroyImmediate(wall.gameObject);
                    }

                }

            }

        }
    }

    static void DisableEdit()
    {
        GameObject world = GameObject.Find("_World");
        Transform[] walls = world.GetComponentsInChildren<Transform>();
        if (walls != null)
        {
            foreach (Transform wall in walls)
            {
                if (wall != null)
                {
                    if (wall.name.IndexOf("Tile") == 0)
                    {
                    }
                }
            }
        }


    }

}
