/*
 * Runs the ambient road traffic and police vehicles of a Unity scene. StartManager spawns traffic
 * prefabs, finds the player, and fills Cars together with the parallel arrays that share its index
 * c (VehicleData, t, PosIndex and the four spline control points). It then places each
 * road-following (Mode 0) car on the road graph with GetRandomPosition. Update runs every frame:
 * it cycles a 16-second traffic-light phase, turns nearby cars into chasing cop cars, probes ahead
 * of each car to choose a braking or accelerating Action, and steps Speed by that Action. It also
 * switches cars between transform-driven and Rigidbody-driven movement by their distance to the
 * player, and advances each car along a spline through road points with Spline6.
 * HandleRoadBlocksLocations and HandleCopCars fill the static CopCar lists from tagged marker
 * objects, and HandleRoadBlocksLocations needs MissionManager, which StartManager sets.
 */
using UnityEngine;
using System;
using System.Xml.Serialization; // XmlSerializer
using System.Collections.Generic; // List<>
using System.Linq;

public class TileGenerator : MonoBehaviour
{

    /// <summary>
    /// Vehicles driven by this component; a car's position in this list is its index c into every
    /// per-car array below. Those arrays hold 100 entries, so Cars must not grow past 100.
    /// </summary>
    public List<GameObject> Cars = new List<GameObject>();

    /// <summary>
    /// Spline control points per car: Spline6 receives prevtarget, lasttarget, target, nexttarget
    /// as p1..p4 and moves the car between lasttarget and target. When a segment ends, Update
    /// shifts each point down one slot and loads a new target.
    /// </summary>
    public Vector3[] target = new Vector3[100];
    public Vector3[] prevtarget = new Vector3[100];
    public Vector3[] lasttarget = new Vector3[100];
    public Vector3[] nexttarget = new Vector3[100];

    /// <summary>
    /// Number of traffic prefabs StartManager spawns; set to 0 there when the road graph has no
    /// links.
    /// </summary>
    public int VehicleCount = 20;
    public int WantedLevel = 1;
    /// <summary>
    /// Per-car spline parameter along the current segment; Spline6 returns the advanced value and
    /// Update subtracts 1 once it passes 1.
    /// </summary>
    public float[] t = new float[100];
    /// <summary>
    /// Road point index of each car's current target; SetStartPosition stores -1, which Update's
    /// advance step rejects with an error log.
    /// </summary>
    public int[] PosIndex = new int[100];
    /// <summary>
    /// Counts Update calls; used to delay MoveCop, to spread far-away respawn checks over frames
    /// and to skip spline steps for distant cars.
    /// </summary>
    private int Frames = 0;
    /// <summary>
    /// Raised each time Update adds a Rigidbody and lowered each time one is destroyed here.
    /// </summary>
    private int RigidBodies = 0;

    /// <summary>
    /// The first CopsCount vehicles spawned by StartManager use the cop prefab instead of the cycle
    /// of traffic prefabs.
    /// </summary>
    public int CopsCount;
    public int RoadBlocksCopsCount;
    /// <summary>
    /// Copied into MaxSpeed of every CopCar instantiated by this component.
    /// </summary>
    public float MaxCopsSpeed = 40.0f;


    public GameObject player;
    public GameObject trailer;
    /// <summary>
    /// Current light phase 0 to 3 set by Update; Actions 10 and 11 wait for phase 1, Actions 20 and
    /// 21 wait for phase 3.
    /// </summary>
    public int TrafficLightsSequence;

    /// <summary>
    /// Material asset loaded from Resources; Update moves its texture offset, which changes every
    /// renderer that shares this asset.
    /// </summary>
    private Material TrafficLightsMaterial;

    private RoadManager WorldRoadManager;
    private MissionControl MissionManager;

    /// <summary>
    /// VehicleTrigger component of Cars[c], filled by StartManager; holds each car's mode, speed,
    /// action and physics state.
    /// </summary>
    public VehicleTrigger[] VehicleData = new VehicleTrigger[100];


    /// <summary>
    /// Side result of FindDistanceToSegment (the nearest point on the segment), read afterwards by
    /// GetRelativePositionOnTrack.
    /// </summary>
    private Vector3 closest;

    /// <summary>
    /// Turns every "RoadBlock" marker into an entry of the static CopCar.RoadBlockLocations and
    /// destroys the marker. It then spawns up to RoadBlocksCopsCount cop cars, each at the unused
    /// location nearest to the player position recorded at this moment.
    /// </summary>
    void HandleRoadBlocksLocations()
    {
        GameObject[] cops = GameObject.FindGameObjectsWithTag("RoadBlock");
        Debug.Log("HandleRoadBlocksLocations");

        // The start marker takes priority over the player car for the reference position; if
        // neither exists, PlayerPos keeps whatever value it already had.
        GameObject playerstartloc = GameObject.Find("_StartLocation");
        if (playerstartloc != null)
        {
            Debug.Log("Player pos will be set from start location");
            MissionManager.PlayerPos = playerstartloc.transform.position;
        }
        else
        {
            GameObject playerdriver = GameObject.Find("BusHybrid");
            if (playerdriver != null)
            {
                Debug.Log("Player pos will be set from player car");
                MissionManager.PlayerPos = playerdriver.transform.position;
            }
        }

        Debug.Log("Player pos = " + MissionManager.PlayerPos);

        Debug.LogError("Bero");

        CopCar.RoadBlockLocations.Clear();
        foreach (GameObject cop in cops)
        {
            RoadBlockLocation newRoadBlockLocation = new RoadBlockLocation();
            // Mode 1 is the default; the two marker names below raise it to 2 or 3, which later
            // picks the cop's behaviour. Distance is measured once here, so the selection loop
            // ranks locations by the player's position at this call.
            newRoadBlockLocation.Used = 0;
            newRoadBlockLocation.Position = cop.transform.position;
            newRoadBlockLocation.Rotation = cop.transform.rotation;
            newRoadBlockLocation.Distance = Vector3.Distance(MissionManager.PlayerPos, newRoadBlockLocation.Position);
            newRoadBlockLocation.Mode = 1;

            Debug.Log(" ###############" + cop.name);
            if (cop.name == "_CopLocationAmbushNoRespawn")
            {
                newRoadBlockLocation.Mode = 2;
                Debug.Log("Mode No Respawn");
            }
            if (cop.name == "_CopLocationAttack")
            {
                newRoadBlockLocation.Mode = 3;
                Debug.Log("Mode Attack");
            }
            CopCar.RoadBlockLocations.Add(newRoadBlockLocation);
            Debug.Log(" - RoadBlockLocation: " + cop.name + " " + cop.transform.position + " " + newRoadBlockLocation.Distance);
            // Unity defers Destroy to the end of the frame; the marker's pose has already been
            // copied into the location entry.
            Destroy(cop);

        }

        // Each pass scans for the smallest Distance among unused locations and marks it used,
        // giving nearest-first picks. Example: distances 50, 20, 80 with RoadBlocksCopsCount 2
        // pick 20, then 50. With fewer locations than the count, sel stays -1 and no car is made;
        // locations 100000 or farther away are never picked.
        for (int i = 0; i < RoadBlocksCopsCount; i++)
        {

            float mydistance = 100000;
            int sel = -1;
            for (int z = 0; z < CopCar.RoadBlockLocations.Count; z++)
            {
                if (CopCar.RoadBlockLocations[z].Distance < mydistance && CopCar.RoadBlockLocations[z].Used == 0)
                {
                    mydistance = CopCar.RoadBlockLocations[z].Distance;
                    sel = z;
                }

            }
            if (sel >= 0)
            {

                CopCar.RoadBlockLocations[sel].Used = 1;
                GameObject newCar = Instantiate(Resources.Load("Prefabs/CopCarB1 CollisionBoxUpdateSmallerAxle"), CopCar.RoadBlockLocations[sel].Position, CopCar.RoadBlockLocations[sel].Rotation) as GameObject;
                Debug.Log("Create cop car at road block");
                // VehicleIndex is read before the Add below, so it equals the car's own position
                // in CopCar.Cars.
                newCar.GetComponent<CopCar>().VehicleIndex = CopCar.Cars.Count;
                newCar.GetComponent<CopCar>().MaxSpeed = MaxCopsSpeed;
                newCar.GetComponent<CopCar>().targetVehicle = GameObject.Find("BusHybrid");
                newCar.GetComponent<CopCar>().OutOfRangeDistance = 180;
                CopCar.Cars.Add(newCar.GetComponent<CopCar>());
                // Mode 4 is the default for road-block cops; a location of Mode 3 switches the car
                // to Mode 2 with DistanceMode2To3 of 1000. Modes 2 and 3 give CanRespawn 0, every
                // other location gives 2.
                newCar.GetComponent<CopCar>().Mode = 4;
                if (CopCar.RoadBlockLocations[sel].Mode == 2)
                {
                    newCar.GetComponent<CopCar>().CanRespawn = 0;
                    newCar.name = "CopCarRoadBlockNoRespawn" + newCar.GetComponent<CopCar>().VehicleIndex;
                }
                else if (CopCar.RoadBlockLocations[sel].Mode == 3)
                {
                    newCar.GetComponent<CopCar>().CanRespawn = 0;
                    newCar.GetComponent<CopCar>().Mode = 2;
                    newCar.GetComponent<CopCar>().DistanceMode2To3 = 1000;
                    newCar.name = "AttackingCop" + newCar.GetComponent<CopCar>().VehicleIndex;
                }
                else
                {
                    newCar.GetComponent<CopCar>().CanRespawn = 2;
                    newCar.name = "CopCarRoadBlock " + newCar.GetComponent<CopCar>().VehicleIndex;
                }
            }

        }

    }
    /// <summary>
    /// Rebuilds CopCar.Cars from three groups in order: new cars spawned at "CopLocation" markers,
    /// existing "Police" objects, then "Enemy" objects. The running counter z continues across the
    /// groups, so each VehicleIndex matches its list position. EnemyCount counts only the third
    /// group.
    /// </summary>
    void HandleCopCars()
    {
        Debug.Log("Handle Cop Cars");
        GameObject[] pois = GameObject.FindGameObjectsWithTag("CopLocation");
        Debug.Log("ClearCopCars");

        int z = 0;
        CopCar.AllowGlobalRespawn = 1;
        CopCar.Cars.Clear();
        foreach (GameObject cop in pois)
        {

            Debug.Log(" - execute object " + cop.name + " at position " + cop.transform.position);
            GameObject newCar = Instantiate(Resources.Load("Prefabs/CopCarB1 CollisionBoxUpdateSmallerAxle"), cop.transform.position, cop.transform.rotation) as GameObject;
            newCar.GetComponent<CopCar>().VehicleIndex = z;
            newCar.GetComponent<CopCar>().MaxSpeed = MaxCopsSpeed;
            newCar.GetComponent<CopCar>().targetVehicle = GameObject.Find("BusHybrid");
            CopCar.Cars.Add(newCar.GetComponent<CopCar>());
            newCar.name = "CopCar " + z;
            // Markers with other names keep the prefab's own Mode and CanRespawn.
            if (cop.name == "_CopLocationAmbush")
            {
                newCar.GetComponent<CopCar>().Mode = 4;
                newCar.GetComponent<CopCar>().CanRespawn = 2;
                newCar.name = newCar.name + " Ambush";
            }
            if (cop.name == "_CopLocationAmbushNoRespawn")
            {
                newCar.GetComponent<CopCar>().Mode = 4;
                newCar.GetComponent<CopCar>().CanRespawn = 0;
                newCar.name = newCar.name + " AmbushNoRespawn";
            }

            Destroy(cop);

            z++;
        }
        pois = GameObject.FindGameObjectsWithTag("Police");
        foreach (GameObject cop in pois)
        {
            // Existing police objects keep their own MaxSpeed, unlike the cars spawned above.
            cop.GetComponent<CopCar>().VehicleIndex = z;
            cop.GetComponent<CopCar>().targetVehicle = GameObject.Find("BusHybrid");
            CopCar.Cars.Add(cop.GetComponent<CopCar>());
            cop.name = "CopCar " + z;
            z++;
        }

        CopCar.EnemyCount = 0;
        pois = GameObject.FindGameObjectsWithTag("Enemy");
        foreach (GameObject cop in pois)
        {
            cop.GetComponent<CopCar>().VehicleIndex = z;
            cop.GetComponent<CopCar>().targetVehicle = GameObject.Find("BusHybrid");
            CopCar.Cars.Add(cop.GetComponent<CopCar>());
            CopCar.EnemyCount++;
            cop.name = "Enemy " + z;
            z++;
        }


        CopCar.WantedLevel = WantedLevel;

    }

    /// <summary>
    /// Evaluates a cubic between p2 and p3 whose end tangents are (p3 - p1)/2 and (p4 - p2)/2,
    /// built from Bezier handles p2 + (p3 - p1)/6 and p3 - (p4 - p2)/6. Heading and pitch come from
    /// a second sample at t + 0.2. Status 1 writes the transform, status 2 drives the Rigidbody.
    /// Returns t advanced by a distance-based step.
    /// </summary>
    float Spline6(int c, int status, int steps, float speed, Vector3 p, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float t)
    {

        // Only the horizontal gap between p2 and p3 is used, so the step ignores slope.
        float length = Mathf.Sqrt((p3.x - p2.x) * (p3.x - p2.x) + (p3.z - p2.z) * (p3.z - p2.z));

        // Floored at 0.01 so the velocity division for status 2 never uses a near-zero frame time.
        var dt = Time.smoothDeltaTime;
        if (dt < 0.001f)
        {
            dt = 0.01f;
        }

        double s = 1.0 / 6.0;

        // Coefficients of a cubic in power form for x; bx0 reduces to (p3.x - p1.x) / 2.
        double bx0 = 3 * (p2.x + (p3.x - p1.x) * s - p2.x);

        double bx1 = 3 * (p3.x - (p4.x - p2.x) * s - (p2.x + (p3.x - p1.x) * s)) - bx0;

        double bx2 = p3.x - p2.x - bx0 - bx1;


        // The bz coefficients are built from .y and the by coefficients from .z, so bz is height
        // and curpoint is assembled as (bx, bz, by).
        double bz0 = 3 * (p2.y + (p3.y - p1.y) * s - p2.y);

        double bz1 = 3 * (p3.y - (p4.y - p2.y) * s - (p2.y + (p3.y - p1.y) * s)) - bz0;

        double bz2 = p3.y - p2.y - bz0 - bz1;


        double by0 = 3 * (p2.z + (p3.z - p1.z) * s - p2.z);

        double by1 = 3 * (p3.z - (p4.z - p2.z) * s - (p2.z + (p3.z - p1.z) * s)) - by0;

        double by2 = p3.z - p2.z - by0 - by1;


        // Second sample 0.2 further along the segment; the direction between the two samples gives
        // the car's orientation.
        float t2 = t + 0.2f;


        float bx = (float)(bx2 * (t * t * t) + bx1 * (t * t) + bx0 * t + p2.x);
        float bz = (float)(bz2 * (t * t * t) + bz1 * (t * t) + bz0 * t + p2.y);
        float by = (float)(by2 * (t * t * t) + by1 * (t * t) + by0 * t + p2.z);



        float ox = (float)(bx2 * (t2 * t2 * t2) + bx1 * (t2 * t2) + bx0 * t2 + p2.x);
        float oz = (float)(bz2 * (t2 * t2 * t2) + bz1 * (t2 * t2) + bz0 * t2 + p2.y);
        float oy = (float)(by2 * (t2 * t2 * t2) + by1 * (t2 * t2) + by0 * t2 + p2.z);


        float a1 = Mathf.Atan2(oy - by, ox - bx);

        // Converts the math angle (counter-clockwise from +X) into Unity yaw (clockwise from +Z).
        // Example: travel along +Z gives a1 = 90 degrees and yaw 0; travel along +X gives a1 = 0
        // and yaw 90.
        var fbz = -a1 * 180.0f / 3.14159f + 90.0f;


        var dist = Vector2.Distance(new Vector2(bx, by), new Vector2(ox, oy));
        var diff = bz - oz;
        // Pitch is positive when the look-ahead sample is lower, which tilts the nose down under
        // Unity's X rotation.
        float a2 = Mathf.Atan2(diff, dist) * 180.0f / 3.14159f;


        Vector3 curpoint = new Vector3(bx, bz, by);

        if (status == 1)
        {
            // Transform-driven mode for cars far from the player, which have no Rigidbody.
            Cars[c].transform.position = new Vector3(bx, bz, by);
            Vector3 angle1 = new Vector3(a2, fbz, 0.0f);
            Quaternion rot1 = Quaternion.Euler(angle1);
            Cars[c].transform.rotation = rot1;
        }
        else
        if (status == 2)
        {
            Vector3 LastPos = VehicleData[c].LastPos;
            // Velocity comes from the move since the last call, so the physics body carries
            // momentum into collisions while MovePosition places it exactly.
            Vector3 carveloc = (curpoint - LastPos) / dt;
            Cars[c].GetComponent<Rigidbody>().MovePosition(curpoint);
            Vector3 angle1 = new Vector3(a2, fbz, 0.0f);
            Quaternion rot1 = Quaternion.Euler(angle1);
            Cars[c].GetComponent<Rigidbody>().MoveRotation(rot1);
            Cars[c].GetComponent<Rigidbody>().velocity = carveloc;

        }

        VehicleData[c].LastPos = curpoint;

        // The increment equals speed * 0.3 * dt * steps / length. Example: speed 10, dt 0.02,
        // steps 1, length 20 gives 0.003 per call; steps lets a car updated every fourth frame
        // cover the same ground in the same time.
        t += (speed * 0.03f) * dt * steps * 10 / length;
        return t;
    }
    /// <summary>
    /// Setup in a fixed order: find the road manager, spawn traffic prefabs, find MissionControl,
    /// find the player, build Cars, fill VehicleData, then place every Mode 0 car on the road.
    /// Update relies on Cars, VehicleData and MissionManager prepared here.
    /// </summary>
    public void StartManager()
    {
        GameObject Roads = GameObject.Find("_Roads");
        // Missing objects are only logged; execution continues to the next line either way.
        if (Roads == null)
        {
            Debug.LogError("Cannot find Road object");
        }

        WorldRoadManager = Roads.GetComponent<RoadManager>();

        if (WorldRoadManager == null)
        {
            Debug.LogError("Cannot find Road component");
        }

        Debug.Log("PointsFrom.Count=" + WorldRoadManager.PointsFrom.Count);
        Debug.LogError("NextPointIndex.Length=" + WorldRoadManager.NextPointIndex.Length);

        // An empty successor table means no road graph; no traffic is spawned and
        // GetRandomPosition returns at once.
        if (WorldRoadManager.NextPointIndex.Length == 0)
        {
            VehicleCount = 0;
            Debug.LogError("No roads, setting vehicle count to 0");
        }
        TrafficLightsMaterial = Resources.Load("Materials/1082) LightGreen", typeof(Material)) as Material;
        CopCar.SetWantedLevel(WantedLevel);

        // Picks the prefab from a 12-entry cycle by i % 12, then the first CopsCount indices take
        // the cop prefab. Example: CopsCount 2, VehicleCount 14 gives cops at 0 and 1, cycle
        // entries 2 to 11, and indices 12 and 13 reuse the entries of 0 and 1. Cars start in a row
        // 10 units apart along Z until placement moves them.
        for (int i = 0; i < VehicleCount; i++)
        {
            string carname = "VehicleCopCar";
            int f = 12;
            if (i % f == 0) carname = "VehicleA6";
            if (i % f == 1) carname = "VehicleCoupe";
            if (i % f == 2) carname = "VehiclePolo";
            if (i % f == 3) carname = "VehiclePolo2";
            if (i % f == 4) carname = "VehiclePickupTruck";
            if (i % f == 5) carname = "VehicleSaloon";
            if (i % f == 6) carname = "VehicleSUV";
            if (i % f == 7) carname = "VehicleTaxi";
            if (i % f == 8) carname = "VehicleA6";
            if (i % f == 9) carname = "VehicleCeed";
            if (i % f == 10) carname = "VehiclePolo";
            if (i % f == 11) carname = "VehicleTruckMercedes";
            if (i < CopsCount) carname = "VehicleCopCar";
            GameObject newCar = Instantiate(Resources.Load("Vehicles/" + carname), new Vector3(0, 0, i * 10), Quaternion.identity) as GameObject;
            // Resetting the name drops Unity's "(Clone)" suffix. The later "Cop" name test relies
            // on this name, so cop-prefab instances get IsCop.
            newCar.name = carname;
        }

        GameObject Main = GameObject.Find("_Main");
        if (Main == null)
        {
            Debug.LogError("Cannot find Main object");
        }
        MissionManager = Main.GetComponent<MissionControl>();

        // Candidate names are tried in order and the first one found becomes the player, placed at
        // index 0 of Cars.
        Cars.Clear();
        player = GameObject.Find("SportCoupeMobile");
        if (player == null)
        {
            player = GameObject.Find("BusHybrid");
        }
        if (player == null)
        {
            player = GameObject.Find("BusBlue");
        }

        if (player == null)
        {
            player = GameObject.Find("SportCoupe");
        }

        if (player == null)
        {
            player = GameObject.Find("Player");
        }

        if (player == null)
        {
            player = GameObject.Find("AudiA8");
        }
        if (player == null)
        {
            player = GameObject.Find("AudiA6");
        }

        if (player == null)
        {
            player = GameObject.Find("Taxi");
        }
        if (player == null)
        {
            player = GameObject.Find("Firetruck3");
        }

        if (player == null)
        {
            player = GameObject.Find("Firetruck2");
        }



        if (player == null)
        {
            player = GameObject.Find("Firetruck");
        }
        if (player == null)
        {
            player = GameObject.Find("FireJeep");
        }

        if (player == null)
        {
            player = GameObject.Find("Big Truck - head");
        }

        if (player != null)
        {
            // Initial reference point for spawn distances and for the proximity checks in Update.
            MissionManager.PlayerPos = player.transform.position;
            Cars.Add(player);
            Debug.Log("ADD PLAYER TO CARS " + player.name + " " + Cars.Count.ToString());

            Debug.Log("#######" + player.name);
        }
        else
        {
            Debug.LogError("Cannot find player on scene");
        }

        if (player != null) Debug.Log("PLAYER SET " + player.name);


        {
            // This local hides the public trailer field, so the field is not assigned here.
            GameObject trailer = GameObject.Find("Trailer");
            if (trailer != null)
            {

                Cars.Add(trailer);

                Debug.Log("ADD TRAILER TO CARS " + trailer.name + " " + Cars.Count.ToString());

            }
        }

        {
            // Spawned prefabs join Cars only through these tag searches, so a vehicle without the
            // "GameController" or "Police" tag is not driven by this component.
            int z = 0;
            GameObject[] cont = GameObject.FindGameObjectsWithTag("GameController");
            foreach (GameObject ncont in cont)
            {
                Cars.Add(ncont);
                z++;
            }
            GameObject[] pois = GameObject.FindGameObjectsWithTag("Police");
            foreach (GameObject cop in pois)
            {
                Cars.Add(cop);
                z++;
            }

            z = 0;
            // Every Cars entry needs a VehicleTrigger; a missing one makes the IsCop or Mode
            // access below throw. The "Cop" test is case-sensitive.
            for (; z < Cars.Count; z++)
            {
                VehicleData[z] = Cars[z].GetComponent<VehicleTrigger>();

                if (Cars[z].name.IndexOf("Cop") >= 0)
                {
                    VehicleData[z].IsCop = 1;
                }



            }

            z = 0;
            // Only road-following cars (Mode 0) are placed; the player returns early inside
            // GetRandomPosition when IsPlayer is 1.
            for (; z < Cars.Count; z++)
            {
                if (VehicleData[z].Mode == 0)
                {
                    GetRandomPosition(z, 30.0f, 180.0f);
                }

                if (VehicleData[z].IsPlayer == 1)
                {
                }
            }
        }



    }
    /// <summary>
    /// Snaps car c to the road point nearest in 3D, at height 0, and seeds the other control points
    /// 1 and 2 units along X so the spline never starts from identical points. The loop is bounded
    /// by PointsTo but reads PointsFrom, so the two lists are expected to match in length. With no
    /// points, target keeps its old value and the offsets derive from it.
    /// </summary>
    void GetNearPosition(int c)
    {
        float mindist = 1000000.0f;
        int pnt = -1;
        for (int p1 = 0; p1 < WorldRoadManager.PointsTo.Count; p1++)
        {
            var d1 = Vector3.Distance(Cars[c].transform.position, WorldRoadManager.PointsFrom[p1]);
            if (d1 < mindist)
            {
                mindist = d1;
                pnt = p1;
            }

        }
        if (pnt >= 0)
        {
            PosIndex[c] = pnt;
            target[c] = WorldRoadManager.PointsFrom[PosIndex[c]];
            Cars[c].transform.position = new Vector3(target[c].x, 0, target[c].z);
        }
        else
        {
            Debug.LogError("Cannot find nearest road node");
        }

        lasttarget[c] = new Vector3(target[c].x + 1, target[c].y, target[c].z);
        prevtarget[c] = new Vector3(target[c].x + 2, target[c].y, target[c].z);
        nexttarget[c] = new Vector3(target[c].x - 1, target[c].y, target[c].z);

    }
    /// <summary>
    /// Returns the distance in the XZ plane from pt to segment p1-p2 and leaves the nearest point
    /// in the field closest. Example: p1 (0,0,0), p2 (10,0,0), pt (4,0,3) gives t = 40 / 100 = 0.4,
    /// closest (4, pt.y, 0), distance 3; pt (-2,0,1) gives t = -0.2, closest p1, distance about
    /// 2.236.
    /// </summary>
    public float FindDistanceToSegment(Vector3 pt, Vector3 p1, Vector3 p2)
    {
        closest.y = pt.y;
        int same = 0;
        float dx = p2.x - p1.x;
        float dz = p2.z - p1.z;
        // For a zero-length segment closest takes all of p1, including its y, instead of keeping
        // pt.y.
        if ((dx == 0) && (dz == 0))
        {
            // It's a point not a line segment.
            closest = p1;
            dx = pt.x - p1.x;
            dz = pt.z - p1.z;
            same = 0;
            return Mathf.Sqrt(dx * dx + dz * dz);

        }
        else
        {
            // Calculate the t that minimizes the distance.
            float t = ((pt.x - p1.x) * dx + (pt.z - p1.z) * dz) /
                (dx * dx + dz * dz);

            // See if this represents one of the segment's
            // end points or a point in the middle.
            if (t < 0)
            {
                // t below 0 clamps to p1 and t above 1 clamps to p2, so the result is never beyond
                // an end of the segment.
                closest.x = p1.x;
                closest.z = p1.z;
                dx = pt.x - p1.x;
                dz = pt.z - p1.z;
                same = 0;
            }
            else if (t > 1)
            {
                closest.x = p2.x;
                closest.z = p2.z;
                dx = pt.x - p2.x;
                dz = pt.z - p2.z;
                same = 0;
            }
            else
            {
                closest.x = p1.x + t * dx;
                closest.z = p1.z + t * dz;
                dx = pt.x - closest.x;
                dz = pt.z - closest.z;
                same = 1;
            }
            return Mathf.Sqrt(dx * dx + dz * dz);
        }

    }

    /// <summary>
    /// Finds the road point nearest to car c (not to pos), measures pos against that point's
    /// segment from PointsFrom to PointsTo, and moves VehicleData[c].Target onto the nearest point
    /// of that segment. Returns pos unchanged.
    /// </summary>
    private Vector3 GetRelativePositionOnTrack(int c, Vector3 pos)
    {
        float mindist = 1000000.0f;
        int pnt = -1;
        for (int p1 = 0; p1 < WorldRoadManager.PointsTo.Count; p1++)
        {
            var d1 = Vector3.Distance(Cars[c].transform.position, WorldRoadManager.PointsFrom[p1]);
            if (d1 < mindist)
            {
                mindist = d1;
                pnt = p1;
            }

        }
        if (pnt != -1)
        {
            var dist = FindDistanceToSegment(pos, WorldRoadManager.PointsFrom[pnt], WorldRoadManager.PointsTo[pnt]);
            Debug.Log(dist);
            VehicleData[c].Target.transform.position = closest;
        }
        return pos;
    }

    /// <summary>
    /// Fills the VehicleTrigger fields w1, w2, RelX and RelY from the car's pose and a random
    /// offset. RelX is an integer from -12 to 11 because Random.Range with int arguments excludes
    /// the maximum. MaxSpeed is a random integer 100 to 129 divided by 3.6, giving 27.78 to 35.83.
    /// </summary>
    void GetTrackPosition(int c)
    {


        PosIndex[c] = c + 840;


        VehicleData[c].w1 = Cars[c].transform.position;
        VehicleData[c].w2 = Cars[c].transform.position + new Vector3(0, 0, 3);
        VehicleData[c].RelX = UnityEngine.Random.Range(-12, 12);
        VehicleData[c].RelY = PosIndex[c];
        VehicleData[c].MaxSpeed = UnityEngine.Random.Range(100, 130) / 3.6f;




    }

    /// <summary>
    /// Resets car c to transform-driven status 1 with no Rigidbody, then makes up to PointsTo.Count
    /// random tries for a free road spot. A spot is accepted when its second point lies within
    /// rangefrom to rangeto of the player, no other car is too close and no car already targets the
    /// spot. Success is marked by setting nt to 1000.
    /// </summary>
    void GetRandomPosition(int c, float rangefrom, float rangeto)
    {
        if (VehicleData[c].IsPlayer == 1)
        {

            return;
        }



        if (WorldRoadManager.NextPointIndex.Length == 0)
        {
            if (Time.timeSinceLevelLoad < 10)
            {
                Debug.LogError("WorldRoadManager.NextPointIndex.Length == 0)");
            }
            return;
        }
        t[c] = 0;
        VehicleData[c].Status = 1;
        VehicleData[c].Crashed = 0;
        // Disabling the collider and removing the body keeps a car from colliding while it is
        // being teleported.
        Cars[c].GetComponent<Collider>().enabled = false;
        Cars[c].layer = 8;
        if (Cars[c].GetComponent<Rigidbody>() != null)
        {
            RigidBodies--;
            Destroy(Cars[c].GetComponent<Rigidbody>());
            for (int w = 0; w < VehicleData[c].Wheels.Count; w++)
            {
                VehicleData[c].Wheels[w].GetComponent<Renderer>().enabled = false;
            }
            VehicleData[c].WheelsVisible = false;
        }
        int nt = 0;
        // Random.Range with int arguments excludes its maximum, so p1 runs from 1 to
        // PointsTo.Count - 1 and point 0 never starts a try.
        for (; nt < WorldRoadManager.PointsTo.Count; nt++)
        {

            // For random reset position    
            int p1 = UnityEngine.Random.Range(1, WorldRoadManager.PointsTo.Count);
            if (p1 >= WorldRoadManager.PointsTo.Count)
            {
                Debug.LogError("P prevelka");
            }

            if (p1 * 4 >= WorldRoadManager.NextPointIndex.Length)
            {
                Debug.LogError("Out of range of " + WorldRoadManager.NextPointIndex.Length + " where p1=" + p1 + " p1*4=" + p1 * 4 + " " + WorldRoadManager.PointsFrom[p1]);
            }
            else
            {
                // The successor table has four slots per point; slot 0 (index * 4) is followed
                // three times to get the chain p2, p3, p4.
                int p2 = WorldRoadManager.NextPointIndex[p1 * 4];
                int p3 = WorldRoadManager.NextPointIndex[p2 * 4];
                int p4 = WorldRoadManager.NextPointIndex[p3 * 4];
                var d1 = Vector3.Distance(MissionManager.PlayerPos, WorldRoadManager.PointsFrom[p2]);
                if (d1 > rangefrom && d1 < rangeto)
                {
                    int ok = 1;
                    Vector3 Point = WorldRoadManager.PointsFrom[p2];
                    // A spot is rejected if any car lies within the two vehicle lengths plus 6 of
                    // p2, or any car, c included, already has PosIndex p2 or p3.
                    for (int z = 0; z < Cars.Count; z++)
                    {
                        var d2 = Vector3.Distance(Cars[z].transform.position, Point);
                        if (z < 0 || z >= Cars.Count || VehicleData[z] == null)
                        {
                            Debug.LogError("Invalid data for vehicle: " + z);
                        }
                        if ((d2 < VehicleData[z].VehicleLength + VehicleData[c].VehicleLength + 6) && c != z)
                        {
                            ok = 0;
                        }
                        if (PosIndex[z] == p3)
                        {
                            ok = 0;
                        }
                        
                        if (PosIndex[z] == p2)
                        {
                            ok = 0;
                        }
                        


                    }
                    if (ok == 1)
                    {
                        PosIndex[c] = p3;
                        t[c] = 0.0f;
                        VehicleData[c].Drive = 1;
                        VehicleData[c].Speed = VehicleData[c].MaxSpeed;
                        VehicleData[c].Action = 1;
                        target[c] = WorldRoadManager.PointsFrom[p3];
                        // Spline6 is called right after this with status 1 and rewrites the
                        // transform. The segment runs from PointsFrom[p1] to PointsFrom[p3], with
                        // PointsFrom[p2] and PointsFrom[p4] as the neighbouring tangent points, so
                        // at t = 0 the car sits at PointsFrom[p1].
                        Cars[c].transform.position = new Vector3(lasttarget[c].x, 0, lasttarget[c].z);
                        lasttarget[c] = WorldRoadManager.PointsFrom[p1];
                        prevtarget[c] = WorldRoadManager.PointsFrom[p2];
                        nexttarget[c] = WorldRoadManager.PointsFrom[p4];
                        t[c] = Spline6(c, VehicleData[c].Status, 1, VehicleData[c].Speed, Cars[c].transform.position, prevtarget[c], lasttarget[c], target[c], nexttarget[c], t[c]);
                        nt = 1000;
                        break;
                    }



                }

                p1 = p2;
                p2 = p3;
                p3 = p4;
                p4 = WorldRoadManager.NextPointIndex[p3 * 4];
            }

            // Each failed try widens the outer distance by 10. Example: starting from 30 to 180,
            // after 20 failures the window is 30 to 380.
            rangeto += 10;
        }
        // Only the success path sets nt to 1000, so any smaller value means every try failed.
        if (nt < 1000)
        {
            Debug.LogError("Cannot find place for car " + c + " roadpoints=" + WorldRoadManager.PointsTo.Count);
        }


    }

    /// <summary>
    /// Applies the same physics reset as GetRandomPosition but puts the car at a given point with
    /// PosIndex -1. The control point arrays are left as they were, so the car's next Spline6 call
    /// uses the points it already had.
    /// </summary>
    void SetStartPosition(int c, Vector3 pos)
    {
        if (VehicleData[c].IsPlayer == 1)
        {
            return;
        }
        t[c] = 0;
        VehicleData[c].Status = 1;
        VehicleData[c].Crashed = 0;
        Cars[c].GetComponent<Collider>().enabled = false;
        Cars[c].layer = 8;
        if (Cars[c].GetComponent<Rigidbody>() != null)
        {
            RigidBodies--;
            Destroy(Cars[c].GetComponent<Rigidbody>());
            for (int w = 0; w < VehicleData[c].Wheels.Count; w++)
            {
                VehicleData[c].Wheels[w].GetComponent<Renderer>().enabled = false;
            }
            VehicleData[c].WheelsVisible = false;
        }
        PosIndex[c] = -1;
        t[c] = 0.0f;
        VehicleData[c].Drive = 1;
        VehicleData[c].Speed = VehicleData[c].MaxSpeed;
        VehicleData[c].Action = 1;

        Cars[c].transform.position = pos;


    }

    /// <summary>
    /// Runs only after the first 100 frames and skips every fifth frame. It records a point ahead
    /// of the car as LastPos and, in physics status, pushes the body with a force chosen by held
    /// keys.
    /// </summary>
    void MoveCop(int c)
    {
        if (Frames < 100)
        {
            return;
        }
        if (Frames % 5 == 0) return;
        var dt = Time.smoothDeltaTime;
        if (dt < 0.001f)
        {

            dt = 0.01f;
        }
        if (dt > 0.1f) dt = 0.1f;
        var d = Vector3.Distance(MissionManager.PlayerPos, Cars[c].transform.position);
        Vector3 c1 = Cars[c].transform.position;
        float RelatX = 0;
        float RelatZ = 0;
        if (d > 1)
        {
            if (MissionManager.PlayerPos.x < c1.x) { RelatX = -1.5f; }
            if (MissionManager.PlayerPos.x > c1.x) { RelatX = 1.5f; }
            if (MissionManager.PlayerPos.z < c1.z) { RelatZ = -3.0f; }
            if (MissionManager.PlayerPos.z > c1.z) { RelatZ = 3.0f; }

            // RelatZ ends as 10 whenever the car is more than 1 unit from the player, replacing
            // the sign chosen just above.
            RelatZ = 10;
        }
        Vector3 curpoint = new Vector3(c1.x + RelatX, c1.y, c1.z + RelatZ);
        if (VehicleData[c].Status == 1)
        {


        }
        else
        if (VehicleData[c].Status == 2)
        {
            Vector3 p = Cars[c].transform.position;
            Vector3 delt = curpoint - p;

            float mforce = 15000;
            Vector3 fwrd = new Vector3(0, 0, 0);
            // Keys are checked in order and each overwrites fwrd, so with several keys held the
            // last one listed (L, a vertical push) wins.
            if (Input.GetKey(KeyCode.U))
            {
                fwrd = Cars[c].transform.forward * mforce;
            }

            if (Input.GetKey(KeyCode.J))
            {
                fwrd = Cars[c].transform.forward * -mforce;
            }

            if (Input.GetKey(KeyCode.H))
            {
                fwrd = Cars[c].transform.right * -mforce;
            }

            if (Input.GetKey(KeyCode.K))
            {
                fwrd = Cars[c].transform.right * mforce;
            }

            if (Input.GetKey(KeyCode.L))
            {
                fwrd = new Vector3(0, 20000, 0);
            }



            // The force is applied 2 units in front of the body's position along its forward axis,
            // so it also produces torque.
            Cars[c].GetComponent<Rigidbody>().AddForceAtPosition(fwrd, Cars[c].GetComponent<Rigidbody>().position + Cars[c].transform.forward * 2);


            // Moves the car to layer 0 and turns gravity on, settings that Update's physics switch
            // leaves at layer 8 and without gravity.
            if (Cars[c].layer != 0) Cars[c].layer = 0;
            if (!Cars[c].GetComponent<Rigidbody>().useGravity)
            {
                Cars[c].GetComponent<Rigidbody>().useGravity = true;
            }



        }
        VehicleData[c].LastPos = curpoint;
    }

    /// <summary>
    /// Per-frame loop: traffic-light phase first, then for each non-player car its respawn,
    /// proximity probe, Action state machine, physics switch, segment advance and spline step, in
    /// that order.
    /// </summary>
    void Update()
    {
        Frames++;
        float timesec = Time.timeSinceLevelLoad;
        // Frames is counted before this check, so slowed time still advances the frame counter
        // while skipping all movement.
        if (Time.timeScale < 0.5f) return;


        // Phases from whole seconds modulo 16: 0 to 1 phase 0, 2 to 7 phase 1, 8 to 9 phase 2, 10
        // to 15 phase 3. Example: 37.4 s gives 37 % 16 = 5, phase 1.
        int secnorm = (int)timesec % 16;
        if (secnorm >= 0 && secnorm < 2)
        {
            TrafficLightsSequence = 0;

            if (TrafficLightsMaterial != null)
            {
                TrafficLightsMaterial.SetTextureOffset("_MainTex", new Vector2(0.0f, 0.5f));
            }

        }
        if (secnorm >= 2 && secnorm < 8) { TrafficLightsSequence = 1;

            if (TrafficLightsMaterial != null)
            {
                TrafficLightsMaterial.SetTextureOffset("_MainTex", new Vector2(0.5f, 0.0f));
            }
        }
        if (secnorm >= 8 && secnorm < 10) {
            TrafficLightsSequence = 2;
            if (TrafficLightsMaterial != null)
            {
                TrafficLightsMaterial.SetTextureOffset("_MainTex", new Vector2(0.0f, 0.5f));
            }
        }
        if (secnorm >= 10 && secnorm < 16) {
            TrafficLightsSequence = 3;
            if (TrafficLightsMaterial != null)
            {
                TrafficLightsMaterial.SetTextureOffset("_MainTex", new Vector2(0.0f, 0.0f));
            }
        }
        // Looked up every frame; the wanted indicator is switched on when the wanted level is
        // above 0 and is not switched off here.
        GameObject Wanted = GameObject.Find("_Wanted");
        if (Wanted != null)
        {
            if (CopCar.WantedLevel > 0)
            {
                Wanted.GetComponent<GUITexture>().enabled = true;
            }

        }

        int nolense = 0;
        for (int c = 0; c < Cars.Count; c++)
        {
            if (VehicleData[c].IsPlayer == 1)
            {
            }

            if (VehicleData[c].IsPlayer == 0)
            {
                var dps = Vector3.Distance(MissionManager.PlayerPos, Cars[c].transform.position);
                // An ambient cop is turned into a chasing cop car when the player is wanted within
                // 100 units, drives faster than 30 within 30 units, or crashed within 40 units;
                // the crash case also raises the wanted level.
                if (VehicleData[c].IsCop == 1 && CopCar.IsPlayerPolice == 0)
                {

                    if (CopCar.WantedLevel > 0 && dps < 100)
                    {
                        VehicleData[c].ForceRespawn = 2;
                    }
                    if (CopCar.PlayerSpeed > 30 && dps < 30)
                    {
                        VehicleData[c].ForceRespawn = 2;
                    }

                    if (Vector3.Distance(VehicleTrigger.LastCrashPos, Cars[c].transform.position) < 40)
                    {
                        VehicleData[c].ForceRespawn = 2;
                        CopCar.SetWantedLevel(1);
                        Debug.Log("Crash was near");
                    }

                }
                // A forced respawn disables the ambient car and sets IsPlayer to 2, which keeps it
                // out of this branch from then on. Value 2 also spawns a chasing CopCar with the
                // same pose.
                if (VehicleData[c].Mode == 0 || VehicleData[c].ForceRespawn > 0)
                {
                    if (VehicleData[c].ForceRespawn > 0)
                    {

                        Debug.Log("Force respawn DONE");
                        Vector3 pos = Cars[c].transform.position;
                        Quaternion rot = Cars[c].transform.rotation;
                        Vector3 speedres = new Vector3(0, 0, 0);
                        if (Cars[c].GetComponent<Rigidbody>() != null)
                        {
                            speedres = Cars[c].GetComponent<Rigidbody>().velocity;
                        }
                        Cars[c].SetActive(false);
                        VehicleData[c].IsPlayer = 2;

                        if (VehicleData[c].ForceRespawn == 2)
                        {
                            GameObject newCar = Instantiate(Resources.Load("Prefabs/CopCarB1 CollisionBoxUpdateSmallerAxle"), pos, rot) as GameObject;
                            newCar.GetComponent<CopCar>().VehicleIndex = CopCar.Cars.Count;
                            newCar.GetComponent<CopCar>().Mode = 2;
                            newCar.GetComponent<CopCar>().targetVehicle = player;
                            newCar.GetComponent<CopCar>().MaxSpeed = MaxCopsSpeed;
                            CopCar.SetWantedLevel(1);
                            CopCar.Cars.Add(newCar.GetComponent<CopCar>());
                            // Named after the count taken after the Add, so the number is
                            // VehicleIndex + 1.
                            newCar.name = "CopCar " + CopCar.Cars.Count;
                        }
                        VehicleData[c].ForceRespawn = 0;

                    }


                    else if (Frames % Cars.Count == c && dps > 200)
                    {
                        // Round-robin check: with 20 cars, car 3 is tested on frames 3, 23, 43 and
                        // so on, and respawns 120 to 160 units away once it is beyond 200.
                        GetRandomPosition(c, 120, 160.0f);
                    }
                    else
                    if (dps > 100 && VehicleData[c].Drive == 2)
                    {
                        // Cars with Drive 2 that fall more than 100 units behind respawn on any
                        // frame, without waiting for the round-robin slot.
                        GetRandomPosition(c, 120, 160.0f);
                    }
                    // Recomputed because a respawn may just have moved the car.
                    dps = Vector3.Distance(MissionManager.PlayerPos, Cars[c].transform.position);
                }
                // Mode 10 cars are moved by MoveCop instead of the spline unless their Drive is 3.
                if (VehicleData[c].Mode == 10 && VehicleData[c].Drive != 3)
                {
                    Debug.Log(" - Cop " + c + " status: " + VehicleData[c].Status);
                    var status = VehicleData[c].Status;
                    var dt = Time.smoothDeltaTime;
                    if (dt < 0.001f)
                    {

                        dt = 0.01f;
                    }
                    MoveCop(c);
                }
                if (VehicleData[c].Mode == 0)
                {
                    nolense = 0;

                    // Probes points in front of car c in the local frame of each other car p
                    // within 20 units, against a box 2 wide, HalfLength2 long each way and 4 high
                    // each way. A hit 10 ahead of the bumper sets 1 (ease off), 5 ahead sets 2
                    // (brake hard), and either front corner 2 ahead sets 3 (stop). Later hits
                    // overwrite earlier ones, so the last match in loop order decides.
                    for (int p = 0; p < Cars.Count; p++)
                    { // Boundary collisions
                        if (c != p)
                        {
                            float halfl = VehicleData[c].HalfLength;
                            float halfl2 = VehicleData[p].HalfLength;
                            var distcheck = Vector3.Distance(Cars[c].transform.position, Cars[p].transform.position);
                            if (distcheck < 20.0f)
                            {

                                Vector3 c1 = Cars[c].transform.TransformPoint(0.0f, 0.0f, halfl + 10);
                                Vector3 d1 = Cars[p].transform.InverseTransformPoint(c1);

                                if (d1.x > -1.0f && d1.x < 1.0f && d1.z > -halfl2 && d1.z < halfl2 && d1.y > -4.0f && d1.y < 4.0f)
                                {
                                    nolense = 1;
                                }


                                Vector3 x1 = Cars[c].transform.TransformPoint(0.0f, 0.0f, halfl + 5);
                                Vector3 y1 = Cars[p].transform.InverseTransformPoint(x1);

                                if (y1.x > -1.0f && y1.x < 1.0f && y1.z > -halfl2 && y1.z < halfl2 && y1.y > -4.0f && y1.y < 4.0f)
                                {
                                    nolense = 2;
                                }

                                Vector3 a1 = Cars[c].transform.TransformPoint(-1.0f, 0.0f, halfl + 2.0f);
                                Vector3 b1 = Cars[p].transform.InverseTransformPoint(a1);

                                if (b1.x > -1.0f && b1.x < 1.0f && b1.z > -halfl2 && b1.z < halfl2 && b1.y > -4.0f && b1.y < 4.0f)
                                {
                                    nolense = 3;
                                }

                                Vector3 a2 = Cars[c].transform.TransformPoint(1.0f, 0.0f, halfl + 2.0f);
                                Vector3 b2 = Cars[p].transform.InverseTransformPoint(a2);

                                if (b2.x > -1.0f && b2.x < 1.0f && b2.z > -halfl2 && b2.z < halfl2 && b2.y > -4.0f && b2.y < 4.0f)

                                {
                                    nolense = 3;
                                }

                            }
                        }
                    }

                }


                // Traffic-light actions 10, 11, 12, 20, 21 and 22 are not replaced by the
                // slow-down actions, so a car waiting at a light keeps waiting.
                if (VehicleData[c].Action != 11 && VehicleData[c].Action != 12 && VehicleData[c].Action != 21 && VehicleData[c].Action != 22 && VehicleData[c].Action != 10 && VehicleData[c].Action != 20)
                {
                    if (nolense == 1) VehicleData[c].Action = 3;
                    if (nolense == 2) VehicleData[c].Action = 4;
                }



                // A corner hit stops the car at once; outside traffic-light actions it also drops
                // to Action 0 so it can restart once the probe is clear.
                if (nolense == 3)
                {
                    VehicleData[c].Speed = 0.0f;

                    if (VehicleData[c].Action != 11 && VehicleData[c].Action != 12 && VehicleData[c].Action != 21 && VehicleData[c].Action != 22 && VehicleData[c].Action != 10 && VehicleData[c].Action != 20)
                    {
                        VehicleData[c].Action = 0;
                    }
                }

                // A stopped car with a clear probe starts accelerating.
                if (VehicleData[c].Drive <= 1 && nolense == 0 && VehicleData[c].Action == 0)
                {
                    VehicleData[c].Action = 2; VehicleData[c].Drive = 1;
                }

                // Action 2 accelerates at 20 per second until MaxSpeed, then switches to Action 1,
                // which keeps speed unchanged.
                if (VehicleData[c].Action == 2)
                {
                    if (VehicleData[c].Speed < VehicleData[c].MaxSpeed)
                    {
                        VehicleData[c].Speed += (5.0f * 4f) * Time.deltaTime;
                    }

                    if (VehicleData[c].Speed >= VehicleData[c].MaxSpeed) VehicleData[c].Action = 1;


                }
                // Action 3 slows at 80 per second and returns to accelerating as soon as the probe
                // is clear. Example: speed 30 at 60 frames per second loses about 1.33 per frame
                // and stops in 0.375 s.
                if (VehicleData[c].Action == 3)
                {
                    if (VehicleData[c].Speed > 0.0f)
                    {
                        VehicleData[c].Speed -= (20.0f * 4f) * Time.deltaTime;
                    }

                    if (VehicleData[c].Speed <= 0.0f) { VehicleData[c].Action = 0; VehicleData[c].Speed = 0.0f; }
                    if (nolense == 0) VehicleData[c].Action = 2;
                }
                // Action 4 brakes at 160 per second and stays at rest as Action 0 until the
                // clear-road rule restarts it.
                if (VehicleData[c].Action == 4)
                {
                    if (VehicleData[c].Speed > 0.0f)
                    {
                        VehicleData[c].Speed -= (40.0f * 4) * Time.deltaTime;
                    }

                    if (VehicleData[c].Speed <= 0.0f) { VehicleData[c].Action = 0; VehicleData[c].Speed = 0.0f; }
                }

                // Action 5 slows to a stop, then Action 6 pulls away gently at 10 per second.
                if (VehicleData[c].Action == 5)
                {
                    if (VehicleData[c].Speed > 0.0f)
                    {
                        VehicleData[c].Speed -= (20f * 4f) * Time.deltaTime;
                    }

                    if (VehicleData[c].Speed <= 0.0f) { VehicleData[c].Action = 6; VehicleData[c].Speed = 0.0f; }
                }

                if (VehicleData[c].Action == 6)
                {
                    if (VehicleData[c].Speed < VehicleData[c].MaxSpeed)
                    {
                        VehicleData[c].Speed += (2.5f * 4f) * Time.deltaTime;
                    }

                    if (VehicleData[c].Speed >= VehicleData[c].MaxSpeed) VehicleData[c].Action = 1;


                }

                // Actions 10 and 11 brake until the phase is 1; 10 then returns to normal
                // acceleration, 11 goes to the gentle Action 12.
                if (VehicleData[c].Action == 10)
                {
                    if (VehicleData[c].Speed > 0.0f && TrafficLightsSequence != 1)
                    {
                        VehicleData[c].Speed -= (20.0f * 4) * Time.deltaTime;
                        if (VehicleData[c].Speed <= 0.0f) { VehicleData[c].Speed = 0.0f; }
                    }
                    if (TrafficLightsSequence == 1)
                    {
                        VehicleData[c].Action = 2;
                    }
                }
                if (VehicleData[c].Action == 11)
                {
                    if (VehicleData[c].Speed > 0.0f && TrafficLightsSequence != 1)
                    {
                        VehicleData[c].Speed -= (20.0f * 4) * Time.deltaTime;
                        if (VehicleData[c].Speed <= 0.0f) { VehicleData[c].Speed = 0.0f; }
                    }
                    if (TrafficLightsSequence == 1)
                    {
                        VehicleData[c].Action = 12;
                    }
                }
                if (VehicleData[c].Action == 12)
                {
                    if (VehicleData[c].Speed < VehicleData[c].MaxSpeed)
                    {
                        VehicleData[c].Speed += (2.5f * 4) * Time.deltaTime;
                    }

                    if (VehicleData[c].Speed >= VehicleData[c].MaxSpeed) VehicleData[c].Action = 1;


                }

                // Same pattern as 10, 11 and 12, waiting for phase 3.
                if (VehicleData[c].Action == 20)
                {
                    if (VehicleData[c].Speed > 0.0f && TrafficLightsSequence != 3)
                    {
                        VehicleData[c].Speed -= (20.0f * 4) * Time.deltaTime;
                        if (VehicleData[c].Speed <= 0.0f) { VehicleData[c].Speed = 0.0f; }
                    }
                    if (TrafficLightsSequence == 3)
                    {
                        VehicleData[c].Action = 2;
                    }
                }
                if (VehicleData[c].Action == 21)
                {
                    if (VehicleData[c].Speed > 0.0f && TrafficLightsSequence != 3)
                    {
                        VehicleData[c].Speed -= (20.0f * 4) * Time.deltaTime;
                        if (VehicleData[c].Speed <= 0.0f) { VehicleData[c].Speed = 0.0f; }
                    }
                    if (TrafficLightsSequence == 3)
                    {
                        VehicleData[c].Action = 22;
                    }
                }
                if (VehicleData[c].Action == 22)
                {
                    if (VehicleData[c].Speed < VehicleData[c].MaxSpeed)
                    {
                        VehicleData[c].Speed += (2.5f * 4) * Time.deltaTime;
                    }

                    if (VehicleData[c].Speed >= VehicleData[c].MaxSpeed) VehicleData[c].Action = 1;


                }
                if (VehicleData[c].WheelsVisible && VehicleData[c].Drive > 0)
                {
                    for (int w = 0; w < VehicleData[c].Wheels.Count; w++)
                    {
                        // Wheels turn by 0.8 * Speed degrees per second about their local X axis.
                        VehicleData[c].Wheels[w].transform.RotateAroundLocal(new Vector3(1, 0, 0), (0.8f * VehicleData[c].Speed) * Time.deltaTime);
                    }
                }


                // Switches a car to physics within 45 units of the player and back to transform
                // driving beyond 50 units. The 5-unit gap keeps a car at the boundary from adding
                // and removing its Rigidbody every frame.
                if (VehicleData[c].Status == 1 && dps < 45.0f)
                {
                    VehicleData[c].Status = 2;
                    RigidBodies++;
                    Cars[c].GetComponent<Collider>().isTrigger = false;
                    Rigidbody NewRb = Cars[c].AddComponent<Rigidbody>();
                    
                    if (NewRb != null)
                    {
                        // The new body has no gravity and no drag; Spline6 keeps driving it with
                        // MovePosition while it can collide with the player.
                        NewRb.mass = VehicleData[c].Mass;
                        NewRb.isKinematic = false;
                        NewRb.drag = 0;
                        NewRb.useGravity = false;
                        NewRb.collisionDetectionMode = CollisionDetectionMode.Discrete;
                        VehicleData[c].Body = NewRb;
                    } else
                    {
                        VehicleData[c].Body = null;
                    }
                    Cars[c].layer = 8;
                    Cars[c].GetComponent<Collider>().enabled = true;
                    for (int w = 0; w < VehicleData[c].Wheels.Count; w++)
                    {
                        VehicleData[c].Wheels[w].GetComponent<Renderer>().enabled = true;
                    }
                    VehicleData[c].WheelsVisible = true;

                }


                // Mode 10 cars keep their physics body at any distance, since MoveCop drives them
                // with forces.
                if (VehicleData[c].Status == 2 && dps > 50.0f && VehicleData[c].Mode != 10)
                {

                    VehicleData[c].Status = 1;
                    RigidBodies--;
                    Destroy(Cars[c].GetComponent<Rigidbody>());
                    Cars[c].GetComponent<Collider>().enabled = false;
                    Cars[c].layer = 8;
                    for (int w = 0; w < VehicleData[c].Wheels.Count; w++)
                    {
                        VehicleData[c].Wheels[w].GetComponent<Renderer>().enabled = false;
                    }
                    VehicleData[c].WheelsVisible = false;

                }



                // Subtracting 1 instead of resetting keeps the overshoot. Example: t 1.03 starts
                // the next segment at 0.03.
                if (VehicleData[c].Mode == 0 && t[c] > 1)
                {
                    t[c] = t[c] - 1;

                    if (PosIndex[c] >= 0 && PosIndex[c] < WorldRoadManager.NextPointCount.Length)
                    {
                        int nind = 0;
                        // Branch choice: with 2 or more successors one of the first NextPointCount
                        // slots is picked at random. Example: PosIndex 7 with count 3 uses slot
                        // 28, 29 or 30.
                        if (WorldRoadManager.NextPointCount[PosIndex[c]] >= 2)
                        {
                            nind = UnityEngine.Random.Range(0, WorldRoadManager.NextPointCount[PosIndex[c]]);
                        }
                        PosIndex[c] = WorldRoadManager.NextPointIndex[PosIndex[c] * 4 + nind];

                        prevtarget[c] = lasttarget[c];
                        lasttarget[c] = target[c];
                        target[c] = WorldRoadManager.PointsFrom[PosIndex[c]];


                        // The look-ahead point always comes from slot 0 of the new point, even if
                        // the next advance later picks another branch.
                        int nextind = WorldRoadManager.NextPointIndex[PosIndex[c] * 4];
                        nexttarget[c] = WorldRoadManager.PointsFrom[nextind];


                        // Road point types 1001 to 1005 start Actions 5, 10, 20, 11 and 21; these
                        // assignments apply even when another Action is running.
                        if (WorldRoadManager.PointsType[PosIndex[c]] == 1001)
                        {
                            VehicleData[c].Action = 5;
                        }

                        if (WorldRoadManager.PointsType[PosIndex[c]] == 1002)
                        {
                            VehicleData[c].Action = 10;
                        }
                        if (WorldRoadManager.PointsType[PosIndex[c]] == 1003)
                        {
                            VehicleData[c].Action = 20;
                        }

                        if (WorldRoadManager.PointsType[PosIndex[c]] == 1004)
                        {
                            VehicleData[c].Action = 11;
                        }

                        if (WorldRoadManager.PointsType[PosIndex[c]] == 1005)
                        {
                            VehicleData[c].Action = 21;
                        }
                    }
                    else
                    {
                        Debug.LogError("TOO BIG POINT INDEX on CAR " + c + " PI " + PosIndex[c]);
                    }

                }
                // Distance-based update rate: every frame within 60 units, every 2nd frame beyond
                // 60, every 4th beyond 120. The same factor is passed as steps, so speed along the
                // road stays the same. Example: a car 130 units away moves on every fourth frame
                // by four increments.
                int stept = 1;
                if (dps > 60) stept = 2;
                if (dps > 120) stept = 4;
                if (VehicleData[c].Mode == 0)
                {
                    if (Frames % stept == 0 || stept == 1)
                    {
                        if (VehicleData[c].Drive == 1)
                        {
                            t[c] = Spline6(c, VehicleData[c].Status, stept, VehicleData[c].Speed, Cars[c].transform.position, prevtarget[c], lasttarget[c], target[c], nexttarget[c], t[c]);
                        }
                        else if (VehicleData[c].Drive == 2 && timesec > VehicleData[c].CrashTime + 15.0f)
                        {
                        }

                    }


                }

            }
        }

        // Moves the crash position far below the map, so a recorded crash affects the cop checks
        // for only one Update.
        VehicleTrigger.LastCrashPos = new Vector3(0, -10000, 0);
    }



}
