/*
 * Checks that a vehicle has stopped on this marker. OnTriggerEnter records a vehicle collider.
 * Each Update measures the collider's planar distance, how fast that distance changes and its yaw
 * difference, and each qualifying frame raises the shared counter and turns the marker green. At
 * five qualifying frames, with PlayerSpeed under MinSpeed, it plays Sound and calls OnCheckpoint,
 * optionally first requiring a named load nearby. OnTriggerExit drops the collider.
 */
using UnityEngine;

public class TriggerEnter : MonoBehaviour {

	/// <summary>
	/// Static, so every marker shares one count. Any marker tracking a collider that is out of
	/// radius or moving resets it to zero.
	/// </summary>
	public static int FramesInCorrectPosition=0;
	public AudioClip Sound;
	public bool SoundPlayed;
	
	public static float PlayerCarSpeed=0;
	public static float PlayerCarSpeed2;
	public float AllowedRadius=1.0f;
	public float MinSpeed=1.0f;
	public float VehicleCentarMassOffset=0;
				public Material RedMaterial;
				public Material GreenMaterial;
				Collider LastCollider=null;
				TriggerEnter trig;
				public int ExpectedLoadQuantity=0;
				public string ExpectedLoadName=string.Empty;
				public GameObject ExpectedLoad;
				public string Text=string.Empty;
				public int Step=0;
				public int Function=0;
				public bool RequiresStop=true;
				
				
				
	  /// <summary>
	  /// Starts at 10000 so the first tracked frame computes a huge Speed and resets the counter
	  /// rather than advancing it.
	  /// </summary>
	  float LastDist=10000;
	
	  public GameObject maingo;
	 void Start() {
	  	maingo=GameObject.Find("_Main");
		SoundPlayed=false;
    trig=GetComponent<TriggerEnter>();
    GetComponent<Renderer>().sharedMaterial=trig.RedMaterial;
  }
  
  public int GetBeros() {
  	return 3;
  }
  void Update() {
  	TriggerEnter.PlayerCarSpeed2=500;
  	
  	if(LastCollider!=null)
  	{
  		// Distance in the x–z plane from the marker to a point VehicleCentarMassOffset ahead of
  		// the collider. A collider at (0,0,0) facing +z with offset 2 is measured from (0,0,2).
  		float Dist=Vector3.Distance(new Vector3(LastCollider.transform.position.x+VehicleCentarMassOffset*LastCollider.transform.forward.x,0,LastCollider.transform.position.z+VehicleCentarMassOffset*LastCollider.transform.forward.z),new Vector3(this.transform.position.x,0,this.transform.position.z));
	  		// This is the rate of change of that distance, so motion around the marker at constant
	  		// distance reads as zero.
	  		float Speed=Mathf.Abs((LastDist-Dist)/Time.deltaTime);
	  	
	  
	  	
	  	
	  	// DeltaAngle folds the yaw gap into 0..180, so 350 against 10 gives 20.
	  	float AngleDiff=Mathf.Abs(Mathf.DeltaAngle(LastCollider.transform.rotation.eulerAngles.y,this.transform.rotation.eulerAngles.y));
	  	if(Dist<AllowedRadius && Speed<1) {
				if(AngleDiff<15) {
					FramesInCorrectPosition++;
		  			GetComponent<Renderer>().sharedMaterial=trig.GreenMaterial;
				}
				
				else if(AngleDiff>135 && maingo!=null)
				{
					maingo.name="Turn around";
				}
			}
			else {
					GetComponent<Renderer>().sharedMaterial=trig.RedMaterial;
					FramesInCorrectPosition=0;
				}
				
					// Frames with AngleDiff between 15 and 135 neither raise nor reset the count,
					// so the five frames need not be consecutive.
					if(FramesInCorrectPosition>=5)
					{
							GameObject go=GameObject.Find("_Main");
					
							MissionControl mc=go.GetComponent<MissionControl>();
				
							GetComponent<Renderer>().sharedMaterial=trig.GreenMaterial;
							
							if(mc.PlayerSpeed<MinSpeed)
							{
								
								// MainBody and Box colliders can be tracked but complete the
								// checkpoint only when tagged Player.
								if(LastCollider.name=="Collider Base" || LastCollider.tag=="Player" || LastCollider.name=="bodyMain" )
								{
									
									if(Sound!=null && SoundPlayed==false) {
										AudioSource.PlayClipAtPoint(Sound, Camera.main.transform.position);
									}
									SoundPlayed=true;
										Debug.Log("Trigger event OnCheckpoint("+trig.Step+")");
									// 0 is a plain checkpoint; 1 also needs the object named
									// ExpectedLoadName within 15 units; other values do nothing.
									if(ExpectedLoadQuantity==0)
									{
										if(mc.OnCheckpoint(trig.Step, trig.Text,trig.Function,trig.RequiresStop)==1)
										{
											 // Any result other than 1 keeps the marker, so
											 // OnCheckpoint is called again on the next qualifying
											 // frame.
											 Destroy(this.gameObject);
											 Debug.Log("Destroy(gameObject)");
											 LastCollider=null;
											 return;
										 }
									}
									else if(ExpectedLoadQuantity==1)
									{ 
										  GameObject go4=GameObject.Find(ExpectedLoadName);
										  if (go4!=null)
										  {
										   float Dist2=Vector3.Distance(this.transform.position,go4.transform.position);
										   if(Dist2< 15)
											{
												Debug.Log("Load delivered to destination: Distance="+Dist2);
												if(mc.OnCheckpoint(trig.Step, trig.Text,trig.Function,trig.RequiresStop)==1)
												{
													 Destroy(this.gameObject);
													 Debug.Log("Destroy(gameObject)");
													 LastCollider=null;
													 return;
												 }
											}
											else
											{
												Debug.Log("FAIL LEVEL - Load is not delivered to destination: Distance="+Dist2);
												mc.FailLevel("Load is not delivered to destination");
												Debug.Log("Destroy(gameObject)");
												 Destroy(this.gameObject);
												LastCollider=null;
											}
										  }
										  else
										  {
										  	Debug.Log("Load cannot be found: Name="+ExpectedLoadName);	
										  }
									}
									else
									{
									
									}
						
			
								}
							}
					}
		
  		// Not reset on exit, so a later entry's first Speed compares against the last distance
  		// measured before that exit.
  		LastDist=Dist;
	}
	
  }

 
 void OnTriggerEnter(Collider other) {
 	if((other.name=="Collider Base" || other.name=="MainBody" || other.name=="bodyMain" || other.name=="Box")) {
 		LastCollider=other;
	  	
		Debug.Log("Current collider: "+other.name+" "+other.transform.rotation.eulerAngles.z+" "+other.transform.position.z);
						
		}
	}
  /// <summary>
  /// Leaving clears tracking and turns the marker red, but leaves the shared counter as it is.
  /// </summary>
  void OnTriggerExit(Collider other) {
  	if((other.name=="Collider Base" || other.name=="MainBody" || other.name=="bodyMain" || other.name=="Box")) {
	  	GameObject go=GameObject.Find("_Main");
		MissionControl mc=go.GetComponent<MissionControl>();
				
				GetComponent<Renderer>().sharedMaterial=trig.RedMaterial;
	  	LastCollider=null;
						
		}
  }
}
