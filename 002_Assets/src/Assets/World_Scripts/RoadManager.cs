/*
 * Builds a successor table for road segments, where each segment has a start point in PointsFrom
 * and an end point in PointsTo. StartManager first reads the table from the "tracks/roads" text
 * resource. It rebuilds the table only when points are already loaded and their count differs from
 * the resource's. After a rebuild it writes the new table back to that same resource file, so a
 * later load can read it instead of linking again. Start only clears the lists, so StartManager
 * must run after the points have been added.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class RoadManager : MonoBehaviour
{
    public int Mode = 0;

    MissionControl MissionManager;

    /// <summary>
    /// PointsFrom and PointsTo are parallel: entry i is the start and the end of the same segment,
    /// and linking compares one segment's end with another segment's start.
    /// </summary>
    public List<Vector3> PointsFrom = new List<Vector3>(3000);
    public List<Vector3> PointsTo = new List<Vector3>(3000);

    public List<int> PointsType = new List<int>(3000);

    public List<Vector3> CenterFrom = new List<Vector3>(3000);
    public List<Vector3> CenterTo = new List<Vector3>(3000);

    public List<Vector3> SortedCenterFrom = new List<Vector3>(3000);
    public List<Vector3> SortedCenterTo = new List<Vector3>(3000);

    public Vector3 InitialTrackPos = new Vector3(0, 0, 0);

    public List<Vector3> CenterNodes = new List<Vector3>(3000);
    public List<Vector3> LeftNodes = new List<Vector3>(3000);
    public List<Vector3> RightNodes = new List<Vector3>(3000);

    // For road tracks
    public int[] NextPoint;
    /// <summary>
    /// Point i's successors sit at i*4 through i*4+3, so each point can hold at most four links.
    /// </summary>
    public int[] NextPointIndex;   // 0..3
    public int[] NextPointCount;   // 1...3

    public int MakeRoadCollider = 0;

    /// <summary>
    /// Only empties the lists; the link arrays are allocated by StartManager.
    /// </summary>
    public void Start()
    {
        PointsFrom.Clear();
        PointsTo.Clear();
        PointsType.Clear();

        CenterFrom.Clear();
        CenterTo.Clear();

        SortedCenterFrom.Clear();
        SortedCenterTo.Clear();

        CenterNodes.Clear();
        LeftNodes.Clear();
        RightNodes.Clear();
    }

    /// <summary>
    /// On success NextPointCount has one entry per point and NextPointIndex four per point. If
    /// "_Main" or the resource is missing, it returns early and leaves both arrays as they were.
    /// </summary>
    public void StartManager()
    {
        float timer = Time.timeSinceLevelLoad;

        int timer_count = 0;

		GameObject mainObject = GameObject.Find("_Main");

		if (mainObject == null)
		{
			Debug.LogError("Cannot find Main object");
			return;
		}

		MissionManager = (MissionControl)mainObject.GetComponent("MissionControl");

		string FileName = "tracks/roads";

        UnityEngine.Debug.Log("->> Start World Roads: " + PointsFrom.Count + " FN='" + FileName + "'");

        // The flag always starts at 1, so the cached resource is tried first and linking runs only
        // when the check below clears it.
        int LoadFromCache = 1;

        if (LoadFromCache == 1)
        {
            UnityEngine.Debug.LogError("RoadManager::LOAD FROM CACHE:" + FileName );

            // Resources.Load takes the path without extension, so this reads the
            // "tracks/roads.txt" file that the rebuild writes under Assets/Resources.
            Object asset = Resources.Load(FileName, typeof(TextAsset));

            if (asset == null)
            {
                Debug.LogError("Road tracks resource is null: " + FileName);
                return;
            }

            TextAsset textAsset = (TextAsset)asset;

            StringReader sr = new StringReader(textAsset.text);

            // The resource is line-based: the point count, then five lines per point, namely the
            // successor count and four slot values. For 3 points that makes 16 lines.
            int PointsCount = int.Parse(sr.ReadLine());

            // The cache is rejected only if points were already loaded and their count differs.
            // With an empty PointsFrom, the file's table is kept as is.
            if (PointsFrom.Count > 0 && PointsCount != PointsFrom.Count)
                LoadFromCache = 0;   // another world's road points: link them below

            UnityEngine.Debug.Log("Loading points from resources=" + FileName + " Points=" + PointsCount);

            NextPointIndex = new int[PointsCount * 4];
            NextPointCount = new int[PointsCount];

            for (int i = 0; i < PointsCount; i++)
            {
                NextPointCount[i] = int.Parse(sr.ReadLine());
                NextPointIndex[i * 4 + 0] = int.Parse(sr.ReadLine());
                NextPointIndex[i * 4 + 1] = int.Parse(sr.ReadLine());
                NextPointIndex[i * 4 + 2] = int.Parse(sr.ReadLine());
                NextPointIndex[i * 4 + 3] = int.Parse(sr.ReadLine());
            }
            sr.Close();

            // The parsed arrays are kept only on this path. Otherwise they are replaced by the
            // rebuild below.
            if (LoadFromCache == 1)
                return;
        }

        UnityEngine.Debug.LogError("RoadManager::Create new road points -> Points=" + PointsFrom.Count + " Time: " + Time.timeSinceLevelLoad + " s");

        // Points from -> PointsTo
        NextPointIndex = new int[PointsFrom.Count * 4];
        NextPointCount = new int[PointsFrom.Count];

        for (int i = 0; i < PointsTo.Count; i++)
        {
            NextPointCount[i] = 0;
            // Unused slots keep distinct negative markers (-1 to -4), so a point with two
            // successors j1 and j2 stores j1, j2, -3, -4.
            NextPointIndex[i * 4 + 0] = -1;
            NextPointIndex[i * 4 + 1] = -2;
            NextPointIndex[i * 4 + 2] = -3;
            NextPointIndex[i * 4 + 3] = -4;

            // Every ordered pair of distinct points is compared, so for 3000 points that is about
            // nine million distance checks.
            for (int j = 0; j < PointsTo.Count; j++)
            {
                if (i != j)
                {
                    float D = Vector3.Distance(PointsTo[i], PointsFrom[j]);

                    // Ends closer than 1.1 units count as connected, which tolerates small gaps
                    // between segments that should join.
                    if (D < 1.1f)
                    {
                        // found next node
                        NextPointIndex[i * 4 + NextPointCount[i]] = j;

                        NextPointCount[i]++;
                    }
                }
            }

            // Elapsed time is checked only on rows 0, 1000, 2000 and so on. If more than 200
            // seconds have passed since StartManager began, it returns without writing the file.
            if ((timer_count % 1000) == 0 && Time.timeSinceLevelLoad - timer > 200)
            {
                UnityEngine.Debug.LogError("It tooks too long to create roads. Aborting at " + i + "/" + PointsTo.Count);
                return;
            }

            if (NextPointCount[i] == 0)
            {
                UnityEngine.Debug.LogError(i + " - cannot find next point " + NextPointCount[i] + " at location " + PointsTo[i]);
            }

            timer_count += 1;
        }

        UnityEngine.Debug.LogError("RoadManager::Finished new road points -> Points=" + PointsFrom.Count + " Time: " + Time.timeSinceLevelLoad + " s");

        UnityEngine.Debug.LogError("RoadManager::WRITE ALL BYTES:" + FileName);

        // Write road points
        System.IO.StreamWriter file = null;

        // Application.dataPath plus "/Resources/" is the Assets/Resources folder, so this is the
        // file the load path above reads.
        file = new System.IO.StreamWriter(System.IO.File.OpenWrite(Application.dataPath + "/Resources/" + FileName + ".txt"));

        file.WriteLine(PointsTo.Count);

        for (int i = 0; i < PointsTo.Count; i++)
        {
            file.WriteLine(NextPointCount[i]);
            file.WriteLine(NextPointIndex[i * 4 + 0]);
            file.WriteLine(NextPointIndex[i * 4 + 1]);
            file.WriteLine(NextPointIndex[i * 4 + 2]);
            file.WriteLine(NextPointIndex[i * 4 + 3]);
        }
        file.Flush();
        file.Close();

        UnityEngine.Debug.LogError("RoadManager::WRITE ALL BYTES:" + FileName);
    }
}
