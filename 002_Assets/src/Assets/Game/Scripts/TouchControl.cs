/*
 * Turns taps into clicks: each frame, the first touch that began this frame and whose raycast hits
 * this object tints it white and sends it OnMouseDown.
 */
using UnityEngine;
using System;
public class TouchControl : MonoBehaviour {
		public AudioClip Sound;
		public float speed = 0.1F;
		/// <summary>
		/// Static, so all instances share one 50 ms gap: once any instance accepts a touch, every
		/// instance ignores new ones until the gap has passed.
		/// </summary>
		public static DateTime LastTouch=DateTime.MinValue;
		void Update ()
		{
						
			
				if (Input.touches.Length>0) {
						RaycastHit hit;
						hit = new RaycastHit ();
						int hitted = 0;
						for (int i=0; i<Input.touchCount; i++) {
								if (Input.GetTouch (i).phase.Equals (TouchPhase.Began)) {
										Ray ray = Camera.main.ScreenPointToRay (Input.GetTouch (i).position);
										;

										if (hitted == 0 && Physics.Raycast (ray, out hit)) {
												TimeSpan ts = DateTime.Now - LastTouch;
												if (hit.transform.gameObject == this.gameObject && ts.TotalMilliseconds > 50) {
					
														this.GetComponent<Renderer> ().material.color = Color.white;
														
														hitted = 1;
														LastTouch = DateTime.Now;
													hit.transform.gameObject.SendMessage ("OnMouseDown");
												}
										}
								}
						}

				} else {
				}
		}
	
	
	 
	
}
