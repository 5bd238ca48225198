/*
 * Places this object on a random road point of the RoadManager on the "_Roads" object, then every
 * frame moves it to that point's first listed successor (slot 0 of its NextPointIndex block). It
 * steps one whole road point per frame, with no interpolation, and relies on the manager's point
 * list and link table being filled before Start runs.
 */
using UnityEngine;

public class RoadDriver : MonoBehaviour
{
    int PosIndex = 0;

    RoadManager WorldRoadManager;

    // Use this for initialization
    void Start()
    {
        GameObject Roads = GameObject.Find("_Roads");

        if (Roads == null)
            UnityEngine.Debug.LogError("Cannot find Road object");

        WorldRoadManager = (RoadManager)Roads.GetComponent("RoadManager");
        if (WorldRoadManager == null)
            UnityEngine.Debug.LogError("Cannot find Road component");

        UnityEngine.Debug.Log(WorldRoadManager.PointsFrom.Count);

        // The integer overload of Random.Range excludes its upper bound, so the index is always a
        // valid position in PointsFrom: with 10 points it picks 0..9.
        PosIndex = Random.Range(0, WorldRoadManager.PointsFrom.Count);

        Vector3 NewDest = WorldRoadManager.PointsFrom[PosIndex];
        transform.position = NewDest;

        UnityEngine.Debug.Log("Position set!!!!!");


    }

    // Update is called once per frame
    void Update()
    {
        // Each point owns four consecutive slots, so point 7's first successor is at index 28.
        PosIndex = WorldRoadManager.NextPointIndex[PosIndex * 4];
        Vector3 NewDest = WorldRoadManager.PointsFrom[PosIndex];
        transform.position = NewDest;
    }
}
