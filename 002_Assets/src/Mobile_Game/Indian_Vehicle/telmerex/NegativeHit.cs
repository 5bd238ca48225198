/*
 * On the first collision with an object tagged "Player", adds one hit to the MissionControl on
 * "_Main". The IsHitted flag limits each instance to a single hit.
 */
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
			GameObject mainObject = GameObject.Find ("_Main");
			MissionControl myMissionControl = (MissionControl)mainObject.GetComponent( "MissionControl");

			if (IsHitted == 0) {
				IsHitted = 1;
				myMissionControl.AddHit (1);
				Debug.Log("Add hit");
			}
		}

	}
}
