/*
 * The first collision with a Player-tagged object plays Sound at the camera and calls AddValue(1)
 * on the MissionControl of _Main. IsHitted blocks repeats.
 */
using UnityEngine;

public class TouchBonus : MonoBehaviour {

	public AudioClip Sound;
	int IsHitted;
	void OnCollisionEnter(Collision collision) {
		if(collision.gameObject.tag == "Player" && IsHitted==0) {
			IsHitted=1;
		AudioSource.PlayClipAtPoint(Sound, Camera.main.transform.position);
			GameObject go=GameObject.Find("_Main");
	
			
			Debug.Log("Got:"+go.name);
			MissionControl mc=go.GetComponent<MissionControl>();
			mc.AddValue(1);
		}
	}

}
