/*
 * Applies collision damage when this object is tagged "Player". Each contact's tags decide whether
 * the hit counts as a player hit (health lost), an enemy hit, or nothing, and vibration is
 * controlled by a stored preference.
 */
using UnityEngine;

public class PlayerDamage : MonoBehaviour {

	public AudioClip Sound;

	private bool OptionVibrate = false;

	/// <summary>
	/// PlayerPrefs stores the flag as an int, and only 1 means true.
	/// </summary>
	static bool GetBool(string name)
	{
		int val = PlayerPrefs.GetInt(name);
		if (val == 1) return true;
		else return false;
	}
	/// <summary>
	/// Checks HasKey first, so a missing key yields defaultValue instead of GetInt's 0.
	/// </summary>
	static bool GetBool(string name, bool defaultValue)
	{
		if (PlayerPrefs.HasKey(name))
		{
			return GetBool(name);
		}
		return defaultValue;
	}

	// Use this for initialization
	void Start () {
		// Load options
		OptionVibrate = GetBool ("OptionVibrate", false);
		print ("Player damage - Option vibrate: " + OptionVibrate);
	}
	
	void OnCollisionEnter( Collision collision )
	{
		if (this.gameObject.tag == "Player") {

			// Load data
			GameObject mainObject = GameObject.Find ("_Main");

			if (mainObject == null)
				return;

			MissionControl myMissionControl = (MissionControl)mainObject.GetComponent ("MissionControl");

			print ("ttt (" + collision.contacts.Length + ")" + collision.impactForceSum + " :::: " + this.gameObject.name + "(" + gameObject.tag + ") to " + collision.gameObject.name +
			" (" + collision.gameObject.tag + ") " + collision.relativeVelocity.magnitude);

			var hitType = 0;

			// Later checks override earlier ones, both within a contact (Respawn over Enemy over
			// Player) and across contacts. For contacts [Enemy, Player], the final type is 1.
			for (var i = 0; i < collision.contacts.Length; i++) {
				if (collision.contacts [i].thisCollider.tag == "Player" || collision.contacts [i].otherCollider.tag == "Player") {
					hitType = 1;				
				}
				if (collision.contacts [i].thisCollider.tag == "Enemy" || collision.contacts [i].otherCollider.tag == "Enemy") {
					hitType = 2;		
				
				}
				if (collision.contacts [i].thisCollider.tag == "Respawn" || collision.contacts [i].otherCollider.tag == "Respawn") {
					hitType = 0;				
				}
			}

			// At a relative speed of 5, a player hit calls AddHealth(-5) and an enemy hit calls
			// HitEnemy(-30).
			if (hitType == 1) {
				// Hit player good
				myMissionControl.AddHealth (-collision.relativeVelocity.magnitude);
				if (OptionVibrate) Handheld.Vibrate ();
			} else if (hitType == 2) {
				// Hit enemy bad
				myMissionControl.HitEnemy (-collision.relativeVelocity.magnitude * 6);
			}
		}
	}
}
