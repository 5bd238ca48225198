/*
 * Moves a vehicle along the road graph of the RoadManager on _Roads. Start snaps the vehicle to
 * the nearest node in PointsFrom and seeds a four-point window: prevtarget, lasttarget, target,
 * nexttarget. Update1 advances the curve parameter t, sliding the window one node along NextPoint
 * whenever t passes 1, while Spline5 or Spline6 places and turns the vehicle on the curve from
 * lasttarget to target. A collision with the player or a GameController sets DrivingMode 0;
 * Update1 restores mode 1 five seconds later.
 */
using UnityEngine;

public class VehicleAI : MonoBehaviour {
	
	int Frame=0;
	int DrivingMode=1;
	int PosIndex;
	float rot;
	float t;
	Vector3 target;
	Vector3 lasttarget;
 
	Vector3 prevtarget;
	Vector3 nexttarget;
	float LastDrivingTime;
	RoadManager WorldRoadManager;
	void Start() {
		GameObject go=GameObject.Find("_Roads");
		if(go==null) {
			Debug.LogError("Cannot find Road object");
		}
		WorldRoadManager=go.GetComponent<RoadManager>();
		if(WorldRoadManager==null) {
			Debug.LogError("Cannot find Road component");
		}
		Debug.Log(WorldRoadManager.PointsFrom.Count);
		// PosIndex stays -1 if there are no nodes or none is nearer than 1000000.
		float MinDist=1000000;
		PosIndex=-1;
		// Find nearest point
		for(int i=0;i<WorldRoadManager.PointsTo.Count;i++)
		{
			float Dist=Vector3.Distance(this.transform.position,WorldRoadManager.PointsFrom[i]);
			if(Dist<MinDist)
			{
					MinDist=Dist;
					PosIndex=i;
	
			}	
		}
		if(PosIndex>=0)
		{
			target=WorldRoadManager.PointsFrom[PosIndex];
			// Keeps the node's x and z but places the vehicle at height 1.5.
			this.transform.position=new Vector3(target.x,1.5f,target.z);
		}
		else
		{
			Debug.LogError("Cannot find nearest road node");
		}
		// Invented neighbours on the x axis (+2 and +1 behind, -1 ahead) give the first curve four
		// points, so the first segment runs from target.x+1 back to target.
		lasttarget=new Vector3(target.x+1,target.y,target.z);
		prevtarget=new Vector3(target.x+2,target.y,target.z);
		nexttarget=new Vector3(target.x-1,target.y,target.z);
	}
	
	
	
 /// <summary>
 /// Catmull-Rom segment from p2 to p3 with p1 and p4 as neighbours: the control points p2+(p3-p1)/6
 /// and p3-(p4-p2)/6 become cubic coefficients, so t=0 gives p2 and t=1 gives p3. Only x and z are
 /// used, and the body is moved through the Rigidbody at height 1.0. Returns t advanced by
 /// 2*deltaTime for the caller to store.
 /// </summary>
 float Spline5(Vector3 p, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float t)
 {
     double alpha = 1.0 / 6;
    
     //With P0 = (x0,y0) and so on. Where P1 is the starting, and P2 is the ending point.
     double xd = 3 * (p2.x + ((p3.x - p1.x) * alpha) - p2.x);
     double xc = 3 * (p3.x - (p4.x - p2.x) * alpha - (p2.x + ((p3.x - p1.x) * alpha))) - xd;
     double xb = p3.x - p2.x - xd - xc;
    
     //With P0 = (x0,y0) and so on. Where P1 is the starting, and P2 is the ending point.
     double yd = 3 * (p2.z + ((p3.z - p1.z) * alpha) - p2.z);
     double yc = 3 * (p3.z - (p4.z - p2.z) * alpha - (p2.z + ((p3.z - p1.z) * alpha))) - yd;
     double yb = p3.z - p2.z - yd -yc;
     
     float t2=t+0.2f;
     
     float posx = (float)(xb * t * t * t + xc * t * t + xd * t + p2.x);
     float posz = (float)(yb * t * t * t + yc * t * t + yd * t + p2.z);;
     
     float posx2 = (float)(xb * t2 * t2 * t2 + xc * t2 * t2 + xd * t2 + p2.x);
     float posz2 = (float)(yb * t2 * t2 * t2 + yc * t2 * t2 + yd * t2 + p2.z);;
     
     float a = Mathf.Atan2(posz2 - posz, posx2 - posx);
     
     
     
     // Converts the x–z angle to Unity yaw, where 0 faces +z and 90 faces +x: a direction of +z
     // gives a=π/2, so rot=0.
     float rot =(-a*180/3.14159f+90);
     GetComponent<Rigidbody>().MovePosition(new Vector3(posx, 1.0f, posz));
     
     Vector3 newDir = new Vector3(0, rot, 0);
			        
			                                          
					Quaternion q = Quaternion.Euler( newDir );
 					GetComponent<Rigidbody>().MoveRotation (q);
     
     
     // Every segment takes 0.5 s whatever its length. At 60 fps, t gains about 0.033 per frame, or
     // about 30 frames per segment.
     t = t + 2.0f*Time.deltaTime;
     return t;

 }
  /// <summary>
  /// Same curve and heading as Spline5, but it writes transform.position and rotation directly
  /// instead of going through the Rigidbody.
  /// </summary>
  float Spline6(Vector3 p, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float t)
 {
     double alpha = 1.0 / 6;
    
     //With P0 = (x0,y0) and so on. Where P1 is the starting, and P2 is the ending point.
     double xd = 3 * (p2.x + ((p3.x - p1.x) * alpha) - p2.x);
     double xc = 3 * (p3.x - (p4.x - p2.x) * alpha - (p2.x + ((p3.x - p1.x) * alpha))) - xd;
     double xb = p3.x - p2.x - xd - xc;
    
     //With P0 = (x0,y0) and so on. Where P1 is the starting, and P2 is the ending point.
     double yd = 3 * (p2.z + ((p3.z - p1.z) * alpha) - p2.z);
     double yc = 3 * (p3.z - (p4.z - p2.z) * alpha - (p2.z + ((p3.z - p1.z) * alpha))) - yd;
     double yb = p3.z - p2.z - yd -yc;
     
     float t2=t+0.2f;
     
     float posx = (float)(xb * t * t * t + xc * t * t + xd * t + p2.x);
     float posz = (float)(yb * t * t * t + yc * t * t + yd * t + p2.z);;
     
     float posx2 = (float)(xb * t2 * t2 * t2 + xc * t2 * t2 + xd * t2 + p2.x);
     float posz2 = (float)(yb * t2 * t2 * t2 + yc * t2 * t2 + yd * t2 + p2.z);;
     
     float a = Mathf.Atan2(posz2 - posz, posx2 - posx);
     
     
     
     float rot =(-a*180/3.14159f+90);
     this.transform.position=new Vector3(posx,1.0f,posz);
     
     Vector3 newDir = new Vector3(0, rot, 0);
			        
			                                          
					Quaternion q = Quaternion.Euler( newDir );
 					this.transform.rotation=q;
     
     
     t = t + 2.0f*Time.deltaTime;
     return t;

 }
 
 
  
	void Update1() {
			Frame++;
			// Fixed at 3, so of the driving branches only the Spline6 one runs.
			int AIMethod=3;
			
			if(DrivingMode==1 && AIMethod==1)
			{
				// Subtracting 1 keeps the overshoot; the window then slides one node along
				// NextPoint, which needs a valid PosIndex.
				if(t>1)
				{
					t=t-1;
					PosIndex=WorldRoadManager.NextPoint[PosIndex];
					prevtarget=lasttarget;
					lasttarget=target;
					target=WorldRoadManager.PointsFrom[PosIndex];
					int IDX2=WorldRoadManager.NextPoint[PosIndex];
					nexttarget=WorldRoadManager.PointsFrom[IDX2];
				}
				t=Spline5(this.transform.position,prevtarget,lasttarget, target,nexttarget,t);
				
			}
			if(DrivingMode==1 && AIMethod==3)
			{
				if(t>1)
				{
					t=t-1;
					PosIndex=WorldRoadManager.NextPoint[PosIndex];
					prevtarget=lasttarget;
					lasttarget=target;
					target=WorldRoadManager.PointsFrom[PosIndex];
					int IDX2=WorldRoadManager.NextPoint[PosIndex];
					nexttarget=WorldRoadManager.PointsFrom[IDX2];
				}
				t=Spline6(this.transform.position,prevtarget,lasttarget, target,nexttarget,t);
				
			}
			else if (DrivingMode==1 && AIMethod==2)
			{
		
				// Heading from the body to target; the body moves along it at a constant 15 units
				// per second.
				float dirx=Mathf.Atan2(target.z-GetComponent<Rigidbody>().position.z, target.x-GetComponent<Rigidbody>().position.x);
	
		
			
		
		
			
			
	
				float dirx2=Mathf.Atan2(target.z-lasttarget.z, 
			target.x-lasttarget.x);
		
				
				// Yaw of the segment from lasttarget to target, normalised to 0..360; rot then
				// turns toward it by 0.5 degrees per call.
				float rot2=(-dirx2*180/3.14159f+90);
		
				if(rot2<0) { rot2+=360;}
				if(rot2>360) { rot2-=360;}
		
		
		
				float delta=Mathf.Abs(rot2-rot);
		
				if(delta>10) { delta=10; }
		
				if(rot<rot2) { rot+=0.5f; }
				else if(rot>rot2) { rot-=0.5f; }
		
		
				
		
		
				float speed=15;
				float speedx=speed*Mathf.Cos(dirx);
		
				float speedx3=speed*Mathf.Sin(dirx);
				
				
				Vector3 speed2=new Vector3(speedx,0,speedx3);
		
				float CurLocation=Mathf.Atan2(this.transform.forward.z, this.transform.forward.x)*180/3.14159f;
		
		
		
		
		
				if(CurLocation<0) { CurLocation+=360;}
				if(CurLocation>360) { CurLocation-=360;}
		
				GetComponent<Rigidbody>().MovePosition(GetComponent<Rigidbody>().position+speed2*Time.deltaTime);
				Vector3 newDir = new Vector3(0, rot, 0);
				Quaternion q = Quaternion.Euler( newDir );
 				GetComponent<Rigidbody>().MoveRotation (q);
				
				
				
				
				// Within 2 units of target in the x–z plane, the window advances to the next node.
				float dist=Vector3.Distance(new Vector3(GetComponent<Rigidbody>().position.x,0,GetComponent<Rigidbody>().position.z),new Vector3(target.x,0,target.z));
			
				if(dist<2f)
				{
							Debug.Log("Get next");
							PosIndex=WorldRoadManager.NextPoint[PosIndex];
					prevtarget=lasttarget;
					lasttarget=target;
							target=WorldRoadManager.PointsFrom[PosIndex];
					int IDX2=WorldRoadManager.NextPoint[PosIndex];
					nexttarget=WorldRoadManager.PointsFrom[IDX2];
							Debug.Log("P0: "+prevtarget);
							Debug.Log("P2: "+lasttarget);
							Debug.Log("P3: "+target);
						Debug.Log("P4: "+nexttarget);
						}
	
			}	
			if(DrivingMode==0)
			{
				// DrivingMode 0 lasts until five seconds of fixed time have passed since the last
				// player or GameController collision.
				if(Time.fixedTime>(LastDrivingTime+5))
				{
						DrivingMode=1;
				}
			}
			if(DrivingMode==1)
			{
			}
	}
	
		
		void OnCollisionEnter(Collision collision) {
		if(collision.gameObject.tag == "Player" || collision.gameObject.tag == "GameController")
		{
			Debug.Log("Disable AI");
			DrivingMode=0;
			LastDrivingTime=Time.fixedTime;
			  // Non-kinematic, so physics moves the body while the AI is off.
			  GetComponent<Rigidbody>().isKinematic=false;
			
		}
		if(collision.gameObject.tag != "Untagged") {
		
			Debug.Log("Collision "+collision.impactForceSum+" :::: "+this.gameObject.name+"("+this.gameObject.tag+") to "+collision.gameObject.name);
		}
	}
		
		
}
