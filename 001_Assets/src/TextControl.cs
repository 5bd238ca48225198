/*
 * Drives a menu scene made of clickable 3D objects, each carrying this behaviour with a
 * ButtonFunction string that OnMouseDown dispatches on. Screens are separate areas of one scene,
 * and navigating between them moves the main camera to fixed positions. Static fields hold the
 * mission and level selection, settings and help state for every instance, and keep their values
 * when a level scene loads and the menu comes back. Settings are saved in PlayerPrefs and shown by
 * moving marker objects, while Start reads them back, adjusts the mission tables for GameName and
 * VersionType, and returns to level selection when a level was just played.
 */
using UnityEngine;
using System.Collections;
using Boo.Lang.Runtime;

[System.Serializable]
public class TextControl : MonoBehaviour
{
	/// <summary>
	/// Chooses the branch in OnMouseDown; a value matching no branch only plays the sound and logs.
	/// </summary>
	public string ButtonFunction = "Default";
	public AudioClip Sound;
	/// <summary>
	/// Per instance, not static; used only by the PrefsLoad and PrefsSave branches.
	/// </summary>
	public int LastLevel = 0;
	
    /// <summary>
    /// Set to 1 by LoadLevel just before a level scene loads; the next Start sees it and goes
    /// straight to the level-select screen.
    /// </summary>
    [System.NonSerialized]
	public static int IsLevelSelected = 0;
    [System.NonSerialized]
	public static int VisRange = 0;
    [System.NonSerialized]
	public static int VersionType = 3;
    [System.NonSerialized]
	public static int MissionIndex = 1;
    [System.NonSerialized]
	public static int MissionCount = 5;
    [System.NonSerialized]
	public static int LevelIndex = 1;
    [System.NonSerialized]
	public static int ReachedLevel = 1;
    [System.NonSerialized]
	public static string[] MissionNames = new string[]{"-", "Mafia driver", "Pickup driver", "Bus driver", "Police driver", "Ambulance driver"};
    [System.NonSerialized]
	public static int[] MissionDemoLevels = new int[]{0, 9, 9, 9, 9, 9};
    [System.NonSerialized]
	public static int[] MissionTotalLevels = new int[]{0, 9, 6, 9, 3, 3};
    [System.NonSerialized]
	public static int MenuControlType = 1;
    [System.NonSerialized]
	public static int SoundStatus = 1;
    /// <summary>
    /// 0 makes UpdateHelp prefix a "n/total" counter, as on the help screen; 1 makes it prefix
    /// "Hint:", as on the loading screen.
    /// </summary>
    [System.NonSerialized]
	private static int HelpMode = 0;
    /// <summary>
    /// 0 clears the help text; 1 to HelpNotesNum pick a note in UpdateHelp.
    /// </summary>
    [System.NonSerialized]
	private static int HelpNote = 1;
    [System.NonSerialized]
	private static int HelpNotesNum = 19;
    [System.NonSerialized]
	private static int IsStarted = 0;
    [System.NonSerialized]
	private static int Difficulity = 0;
    [System.NonSerialized]
	private static int Units = 0;
    [System.NonSerialized]
	private static string GameName = "Game";
	
	
	/// <summary>
	/// Level icon materials: index 0 for levels above the reached one, 1 for passed levels, 2 for
	/// levels beyond the demo limit, 3 for the reached level. Fewer than four entries leave the
	/// icon unchanged.
	/// </summary>
	public Material[] materials;
	
	public virtual void  Start (){
		// Clears the help text on every menu start; HelpNote 0 makes UpdateHelp write an empty
		// string.
		HelpMode = 0;
		HelpNote = 0;
		UpdateHelp();
		GetComponent<Renderer>().material.color = Color.white;
		
		Debug.Log("Start: " + IsLevelSelected);
		
		GameObject go;
		if(IsLevelSelected == 1)
		{
			go = null;
			Debug.Log("MissionIndex: " + MissionIndex);
			// Mission01 is parked back first, then the current mission card is brought forward, so
			// only one card sits in front; when MissionIndex is 1 the same object is moved forward
			// again.
			go = GameObject.Find("Mission01");
			go.transform.localPosition = new Vector3(0, 0.03040562f, -10.5f);
			go.transform.localScale = new Vector3(0.2777778f, 0.4315991f, 1);			
			if(MissionIndex<1)
				MissionIndex= MissionCount;
			go = GameObject.Find("Mission" + MissionIndex.ToString("00"));
			if(go == null)
				Debug.Log("cannot find menu object");
			go.transform.localPosition = new Vector3(0.03599421f, 0.06247282f, 0.5000001f);
			go.transform.localScale = new Vector3(0.2777778f, 0.4315991f, 1);
			
			// Same camera spot as the MissionPlay branch, the level-select screen.
			go = GameObject.Find("Main Camera");
			go.transform.position = new Vector3(148.7f, 10, -17);
			
			UpdateLevelIcons();
			
		}
		

		// Defaults apply on first run: touch control, automatic visibility, difficulty 3, units 1.
		// Every instance runs this Start, so the markers are placed more than once with the same
		// values.
		MenuControlType = PlayerPrefs.GetInt("ControlType", 1);
		VisRange = PlayerPrefs.GetInt("VisRange", 0);
		Difficulity = PlayerPrefs.GetInt("Difficulity", 3);
		Units = PlayerPrefs.GetInt("Units", 1);
		UpdateSoundLevel();
		UpdateSelectPos();
		UpdateSelectPos2();
		UpdateSelectPos3();
		UpdateSelectPos4();
		
		// Without a _Main object GameName keeps its last value, initially "Game".
		GameObject obj = GameObject.Find("_Main");
		if(obj!=null)
			GameName = ((MenuCore)(obj.GetComponent(typeof(MenuCore)))).GameName;
		// Bus uses three missions of nine levels each; entries 4 and 5 stay but MissionPlus and
		// MissionMinus now wrap at 3.
		if(GameName == "Bus")
		{
			MissionNames[1] = "Professional driver";
			MissionNames[2] = "Adrenaline driver";
			MissionNames[3] = "Football driver";
			MissionCount = 3;
			MissionTotalLevels[1] = 9;
			MissionTotalLevels[2] = 9;
			MissionTotalLevels[3] = 9;
		}
		
		obj = GameObject.Find("LabelQuitting");
		if(obj!=null)
		{
			TextMesh quitText = ((TextMesh)(obj.GetComponent(typeof(TextMesh))));
			// Lowers the demo limits, e.g. mission 2 then allows only levels 1 and 2.
			if(VersionType == 1)
			{
				quitText.text = "Get full version at Google Play!";
				MissionDemoLevels[1] = 3;
				MissionDemoLevels[2] = 2;
				MissionDemoLevels[3] = 3;
				MissionDemoLevels[4] = 1;
				MissionDemoLevels[5] = 1;
				if(GameName == "Bus")
				{
					MissionDemoLevels[1] = 3;
					MissionDemoLevels[2] = 3;
					MissionDemoLevels[3] = 3;
				}
			}
			if(VersionType == 2) //check for our new games...
			{
				quitText.text = "Check for our new games at Google Play!";
			}
			if(VersionType == 3)
			{
				quitText.text = "You have been playing DEVELOPMENT version!";
			}
		}
	}

    public virtual void UpdateSoundLevel()
    {
        // A stored value other than 0 or 1 leaves the listener volume as it was.
        SoundStatus = PlayerPrefs.GetInt("SoundSwitch", 1);
        if (SoundStatus == 0) AudioListener.volume = 0.0f;
        if (SoundStatus == 1) AudioListener.volume = 1.0f;
    }

    /// <summary>
    /// Moves the ControlSelect marker to the row for MenuControlType; a value outside 1 to 3 uses a
    /// spot between rows. Also refreshes the SoundSwitch label, which is why the sound toggle calls
    /// this method.
    /// </summary>
    public virtual void UpdateSelectPos()
	{
		float yPos = 0.16383f;
		if(MenuControlType == 1)
			yPos = 0.26383f;
		if(MenuControlType == 2)
			yPos = 0.10651f;
		if(MenuControlType == 3)
			yPos = -0.05202f;
		Debug.Log("MenuControlType " + MenuControlType);
		GameObject obj = GameObject.Find("ControlSelect");
		obj.transform.localPosition = new Vector3(0.4098549f, yPos, 1f);

		Debug.Log("Main Menu Sound " + SoundStatus);
		obj = GameObject.Find("SoundSwitch");
		TextMesh label = (TextMesh)(obj.GetComponent(typeof(TextMesh)));
		if(obj != null && SoundStatus==0)
			label.text = "Sound OFF";
		if(obj != null && SoundStatus==1)
			label.text = "Sound ON";
		Debug.Log("Main Menu Sound text" + label.text);		
	}

    public virtual void UpdateSelectPos2()
	{
		// VisRange 1 to 3 map to rows from top to bottom; 0 (automatic) falls through to the
		// lowest row.
		float yPos = -0.07796021f;
		if(VisRange == 1)
			yPos = 0.2850292f;
		if(VisRange == 2)
			yPos = 0.1652708f;
		if(VisRange == 3)
			yPos = 0.04464798f;
		Debug.Log("VisRange " + VisRange);
		GameObject obj = GameObject.Find("ControlSelect2");
		obj.transform.localPosition = new Vector3(0.4098549f, yPos, 1f);
	}
	
	public virtual void UpdateSelectPos3()
	{
		// The default equals the row for 1, so 0 or an unknown value shows as difficulty 1.
		float yPos = 0.26383f;
		if(Difficulity == 1)
			yPos = 0.26383f;
		if(Difficulity == 2)
			yPos = 0.10651f;
		if(Difficulity == 3)
			yPos = -0.0520256f;
		Debug.Log("Difficulity " + Difficulity);
		GameObject obj = GameObject.Find("ControlSelect3");
		obj.transform.localPosition = new Vector3(0.4098549f, yPos, 1f);
	}
	
	public virtual void UpdateSelectPos4()
	{
		// Units 0 is the upper row and 1 the lower; any other value shows as 0.
		float yPos = 0.10651f;
		if(Units == 0)
			yPos = 0.10651f;
		if(Units == 1)
			yPos = -0.0520256f;
		Debug.Log("Units " + Units);
		GameObject obj = GameObject.Find("ControlSelect4");
		obj.transform.localPosition = new Vector3(0.4098549f, yPos, 1f);
	}
	
	/// <summary>
	/// Unity calls this for objects with a collider; the red tint is reset to white on exit and in
	/// Start.
	/// </summary>
	public virtual void  OnMouseEnter (){
		GetComponent<Renderer>().material.color = Color.red;
	}
	
	public virtual void  OnMouseExit (){
		GetComponent<Renderer>().material.color = Color.white;
	}
	
	public virtual void  Update (){
		// GetKey is true on every frame the key is held, so a new exit coroutine starts each of
		// those frames.
		if(Input.GetKey("escape"))
		{
			StartCoroutine(PerformExit());
		}
	}
	
	/// <summary>
	/// Mission arrives boxed as an object and is unboxed with the Boo runtime. The level must not
	/// exceed ReachedLevel; then VersionType 2 or 3 always pass, while 1 also needs Level within
	/// the mission's demo limit, since &amp;&amp; binds tighter than ||. Example: VersionType 1,
	/// mission 2, level 3, limit 2 does nothing at all.
	/// </summary>
	public virtual void  LoadLevel (object Mission, int Level){
		if(Level<=ReachedLevel)
			if (VersionType == 2 || VersionType == 3 || VersionType == 1 && Level<=MissionDemoLevels[RuntimeServices.UnboxInt32(Mission)]){				
				GameObject go = GameObject.Find("Main Camera");
				go.transform.position = new Vector3(-101.3f, 10f, -17f);
				HelpMode = 1;
				// Random.Range with ints excludes the upper bound, so with 19 notes this picks
				// notes 2 to 15.
				HelpNote = UnityEngine.Random.Range(2,HelpNotesNum-3); //show randon tip from specified fixed tips
				UpdateHelp();
				PlayerPrefs.SetInt("LastMission", RuntimeServices.UnboxInt32(Mission));
				PlayerPrefs.SetInt("LastLevel", Level);
				
				// The mission number is not zero-padded here, e.g. GameName "Bus", mission 2,
				// level 3 gives "Bus2Level3".
				string str = GameName + Mission + "Level" + Level;
				Debug.Log(str);
				// Set before the load so the menu's Start, when it comes back, restores the
				// level-select screen.
				IsLevelSelected = 1;
				Application.LoadLevel(str);
			}
	}
	
	public virtual void  UpdateLevelIcons (){
		GameObject go = null;		
		GameObject gonumb = null;
		
		string missionId = "Mission" + MissionIndex.ToString("00");
		// Progress is stored per mission under keys such as "Mission02", defaulting to 1, the
		// first level.
		ReachedLevel = PlayerPrefs.GetInt (missionId, 1);
		if (ReachedLevel<1)
			ReachedLevel = 1;
		if (VersionType == 3)
			ReachedLevel = 10;
		for(int i = 1; i<=9; i++)
		{
			string LevelName = "Level" + i.ToString("00");
			go = GameObject.Find(LevelName);
			// Example: ReachedLevel 4, demo limit 9, six levels: icons 1-3 get material 1, icon 4
			// material 3, icons 5-6 material 0, icons 7-9 are hidden.
			if(i <= MissionTotalLevels[MissionIndex])
			{
				go.GetComponent<Renderer>().enabled = true;
				gonumb = GameObject.Find("NumberLevel" + i.ToString());
				if(gonumb!=null)
					gonumb.GetComponent<Renderer>().enabled = true;
				if(go!=null)
				if (((TextControl)(go.GetComponent(typeof(TextControl)))).materials.Length >= 4)
				{
				// The demo limit is checked first, so a locked demo level keeps material 2 even
				// when it equals or is below ReachedLevel.
				if(i > MissionDemoLevels[MissionIndex])
				{
					// Each icon uses the materials array of its own TextControl, not this one's.
					go.GetComponent<Renderer>().sharedMaterial = ((TextControl)(go.GetComponent(typeof(TextControl)))).materials[2];
				}
				else if(i == ReachedLevel)
				{
					go.GetComponent<Renderer>().sharedMaterial = ((TextControl)(go.GetComponent(typeof(TextControl)))).materials[3];
				}
				else if(i < ReachedLevel)
				{
					go.GetComponent<Renderer>().sharedMaterial = ((TextControl)(go.GetComponent(typeof(TextControl)))).materials[1];
				}
				else
				{
					go.GetComponent<Renderer>().sharedMaterial = ((TextControl)(go.GetComponent(typeof(TextControl)))).materials[0];
				}
				}
			}
			else
			{
				go.GetComponent<Renderer>().enabled = false;
				gonumb = GameObject.Find("NumberLevel" + i.ToString());
				if(gonumb!=null)
					gonumb.GetComponent<Renderer>().enabled = false;
			}
		}
		
	}
	
	public virtual void  ShowMissionName (){
		GameObject label = GameObject.Find("MissionName");
		TextMesh textlabel = ((TextMesh)(label.GetComponent(typeof(TextMesh))));
		// MissionIndex must be 1 to 5, the table length; the wrap in the mission buttons keeps it
		// there.
		textlabel.text = MissionNames[MissionIndex];
	}
	
	public virtual IEnumerator PerformExit (){
		GameObject go = GameObject.Find("Main Camera");		
		go.transform.position = new Vector3(-151.3f, 10f, -17f);
		// Waits one second of scaled game time with the exit screen in view before quitting.
		yield return new WaitForSeconds(1);		
		Application.Quit();
	}
	
	public virtual void  OnMouseDown (){
		// The click sound plays before dispatch, for every ButtonFunction.
		AudioSource.PlayClipAtPoint(this.Sound, Camera.main.transform.position);
		Debug.Log(ButtonFunction);
		GameObject go = null;
		
		// Branches are compared top to bottom and the first match runs; each screen is reached by
		// placing the camera at its fixed x offset.
		if (ButtonFunction == "ButtonPlay"){
			go = GameObject.Find("Main Camera");
			go.transform.position = new Vector3(98.7f, 10f, -17f);
			ShowMissionName();
		}
		
		else if (ButtonFunction == "Load"){
			Application.LoadLevel("_MenuDemo");
		}
		
		else if (ButtonFunction == "ButtonQuit"){
			StartCoroutine(PerformExit());
		}
		
		else if (ButtonFunction == "MainMenu"){
			Application.LoadLevel("_MainMenu");
		}
		
		else if (ButtonFunction == "ButtonSideMenu"){
			go = GameObject.Find("Main Camera");		
			go.transform.position = new Vector3(-50f, 10f, -17f);
		}
		
		else if (ButtonFunction == "ButtonCredits"){
			go = GameObject.Find("Main Camera");		
			go.transform.position = new Vector3(-51.3f, 10f, -17f);
		}
		
		else if (ButtonFunction == "ButtonHelp"){
			go = GameObject.Find("Main Camera");		
			go.transform.position = new Vector3(-201.3f, 10f, -17f);
			// The help screen always opens at the first note.
			HelpNote = 1;
			UpdateHelp();
		}
		
		else if (ButtonFunction == "MenuOptions"){
			go = GameObject.Find("Main Camera");					
			go.transform.position = new Vector3(-251.3f, 10f, -17f);
		}
		
		else if (ButtonFunction == "MenuControls"){
			go = GameObject.Find("Main Camera");					
			go.transform.position = new Vector3(48.7f, 10f, -17f);
		}
		
		else if (ButtonFunction == "MenuGraphics"){
			go = GameObject.Find("Main Camera");					
			go.transform.position = new Vector3(-301.3f, 10f, -17f);
		}
		
		else if (ButtonFunction == "MenuDisplay"){
			go = GameObject.Find("Main Camera");					
			go.transform.position = new Vector3(-451.3f, 10f, -17f);
		}
		
		else if (ButtonFunction == "MenuDifficulity"){
			go = GameObject.Find("Main Camera");					
			go.transform.position = new Vector3(-351.3f, 10f, -17f);
		}
		
		else if (ButtonFunction == "ButtonResetMenu"){
			go = GameObject.Find("Main Camera");					
			go.transform.position = new Vector3(-401.3f, 10f, -17f);
		}
		
		else if (ButtonFunction == "ButtonReset"){
			int i = 0;
			Debug.Log("Reset Game");
			
			// Writes 1 to keys Mission00 up to MissionCount, including the unused 00, then
			// refreshes the icons and returns to the options screen.
			for(i = 0; i<=MissionCount; i++)
			{
				string missionId = "Mission" + i.ToString("00");
				PlayerPrefs.SetInt(missionId, 1);
			}
			UpdateLevelIcons();
			go = GameObject.Find("Main Camera");					
			go.transform.position = new Vector3(-251.3f, 10f, -17f);
		}
		
		else if (ButtonFunction == "ButtonSound"){
			// Any value of 0 or below becomes 1 and any positive value becomes 0; UpdateSelectPos
			// then refreshes the ON/OFF label.
			if(SoundStatus<=0)
				SoundStatus= 1;
			else
				SoundStatus= 0;
			PlayerPrefs.SetInt("SoundSwitch", SoundStatus);
            UpdateSoundLevel();
            UpdateSelectPos();
		}
		
		else if (ButtonFunction == "ButtonControlTouch"){
			MenuControlType = 1;
			PlayerPrefs.SetInt("ControlType", MenuControlType);
			UpdateSelectPos();
		}
		
		else if (ButtonFunction == "ButtonControlPad"){
			MenuControlType = 2;
			PlayerPrefs.SetInt("ControlType", MenuControlType);
			UpdateSelectPos();
		}
		
		else if (ButtonFunction == "ButtonControlAccel"){
			MenuControlType = 3;
			PlayerPrefs.SetInt("ControlType", MenuControlType);
			UpdateSelectPos();
		}
		
		else if (ButtonFunction == "ButtonLevel1"){
            // Each option branch stores the value, saves it under its PlayerPrefs key and moves
            // its marker.
            Difficulity = 1;
            PlayerPrefs.SetInt("Difficulity", Difficulity);
            UpdateSelectPos3();
		}
		
		else if (ButtonFunction == "ButtonLevel2"){
            Difficulity = 2;
			PlayerPrefs.SetInt("Difficulity", Difficulity);
			UpdateSelectPos3();
		}
		
		else if (ButtonFunction == "ButtonLevel3"){
            Difficulity = 3;
			PlayerPrefs.SetInt("Difficulity", Difficulity);			
			UpdateSelectPos3();
		}
		
		else if (ButtonFunction == "ButtonUnits0"){
            Units = 0;
            PlayerPrefs.SetInt("Units", Units);
            UpdateSelectPos4();
		}
		
		else if (ButtonFunction == "ButtonUnits1"){
            Units = 1;
            PlayerPrefs.SetInt("Units", Units);
            UpdateSelectPos4();
		}
		
		
		else if (ButtonFunction == "ButtonVis1"){
			VisRange = 1;
			PlayerPrefs.SetInt("VisRange", VisRange);
			UpdateSelectPos2();
		}
		
		else if (ButtonFunction == "ButtonVis2"){
			VisRange = 2;
			PlayerPrefs.SetInt("VisRange", VisRange);
			UpdateSelectPos2();
		}
		
		else if (ButtonFunction == "ButtonVis3"){
			VisRange = 3;
			PlayerPrefs.SetInt("VisRange", VisRange);
			UpdateSelectPos2();
		}
		
		else if (ButtonFunction == "ButtonVisAuto"){
			VisRange = 0;
			PlayerPrefs.SetInt("VisRange", VisRange);
			UpdateSelectPos2();
		}
		
		else if (ButtonFunction == "ButtonWebpage"){
			go = GameObject.Find("Main Camera");		
			go.transform.position = new Vector3(-101.3f, 10f, -17f);
		}
		
		else if (ButtonFunction == "ButtonNotePrev"){
			HelpNote--;
            // Notes are clamped to 1 and HelpNotesNum, so paging does not wrap.
            if (HelpNote < 1) HelpNote = 1;
            UpdateHelp();
		}
		
		else if (ButtonFunction == "ButtonNoteNext"){
			HelpNote++;
			if(HelpNote>HelpNotesNum)
				HelpNote = HelpNotesNum;
			UpdateHelp();
		}
		
		else if (ButtonFunction == "ButtonCloseHelp"){			
			HelpNote = 0;
			UpdateHelp();
			go = GameObject.Find("Main Camera");		
			go.transform.position = new Vector3(0, 10f, -17f);
		}
		
		else if (ButtonFunction == "ButtonMainMenu"){					
			go = GameObject.Find("Main Camera");		
			go.transform.position = new Vector3(0, 10f, -17f);
		}
		
		else if (ButtonFunction == "ButtonLevel1"){
			go = GameObject.Find("Main Camera");		
			go.transform.position = new Vector3(-101.3f, 10f, -17f);
			Application.LoadLevel("Game4Level1");
		}
		
		else if (ButtonFunction == "ButtonLevel2"){
			go = GameObject.Find("Main Camera");		
			go.transform.position = new Vector3(-100, 10f, -17f);
			Application.LoadLevel("Game4Level2");
		}
		
		else if (ButtonFunction == "ButtonLevel3"){
			go = GameObject.Find("Main Camera");		
			go.transform.position = new Vector3(-100, 10f, -17f);
			Application.LoadLevel("Game4Level3");
		}
		
		else if (ButtonFunction == "ButtonLevel4"){
			// These branches load Game4Level scenes directly, without the ReachedLevel or demo
			// checks in LoadLevel and without setting IsLevelSelected.
			go = GameObject.Find("Main Camera");		
			go.transform.position = new Vector3(-100, 10f, -17f);
			Application.LoadLevel("Game4Level4");
		}
		
		else if (ButtonFunction == "ButtonLevel5"){
			go = GameObject.Find("Main Camera");		
			go.transform.position = new Vector3(-100, 10f, -17f);
			Application.LoadLevel("Game4Level5");
		}
		
		else if (ButtonFunction == "ButtonLevel6"){
			go = GameObject.Find("Main Camera");		
			go.transform.position = new Vector3(-100, 10f, -17f);
			Application.LoadLevel("Game4Level6");
		}
		
		else if (ButtonFunction == "ButtonLevel7"){
			go = GameObject.Find("Main Camera");		
			go.transform.position = new Vector3(-100, 10f, -17f);
			Application.LoadLevel("Game4Level7");
		}
		
		else if (ButtonFunction == "ButtonLevel8"){
			go = GameObject.Find("Main Camera");		
			go.transform.position = new Vector3(-100, 10f, -17f);
			Application.LoadLevel("Game4Level8");
		}
		
		else if (ButtonFunction == "ButtonLevel9"){
			go = GameObject.Find("Main Camera");		
			go.transform.position = new Vector3(-100, 10f, -17f);
			Application.LoadLevel("Game4Level9");
		}
		
		else if (ButtonFunction == "ButtonLevel10"){
			go = GameObject.Find("Main Camera");		
			go.transform.position = new Vector3(-101.3f, 10f, -17f);
			Application.LoadLevel("Game4Level10");
		}
		
		else if (ButtonFunction == "ButtonLevel11"){
			go = GameObject.Find("Main Camera");		
			go.transform.position = new Vector3(-100, 10f, -17f);
			Application.LoadLevel("Game4Level11");
		}
		
		else if (ButtonFunction == "PrefsLoad"){
			// Reads the value that LoadLevel also writes under "LastLevel".
			LastLevel=PlayerPrefs.GetInt("LastLevel", 0);
			go = GameObject.Find("ButtonSaveLevel");
			TextMesh label = ((TextMesh)(go.GetComponent(typeof(TextMesh))));
			label.text = "Some string " + LastLevel.ToString();
		}
		
		else if (ButtonFunction == "PrefsSave"){
			// Increments this instance's copy, which starts at the inspector value unless
			// PrefsLoad ran on the same object.
			LastLevel++;
			PlayerPrefs.SetInt("LastLevel", LastLevel);
		}
		
		else if (ButtonFunction == "MissionPlus"){
			// The current card is parked before the index changes, then the new card is brought
			// forward. Example: for Bus with MissionCount 3, index 3 wraps to 1.
			go = GameObject.Find("Mission" + MissionIndex.ToString("00"));
			go.transform.localPosition = new Vector3(0, 0.03040562f, -10.5f);
			go.transform.localScale = new Vector3(0.2777778f, 0.4315991f, 1);
			
			MissionIndex++;
			if(MissionIndex>MissionCount)
				MissionIndex=1;
			go = GameObject.Find("Mission" + MissionIndex.ToString("00"));
			if(go == null)
				Debug.Log("cannot find menu object");
			go.transform.localPosition = new Vector3(0.03599421f, 0.06247282f, 0.5000001f);
			go.transform.localScale = new Vector3(0.2777778f, 0.4315991f, 1);
			ShowMissionName();
		}
		
		else if (ButtonFunction == "MissionMinus"){
			go = GameObject.Find("Mission" + MissionIndex.ToString("00"));
			go.transform.localPosition = new Vector3(0, 0.03040562f, -10.5f);
			go.transform.localScale = new Vector3(0.2777778f, 0.4315991f, 1);
			
			MissionIndex--;
			// Wraps from 1 to MissionCount, e.g. 1 becomes 5 by default.
			if(MissionIndex<1)
				MissionIndex=MissionCount;
			go = GameObject.Find("Mission" + MissionIndex.ToString("00"));
			if(go == null)
				Debug.Log("cannot find menu object");
			go.transform.localPosition = new Vector3(0.03599421f, 0.06247282f, 0.5000001f);
			go.transform.localScale = new Vector3(0.2777778f, 0.4315991f, 1);
			ShowMissionName();
		}
		
		else if (ButtonFunction == "MissionPlay"){
			// Icons are refreshed for the current mission before the level-select screen is shown.
			UpdateLevelIcons();
			go = GameObject.Find("Main Camera");
			go.transform.position = new Vector3(148.7f, 10, -17);
		}
		
		else if (ButtonFunction == "LevelBack"){
			go = GameObject.Find("Main Camera");
			go.transform.position = new Vector3(98.7f, 10, -17);
			ShowMissionName();//if back button pressed
		}
		
		else if (ButtonFunction == "SelectLevel01"){
			// LevelIndex is kept statically; the int mission index is boxed to match LoadLevel's
			// object parameter.
			LevelIndex = 1;
			LoadLevel(MissionIndex, LevelIndex);
		}
		
		else if (ButtonFunction == "SelectLevel02"){
			LevelIndex = 2;
			LoadLevel(MissionIndex, LevelIndex);
		}
		
		else if (ButtonFunction == "SelectLevel03"){
			LevelIndex = 3;
			LoadLevel(MissionIndex, LevelIndex);
		}
		
		else if (ButtonFunction == "SelectLevel04"){
			LevelIndex = 4;
			LoadLevel(MissionIndex, LevelIndex);
		}
		
		else if (ButtonFunction == "SelectLevel05"){
			LevelIndex = 5;
			LoadLevel(MissionIndex, LevelIndex);
		}
		
		else if (ButtonFunction == "SelectLevel06"){
			LevelIndex = 6;
			LoadLevel(MissionIndex, LevelIndex);
		}
		
		else if (ButtonFunction == "SelectLevel07"){
			LevelIndex = 7;
			LoadLevel(MissionIndex, LevelIndex);
		}
		
		else if (ButtonFunction == "SelectLevel08"){
			LevelIndex = 8;
			LoadLevel(MissionIndex, LevelIndex);
		}
		
		else if (ButtonFunction == "SelectLevel09"){
			LevelIndex = 9;
			LoadLevel(MissionIndex, LevelIndex);
		}
		
		
	}
	public virtual void  UpdateHelp (){
		GameObject go = GameObject.Find("Game");
		// Writes to the HelpText field of the DisplayText component on the "Game" object; with
		// HelpNote 0 the text stays empty and gets no prefix.
		DisplayText helpText = (DisplayText)(go.GetComponent(typeof(DisplayText)));
		if(HelpNote == 0)
			helpText.HelpText = string.Empty;
		else
		{
		// Note 18 is built at call time from SystemInfo; any number outside 1 to 19 shows "?".
		if(HelpNote == 1)
			helpText.HelpText = "Welcome\nIn this game you will become a duty driver performing different tasks.";
		else if(HelpNote == 2)
			helpText.HelpText = "Use MENU button to show/hide 3 camera buttons. One is to set camera to follow vehicle. Other is to locate camera in vehicle or on top of vehicle. Last button enables touch joystick to control camera";
		else if(HelpNote == 3)
			helpText.HelpText = "Use Android BACK button to pause. While paused, QUIT button will appear.";
		else if(HelpNote == 4)
			helpText.HelpText = "If rendering is slow, go to OPTIONS/GRAPHICS menu and reduce visibility range.";
		else if(HelpNote == 5)
			helpText.HelpText = "Best way to control your car is by LEFT/RIGHT TOUCH. It's recommended for all missions.";
		else if(HelpNote == 6)
			helpText.HelpText = "Control mode can be changed in OPTIONS/CONTROLS.";
		else if(HelpNote == 7)
			helpText.HelpText = "For fast exit from game, press Android BACK button, then QUIT";
		else if(HelpNote == 8)
			helpText.HelpText = "If some levels are to hard, change difficulity level in OPTIONS/DIFFICULITY";
		else if(HelpNote == 9)
			helpText.HelpText = "Volume level can be adjusted by standard Android buttons for Multimedia Volume.";
		else if(HelpNote == 10)
			helpText.HelpText = "Red spheres on the road represent forbidden areas.";
		else if(HelpNote == 11)
			helpText.HelpText = "Green spheres on the road represent checkpoints and finish.";
		else if(HelpNote == 12)
			helpText.HelpText = "In transparent red boxes vehicle must be parked in correct direction. If it's in right place, box will become green.";
		else if(HelpNote == 13)
			helpText.HelpText = "Read mission briefing on start to understand what to do and which direction to take first.";
		else if(HelpNote == 14)
			helpText.HelpText = "In some missions function button will appear. It's used to turn on/off sirene sound.";
		else if(HelpNote == 15)
			helpText.HelpText = "In menu OPTIONS/RESET GAME you can reset all missions to play them again";
		else if(HelpNote == 16)
			helpText.HelpText = "If visibility is set to Automatic visibility range, when start level, first few seconds calculates rendering speed and if it's below 20 FPS, it decreases visibility range.";
		else if(HelpNote == 17)
			helpText.HelpText = "Check for game updates and new games at Google Play";
		else if(HelpNote == 18)
			helpText.HelpText = SystemInfo.deviceModel + " / " + SystemInfo.deviceType + "\nGPU:" + SystemInfo.graphicsDeviceName + " Mem: " + SystemInfo.graphicsMemorySize + "MB " + SystemInfo.graphicsPixelFillrate + "MPix/s\nCPU:" + SystemInfo.processorCount + " x " + SystemInfo.processorType;
		else if(HelpNote == 19)
			helpText.HelpText = "Enjoy the game!";
		else
			helpText.HelpText = "?";
		
		// For example, HelpNote 3 in help mode 0 shows "3/19" above the note text.
		if(HelpMode==1)//if menu - show only note
			helpText.HelpText = "Hint:\n" + helpText.HelpText;
		else
			helpText.HelpText = HelpNote + "/" + HelpNotesNum + "\n" + helpText.HelpText;
		}
	}
	public virtual void  Main (){}
}
