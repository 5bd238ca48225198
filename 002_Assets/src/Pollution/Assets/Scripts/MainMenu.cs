/*
 * Holds a game identification string; Start and Update do nothing.
 */
using UnityEngine;

	public class MainMenu : MonoBehaviour 
	{
		public string GameIdentification = "Game";
		
		void Start()
		{
			
		}
		
		void Update()
		{
			
					
		}
		
		

		
	}
