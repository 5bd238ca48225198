/*
 * Moves a vehicle at 15 units per second along its local x axis. Once its world x falls more than
 * 50 behind the player, it teleports 150 ahead and turns 180 degrees. A static counter shared by
 * every instance alternates the z lane between 247 (even counts, starting at 0) and 253.
 */
using UnityEngine;

public class MoveVehicle : MonoBehaviour
{
	public float distanceTraveled = 0;

	MissionControl myMS;

	static int LastLane = 0;

	void Start()
	{
		GameObject mainObject = GameObject.Find ("_Main");
		Debug.Log ("Got player:" + mainObject.name);
		myMS = (MissionControl)mainObject.GetComponent ("MissionControl");

	}
	// Update is called once per frame
	void Update ()
	{
		transform.Translate (15 * Time.deltaTime, 0, 0);

		var posX = myMS.PlayerPos.x;

		if (transform.position.x < posX - 50) {

			// move to opposite side
			var	newLane = 253.0f;
			if (LastLane % 2 == 0) {
				newLane = 247.0f;
			}

			transform.position = new Vector3 (posX + 150, transform.position.y, newLane);
			GetComponent<Rigidbody> ().rotation = Quaternion.Euler (new Vector3 (0, 180, 0));

			LastLane ++;
		}
	}

}
