/*
 * Hides or restores this object's meshes based on the player's distance. Start caches every
 * MeshFilter in the hierarchy together with its mesh. Every 50 updates, Update measures the flat
 * XZ distance to MissionControl.PlayerPos. Beyond LodDistance, it clears the meshes. Within
 * LodDistance, it puts the cached meshes back. CurrentLod prevents reassigning the meshes when the
 * state has not changed.
 */
using UnityEngine;

public class LevelOfDetail : MonoBehaviour 
{
	private MissionControl MainMissionControl;
	private GameObject MainObject;
	private int Frame;
	
	public float LodDistance = 100.0f;
	
	System.Collections.Generic.List<Transform> MeshTransform = new System.Collections.Generic.List<Transform>();
	System.Collections.Generic.List<Mesh> MeshList = new System.Collections.Generic.List<Mesh>();
	int CurrentLod = 1;
	
	void Start()
	{
		// Random.Range with ints excludes 50, so the first check comes 1 to 49 updates in,
		// staggering objects that use this script.
		Frame = Random.Range(1,50);
		CurrentLod = 1;

		MainObject = GameObject.Find ("_Main");
			
		if(MainObject != null)
		{
			MainMissionControl = MainObject.GetComponent<MissionControl> ();
		}
		
		// GetComponentsInChildren includes this object's own Transform, so a root mesh is cached
		// too; MeshTransform and MeshList stay index-aligned.
		Transform[] AllMeshTransforms = GetComponentsInChildren<Transform>();
		
        if (AllMeshTransforms != null)
        {
          foreach (Transform t in AllMeshTransforms)
          {
            if (t != null)
			{
				MeshFilter Filter = (MeshFilter)t.GetComponent( typeof( MeshFilter ) );
				if (Filter != null)
				{
					MeshTransform.Add (t);
					MeshList.Add (Filter.mesh);
				}
			}
          }
        }
		
	}
	void Update () 
	{
		if (Frame >= 50)
		{
			Frame = 0;
			float Dist = Vector2.Distance (
							new Vector2(MainMissionControl.PlayerPos.x,MainMissionControl.PlayerPos.z),
							new Vector2(this.gameObject.transform.position.x,this.gameObject.transform.position.z) );

			// A distance exactly equal to LodDistance matches neither branch, leaving the meshes
			// unchanged.
			if (Dist < LodDistance && CurrentLod != 1)
			{
				for (int i = 0; i < this.MeshTransform.Count; i++)
				{
					((MeshFilter)this.MeshTransform[i].GetComponent( typeof( MeshFilter ) )).mesh = this.MeshList[i];
				}
				CurrentLod = 1;
				
			} else if (Dist > LodDistance && CurrentLod != 0)
			{
				for (int i = 0; i < this.MeshTransform.Count; i++)
				{
					((MeshFilter)this.MeshTransform[i].GetComponent( typeof( MeshFilter ) )).mesh = null;
				}
				CurrentLod =  0;
			}
		}
		
		Frame++;
	}
}
