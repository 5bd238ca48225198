/*
 * Deactivates itself when any collider enters its trigger.
 */
using UnityEngine;

public class WaterBall : MonoBehaviour {

	void OnTriggerEnter (Collider other) {
	this.gameObject.active=false;
	}
	
}
