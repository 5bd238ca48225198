/*
 * On a collision, if this object is tagged Enemy and any contact point pairs two Enemy-tagged
 * colliders, reports damage to the MissionControl on the _Main object.
 */
using UnityEngine;

public class EnemyDamage : MonoBehaviour 
{	

	public AudioClip Sound;

	//If an enemy collides into another enemy, deal damage to another enemy
	void OnCollisionEnter(Collision collision)
	{
		if (this.gameObject.tag == "Enemy") 
		{
			GameObject _Main = GameObject.Find("_Main");					
			MissionControl m_Missioncontrol = _Main.GetComponent<MissionControl>();
			
			int contacts = 0;
			for (int i = 0; i < collision.contacts.Length;i++)
			{
				if (collision.contacts[i].thisCollider.tag == "Enemy" && collision.contacts[i].otherCollider.tag == "Enemy")
				{
					contacts = 2;
				}
			}
			
			if (contacts == 2)
			{
				// Damage is negative and twice the relative impact speed, so a speed of 3 passes
				// -6 to HitEnemy.
				m_Missioncontrol.HitEnemy(-collision.relativeVelocity.magnitude * 2f);
				
				Debug.Log("!!--Hit " + collision.impactForceSum + " :::: " + this.gameObject.name + "(" + this.gameObject.tag + ") to " + collision.gameObject.name + " (" + collision.gameObject.tag + ") " + collision.relativeVelocity.magnitude.ToString());
				
			
				
				
			}
		}
	}
}
