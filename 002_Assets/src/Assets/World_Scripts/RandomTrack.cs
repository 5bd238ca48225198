/*
 * Exposes public integer, float and bool settings (seed, element counts, modes, heights,
 * positions) with inspector defaults, and has no behaviour of its own, since Start is empty.
 */
using UnityEngine;

public class RandomTrack : MonoBehaviour
{
    public int Mode = 0;
    
    public bool UseTerrainHeight = false;

    public int FirstElement = 0;

	public int HomePos = -1;
	public int HomeElement = 0;

	public int RandomSeed = 1;

	public int ElementsNum = 50;

	public bool UseEndMode = true;
	public float HeightStart = 50.0f;
	public float HeightDeviation = 5.0f;
	public int StartMode = 5;
	public int EndMode = 5;
	public int EndPos = 47;
	public int EndElement = 2401;
	public int FinalElement= 2312;

	public int MaxElementsInMode = 4;

	// Use this for initialization
	void Start () {
		
	}
}
