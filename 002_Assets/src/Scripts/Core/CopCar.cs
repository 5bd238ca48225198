/*
 * Drives computer-controlled cars and tracks the player car, with one instance on each vehicle.
 * Non-player instances add themselves to the shared static Cars list in Start. Each frame they run
 * a mode state machine and turn it into throttle, brake and steer inputs on an EVP vehicle
 * controller. The player instance flips itself back onto the road after a roll-over, fills static
 * nearest-cop and nearest-enemy values, and fails the level when it sits among cops while wanted.
 * Static helpers apply damage by object name and end the level once no enemy has health left.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class CopCar: MonoBehaviour {

	private string 		EventText 				= string.Empty;
	
	/// <summary>
	/// Vehicle controller that receives this car's throttleInput, brakeInput, handbrakeInput and
	/// steerInput each frame; a non-player car's Update needs it assigned.
	/// </summary>
	public 	EVP.VehicleController target;
	
	/// <summary>
	/// Wheel colliders get motor torque directly only in modes 1 and 5; other modes drive through
	/// the controller inputs.
	/// </summary>
	public	WheelCollider FL;
	public	WheelCollider FR;
	public	WheelCollider RL;
	public	WheelCollider RR;
	
	// enemy player
	public GameObject targetVehicle;
	
	// mode 3 - patrol
	// mode 2 - chase target
	// mode 1 - follow
	// mode 0 - stopped
	// mode 5 - control by user	
	public int Mode				= 3;
	/// <summary>
	/// Chase-mode working points: CurrPos is this car's position and NextPos is the point it steers
	/// toward in the same frame.
	/// </summary>
	private Vector3 CurrPos;
	private Vector3 NextPos;
	private Vector3 AnchorPos;
	private Vector3 TrackVector;

	private RoadManager WorldRoadManager;
	private MissionControl MissionManager;

	private int 		MustMove				=1;		// if movement blocked - dont let STOP;
	private int 		BlockedCounter=0;
	private float		BustedCounter=0.0f;
	private float		OnRoofCounter=0.0f;
	public int			IsPlayer=0;
	public int			IsPolice=0;
	public int			VehicleIndex=0;
	public int 			PlayerOnRoof=0;
	private float 		VehicleSpeed;
	private float		RealSteer;
	private float 		AngleDifference;
	private float 		TargetDistance;
	/// <summary>
	/// Exponentially smoothed copy of the target's forward direction, used to place the lead point
	/// ahead of the target.
	/// </summary>
	private Vector3 		oldvector;
	/// <summary>
	/// Nearest point found by the last FindDistanceToSegment call; only x and z are set by
	/// projection.
	/// </summary>
	private Vector3		closest;
	/// <summary>
	/// Drive direction multiplier: 1 forward, -1 reverse, and 0 in mode 5 when no arrow key is
	/// held; it multiplies throttle and motor torque.
	/// </summary>
	private int			Drive=1;

	public	int		TrackDirection;
	public 	float	TrackAzimuth;
	
	// for PLAYER ONLY
	public	static	float PlayerSpeed=0.0f;
	public	static	float OrbitCamRotateX=0.0f;
	public	static	float OrbitCamRotateY=0.0f;
	
	public static int IsPlayerPolice=0;
	/// <summary>
	/// Writes the shared wanted level; -1 is used by Terminate to switch pursuit off.
	/// </summary>
	public static void SetWantedLevel (int WL) {
		WantedLevel=WL;
	}
	
	public static 	int EnemyCount=0;
	public static int WantedLevel=-1;
	
	// shared counters
	public	int		EnemyMode				= 0;			// 0 = off	1 = Fixed 	2 = Hunt
	private int		IsSireneActive			= 0;			// flag
	public float	MaxSpeed				= 40;			// limit
	public float	SpeedFactor				= 1.0f;
	public float	OutOfRangeDistance		= 400;
	public float	DistanceMode2To3		= 100;
	private static float PlayerRoadPosX=0.0f;
	private static int		PlayerTrackPointIndex	= -1;
	private static int		OldPlayerTrackPointIndex= -1;
	private static int		PlayerTrackDirection	= -1;
	public static  int		CopsNear				= 0;

	/// <summary>
	/// Every non-player instance adds itself here in Start, so a car's VehicleIndex equals its
	/// position in this list plus one.
	/// </summary>
	public static List<CopCar> Cars = new List<CopCar>();				// Neighbours
	public static List<RoadBlockLocation> RoadBlockLocations = new List<RoadBlockLocation>();
	
	// lights
	public GameObject StopLightRL;
	public GameObject StopLightRR;
	public GameObject RotationLight1;
	public GameObject RotationLight2;
	public GameObject FrontLight1;
	public GameObject FrontLight2;
	public GameObject Sirene;
	public AudioSource sirenesound;
	
	private int		SireneActivated		=1;
	private bool	LastFirePress;
	private GameObject fireTouchPad;	
	
	private static float GlobalLastRespawnTime=0.0f;
	private static float GlobalLastRespawnAngle=0.0f;
	private static Vector3 GlobalLastRespawnPos;
	private static int GlobalLastRespawnVehicleIndex=-1;
	private float LastRespawnTime=0.0f;
	
	// Vehicle data
	public float Health						= 100.0f;
	public float DamageFactor				= 3.0f;
	public List<GameObject> Wheels			= new List<GameObject>();
	
	private float LastMinDistance;
	/// <summary>
	/// Static results written only by the player's Update each frame, so they hold last frame's
	/// values for other readers.
	/// </summary>
	public static float NearestCop=10000.0f;
	public static int AllowGlobalRespawn=1;
	public static float PlayerVerticalOffsetFromTrack;
	public  static float NearestEnemyAngle=1;
	public 	static float NearestEnemyDistance=2;
	public static int DebugMode = 0;
	
	public int CanRespawn = 2;

	/// <summary>
	/// Retries the button lookup once, a tenth of a second later, for when the button is not yet in
	/// the scene when the player's Start runs.
	/// </summary>
	IEnumerator FindSireneButton () {
		DebugLog("WaitFindSireneButton");
		yield return new WaitForSeconds(0.1f);
		fireTouchPad = GameObject.Find("_SireneButton");
	}

	/// <summary>
	/// DebugMode 1 logs every message, and DebugMode 2 logs only on frames whose number is a
	/// multiple of 100, to thin out per-frame spam.
	/// </summary>
	public static void DebugLog(string s) {
		if (DebugMode==1)
		{
			Debug.Log(s);
		}
		if (DebugMode==2 && Time.frameCount%100==0)
		{
			Debug.Log(s);
		}
	}

	/// <summary>
	/// Logs on any positive DebugMode, with no frame filtering.
	/// </summary>
	public static void DebugLogError(string s) {
		if (DebugMode>0)
		{
			Debug.Log(s);
		}
	}

	/// <summary>
	/// Start gives up early when _Roads is missing, which leaves WorldRoadManager null so Update
	/// does nothing; when _Main is missing it also returns before the car is added to Cars.
	/// </summary>
	void Start () {

		BustedCounter=0.0f;
		OnRoofCounter=0.0f;

		GameObject objRoads				= GameObject.Find("_Roads");    
		if(objRoads==null ) {
			DebugLogError("Cannot find Road object");
			return; 
		}
		
		WorldRoadManager				= objRoads.GetComponent<RoadManager>();
		if( WorldRoadManager==null) {
			DebugLogError("Cannot find Road object manager");
		}
		// The static police flag is cleared by every instance's Start, so it is shared state reset
		// per spawned car.
		IsPlayerPolice=0;
		// Find mission control
		if (MissionManager==null) {
			GameObject objMain				= GameObject.Find("_Main");
			if(objMain==null ) {
				DebugLogError("Cannot find Main object");
				return;
			}
			MissionManager					= objMain.GetComponent<MissionControl>();
		}
		
		// The player gets VehicleIndex -1 and is never placed in Cars, which keeps the nearest-cop
		// loops from measuring it against itself through the list.
		if (IsPlayer==1) {
			VehicleIndex=-1;
	
			fireTouchPad = GameObject.Find("_SireneButton");
			if (fireTouchPad==null) {
				DebugLog("SireneSound: Cannot find sirene button 1st time!");
				StartCoroutine(FindSireneButton());
			}
		}
		else {
			Cars.Add(this);
			// Count is read after Add, so the first car gets 1, the second 2, and so on.
			VehicleIndex=Cars.Count;
			DebugLog("Center of mass first: "+GetComponent<Rigidbody>().centerOfMass);
			DebugLog("Center of mass: "+GetComponent<Rigidbody>().centerOfMass);
			EventText=string.Empty;
		}
	}
		
	/// <summary>
	/// Distance in the XZ plane from pt to segment p1-p2. It projects pt onto the line as parameter
	/// t, clamped to the ends. Example: p1=(0,_,0), p2=(10,_,0), pt=(4,_,3) gives t=0.4,
	/// closest=(4,pt.y,0) and returns 3.
	/// </summary>
	public float FindDistanceToSegment(Vector3 pt,Vector3 p1,Vector3 p2)
    {
		closest.y=pt.y;
        float dx = p2.x - p1.x;
        float dz = p2.z - p1.z;
        // A zero-length segment would divide by zero in t, so the distance to p1 is returned
        // instead.
        if ((dx == 0) && (dz == 0))
        {
            // It's a point not a line segment.
            closest = p1;
            dx = pt.x - p1.x;
            dz = pt.z - p1.z;
            return Mathf.Sqrt(dx * dx + dz * dz);
        }
        // Calculate the t that minimizes the distance.
        float t = ((pt.x - p1.x) * dx + (pt.z - p1.z) * dz) / (dx * dx + dz * dz);
        // See if this represents one of the segment's
        // end points or a point in the middle.
        if (t < 0)
        {
            // t below 0 means the projection falls before p1, so p1 is the nearest point.
            closest.x = p1.x;
			closest.z = p1.z;
            dx = pt.x - p1.x;
            dz = pt.z - p1.z;
        }
        else if (t > 1)
        {
            // t above 1 means the projection falls past p2, so p2 is the nearest point.
            closest.x = p2.x;
            closest.z = p2.z;
            dx = pt.x - p2.x;
            dz = pt.z - p2.z;
        }
        else
        {
            // For t in [0,1] the nearest point is the projection itself, e.g. t=0.4 on a 10-unit
            // segment lies 4 units from p1.
            closest.x = p1.x + t * dx;
			closest.z = p1.z + t * dz;
            dx = pt.x - closest.x;
            dz = pt.z - closest.z;
        }
        return Mathf.Sqrt(dx * dx + dz * dz);
    }
	
	/// <summary>
	/// Linear scan over SortedCenterFrom using full 3D distance; the winning distance is kept in
	/// LastMinDistance. It returns -1 if every point is 100000 or more units away.
	/// </summary>
	int GetNearestTrackPoint(Vector3 point) {
		if(WorldRoadManager!=null && WorldRoadManager.SortedCenterFrom!=null && WorldRoadManager.SortedCenterFrom.Count>0) 
		{	
			int NearestPoint=-1;
			float MinDis=100000.0f;
			for(int i=0; i<WorldRoadManager.SortedCenterFrom.Count; i++) {
				float curdist=Vector3.Distance(point,WorldRoadManager.SortedCenterFrom[i]);
				if (curdist<MinDis) {
					NearestPoint=i;
					MinDis=curdist;
				}
			}
			LastMinDistance=MinDis;
			return NearestPoint;
		}
		// A missing manager or an empty list falls back to index 0, not -1.
		return 0;
	}
	
	void OnGUI(){
	}
	
	/// <summary>
	/// Takes the dot of (normal x A) with B, whose sign tells which side of A vector B lies on
	/// around normal. With normal=up and A=(0,0,1), the cross gives (1,0,0), so B to the right of A
	/// is positive.
	/// </summary>
	public static float SignedDotProduct(Vector3 vectorA, Vector3 vectorB, Vector3 normal)
	{
	  Vector3 perpVector = Vector3.Cross(normal, vectorA);
	  float dot = Vector3.Dot(perpVector, vectorB);
	  return dot;
	}
	
	
	/// <summary>
	/// A car counts as alive only with EnemyMode above 0 and Health of at least 1, so a car at 0.5
	/// health already counts as dead.
	/// </summary>
	public static void CheckEnemyHealth() {
		int LiveEnemies=0;
		for (int i=0; i<Cars.Count; i++) {
			if (Cars[i].EnemyMode>0 && Cars[i].Health>=1) {
				LiveEnemies++;
			}
		}
		DebugLog("LiveEnemies="+LiveEnemies);
		if (LiveEnemies==0) {
			// The level is finalized through the first car's MissionControl reference.
			Cars[0].MissionManager.FinalizeLevel();
		}
	}
	
	/// <summary>
	/// Matches cars by GameObject name, so every car sharing that name takes the damage.
	/// </summary>
	public static void AddDamage(string name,float Value) {
        DebugLog("Add Damage "+name+" Cars="+Cars.Count);
		for (int i=0; i<Cars.Count; i++) {
            DebugLog(Cars[i].gameObject.name);
            if (Cars[i].gameObject.name==name) {
				// Damage is scaled per car: Value 10 with DamageFactor 3 removes 30 health.
				Cars[i].Health-=Value*Cars[i].DamageFactor;
				// Health is clamped at zero, and each hit that leaves it at zero re-runs the
				// live-enemy check.
				if (Cars[i].Health<=0) {
					Cars[i].Health=0;
					CheckEnemyHealth();
				}
                DebugLog(" - object found at index "+i+" health="+Cars[i].Health.ToString("0")+"%");
            }
		}
	}
	
	/// <summary>
	/// Stops every listed car and turns off its beacons, front lights and siren object; each of
	/// those light references must be assigned.
	/// </summary>
	static public void Terminate() {
		Debug.LogError("Terminate");
		SetWantedLevel(-1);
		for (int i=0; i<Cars.Count; i++) {
			Cars[i].Mode=0;
			Cars[i].IsSireneActive=0;
			Cars[i].RotationLight1.GetComponent<Renderer>().enabled=false;
			Cars[i].RotationLight2.GetComponent<Renderer>().enabled=false;
			Cars[i].FrontLight1.GetComponent<Renderer>().enabled=false;
			Cars[i].FrontLight2.GetComponent<Renderer>().enabled=false;
			Cars[i].Sirene.SetActive (false);

		}
	}
	
	// Update is called once per frame
	void Update () {
		// Per-frame locals: MustBrake is a brake code applied after the mode logic, SteerValue is
		// the requested steer in degrees, and MaxSpeedDyn is a speed cap that patrol lowers on
		// sharper angles.
		float SteerMultiplier=0.0f;
		float SteerValue=0.0f;
		float TargetSpeed=0.0f;
		int MustBrake=0;
		float MaxSteer=55.0f;
		float 	dot=0.0f;
		float 	angle=0.0f;
		float 	MaxSpeedDyn=MaxSpeed;
		// Without a road manager nothing below runs, including the player's bookkeeping.
		if (WorldRoadManager==null) {
			return;
		}
		
			// Target not set - look for player
		if (Time.timeSinceLevelLoad < 5 && targetVehicle == null)
		{
		   // For the first five seconds after load, a missing target is looked up by the name
		   // Player each frame.
		   targetVehicle = GameObject.Find("Player");
		}


		string number = "-";

		if (targetVehicle != null)
		{
			number = targetVehicle.name;
		}

		DebugLog("Frame="+Time.frameCount+" Mode="+Mode+" IsPlayer="+IsPlayer+" Target="+number);
		
		// The player branch only does bookkeeping; all input writing to the controller is in the
		// non-player branch.
		if (IsPlayer==1) {
			// if player vehicle is on roof
			if (transform.up.y<0.2) {
				// up.y below 0.2 means the car is tilted more than about 78 degrees, i.e. on its
				// side or roof.
				OnRoofCounter+=Time.smoothDeltaTime;
				DebugLog("Player is on a roof "+OnRoofCounter+" sec");
				// The reset needs five continuous seconds on the roof and only happens while
				// WantedLevel is 0 or below.
				if (OnRoofCounter>=5.0f && PlayerOnRoof==0 && WantedLevel<=0) {
					PlayerOnRoof=1;
					OnRoofCounter=0.0f;
					DebugLog("Reset car pos - it's on a roof");
					int ptIndex=-1;
					float ptDistance=100.0f;
                    // Finds the nearest road start point within 100 units; if none is that close,
                    // the position is left as it is.
                    for (int i=0;i<WorldRoadManager.PointsFrom.Count;i++) {
						float dist=Vector3.Distance(WorldRoadManager.PointsFrom[i],transform.position);
						if (dist<ptDistance) {
							ptIndex=i;
							ptDistance=dist;
						}
					}
					float roadAngle=0.0f;
					if (ptIndex>=0) {
						transform.position=WorldRoadManager.PointsFrom[ptIndex] + new Vector3(0,2,0);
						float DiffX=WorldRoadManager.PointsFrom[ptIndex].x-WorldRoadManager.PointsTo[ptIndex].x;
						float DiffZ=WorldRoadManager.PointsFrom[ptIndex].z-WorldRoadManager.PointsTo[ptIndex].z;
						roadAngle=Mathf.Atan2(DiffZ,DiffX);
					}
					// Atan2 is taken on PointsFrom minus PointsTo; negating it and subtracting 90
					// degrees gives a Unity yaw whose forward vector points from PointsFrom toward
					// PointsTo. With no point found, the yaw is -90.
					float Eul=-roadAngle*180.0f/3.14159f-90;	
					Vector3 euler = new Vector3(0,Eul,0);
					Quaternion fromTo=Quaternion.Euler(euler);
					transform.rotation=fromTo;
					// Zeroing both velocities stops the flipped car from carrying spin or speed
					// into the new pose.
					GetComponent<Rigidbody>().angularVelocity=Vector3.zero;
                    GetComponent<Rigidbody>().velocity = Vector3.zero;
					PlayerOnRoof = 0;
				}
				
				
			} else {
				OnRoofCounter=0.0f;
			}
			
			PlayerSpeed=GetComponent<Rigidbody>().velocity.magnitude;
			
			Rigidbody rb=GetComponent<Rigidbody>();
			
			string text="Player:"+rb.velocity.magnitude.ToString("0")+"/"+PlayerSpeed+"  Busted counter:"+BustedCounter.ToString()+" Cars Count:"+Cars.Count+" Wanted:"+WantedLevel;
			CopsNear=0;
			NearestCop=10000.0f;
			NearestEnemyDistance=10000.0f;
			
			// One pass fills NearestCop over all cars, counts cars within 23 units as near cops,
			// and tracks the closest car with EnemyMode above 0.
			for(int i=0; i<Cars.Count; i++) {
				if (Cars[i]!=this) {
					float dist=Vector3.Distance(transform.position,Cars[i].transform.position);
					if (dist<NearestCop) {
						NearestCop=dist;
					}
					if (dist<23) {
						 text=text+" C"+i+" "+(dist).ToString("0")+"m; ";
						CopsNear++;
					}
					if (Cars[i].EnemyMode>0) {
						float enemyDist=Vector3.Distance(transform.position,Cars[i].transform.position);
						if (enemyDist<NearestEnemyDistance) {
							NearestEnemyDistance=enemyDist;
							// World bearing of the enemy in degrees, shifted by the main camera's
							// yaw and 90 degrees so it is relative to the camera view.
							NearestEnemyAngle=Mathf.Atan2(Cars[i].transform.position.z-transform.position.z,Cars[i].transform.position.x-transform.position.x)*180.0f/Mathf.PI+MissionControl.MainCameraObjectEulerY-90.0f;
						}
					}
				}	
			}
			// The busted timer resets only when no cop is near; if cops are near but the player is
			// fast, it holds its value.
			if (CopsNear==0) {
				BustedCounter=0;
			}
			if (CopsNear>0 && WantedLevel>0 && PlayerSpeed<2) {
				BustedCounter+=Time.smoothDeltaTime;
				// More than 7 seconds stopped (under 2 speed) near a cop while wanted fails the
				// level.
				if ( BustedCounter>7.0f ) {
					MissionManager.FailLevel("You are busted");
				}
			}
			
			text=text+" NearCops="+CopsNear;
		}
		else 
		{
			DebugLog("Cop return");
			// An enemy that is upside down, or moving under 0.1 speed, for ten straight seconds is
			// treated as destroyed.
			if (EnemyMode>0) {
				if (transform.up.y<0.2 || GetComponent<Rigidbody>().velocity.magnitude<0.1f) {
					OnRoofCounter+=Time.smoothDeltaTime;
					if (OnRoofCounter>=10.0f) {
						Health=0;
						OnRoofCounter=0.0f;
						CheckEnemyHealth();
					}
				} else {
					OnRoofCounter=0.0f;
				}
			}
			
			
            Vector3 RelPos = Vector3.zero;
			if (targetVehicle!=null) {
				// Target measures are only refreshed while a target exists; otherwise last frame's
				// values stay in the fields.
				TargetSpeed=targetVehicle.GetComponent<Rigidbody>().velocity.magnitude;
				TargetDistance=Vector3.Distance(transform.position,targetVehicle.transform.position);
				RelPos = transform.InverseTransformPoint(targetVehicle.transform.position);
				AngleDifference=Vector3.Angle(transform.forward,targetVehicle.transform.forward);
				DebugLog("TargetSpeed="+TargetSpeed+" TargetDistance="+TargetDistance);
			}
			Rigidbody rb=GetComponent<Rigidbody>();
			
            VehicleSpeed = rb.velocity.magnitude;
			Vector3 RoadDiff=Vector3.zero;
		
			// патруль
			float roadAngle				= Vector3.Angle (transform.forward, RoadDiff);
			if (Mode == 3)
			{
				MustMove=1;
				// The patrol speed cap falls by one per degree of road angle but never goes below
				// 17.
				MaxSpeedDyn = MaxSpeed - roadAngle;
				if (MaxSpeedDyn<17.0f) {
					MaxSpeedDyn=17.0f;
				}
				if (roadAngle>12.0f && VehicleSpeed>MaxSpeedDyn && Mode==3 && EnemyMode==0) {
					Debug.DrawLine(transform.position,transform.position+new Vector3(0,10.0f,0),Color.red);
					MustBrake=5;
				}
			}
			
			DebugLog("Frame="+Time.frameCount+" Mode2="+Mode);
			// Mode 0 asks for full brake; the shared brake code later can still overwrite it.
			if (Mode == 0) {
				target.brakeInput=1;
				target.throttleInput=0;
			}

		 	// Mode 4 holds the car braked until the target is within 100 units and either drives
		 	// faster than 30 or is already wanted; then it raises WantedLevel to 1 and switches to
		 	// chase.
		 	if (Mode == 4)
			{
				// Chase to level 2
				if (TargetDistance<100 && TargetSpeed>30 && WantedLevel>=0) {
					WantedLevel=1;
					Mode=2;
				}
				// Frase to level 2
				if (WantedLevel==1 && TargetDistance<100) {
					Mode=2;
				}
				
           		MustBrake=1;
			}
			// active patrol mode
            if (Mode == 3)
            {
				 // Patrol lasts one frame: it switches to chase and returns before any brake,
				 // steer or respawn code runs.
				 Mode=2;
				 return;
            }
			
			// winding to the point

			if (Mode == 1)
			{

				// Mode 1 drives the front wheels with fixed torque until MaxSpeed is reached.
				if (GetComponent<Rigidbody>().velocity.magnitude<MaxSpeed) {
					FL.motorTorque=400;
					FR.motorTorque=400;
				} else {
					FL.motorTorque=0;
					FR.motorTorque=0;
				}
				SteerValue = transform.position.x / 10.0f;
				SteerValue=0;
				// left to the target
				if (transform.position.x < -3)
				{
					// do we look to left?
					if (transform.forward.x <= 0)
					{
						// A small steer of plus or minus 2 is set only when the car is more than 3
						// units from x=0 and facing further away from it.
						SteerValue = -2.0f;
					}
				}
				if (transform.position.x > 3)
				{
					if (transform.forward.x >= 0)
					{
						SteerValue = 2.0f;
					}
				}
			}

			// Chase mode steers toward a lead point ahead of the target and detours around
			// obstacles found by raycasts.
			if (Mode == 2 && targetVehicle!=null)
			{
				CurrPos=transform.position;
				NextPos=targetVehicle.transform.position;

				MustMove=1;
				// While WantedLevel is 1, a target farther than DistanceMode2To3 drops the car
				// back to patrol.
				if (WantedLevel==1 && TargetDistance>DistanceMode2To3) {
					Mode=3;				
				}
				
				if (WantedLevel==-1) {
					DebugLog("Wanted level is off");
				}

				DebugLog("AngleDifference="+AngleDifference+" RelPos.z="+RelPos.z);
				if ( (RelPos.z > 0 && AngleDifference>120)   ) {
					NextPos = targetVehicle.transform.position+targetVehicle.transform.forward*TargetSpeed*0.5f;
				}
				else {
					float shiftTargetPoint=-1.0f;
					NextPos=targetVehicle.transform.position+targetVehicle.transform.forward*shiftTargetPoint;
				}
				
				// Smoothing rate is 4 per second: at 60 fps the delta is about 0.067, so oldvector
				// moves about 6.7% toward the target's forward each frame.
				float delta=Time.smoothDeltaTime*4;
				oldvector.x+= delta*(targetVehicle.transform.forward.x-oldvector.x);
				oldvector.y+= delta*(targetVehicle.transform.forward.y-oldvector.y);
				oldvector.z+= delta*(targetVehicle.transform.forward.z-oldvector.z);
				
				// The lead distance is half the target speed, capped by the distance to it. A
				// target at 30 speed and 10 units away gives min(15,10)=10 units ahead.
				float mul=TargetSpeed*0.5f;
				if (mul>TargetDistance) {
					mul=TargetDistance;
				}
				NextPos=targetVehicle.transform.position+oldvector*mul;
				
				Color col=Color.green;
				
				int LocalBlocker=0;
				
				float lenToNextPos=Vector3.Distance(transform.position,NextPos);
				if (Time.frameCount%100==0) {
					DebugLog(""+Time.frameCount+") Distance="+lenToNextPos);
				}
				RaycastHit checkHit;
				// The ray starts 1 unit up and stops 10 units short of the lead point, so hits
				// near the end, such as the target itself, are not counted as blockers.
				if (Physics.Raycast(transform.position+Vector3.up,NextPos-transform.position,out checkHit,lenToNextPos-10.0f))
				{
					if (Time.frameCount%100==0) {
					DebugLog(""+Time.frameCount+") In front of car_"+VehicleIndex+" is "+checkHit.collider.name+" on distance "+checkHit.distance+" turn right");
					}
					col=Color.red;
					Debug.DrawLine(checkHit.point,checkHit.point+Vector3.up*20,col);
					LocalBlocker=1;
				}
				Debug.DrawLine(transform.position,NextPos,col);
			
				// When blocked, up to four detour points are tried in order: sideways +0.2, -0.2,
				// +0.5 and -0.5 of the target distance. The first one whose path CheckPath finds
				// clear becomes NextPos; if none is clear, the lead point stays.
				if (LocalBlocker==1) {
					
				
				Vector3 diff=targetVehicle.transform.position-transform.position;
				// Crossing the target direction with up gives a horizontal perpendicular, used as
				// the sideways offset axis.
				Vector3 side=Vector3.Cross(diff,Vector3.up);
				side.Normalize();
				
				float diffDist=diff.magnitude;
				int CheckResult=0;
				
				float dDist=0.5f;
				Vector3 TargetPathPoint=Vector3.zero;
				
				// Candidates sit halfway to the target and 1 unit up. For a target 40 units away,
				// the small offsets are 8 units to each side and the large ones 20.
				TargetPathPoint=transform.position+dDist*diffDist*diff.normalized+Vector3.up+0.2f*diffDist*side;
				CheckResult=CheckPath(transform.position+Vector3.up,TargetPathPoint,targetVehicle.transform.position+Vector3.up);
				if (CheckResult==1) {
					NextPos=TargetPathPoint;
				}
				if (CheckResult==0) {
					TargetPathPoint=transform.position+dDist*diffDist*diff.normalized+Vector3.up-0.2f*diffDist*side;
					CheckResult=CheckPath(transform.position+Vector3.up,TargetPathPoint,targetVehicle.transform.position+Vector3.up);
					if (CheckResult==1) {
						NextPos=TargetPathPoint;
					}
				}
				
				if (CheckResult==0) {
					TargetPathPoint=transform.position+dDist*diffDist*diff.normalized+Vector3.up+0.5f*diffDist*side;
					CheckResult=CheckPath(transform.position+Vector3.up,TargetPathPoint,targetVehicle.transform.position+Vector3.up);
					if (CheckResult==1) {
						NextPos=TargetPathPoint;
					}
				}
				if (CheckResult==0) {
					TargetPathPoint=transform.position+dDist*diffDist*diff.normalized+Vector3.up-0.5f*diffDist*side;
					CheckResult=CheckPath(transform.position+Vector3.up,TargetPathPoint,targetVehicle.transform.position+Vector3.up);
					if (CheckResult==1) {
						NextPos=TargetPathPoint;
					}
				}
				}
				
				Debug.DrawLine(targetVehicle.transform.position,NextPos,Color.yellow);
                
				Debug.DrawLine(CurrPos, NextPos, Color.white);
                Vector3 dirNextPosCurrPos = new Vector3(
                    NextPos.x - CurrPos.x, NextPos.y
                        - CurrPos.y, NextPos.z - CurrPos.z);
                
				float DistanceToTarget=Vector3.Distance(NextPos,CurrPos);
				dot = Vector3.Dot(dirNextPosCurrPos,-transform.right);
				angle = Vector3.Angle(dirNextPosCurrPos, transform.forward);
                dot=1;
				Debug.DrawLine(transform.position,transform.position+transform.right,Color.blue);
				Debug.DrawLine(transform.position,transform.position+transform.forward*2,Color.blue);
				
				Vector3 s=Vector3.Cross(dirNextPosCurrPos,transform.forward);
				if (s.y>0) {
					dot=-1;
				}
				
				// The turn side comes from NextPos in local space: positive x (to the right) gives
				// dot -1, which after the two negations below yields a positive steer.
				RelPos = transform.InverseTransformPoint(NextPos);
				dot=1;
				if (RelPos.x>0) {
					dot=-1;
				}
                

				if (angle > 180) angle -= 180;
				if (angle < -180) angle += 180;

				// Detect which direction to drive - backwards or forward
				SteerMultiplier=Mathf.Sign(dot)*angle;
				
				// Reverse ends once the lead point is within 15 degrees of straight ahead.
				if (Drive<0 && Mathf.Abs(SteerMultiplier)<15.0f) {
					Drive=1;
                    if (DebugMode==1)
                    {
                        DebugLog(Time.frameCount + " - Drive front");
                    }
				}
				
				int MustHandBrake=0;
				MaxSteer=55.0f;
				// Requests past 55 degrees are clamped and set brake code 6, which brakes hard,
				// pulls the handbrake and cuts throttle above 10 speed.
				if (SteerMultiplier<-MaxSteer) {
					SteerMultiplier=-MaxSteer;
                    DebugLog("Limit steer left");
					MustBrake=6;
				}
				if (SteerMultiplier>MaxSteer) {
					SteerMultiplier=MaxSteer;
                    DebugLog("Limit steer right");
					MustBrake=6;
	    		}
				// While reversing, steer is forced to full lock in one direction, -55 after
				// negation.
				if (Drive==-1) {
					SteerMultiplier=MaxSteer;
				}
				SteerValue=-SteerMultiplier;
				Debug.DrawLine(transform.position,transform.position+transform.forward*3+transform.right*3*SteerValue/90,Color.cyan);
				if (DebugMode==1)
				{

                DebugLog("Angle="+angle+" Dot="+dot+ 
                  " Steer="+SteerValue+" Dist="+DistanceToTarget+
				  " maxSteer="+MaxSteer+" Handbrake="+MustHandBrake+
                    " MustBrake="+MustBrake+
					" Sign="+Mathf.Sign(dot)+" Drive="+Drive);
				}
				// Throttle is full below MaxSpeed times SpeedFactor and zero above it; multiplying
				// by Drive turns it into reverse throttle when Drive is -1.
				target.throttleInput=0;
				if ( GetComponent<Rigidbody>().velocity.magnitude< MaxSpeed*SpeedFactor ) {
					target.throttleInput=1;
				}
				target.throttleInput*=Drive;

				
            }

            // Manual mode: arrow keys set Drive and a 40-degree steer, and torque goes straight to
            // all four wheels. MustMove is 0 here, so the stuck check cannot flip Drive.
            if (Mode == 5) {
					Drive=0;
					MustMove=0;
					MustBrake=0;
					SpeedFactor=1;
					// By keys
					MaxSteer=45;
					
					if (Input.GetKey(KeyCode.UpArrow)) {
						Drive=1;
					}
					
					if (Input.GetKey(KeyCode.DownArrow)) {
						Drive=-1;
					}
					
					if (Input.GetKey(KeyCode.LeftArrow)) {
						SteerValue=-40;
						if (SteerValue<-MaxSteer) {
							SteerValue=-MaxSteer;
						}
					}
					
					if (Input.GetKey(KeyCode.RightArrow)) {
						SteerValue=40;
						if (SteerValue>MaxSteer) {
							SteerValue=MaxSteer;
						}
					}
					
					FL.motorTorque=400*Drive*SpeedFactor;
					FR.motorTorque=400*Drive*SpeedFactor;
					RL.motorTorque=400*Drive*SpeedFactor;
					RR.motorTorque=400*Drive*SpeedFactor;
			}
		
        // Brake and handbrake are cleared each frame, so only the brake codes below and zero
        // health apply them.
        target.brakeInput = 0; // 0 =Off;  1 = Full
        target.handbrakeInput = 0; // 0 =Off;  1 = Full

        if (MustBrake != 0) DebugLog("Must brake=" + MustBrake);

		// Codes 1, 10 and 12 brake at any speed, codes 2 to 5 only above 10 speed, and code 6 also
		// pulls the handbrake and cuts throttle.
		if (MustBrake == 1 || MustBrake==10 || MustBrake==12) {

            target.brakeInput = 1; Debug.DrawLine(transform.position, transform.position + transform.up * 100, Color.yellow);
            if (DebugMode == 1)
            {
                DebugLog("BRAKE TO SLOW--");
            }
        }

        if (MustBrake == 2 & VehicleSpeed > 10) {
            target.brakeInput = 1;
            if (DebugMode == 1)
            {
                DebugLog("BRAKE TO SLOW--");
            }
        }

        if (MustBrake == 3 & VehicleSpeed > 10) 
        {
            target.brakeInput = 1;
        }

     	if (MustBrake==4 & VehicleSpeed>10) {
			target.brakeInput=1;
		}
		
		if (MustBrake==5 & VehicleSpeed>10) {
			target.brakeInput=1;
		}

		if (MustBrake == 6 & VehicleSpeed > 10)
        {
            target.brakeInput = 1;
            target.handbrakeInput = 1;
            target.throttleInput = 0;
            Debug.DrawLine(transform.position, transform.position + transform.up * 100, Color.red);

        }

        // A destroyed car is held with both brakes regardless of mode.
        if (Health <= 0)
        {
            target.brakeInput = 1;
            target.handbrakeInput=1;
            if (DebugMode == 1)
            {
                DebugLog("HEALTH OFF - BRAKE TO SLOW--");
            }
		}

        // A car that must move but stays below 0.02 speed reverses its Drive once more than 5 such
        // frames have been counted, to back out of an obstacle.
        if (MustMove == 1 && VehicleSpeed < 0.02f)
        {
            if (DebugMode == 1)
            {
                DebugLog(Time.frameCount + " - Vehicle blocked");
            }

            BlockedCounter++;
            if (BlockedCounter > 5)
            {
                Drive = -Drive;
                BlockedCounter = 0;
                if (DebugMode == 1)
                {
                    DebugLog(Time.frameCount + " - Invert drive");
                }
            }
        }

        // Steer smoothing - not to twist
        float MaxStep = 10;

        // Steer changes by at most 10 degrees per frame, except that small targets under 10 are
        // applied at once. Going from 0 to 55 takes 10, 20, 30, 40, 50, 55 over six frames.
        if (Mathf.Abs(SteerValue) < MaxStep)
        {
            RealSteer = SteerValue;
        }
        else
        {
            if (RealSteer < SteerValue)
            {
                RealSteer += MaxStep;
                if (RealSteer > SteerValue)
                {
                    RealSteer = SteerValue;
                }
            }
            else if (RealSteer > SteerValue)
            {
                RealSteer -= MaxStep;
                if (RealSteer < SteerValue)
                {
                    RealSteer = SteerValue;
                }
            }
        }

        // Brake lights follow the brake code, so they light even when the code's speed condition
        // keeps the actual brake off; StopLightRR must be set whenever StopLightRL is.
        if (StopLightRL != null)
        {

            if (MustBrake > 0)
            {
                StopLightRL.GetComponent<Renderer>().enabled = true;
                StopLightRR.GetComponent<Renderer>().enabled = true;
            }
            else
            {
                StopLightRL.GetComponent<Renderer>().enabled = false;
                StopLightRR.GetComponent<Renderer>().enabled = false;
            }
        }

		DebugLog("!!!!!! "+Time.frameCount+" Steer "+SteerValue+" RealSteer "+RealSteer);
        // The steer angle is normalised by the 55-degree lock and clamped to the controller's
        // -1..1 range.
        target.steerInput = RealSteer/55.0f;
			
		if (target.steerInput<-1) {
				target.steerInput=-1;
			}
			
			if (target.steerInput>1) {
				target.steerInput=1;
			}
	
		// respawn control
		if (CanRespawn==2) {
			// A car whose target comes within 100 units or goes beyond 2000 moves from state 2 to
			// 1, marking it as able to respawn.
			if (TargetDistance<100 || TargetDistance>2000) {
				CanRespawn=1;
				if (DebugMode==1)
				{
					DebugLog("VEHICLE INDEX="+VehicleIndex+" NOW CAN RESPAWN TargetDistance="+TargetDistance+" OutOfRangeDistance="+OutOfRangeDistance);
				}
			}
		}
		
		// Once the player's track index passes 80% of the center points, global respawning is
		// switched off for every car.
		if (PlayerTrackPointIndex>WorldRoadManager.SortedCenterFrom.Count*0.8f) {
			AllowGlobalRespawn=0;
		}
		}
	}
	
	/// <summary>
	/// Returns 1 when both legs p1 to p2 and p2 to p3 are free of raycast hits, else 0.
	/// </summary>
	private int CheckPath(Vector3 p1,Vector3 p2,Vector3 p3) {
		// Each leg is shortened by 10 units so hits in the last stretch before a waypoint or the
		// target are ignored.
		float dist1=Vector3.Distance(p1,p2)-10.0f;
		float dist2=Vector3.Distance(p2,p3)-10.0f;
		
		RaycastHit hit;
		
		if (Physics.Raycast(p1,p2-p1,out hit,dist1) || Physics.Raycast(p2,p3-p2,out hit,dist2)) {
			Debug.DrawLine(p1,p2,Color.red);
			Debug.DrawLine(p2,p3,Color.red);
			return 0;
		}
		Debug.DrawLine(p1,p2,Color.green);
		Debug.DrawLine(p2,p3,Color.green);
		return 1;		
	}
} // End of class
