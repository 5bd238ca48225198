/*
 * Holds a vehicle's crash and respawn state. Start sets HalfLength. For non-player vehicles
 * outside Mode 10, it also gathers wheel objects, makes the collider a trigger, sizes the vehicle
 * from its BoxCollider and sets Status 1. OnCollisionEnter raises CopCar's wanted level, reports
 * damage for Enemy contacts, flags respawns, and stops a non-player vehicle hit by the player or a
 * GameController.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class VehicleTrigger : MonoBehaviour {
	public int IsPlayer=0;
	public int Status=0;
	public int Mode=0;
	public int IsCop=0;
	public int Crashed=0;
	public int ForceRespawn=0;	
  	public int Drive=1;
  	public int Action=2;
  	public float Speed=0.0f;
  	public float CrashTime=0.0f;
  	public float HalfLength=0.0f;
  	public float Mass=2000;
  	public float MaxSpeed=10.0f;
  	public bool WheelsVisible=false;
  	public float VehicleLength=5.0f;
  	public float RelX=0.0f;
  	public float RelY=0.0f;
  	public Vector3 LastPos= new Vector3(0,0,0);
  	/// <summary>
  	/// Static, shared by every instance; set to the other collider's position on a
  	/// player–GameController crash where neither name contains Cop.
  	/// </summary>
  	public static Vector3 LastCrashPos= new Vector3(0,-10000,0);
  	public GameObject Target;
	public GameObject Target2;
  	public Rigidbody Body;
  	public List<GameObject> Wheels = new List<GameObject>();
  /// <summary>
  /// Static count of Start and OnTriggerEnter11 calls across all instances.
  /// </summary>
  private	static int Frame=0;

		public Vector3 w1=new Vector3(0,0,0);
		public Vector3 w2=new Vector3(0,0,0);

	void Start()
	{

	 Frame++;
	  // Player vehicles skip wheel collection and keep Status 0.
	  if(IsPlayer==1) {
	  	HalfLength=VehicleLength*0.5f;
	  	return;
	  }
	  if(Mode==10) {
	  	
	  		return;
	  }
	  
	        // Also returns this object's own transform. Names containing Wheel match
	        // case-sensitively: RearWheelL matches, but wheel does not.
	        Transform[] Children=this.gameObject.GetComponentsInChildren<Transform>();
	   		Wheels.Clear();
	   		if(Children!=null)
	        foreach(Transform obj in Children) {

	        		string nm=obj.name;
		        int IDX=nm.IndexOf("Wheel");
		        
		        	if(IDX>= 0 ) {
	        		 Wheels.Add(obj.gameObject);
		 			}
	    	}
	    	this.gameObject.GetComponent<Collider>().isTrigger=true;
	    	BoxCollider bc=(BoxCollider)this.gameObject.GetComponent(typeof(BoxCollider));

	    	// Requires a BoxCollider; a depth of 4.4 gives HalfLength 2.2.
	    	VehicleLength=bc.size.z;
	    	HalfLength=VehicleLength*0.5f;
			Status=1;
	    	SetVisible(true);
	}
	void SetVisible(bool Visible){
		    		for(int i=0;i<Wheels.Count;i++)
		    		{
		    			Wheels[i].GetComponent<Renderer>().enabled=Visible;
		    		}
	
	}	
	void OnCollisionEnter(Collision collision) {
		
		// && binds before ||, so Player hitting Police and Police hitting Player both match.
		if(this.gameObject.tag=="Player" && collision.gameObject.tag=="Police" ||this.gameObject.tag=="Police" && collision.gameObject.tag=="Player"   )
		{
			
				if(CopCar.WantedLevel>=0 && CopCar.IsPlayerPolice==0)
			{
				CopCar.SetWantedLevel(1);
			}
		}
		
		// Damage is 0.2 of the relative speed (15 gives 3), filed under the Enemy's name; Enemy
		// against Enemy reports both names.
		if(this.gameObject.tag != "Untagged" && collision.gameObject.tag=="Enemy")
		{
		  	if(collision.gameObject!=null) {
		  	CopCar.AddDamage(collision.gameObject.name, collision.relativeVelocity.magnitude*0.2f);
		  	}
		}
		if(this.gameObject.tag=="Enemy" && collision.gameObject.tag!="Untagged" && this.gameObject.tag !=null)
		{
			CopCar.AddDamage(this.gameObject.name , collision.relativeVelocity.magnitude*0.2f);
				
					
		}
		if(this.gameObject.tag=="Player" && collision.gameObject.tag=="GameController" && IsPlayer==0 && CopCar.IsPlayerPolice==0 ||
		collision.gameObject.tag=="Player" && this.gameObject.tag=="GameController" && IsPlayer==0 && CopCar.IsPlayerPolice==0
				) {
					// A Cop name on either side only sets ForceRespawn 2 and returns, skipping the
					// crash handling below.
					if(this.gameObject.name.IndexOf("Cop")>=0 ||
					collision.gameObject.name.IndexOf("Cop")>=0)
		{
				Debug.Log("---------------------------------FORCE RESPAWN 2");		
			ForceRespawn=2;
			return;
			}
			else {
				Debug.Log("---------------------------------FORCE RESPAWN 3 - Cops Near: "+CopCar.NearestCop);
				LastCrashPos=collision.transform.position;
				}
					
		}
				// Player vehicles are never stopped by the code below.
				if(IsPlayer==1) return;
		if(collision.gameObject.tag == "Player" || collision.gameObject.tag == "GameController") {
			Drive=2;
			Action=0;
			Speed=0;
			Crashed=1;
			if(GetComponent<Rigidbody>()!=null) GetComponent<Rigidbody>().useGravity=true;
			// The crashed vehicle gets gravity and layer 9; CrashTime is in seconds since level
			// load.
			this.gameObject.layer=9;
			CrashTime=Time.timeSinceLevelLoad;
		}

  	}
   
  /// <summary>
  /// Status 1 gives a solid 2.2×1.8×6.6 collider and Status 2; if no Rigidbody exists, it also adds
  /// a continuous one of mass 3000 and sets Drive 0. Status 2 just sets Drive 0. A GameController
  /// other gets the same treatment with mass 2000 at Status 1, with its Status left unchanged, or
  /// Drive 0 at Status 2.
  /// </summary>
  void OnTriggerEnter11(Collider other) {
			Frame++;
		  Debug.Log(Frame.ToString()+" !!!!!!!!!!!!!!!!!!Trigger: "+other.name+" "+other.tag);
		  if(Status==1) {// On Hop
		  	this.gameObject.GetComponent<Collider>().isTrigger=false;
		  	BoxCollider bc=(BoxCollider)this.gameObject.GetComponent(typeof(BoxCollider));
		  	bc.size=new Vector3(2.2f,1.8f,6.6f);
		  	
            Status=2;
            Debug.Log("Hop");
            if(this.gameObject.GetComponent<Rigidbody>()==null)
            {
	            Rigidbody rb=this.gameObject.AddComponent<Rigidbody>();
	            rb.mass=3000;
	            rb.isKinematic=false;
		            rb.drag=0;
		
		  	rb.collisionDetectionMode=CollisionDetectionMode.Continuous;
		  	
		  	Drive=0;
		  }
		  }
		  else if(Status==2) {
		  	Debug.Log("Collision!");
		  	Drive=0;
			}
		  if(other.gameObject.tag=="GameController") {
 		  		  
		  	VehicleTrigger vt=null;
		  	vt=other.gameObject.GetComponent<VehicleTrigger>();
		  	if(vt.Status==1)
		  	{
		  		other.gameObject.GetComponent<Collider>().isTrigger=false;
		  		
		  		if(other.gameObject.GetComponent<Rigidbody>()==null)
		  		{
			  		Rigidbody rb=other.gameObject.AddComponent<Rigidbody>();
			  		rb.mass=2000;
			  		rb.isKinematic=false;
		  	rb.collisionDetectionMode=CollisionDetectionMode.Continuous;
		  	rb.drag=0;
		  		
		  		}
		  		BoxCollider bc=(BoxCollider)other.gameObject.GetComponent(typeof(BoxCollider));
		  		bc.size=new Vector3(2.2f,1.8f,6.6f);
		  		
		  		Debug.Log("Meet with cop");
			}
		  	else
		  	if(vt.Status==2)
		  	{
		  		vt.Drive=0;
		  	}
		  }
		  else
		  {
		  		Debug.Log("Meet with player");
		  }
	}
}
