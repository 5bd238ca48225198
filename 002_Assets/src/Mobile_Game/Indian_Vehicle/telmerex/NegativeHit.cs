using UnityEngine;

public class NegativeHit : MonoBehaviour {
	public AudioClip Sound;
	public static GUISkin skin;

	int IsHitted = 0;

	void OnCollisionEnter( Collision collision )
	{
		if(collision.gameObject.tag == "Player") 
		{
			// Score need to update
			GameObject player = GameObject.Find ("_Main");
			MissionControl myMissionControl = (MissionControl)player.GetComponent( "MissionControl");

			if (IsHitted == 0) {
				IsHitted = 1;
				myMissionControl.AddHit (1);
				Debug.Log("Add hit");
			}
		}

	}
}
