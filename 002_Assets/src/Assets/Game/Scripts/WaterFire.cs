/*
 * Each collider entering the trigger lowers the particle startSize by SprinkleFactor. Below zero,
 * the object is destroyed, and MissionControl on _Main finalizes the level for Checkpoint 0;
 * otherwise it runs that checkpoint and sets TimeLimit to GameTime plus 300.
 */
using UnityEngine;

public class WaterFire : MonoBehaviour {

	int Frame=0;
	public int Checkpoint=0;
	public float SprinkleFactor=0.03f;
	public string CheckpointText="Well done! Now return back to firestation.";
	void OnTriggerEnter (Collider other) {
		Frame++;
		Debug.Log(Frame.ToString()+" !!!!!!!!!!!!!!!!!!Trigger: "+other.name+" "+other.tag);
		
		
		ParticleSystem ps=(ParticleSystem)this.gameObject.GetComponent(typeof(ParticleSystem));
	
		ps.startSize-=SprinkleFactor;
		if(ps.startSize<0) {
			Destroy(this.gameObject);
						GameObject go3=GameObject.Find("_Main");
					
							MissionControl mc=go3.GetComponent<MissionControl>();
			if(Checkpoint==0) {
				mc.FinalizeLevel();
			}
			else {
				mc.OnCheckpoint(Checkpoint,CheckpointText,1,false);
				mc.TimeLimit=300+mc.GameTime;
			}
		}
			
	}
}
