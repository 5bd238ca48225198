using UnityEngine;

public class MyPlatform : MonoBehaviour {

	public AudioClip Sound;

	public static int PlayerIsAlive = 1;

	// Use this for initialization
	void Start () {
		Debug.Log("Start my platform-------------------------");

		PlayerIsAlive = 1;
	}
	
	// Update is called once per frame
	void Update () {

		// Moves a fixed step per frame, so its speed follows the frame rate.
		transform.position += new Vector3 (-0.02f, 0, 0);

	}
}
