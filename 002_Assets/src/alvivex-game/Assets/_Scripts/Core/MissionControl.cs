/*
 * Runs one mission level: it keeps score, hits, player health, enemy health, the time limit and
 * the checkpoint order, decides whether the level is passed or failed, and draws the HUD text and
 * the pause and result menus with immediate-mode GUI. Start reads saved settings from PlayerPrefs,
 * picks a lighting preset, scales damage and time by difficulty, and starts a coroutine that looks
 * up HUD objects by name. Other scripts report events through public methods such as OnCheckpoint,
 * AddValue, AddHit, AddHealth, HitEnemy and UpdatePlayerPos, which lead to FinalizeLevel or
 * FailLevel; both act only while MissionStatus is 0, so the first outcome sticks. Update advances
 * game time, writes HUD values into the names of HUD objects, handles pause and camera input, and
 * exposes the status through this object's scale.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EVP;
using Heyzap;

public class MissionControl : MonoBehaviour {

	/// <summary>
	/// Read from PlayerPrefs in Start with default 2; the values 1, 2 and 3 scale DamageFactor
	/// (and, for 1 and 2, TimeLimit), and any other value leaves both as set in the inspector.
	/// </summary>
	public static int Difficulity = 2;
	public AudioClip Sound;
	/// <summary>
	/// Set to 0 when the player drops below SeaLevel, so that failure fires once; the reload
	/// coroutines set it to 2 while a scene loads and back to 1 afterwards.
	/// </summary>
	public static int PlayerIsAlive=1;
	public int Frames=0;
	/// <summary>
	/// Loaded from PlayerPrefs in Start; FinalizeLevel uses both to build the progress key, and the
	/// result screen shows them.
	/// </summary>
	public static int LastMission=0;
	public static int LastLevel=0;
	/// <summary>
	/// Static, reset to 0 in Start and raised by DoSomething.
	/// </summary>
	public static int NegativeHits=0;

	public int MissionType=1;		// 0=none, 1=normal

	/// <summary>
	/// AddValue raises this, and the level counts as collected once it reaches
	/// MissionRequiredValue.
	/// </summary>
	public int MissionCurrentValue=0;
	public int MissionRequiredValue=0;
	/// <summary>
	/// AddHit raises this and fails the level once it reaches MissionAllowedNegativeValue; with an
	/// allowed value of 0, the first AddHit call with a Value of 0 or more fails the level.
	/// </summary>
	public int MissionNegativeValue=0;
	public int MissionAllowedNegativeValue=0;
	/// <summary>
	/// 1 means reaching the required value is not enough and ArrivedAtFinishPoint must be called; 0
	/// lets AddValue finish the level directly.
	/// </summary>
	public int RequiresArrivalAtFinishPoint=0;

	/// <summary>
	/// ReplayNow and MainMenuNow also set 3 and QuitNow sets 4, which make OnGUI draw the wait or
	/// closing screen instead of the HUD.
	/// </summary>
	public int MissionStatus=0;		// 0=on, 1=passed, 2=fail
	/// <summary>
	/// HitEnemy adds Value times DamageFactor; reaching 0 or below finishes the level, and OnGUI
	/// shows it only while above 0.
	/// </summary>
	public float EnemyHealthX=0f;
	/// <summary>
	/// When false, AddHealth ignores every damage report.
	/// </summary>
	public bool IsHealthUsed=false;
	public bool ShowTargetDistance=true;
	/// <summary>
	/// Crossing inside this distance from the current target shows "Approaching target".
	/// </summary>
	public float TargetWarningDistance=100;
	/// <summary>
	/// A Function 5 checkpoint is refused while the nearest cop is closer than this.
	/// </summary>
	public float AllowedCopDistance=50;
	public bool FreeMode=false;
	public bool FailLevelIfWanted=false;
	/// <summary>
	/// Read from PlayerPrefs with default 1 in Start; 3 or 4 force FreeMode, and 2 fixes
	/// DamageFactor at 0.25 and turns off both time-out checks in Update.
	/// </summary>
	public int MissionMode=0;

	/// <summary>
	/// Once GameTime passes 1, moving at this speed or faster hides the briefing text.
	/// </summary>
	public float BriefingOffSpeed=10;
	public string MissionDescription=string.Empty;
	private float OldHealth=100;
	public float Health=100;
	/// <summary>
	/// Multiplier for AddHealth and HitEnemy values, scaled by difficulty in Start; for example 0.1
	/// at difficulty 2 becomes 0.02, so AddHealth(-500) takes 10 health.
	/// </summary>
	public float DamageFactor=0.1f;
	public bool DisplayOptionMiles=true;

	/// <summary>
	/// A stored 0 is turned into 1 in Start; the ad methods show ads only for 1, 3 and 4.
	/// </summary>
	public int VersionType=1;	// 1=Lite, 2=Full

	/// <summary>
	/// UpdatePlayerPos fails the level with TextBelowSeaLevel when the player's y goes below this.
	/// </summary>
	public float SeaLevel=0;
	public string TextBelowSeaLevel="Sleeping with the fishes";
	// PUBLIC ELEMENTS - can be changed manually
	public float TimeLimit=0;
	public int DebugMode=0;


	// INTERNAL COUNTER'S INDICATORS 
	private int IsTimeLimited=0;
	/// <summary>
	/// Whole seconds of unpaused play, truncated from GameTimeFloat; every MessageTime deadline is
	/// in these units.
	/// </summary>
	public int GameTime=0;
	private float GameTimeFloat=0;
	/// <summary>
	/// Seconds left, recomputed every frame as TimeLimit minus GameTime, so it goes negative after
	/// the limit and starts at the limit when TimeLimit is 0 or more.
	/// </summary>
	public int TimeRemain=1000;

	/// <summary>
	/// Number of the last accepted checkpoint; OnCheckpoint expects CurrentCheckpoint+1 next, while
	/// UpdateCheckpoints shows the marker at array index CurrentCheckpoint.
	/// </summary>
	private int CurrentCheckpoint=0;
	/// <summary>
	/// One-shot flag so UpdateSoundLevel runs once, the first frame after 0.1 s.
	/// </summary>
	private int FirstFrame=0;
	/// <summary>
	/// 0 shows the HUD and 1 the pause or result menu; GameTimeFloat does not advance while it is
	/// 1.
	/// </summary>
	public int MenuIndex=0;

	public GameObject[] Checkpoints;

	/// <summary>
	/// UpdatePlayerPos keeps the previous position so it can derive PlayerSpeed from the step
	/// between the two.
	/// </summary>
	public Vector3 PlayerPos=new Vector3(0,0,0);
	public Vector3 OldPlayerPos=new Vector3(0,0,0);
	/// <summary>
	/// Set by UpdateCheckpoints to the visible checkpoint; Update measures distance and angle to
	/// it.
	/// </summary>
	private Vector3 TargetPos=new Vector3(0,0,0);
	private float TargetSize=10;

	private bool paused;
	private Camera MainCamera;
	private GameObject MainCameraObject;
	/// <summary>
	/// Static copy of the main camera's yaw, refreshed each Update while the camera is known.
	/// </summary>
	public static float MainCameraObjectEulerY;

	public Texture2D texture;
	public GUIStyle BigTextStyle;
	public GUIStyle MenuButtonStyle;
	public GUIStyle CenteredLabelStyle;
	/// <summary>
	/// Must hold exactly three fonts (small, medium, large screen), otherwise Start leaves the GUI
	/// styles as they are.
	/// </summary>
	public Font[] GuiFontSize;

	private System.DateTime StartTime;
	public float PlayerSpeed=0;
	public float TargetDistance=0;
	public float TargetAngle=0;
	public float CompassAngle=0;
	private float OldTargetDistance=0;
	/// <summary>
	/// GameTime deadline for the message; OnGUI shows MissionDescription while GameTime is below
	/// it, so the starting 10000 keeps the briefing visible until something replaces it.
	/// </summary>
	private int MessageTime=10000;
	/// <summary>
	/// The Last fields record the arguments of the latest OnCheckpoint call, accepted or not.
	/// </summary>
	private int LastCheckpoint=0;
	private int LastFunction=0;
	private bool LastRequiresStop=false;
	private string LastText=string.Empty;

	/// <summary>
	/// The HUD objects receive their values through their names, e.g. guiTime becomes "90;120".
	/// </summary>
	public GameObject guiTime;
	public GameObject guiHealth;
	public GameObject guiTarget;

	/// <summary>
	/// Each button keeps this frame's and last frame's state, so an action fires only on the frame
	/// the press begins.
	/// </summary>
	bool CameraPress=false;
	bool OldCameraPress=false;
	bool BackPress=false;
	bool OldBackPress=false;
	private bool SoundActive=true;

	GameObject fireTouchBack;
	GameObject fireTouchCamera;
	GameObject fireTouchOrbitCam;
	/// <summary>
	/// Cleared by UpdatePlayerPos the first time the player drives fast enough after one second.
	/// </summary>
	private bool IsBriefingVisible=true;
	/// <summary>
	/// -2 skips sky setup and ad prefetching, -1 cycles presets through a saved counter, and any
	/// other value selects that preset directly.
	/// </summary>
	public int ForceSky=-1;

	VehicleCameraController vehicleCameraController;
	private int HideVirtualButtons=1;
	/// <summary>
	/// Vertical step in pixels between HUD lines; Start sets 18, 28 or 37 from the screen width.
	/// </summary>
	private int FontOffset=30;
	private int LoadingTime=0;
	private float OnRoofCounter=0;
	public int SireneControl=0;
	/// <summary>
	/// Static 1 or 0 mirror of the saved sound switch, used to restore the volume when the game is
	/// unpaused.
	/// </summary>
	private static int SoundStatus=1;
	/// <summary>
	/// Seconds since level load of the last ad; starting at -150 means the 300 s idle gate in
	/// Update first opens after 150 s, and the 120 s gate in FinalizeLevel is already open.
	/// </summary>
	private int TimeOfVideoAd=-150;
	public string HeyZapLog="HZ";
	public string HeyZapNetwork="HNet";

	/// <summary>
	/// A stored 1 reads as true; any other value, including the 0 GetInt returns for a missing key,
	/// reads as false.
	/// </summary>
	private static bool GetBool(string name)
	{
		int i = PlayerPrefs.GetInt(name);
		if (i == 1) {
			return true;
		} else {
			return false;
		}		
	}
	
	/// <summary>
	/// Falls back to defaultValue only when the key is absent, so a stored 0 still means false.
	/// </summary>
	private static bool GetBool(string name, bool defaultValue)
	{
		if (PlayerPrefs.HasKey(name)) {
			return GetBool (name);
		} else {
			return defaultValue;
		}
	}
	
	/// <summary>
	/// Start mutes the listener; this restores volume 1 or 0 from the saved switch (default on) and
	/// stores the choice in SoundStatus for unpausing.
	/// </summary>
	private void UpdateSoundLevel()
	{
		SoundActive = GetBool ("SoundSwitch", true);
		SoundStatus = SoundActive ? 1 : 0;

		Debug.Log ("Sound active: " + SoundActive);

		if (!SoundActive) {
			AudioListener.volume = 0f;
		}

		if (SoundActive) {
			AudioListener.volume = 1f;
		}

		Debug.Log ("!!!!!!!! SOUND SET "+ SoundActive);
	}

	/// <summary>
	/// Waits 0.2 s before the lookups, so these fields stay null in the first frames and Update
	/// checks each for null; the orbit touch pad is hidden until the orbit camera mode is chosen.
	/// </summary>
	IEnumerator FindRequiredGuiElements() 
	{
		Debug.Log ("Find Gui Elements Wait.......");
		yield return new WaitForSeconds (0.2f);
		Debug.Log ("Find Gui Elements Begin");

		MainCameraObject = GameObject.Find("_MainCamera");
		if (MainCameraObject == null) {
			Debug.LogError ("Cannot find MainCameraObject!!!!!!");
		}

		guiTime=GameObject.Find("_Time");
		if(guiTime==null)
		{
			Debug.Log ("Cannot find guiTime!!!!!!");
		}

		guiHealth=GameObject.Find("_TouchPadHealth");
		if(guiHealth==null)
		{
			Debug.Log ("Cannot find guiHealth!!!!!!");
		}

		guiTarget=GameObject.Find("_Target");
		if(guiTarget==null)
		{
			Debug.Log ("Cannot find guiTarget!!!!!!");
		}

		fireTouchBack = GameObject.Find ("_TouchPadBack");
		if (fireTouchBack == null) {
			Debug.Log ("Cannot find fireTouchBack!!!!!!");			
		}
		
		fireTouchCamera = GameObject.Find ("_TouchPadCamera");
		if (fireTouchCamera == null) {
			Debug.Log ("Cannot find fireTouchCamera!!!!!!");			
		}

		fireTouchOrbitCam = GameObject.Find ("_TouchPadOrbitCam");
		if (fireTouchOrbitCam == null) {
			Debug.Log ("Cannot find fireTouchOrbitCam!!!!!!");			
		}
		else {
			fireTouchOrbitCam.SetActive(false);
		}

		Debug.Log ("Find Gui Elements End");
	}

	// Use this for initialization
	void Start () {
		// Static fields keep their values across scene reloads, so Start resets the per-level ones
		// here.
		PlayerIsAlive=1;
		HideVirtualButtons = 1;

		// The pause menu sets timeScale to 0.0001, and Unity keeps timeScale across scene loads,
		// so each level starts at normal speed.
		Time.timeScale=1;
		

		NegativeHits=0;
		MissionStatus=0;
		MenuIndex=0;
		OnRoofCounter=0;
		GameTime=0;
		GameTimeFloat=0;
		CurrentCheckpoint=0;
		
		StartTime=System.DateTime.Now;
		
		// Enables the time-out check before difficulty scaling, so a TimeLimit of 0 stays untimed
		// at every difficulty.
		if(TimeLimit>0)
		{
			IsTimeLimited=1;
		}

		LastMission=PlayerPrefs.GetInt("LastMission",0);
		LastLevel=PlayerPrefs.GetInt("LastLevel",0);
		Difficulity = PlayerPrefs.GetInt ("Difficulity", 2);
		// This saved value is overwritten below, where MissionMode decides FreeMode.
		FreeMode = GetBool ("FreeMode", false);

		// Missing key gives 0, which the next block turns into 1.
		VersionType=PlayerPrefs.GetInt("VersionType",0);
		DisplayOptionMiles=GetBool("DisplayOptionMiles",true);
		
		if(VersionType==0)
		{
			// Not defined make Free
			VersionType=1;
		}

		if (Application.platform == RuntimePlatform.WindowsEditor) {
			DebugMode=1;
		}

		// Modes 3 and 4 are free roaming: checkpoints are hidden and moved far away, and no
		// mission result is decided.
		MissionMode=PlayerPrefs.GetInt("MissionMode",1);
		FreeMode=false;
		if(MissionMode==3 || MissionMode==4)
		{
			FreeMode=true;
		}

		if(Checkpoints!=null)
		{
			if(FreeMode)
			{
				for(int i=0;i<Checkpoints.Length;i++)
				{
					Checkpoints[i].GetComponent<Renderer>().enabled=false;
					Checkpoints[i].transform.position=new Vector3(-1000,-1000,-1000);
				}
				Debug.Log("Set wanted level to off");
			}
		}

		// Shows the first marker (index 0) and sets TargetPos, unless FreeMode hides all of them.
		UpdateCheckpoints();

		// Muted until UpdateSoundLevel runs in Update about 0.1 s into the level.
		AudioListener.volume = 0f;

		if(ForceSky!=-2)
		{
			if(!FreeMode)
			{

				GameObject CameraObject=GameObject.Find ("_MainCamera");

				int CurrentSky=ForceSky;

				// Counter mode: a saved 9 becomes 10 and picks preset 0, a saved 1001 is reset to
				// 0, becomes 1 and picks preset 1; this path only reaches presets 0 to 9.
				if(ForceSky==-1)
				{
					int DayCounter=PlayerPrefs.GetInt("SkyCounter",0);
					if(DayCounter<0 || DayCounter>1000)
					{
						DayCounter=0;
					}

					DayCounter=DayCounter+1;
					Debug.Log("! - ! - ! - ! SkyCounter --------------------------------------:: "+DayCounter);
					PlayerPrefs.SetInt("SkyCounter",DayCounter);
					CurrentSky=DayCounter%10;
				}

				Debug.Log("! - ! - ! - ! SKY :: "+CurrentSky);

				// Defaults used for the light when no preset below matches CurrentSky; in that
				// case the render settings keep their scene values.
				Color DirectionalLightColor=new Color(255,255,255);
				float DirectionalLightIntensity=0.4f;

				// SkySerie2
				if(CurrentSky==0)
				{
					// Each preset block sets the light colour and intensity, fog colour and
					// density, a skybox loaded from Resources, and the ambient colour.
					DirectionalLightColor=new Color(255/255.0f,255/255.0f,255/255.0f);
					DirectionalLightIntensity=1.3f;

					RenderSettings.fogColor=new Color(150/255.0f,194/255.0f,219/255.0f);
					RenderSettings.fogDensity=0.0027f;
					RenderSettings.skybox = new Material(Resources.Load ("Skyboxes/skybox4") as Material);
					RenderSettings.ambientLight=new Color(255/255.0f,255/255.0f,255/255.0f);
				}
				// SkySerie2
				if(CurrentSky==1)
				{
					DirectionalLightColor=new Color(255/255.0f,255/255.0f,255/255.0f);
					DirectionalLightIntensity=1.5f;
					
					RenderSettings.fogColor=new Color(150/255.0f,194/255.0f,219/255.0f);
					RenderSettings.fogDensity=0.003f;
					RenderSettings.skybox = new Material(Resources.Load ("Skyboxes/skybox4") as Material);
					RenderSettings.ambientLight=new Color(255/255.0f,255/255.0f,255/255.0f);
				}
				// SkySerie3
				if(CurrentSky==2)
				{
					DirectionalLightColor=new Color(255/255.0f,255/255.0f,255/255.0f);
					DirectionalLightIntensity=1;
					
					RenderSettings.fogColor=new Color(200/255.0f,225/255.0f,255/255.0f);
					RenderSettings.fogDensity=0.0037f;
					RenderSettings.skybox = new Material(Resources.Load ("Skyboxes/skybox2") as Material);
					RenderSettings.ambientLight=new Color(104/255.0f,104/255.0f,104/255.0f);
				}
				// SkySerie4
				if(CurrentSky==3)
				{
					DirectionalLightColor=new Color(255/255.0f,247/255.0f,236/255.0f);
					DirectionalLightIntensity=1;
					
					RenderSettings.fogColor=new Color(146/255.0f,166/255.0f,173/255.0f);
					RenderSettings.fogDensity=0.0027f;
					RenderSettings.skybox = new Material(Resources.Load ("Skyboxes/skybox2") as Material);
					RenderSettings.ambientLight=new Color(104/255.0f,104/255.0f,104/255.0f);
				}
				// SkySerie5
				if(CurrentSky==4)
				{
					DirectionalLightColor=new Color(255/255.0f,255/255.0f,255/255.0f);
					DirectionalLightIntensity=0.7f;
					
					RenderSettings.fogColor=new Color(200/255.0f,225/255.0f,255/255.0f);
					RenderSettings.fogDensity=0.0017f;
					RenderSettings.skybox = new Material(Resources.Load ("Skyboxes/skybox2") as Material);
					RenderSettings.ambientLight=new Color(104/255.0f,94/255.0f,94/255.0f);
				}
				// SkySerie6
				if(CurrentSky==5)
				{
					DirectionalLightColor=new Color(233/255.0f,147/255.0f,98/255.0f);
					DirectionalLightIntensity=0.7f;
					
					RenderSettings.fogColor=new Color(254/255.0f,131/255.0f,86/255.0f);
					RenderSettings.fogDensity=0.0037f;
					RenderSettings.skybox = new Material(Resources.Load ("Skyboxes/skybox3") as Material);
					RenderSettings.ambientLight=new Color(149/255.0f,59/255.0f,20/255.0f);
				}
				// SkySerie7
				if(CurrentSky==6)
				{
					DirectionalLightColor=new Color(233/255.0f,147/255.0f,98/255.0f);
					DirectionalLightIntensity=0.7f;
					
					RenderSettings.fogColor=new Color(254/255.0f,131/255.0f,86/255.0f);
					RenderSettings.fogDensity=0.0029f;
					RenderSettings.skybox = new Material(Resources.Load ("Skyboxes/skybox3") as Material);
					RenderSettings.ambientLight=new Color(55/255.0f,39/255.0f,31/255.0f);
				}
				// SkySerie8
				if(CurrentSky==7)
				{
					DirectionalLightColor=new Color(255/255.0f,138/255.0f,85/255.0f);
					DirectionalLightIntensity=0.6f;
					
					RenderSettings.fogColor=new Color(256/255.0f,143/255.0f,82/255.0f);
					RenderSettings.fogDensity=0.0037f;
					RenderSettings.skybox = new Material(Resources.Load ("Skyboxes/skybox3") as Material);
					RenderSettings.ambientLight=new Color(46/255.0f,33/255.0f,26/255.0f);
				}
				// SkySerie9
				if(CurrentSky==8)
				{
					DirectionalLightColor=new Color(255/255.0f,196/255.0f,113/255.0f);
					DirectionalLightIntensity=0.5f;
					
					RenderSettings.fogColor=new Color(51/255.0f,51/255.0f,51/255.0f);
					RenderSettings.fogDensity=0.004f;
					RenderSettings.skybox = new Material(Resources.Load ("Skyboxes/skybox3") as Material);
					RenderSettings.ambientLight=new Color(0.35f,0.35f,0.35f);
				}
				// SkySerie10
				if(CurrentSky==9)
				{
					DirectionalLightColor=new Color(255/255.0f,247/255.0f,236/255.0f);
					DirectionalLightIntensity=1;
					
					RenderSettings.fogColor=new Color(146/255.0f,166/255.0f,173/255.0f);
					RenderSettings.fogDensity=0.0018f;
					RenderSettings.skybox = new Material(Resources.Load ("Skyboxes/skybox1") as Material);
					RenderSettings.ambientLight=new Color(113/255.0f,122/255.0f,129/255.0f);
				}
				// SkySerie10
				if(CurrentSky==-8)
				{
					DirectionalLightColor=new Color(255/255.0f,247/255.0f,236/255.0f);
					DirectionalLightIntensity=0.5f;
					
					RenderSettings.fogColor=new Color(146/255.0f,166/255.0f,173/255.0f);
					RenderSettings.fogDensity=0.0037f;
					RenderSettings.skybox = new Material(Resources.Load ("Skyboxes/skybox1") as Material);
					RenderSettings.ambientLight=new Color(79/255.0f,85/255.0f,90/255.0f);
				}
				// SkySerie11
				if(CurrentSky==10)
				{
					DirectionalLightColor=new Color(255/255.0f,255/255.0f,255/255.0f);
					DirectionalLightIntensity=0.4f;
					
					RenderSettings.fogColor=new Color(200/255.0f,225/255.0f,255/255.0f);
					RenderSettings.fogDensity=0.0013f;
					RenderSettings.skybox = new Material(Resources.Load ("Skyboxes/skybox1") as Material);
					RenderSettings.ambientLight=new Color(74/255.0f,74/255.0f,74/255.0f);
				}
				// SkySerie12
				if(CurrentSky==11)
				{
					DirectionalLightColor=new Color(255/255.0f,255/255.0f,255/255.0f);
					DirectionalLightIntensity=0.1f;
					
					RenderSettings.fogColor=new Color(200/255.0f,225/255.0f,255/255.0f);
					RenderSettings.fogDensity=0.0005f;
					RenderSettings.skybox = new Material(Resources.Load ("Skyboxes/skybox2") as Material);
					RenderSettings.ambientLight=new Color(240/255.0f,240/255.0f,240/255.0f);
				}
				// SkySerie20 - LakeSide
				if(CurrentSky==20)
				{
					DirectionalLightColor=new Color(255/255.0f,247/255.0f,236/255.0f);
					DirectionalLightIntensity=0.5f;
					
					RenderSettings.fogColor=new Color(146/255.0f,166/255.0f,173/255.0f);
					RenderSettings.fogDensity=0.05f;
					// This preset has no skybox, so the main camera is switched to a solid
					// background in the fog colour.
					RenderSettings.skybox =null;
					RenderSettings.ambientLight=new Color(79/255.0f,85/255.0f,90/255.0f);

					if(CameraObject!=null)
					{
						CameraObject.GetComponent<Camera>().backgroundColor=new Color(146/255.0f,166/255.0f,173/255.0f);
						CameraObject.GetComponent<Camera>().clearFlags=CameraClearFlags.SolidColor;
					}
				}
				// SkySerie20 - LakeSide
				if(CurrentSky==21)
				{
					DirectionalLightColor=new Color(255/255.0f,255/255.0f,255/255.0f);
					DirectionalLightIntensity=0.4f;
					
					RenderSettings.fogColor=new Color(200/255.0f,225/255.0f,255/255.0f);
					RenderSettings.fogDensity=0.0004f;
					RenderSettings.skybox = new Material(Resources.Load ("Skyboxes/skybox2") as Material);
					RenderSettings.ambientLight=new Color(84/255.0f,84/255.0f,84/255.0f);
				}
				// SkySerie30
				if(CurrentSky==30)
				{
					DirectionalLightColor=new Color(255/255.0f,255/255.0f,255/255.0f);
					DirectionalLightIntensity=0.5f;
					
					RenderSettings.fogColor=new Color(200/255.0f,225/255.0f,255/255.0f);
					RenderSettings.fogDensity=0.0012f;
					RenderSettings.skybox = new Material(Resources.Load ("Skyboxes/skybox2") as Material);
					RenderSettings.ambientLight=new Color(140/255.0f,144/255.0f,144/255.0f);
				}

				
				// The light is looked up by name; without that object the chosen colour and
				// intensity are not applied.
				GameObject DirectionalLight=GameObject.Find ("_Directional Light");
				if(DirectionalLight!=null)
				{
					DirectionalLight.GetComponent<Light>().color=DirectionalLightColor;
					DirectionalLight.GetComponent<Light>().intensity=DirectionalLightIntensity;
				}
				
				// Prefetches ads here so ShowVideoAd and ShowAdvertisement can find one ready
				// later in the level.
				if(!Heyzap.HZVideoAd.IsAvailable()){
					Heyzap.HZVideoAd.Fetch();
				}
				
				if(!Heyzap.HZInterstitialAd.IsAvailable()){
					Heyzap.HZInterstitialAd.Fetch();
				}
			}

		}

		// Set now as well, so Update can compute target angles before the delayed lookup runs.
		MainCameraObject = GameObject.Find("_MainCamera");
		StartCoroutine(FindRequiredGuiElements());

		// Picks fonts by screen width; for example a width of 800 gets the middle font and a line
		// step of 28.
		if(GuiFontSize.Length==3)
		{
			if(Screen.width<640)
			{
				BigTextStyle.font=GuiFontSize[0];
				CenteredLabelStyle.font=GuiFontSize[0];
				MenuButtonStyle.font=GuiFontSize[0];
				FontOffset=18;
			}
			else if(Screen.width>1000)
			{
				BigTextStyle.font=GuiFontSize[2];
				CenteredLabelStyle.font=GuiFontSize[2];
				MenuButtonStyle.font=GuiFontSize[2];
				FontOffset=37;
			}
			else
			{
				BigTextStyle.font=GuiFontSize[1];
				CenteredLabelStyle.font=GuiFontSize[1];
				MenuButtonStyle.font=GuiFontSize[1];
				FontOffset=28;
			}
		}

		Debug.Log("Difficulity level: "+Difficulity);
		Debug.Log("Original damage factor: "+DamageFactor);
		Debug.Log("Original time limit: "+TimeLimit);

		// With DamageFactor 0.1 and TimeLimit 100: difficulty 1 gives 0.01 and 200 s, difficulty 2
		// gives 0.02 and 120 s, difficulty 3 gives 0.04 and keeps 100 s; MissionType 2 keeps its
		// time at every difficulty.
		if(Difficulity==1)
		{
			DamageFactor=DamageFactor*0.1f;
			Debug.Log("New damage factor: "+DamageFactor);

			if(MissionType!=2)
			{
			TimeLimit=TimeLimit*2;
			}
			Debug.Log("New time limit: "+TimeLimit);
		}
		
		if(Difficulity==2)
		{
			DamageFactor=DamageFactor*0.2f;
			Debug.Log("New damage factor: "+DamageFactor);
			
			if(MissionType!=2)
			{
			TimeLimit=TimeLimit*1.2f;
			}
			Debug.Log("New time limit: "+TimeLimit);
		}
		
		if(Difficulity==3)
		{
			DamageFactor=DamageFactor*0.4f;
			Debug.Log("New damage factor: "+DamageFactor);
		}

		// Simulation mode replaces any difficulty-scaled factor with a fixed 0.25.
		if(MissionMode==2)
		{
			DamageFactor=0.25f;
			MissionDescription="Simulation mode:\n"+MissionDescription; // Defaults to 25% damage
		}

		if(FreeMode)
		{
			MissionDescription="Freedom mode";
		}

		if (vehicleCameraController == null) {
			vehicleCameraController = GameObject.Find("_MainCamera").GetComponent<VehicleCameraController>();
		}


		// Reset so each level load restarts the ad gates.
		TimeOfVideoAd = -150;
		Debug.Log ("Start level Again--- M: "+LastMission+" L: "+LastLevel+ "----------------------");
	}

	/// <summary>
	/// Only counts when the finish point is required and enough has been collected; otherwise the
	/// call does nothing.
	/// </summary>
	public void ArrivedAtFinishPoint()
	{
		if(RequiresArrivalAtFinishPoint==1 && !FreeMode && MissionCurrentValue>=MissionRequiredValue)
		{
			FinalizeLevel();
		}
	}

	public void SwitchDebug()
	{
		if(DebugMode==1)
		{
			DebugMode=0;
		}
		else
		{
			DebugMode=1;
		}
	}

	/// <summary>
	/// Returns 1 when the checkpoint is handled or accepted, 0 when it is refused; the caller
	/// decides what a refusal means. Functions 20, 21 and 23 are handled before the order check, so
	/// they work for any checkpoint number.
	/// </summary>
	public int OnCheckpoint(int i,string Text,int Function,bool RequiresStop)
	{
		Debug.Log ("On Checkpoint="+i+" Function="+Function+" Speed="+PlayerSpeed.ToString("0.000"));

		LastCheckpoint=i;
		LastText=Text;
		LastFunction=Function;
		LastRequiresStop=RequiresStop;

		// Function 20 heals 50 and caps at 100, e.g. 70 becomes 100, and shows Text for 4 s; 21
		// does the same and also shows a video ad.
		if(Function==20)
		{
			Health=Health+50;

			if(Health>100)
			{
				Health=100;
			}

			MissionDescription=Text;
			MessageTime=GameTime+4;

			return 1;
		}

		if(Function==21)
		{
			Health=Health+50;
			
			if(Health>100)
			{
				Health=100;
			}
			
			MissionDescription=Text;
			MessageTime=GameTime+4;
			
			ShowVideoAd ();

			return 1;
		}

		// Function 23 moves the object named BusHybrid to a fixed position and stops its
		// rigidbody.
		if(Function==23)
		{
			MissionDescription=Text;
			MessageTime=GameTime+4;

			GameObject.Find("BusHybrid").transform.position=new Vector3(2270.0f,27.0f,691.0f);
			GameObject.Find("BusHybrid").GetComponent<Rigidbody>().velocity=Vector3.zero;
			
			return 1;
		}

		// Only the next number in order or -1 is accepted; with CurrentCheckpoint 2, only 3 or -1
		// passes.
		if(i!=CurrentCheckpoint+1 && i!=-1)
		{
			Debug.Log("Not a correct checkpoint:");
			Debug.Log("This is checkpoint = "+i);
			Debug.Log("Needed checkpoint = "+(CurrentCheckpoint+1));

			return 0;
		}

		// Function 5 turns off global cop respawn before the stop and distance checks, so it stays
		// off even when this call is refused.
		if(Function==5)
		{
			CopCar.AllowGlobalRespawn=0;
		}

		// A stop checkpoint refuses the player above 3 units per second and shows "Stop" for about
		// one second.
		if(RequiresStop==true && PlayerSpeed>3)
		{
			MessageTime=GameTime+1;
			MissionDescription="Stop";
			Debug.Log("Need to stop");
			return 0;
		}

		if(Function==4 && MissionCurrentValue<MissionRequiredValue)
		{
			MissionDescription="Collect all"; // Just a message, same as default, but don't bother
		}

		// Refused while a cop is within AllowedCopDistance; otherwise the checkpoint is treated as
		// a Function 0 finish checkpoint below.
		if(Function==5)
		{
			Debug.LogWarning ("POLICE by Checkpoint function!");
			if(CopCar.NearestCop<AllowedCopDistance)
			{
				MissionDescription = "Loose the tail man!";
				MessageTime=GameTime+4;
				Debug.LogWarning ("POLICE by Checkpoint function2!");
				return 0;
			}
			else
			{
				Function=0; //next
			}
		}
		
		// A finish checkpoint is refused until the required value is collected, showing e.g. "3/5"
		// progress.
		if(Function==0  && MissionCurrentValue<MissionRequiredValue)
		{
			MessageTime=GameTime+1;
			MissionDescription="You didn't pickup what is required: "+MissionCurrentValue.ToString()+"/"+MissionRequiredValue.ToString()+"!";
			Debug.Log("Not enoungt points");
			
			return 0;
		}
		Debug.Log("DISPLAY TEXT Checkpoint "+i+"/"+Checkpoints.Length);
		
	
		// Message time grows with text length: a 60-character text shows for 2 + 60/25 = 4
		// seconds.
		MessageTime=GameTime+2+Text.Length/25;

		MissionDescription=string.Empty;

		// Numbered checkpoints get a progress prefix, e.g. checkpoint 3 of 5 shows "3/5" above the
		// text; -1 gets none.
		if(i>0)
		{
			MissionDescription=i+"/"+Checkpoints.Length+"\n";
		}

		MissionDescription=MissionDescription+Text;

		// Accepting -1 sets CurrentCheckpoint to -1, so the next expected number is 0 and
		// UpdateCheckpoints finds no index to show.
		CurrentCheckpoint=i;
		Debug.Log("Set CURR Checkpoint to "+i+"/"+Checkpoints.Length);

		// Function 2 fails the level if the player is already wanted; otherwise it raises the
		// wanted level to 1.
		if(Function==2)
		{
			if(CopCar.WantedLevel>0)
			{
				FailLevel("You cannot rob a bank with cops on your tail!");
			}
			else
			{
				Debug.LogWarning ("POLICE by Checkpoint function!");
				CopCar.SetWantedLevel(1);
			}
		}

		// Function 6 finishes the level only if no wanted level was raised.
		if(Function==6)
		{
			if(CopCar.WantedLevel>0)
			{
				FailLevel("You must not activate police!");
			}
			else
			{
				
				FinalizeLevel();
			}
		}
		
		// Function 0 finishes the level outside FreeMode; 3 and 8 fail it with their own messages.
		if(Function==0)
		{
			if(!FreeMode)
			{
				Debug.Log("Finalize level -------------------------------------------!!");

				FinalizeLevel();
			}
		}
		else if(Function==3)
		{
			FailLevel("Wrong way");
		}
		else if(Function==8)
		{
			FailLevel("Mission Failed!");
		}

		// Moves the visible marker and TargetPos to the new CurrentCheckpoint.
		UpdateCheckpoints();

		Debug.Log("Return true -------------------------------------------!!");

		return 1;
	}

	/// <summary>
	/// Hides every marker, then shows only Checkpoints[CurrentCheckpoint] and takes its position as
	/// the target; when that index is outside the array, TargetPos keeps its old value.
	/// </summary>
	public void UpdateCheckpoints()
	{
		Debug.Log("Update checkpoints");

		if(Checkpoints==null)
		{
			return;
		}

		for(int i=0;i<Checkpoints.Length;i++)
		{
			Checkpoints[i].GetComponent<Renderer>().enabled=false;

			Debug.Log("Checkpoint "+i+") "+Checkpoints[i].transform.position);

			if(i==CurrentCheckpoint && !FreeMode)
			{
				Checkpoints[i].GetComponent<Renderer>().enabled=true;
				TargetPos=Checkpoints[i].transform.position;
			}
		}
	}

	/// <summary>
	/// Runs once per level; later calls return because MissionStatus is no longer 0. Opens the
	/// result menu by setting MenuIndex to 1.
	/// </summary>
	public void FinalizeLevel()
	{
		if(MissionStatus!=0)
		{
			return;
		}

		MenuIndex=1;
		MissionStatus=1;
		Debug.Log("Finalizelevel - M: "+LastMission);

		{
			// Progress is saved per mission and only rises: with LastMission 3 and LastLevel 4 the
			// key is "Mission03", a stored 2 becomes 5, and a stored 7 is left alone.
			string PPMission="Mission"+LastMission.ToString("00");
			int ReachedLevel=PlayerPrefs.GetInt(PPMission,1);
			
			Debug.Log("LastLevel: "+LastLevel);
			Debug.Log("ReachedLevel: "+ReachedLevel);
			Debug.Log("MissionDef: "+PPMission);
			
			if(LastLevel+1>ReachedLevel)
			{
				PlayerPrefs.SetInt(PPMission,LastLevel+1);
				Debug.Log("SetTo: "+(LastLevel+1));
			}
		}

		CopCar.Terminate ();

		// An ad follows a win only if 120 s have passed since the last one.
		if(Time.timeSinceLevelLoad>TimeOfVideoAd+120)
		{
			ShowVideoAd ();
		}
	}

	/// <summary>
	/// FailLevel has already set MissionStatus to 2; this opens the result menu after the delay, so
	/// the failure message is seen first.
	/// </summary>
	IEnumerator FailLevelDelay(float delay)
	{
		Debug.Log("Fail Wait");
		yield return new WaitForSeconds(delay);
		Debug.Log("Fail Now");
		MenuIndex=1;
		MissionStatus=2;
	
		Debug.Log("Faillevel - M: "+LastMission);

		// After a failure an ad needs 300 s since the last one and no cops near.
		if(Time.timeSinceLevelLoad>TimeOfVideoAd+300 && CopCar.CopsNear==0)
		{
			ShowVideoAd ();
		}
	}

	/// <summary>
	/// Sets status 2 at once, so any win or fail reported during the 2 s delay is ignored, and the
	/// pause keys stop working because they need status 0.
	/// </summary>
	public void FailLevel(string Description)
	{
		if(MissionStatus!=0)
		{
			return;
		}

		MissionStatus=2;
		StartCoroutine(FailLevelDelay(2));

		MissionDescription=Description;
		MessageTime=GameTime+10;
	}

	/// <summary>
	/// Delay is in whole GameTime seconds.
	/// </summary>
	public void ShowMessage(string Description,int Delay)
	{
		MissionDescription=Description;
		MessageTime=GameTime+Delay;
	}

	/// <summary>
	/// With required 5 and current 4, AddValue(1) reaches 5 and finishes the level at once, unless
	/// a finish point is required.
	/// </summary>
	public void AddValue(int Value)
	{
		MissionCurrentValue=MissionCurrentValue+Value;
		Debug.Log ("MissionValue: "+MissionCurrentValue);

		if(!FreeMode && RequiresArrivalAtFinishPoint==0 && MissionCurrentValue>=MissionRequiredValue)
		{
			FinalizeLevel();
		}
	}

	void OnPauseGame()
	{
		paused = true;
	}
	
	void OnResumeGame()
	{
		paused = false;	
	}

	/// <summary>
	/// With 3 hits allowed, the third one-point hit fails the level; hits are ignored in FreeMode.
	/// </summary>
	public void AddHit(int Value)
	{
		if(FreeMode)
		{
			return;
		}

		MissionNegativeValue=MissionNegativeValue+Value;
		Debug.Log ("MissionNegativeValue: "+MissionNegativeValue);

		if(MissionNegativeValue>=MissionAllowedNegativeValue)
		{
			FailLevel("Too many negative hits");
		}
	}
	
	public void SetLoadingTime(int Value)
	{
		LoadingTime=Value;
	}

	/// <summary>
	/// Health falls only for negative values; with EnemyHealthX 100 and DamageFactor 0.02,
	/// HitEnemy(-1000) leaves 80, and reaching 0 finishes the level.
	/// </summary>
	public void HitEnemy(float Value)
	{
		EnemyHealthX=EnemyHealthX+Value*DamageFactor;

		Debug.Log("EnemyHealth: "+EnemyHealthX);

		if(EnemyHealthX<=0)
		{
			EnemyHealthX=0;

			if(!FreeMode)
			{
				FinalizeLevel();
			}
		}
	}

	/// <summary>
	/// Setting 0 or less finishes the level immediately outside FreeMode.
	/// </summary>
	public void SetEnemyHealth(float Value)
	{
		EnemyHealthX=Value;
		
		Debug.Log("EnemyHealth: "+EnemyHealthX);
		
		if(EnemyHealthX<=0)
		{
			EnemyHealthX=0;
			
			if(!FreeMode)
			{
				FinalizeLevel();
			}
		}
	}

	/// <summary>
	/// Value is scaled by DamageFactor; with Health 60 and factor 0.02, AddHealth(-600) gives 48
	/// and shows "Medium damage". One call that crosses both 50 and 25 shows only "Heavy damage".
	/// </summary>
	public void AddHealth(float Value)
	{
		if(!IsHealthUsed || FreeMode)
		{
			return;
		}

		OldHealth=Health;

		Health=Health+Value*DamageFactor;
		
		if(OldHealth>25 && Health<=25)
		{
			MessageTime=GameTime+2;
			MissionDescription="Heavy damage\nHealth: "+Health.ToString("0")+"%";
		}
		else if(OldHealth>50 && Health<=50)
		{
			MessageTime=GameTime+2;
			MissionDescription="Medium damage\nHealth: "+Health.ToString("0")+"%";
		}

		// Health is clamped at 0 and the level fails.
		if(Health<=0 && IsHealthUsed)
		{
			Health=0;
			FailLevel("Total damage");
		}
	}

	/// <summary>
	/// Shows Text for about one second.
	/// </summary>
	public void SetText(string Text)
	{
		MissionDescription=Text;
		MessageTime=GameTime+1;
	}

	public void UpdatePlayerAngle(float angle) 
	{
		CompassAngle=angle;
	}
	
	/// <summary>
	/// Speed is the step length divided by the frame time, e.g. 0.5 units in 0.02 s gives 25 units
	/// per second, so this must be called once per frame to be correct.
	/// </summary>
	public void UpdatePlayerPos(float x, float y, float z) 
	{
		OldPlayerPos=PlayerPos;
		PlayerPos=new Vector3(x,y,z);
		
		PlayerSpeed = Vector3.Magnitude(OldPlayerPos - PlayerPos)/Time.deltaTime;
		
		// Hiding the briefing sets MessageTime to GameTime, which ends the message at once.
		if(IsBriefingVisible && GameTime>1)
		{
			if(PlayerSpeed>=BriefingOffSpeed)
			{
				Debug.Log ("HIDE BRIEFING");
				IsBriefingVisible=false;
				MessageTime=GameTime;
			}
		}
		
		// The PlayerIsAlive check makes the sound and failure fire only once per level.
		if(y<SeaLevel && PlayerIsAlive==1)
		{
			PlayerIsAlive=0;
			Debug.Log("You sleep with fishes");
			if(Sound!=null)
			{
				AudioSource.PlayClipAtPoint(Sound,Camera.main.transform.position);
			}
			FailLevel(TextBelowSeaLevel);
		}

	}

	public int GetMenuIndex() {
		return MenuIndex;
	}

	/// <summary>
	/// Waits in scaled time before loading the named scene.
	/// </summary>
	IEnumerator MyLoadLevel(float delay,string level)
	{
		Debug.Log("Wait");
		yield return new WaitForSeconds(delay);
		Debug.Log("Loadlevel");
		PlayerIsAlive=1;
		Application.LoadLevel(level);
	}

	/// <summary>
	/// Uses a tiny time scale instead of 0 to freeze play.
	/// </summary>
	IEnumerator MyShowMenu(float delay,string level)
	{
		yield return new WaitForSeconds(delay);
		Time.timeScale=0.0001f;
	}

	/// <summary>
	/// Reloads the current scene after the delay.
	/// </summary>
	IEnumerator MyReload(float delay,string level)
	{
		yield return new WaitForSeconds(delay);
		PlayerIsAlive=2;
		Application.LoadLevel(Application.loadedLevel);
		PlayerIsAlive=1;
		Time.timeScale=1;
	}

	public void DoSomething()
	{
		NegativeHits++;
	}

	// Update is called once per frame
	void Update () {
		System.TimeSpan ElaspedGameTime=System.DateTime.Now-StartTime;

		// Time stops while a menu is open; timeScale is also near zero then.
		if(MenuIndex!=1) // Not pause
		{
			GameTimeFloat=GameTimeFloat+Time.deltaTime;
		}

		if(fireTouchBack!=null ) { 
			BackPress = fireTouchBack.GetComponent<Joystick> ().IsFingerDown;
		}

		if(fireTouchCamera!=null) {
			CameraPress = fireTouchCamera.GetComponent<Joystick> ().IsFingerDown;
		}
		// The G key works as the camera button.
		if(Input.GetKeyDown(KeyCode.G))
		{
			CameraPress=true;
		}

		// An idle player (speed 1 or less) gets a video ad once 300 s have passed since the last
		// one.
		if(Time.timeSinceLevelLoad>TimeOfVideoAd+300)
		{
			if(PlayerSpeed<=1)
			{
				ShowVideoAd();
			}
		}

		GameTime=(int)GameTimeFloat;
		Frames++;
		// Sound is applied once, after 0.1 s of the level.
		if(Time.timeSinceLevelLoad>0.1f && FirstFrame==0)
		{
			UpdateSoundLevel();

			FirstFrame=1;
		}

		if(GameTime>1.0f && HideVirtualButtons==1)
		{
			HideVirtualButtons=0;
		}

		// For example TimeLimit 120 at GameTime 30 gives 90, and guiTime is named "90;120".
		TimeRemain=(int)TimeLimit-GameTime;

		if(guiTime!=null) {
			guiTime.name=TimeRemain.ToString("0")+";"+TimeLimit.ToString("0");
		}

		if(guiHealth!=null) {
			guiHealth.name=Health.ToString("0");
		}

		// Without checkpoints, the target readout falls back to the nearest enemy's angle and
		// distance, else "No target".
		if(guiTarget!=null) {
			if(Checkpoints.Length>0)
			{
				guiTarget.name=TargetAngle.ToString("0")+";"+TargetDistance.ToString("0");
			}
			else if(Checkpoints.Length==0 && CopCar.EnemyCount>0)
			{
				guiTarget.name=CopCar.NearestEnemyAngle.ToString("0")+";"+CopCar.NearestEnemyDistance.ToString("0");
			}
			else
			{
				guiTarget.name="No target";
			}
		}

		// MissionType 2 is a survive-the-time mission: the time-out finishes it, and since this
		// runs first, the fail check below then finds status 1 and is skipped.
		if(MissionStatus==0 && MissionType==2 && TimeRemain<=0 && !FreeMode && MissionMode!=2)
		{
			FinalizeLevel();
		}

		if(MissionStatus==0 && IsTimeLimited==1 && TimeRemain<=0 && !FreeMode && MissionMode!=2)
		{
			FailLevel("Time's up!");
		}

		if(MainCameraObject!=null)
		{
			MainCameraObjectEulerY=MainCameraObject.transform.eulerAngles.y;
		}


		// Distance is measured in the horizontal plane, ignoring height.
		if(Checkpoints.Length>0 && !FreeMode)
		{
			OldTargetDistance=TargetDistance;
			TargetDistance=Vector3.Distance(new Vector3(PlayerPos.x,0,PlayerPos.z),new Vector3(TargetPos.x,0,TargetPos.z));

			if(MainCameraObject==null)
			{
				Debug.Log("Cannot Find Camera in this loop");
				return;
			}
			else
			{
				// TargetAngle
				TargetAngle=Mathf.Atan2(PlayerPos.z-TargetPos.z,PlayerPos.x-TargetPos.x)*180/Mathf.PI+MainCameraObject.transform.eulerAngles.y-90;

				if(TargetAngle>360)
				{
					TargetAngle=TargetAngle-360;
				}
				if(TargetAngle<0)
				{
					TargetAngle=TargetAngle+360;
				}

				TargetAngle=TargetAngle-180;

				// Fires only when the distance crosses inward this frame and no other message is
				// showing.
				if(GameTime>MessageTime && OldTargetDistance>TargetWarningDistance && TargetDistance<=TargetWarningDistance)
				{
					MessageTime=GameTime+2;
					MissionDescription="Approaching target";
				}
			}
		}

		// Camera changes happen only while playing and only on the frame the press begins.
		if(MissionStatus==0 && (OldCameraPress==false && CameraPress==true))
		{
			Debug.Log("Change cam bero");

				// Looked up again on each press.
				vehicleCameraController = GameObject.Find("_MainCamera").GetComponent<VehicleCameraController>();
				
			if(vehicleCameraController!=null)
			{
				Debug.Log ("Change cam bero vehicleCameraController i sOK");
				vehicleCameraController.NextCameraMode();

			}
			
			// The orbit touch pad is visible only in MouseOrbit mode; every mode change shows its
			// name for 2 s.
			if(fireTouchOrbitCam!=null)
			{
				if(vehicleCameraController.mode==VehicleCameraController.Mode.MouseOrbit)
				{
					fireTouchOrbitCam.SetActive(true);
					ShowMessage("Move finger here to rotate camera",2);
				}
				else if(vehicleCameraController.mode==VehicleCameraController.Mode.SmoothFollow)
				{
					fireTouchOrbitCam.SetActive(false);
					ShowMessage("Follow camera",2);
				}
				else if(vehicleCameraController.mode==VehicleCameraController.Mode.LookAt)
				{
					fireTouchOrbitCam.SetActive(false);
					ShowMessage("Movie camera",2);
				}
				else
				{
					fireTouchOrbitCam.SetActive(false);
					ShowMessage("Driver view",2);
				}
			}
		}
		
		// Keyboard shortcuts for fixed cameras and the follow camera.
		if(Input.GetKeyDown(KeyCode.J)) { // 3rd person
			SetCamera("CamR2");
		}

		if(Input.GetKeyDown(KeyCode.K)) { // 3rd person
			SetCamera("CamC1");
		}

		if(Input.GetKeyDown(KeyCode.L)) { // 3rd person
			SetFollowCamera();
		}

		if(Input.GetKeyDown(KeyCode.D)) { // Driver, Rear mirror
			SetCamera("Driver View");
		}
		
		// PAUSE
		if(MissionStatus==0)
		{
			// Escape or a new back press toggles pause.
			if(Input.GetKeyDown(KeyCode.Escape) || (OldBackPress==false && BackPress==true))
			{
				if(MenuIndex==0)
				{
					MenuIndex=1;
				}
				else
				{
					MenuIndex=0;
				}
				
				// Pausing mutes sound; resuming restores volume from SoundStatus.
				if (MenuIndex==1) {
					Time.timeScale = 0.0001f;
					AudioListener.volume=0;
				} else {
					Time.timeScale=1;

					if(SoundStatus==0)
					{
						AudioListener.volume=0;
					}
					if(SoundStatus==1)
					{
						AudioListener.volume=1;
					}
				}
			}
		}

		// Other code can send a message by renaming this object: any name but "_Main" or "Menu" is
		// shown for 2 s plus 1 s per 20 characters, "Menu" sets the back press, and the name is
		// then set back to "_Main".
		if(this.gameObject.name!="_Main")
		{
			if(this.gameObject.name=="Menu")
			{
				BackPress=true;
			}
			else
			{
				MissionDescription=this.gameObject.name;
				MessageTime=GameTime+2+(MissionDescription.Length/20);
			}

			this.gameObject.name="_Main";
		}

		// Publishes state through scale, e.g. status 1, menu 1 and value 5 give (1,1,5);
		// components are 0 while those values are 0.
		this.gameObject.transform.localScale=new Vector3(MissionStatus,MenuIndex,MissionCurrentValue);


		// Kept for next frame's edge checks; this must stay after every use above.
		OldBackPress=BackPress;
		OldCameraPress=CameraPress;
		}

		/// <summary>
		/// Converts screen fractions to pixels, e.g. x 0.5 on an 800-pixel width gives 400.
		/// </summary>
		Rect ScrRect (float x,float y,float wd,float ht)
		{
			return new Rect(x*Screen.width,y*Screen.height,wd*Screen.width,ht*Screen.height);
		}


	/// <summary>
	/// Status 3 shows the wait screen; timeScale is set to 1 first because WaitForSeconds runs on
	/// scaled time and would otherwise take about 1000 s.
	/// </summary>
	IEnumerator ReplayNow()
	{
		MissionStatus=3;
		Debug.Log("Replay Wait");
		Time.timeScale=1;
		yield return new WaitForSeconds(0.1f);
		PlayerIsAlive=2;
		Debug.Log("Replay Now");
		Application.LoadLevel(Application.loadedLevel);
		PlayerIsAlive=1;
	}

	/// <summary>
	/// The menu scene comes from the first six characters of the current scene name, e.g.
	/// "Game03_Level2" loads "Game03_MainMenu"; an unmatched name loads "_MainMenu". The static car
	/// list is cleared before leaving.
	/// </summary>
	IEnumerator MainMenuNow()
	{
		MissionStatus=3;
		Debug.Log("Menu Wait");
		Time.timeScale=1;
		yield return new WaitForSeconds(0.1f);
		PlayerIsAlive=2;
		CopCar.Cars.Clear();
		Debug.Log("Menu Now: "+Application.loadedLevelName.Substring(0,5));
		
		string Prefix=string.Empty;
		
		if(Application.loadedLevelName.Substring(0,6)=="Game01")
		{
			Prefix="Game01";
		}

		if(Application.loadedLevelName.Substring(0,6)=="Game02")
		{
			Prefix="Game02";
		}

		if(Application.loadedLevelName.Substring(0,6)=="Game03")
		{
			Prefix="Game03";
		}

		if(Application.loadedLevelName.Substring(0,6)=="Game04")
		{
			Prefix="Game04";
		}

		if(Application.loadedLevelName.Substring(0,6)=="Game05")
		{
			Prefix="Game05";
		}

		if(Application.loadedLevelName.Substring(0,6)=="Game06")
		{
			Prefix="Game06";
		}

		if(Application.loadedLevelName.Substring(0,6)=="Game07")
		{
			Prefix="Game07";
		}
		
		Debug.Log("LoadLevel:"+Prefix+"_MainMenu");
		Application.LoadLevel(Prefix+"_MainMenu");
		
		PlayerIsAlive=1;
	}

	/// <summary>
	/// Status 4 shows the closing screen during the short wait before quitting.
	/// </summary>
	IEnumerator QuitNow()
	{
 		MissionStatus=4;
		Debug.Log("Quit Wait");
		Time.timeScale=1;
		yield return new WaitForSeconds(0.1f);
		Application.Quit();
	}

	public void ShowMediationTestSuite() {
		HeyzapAds.ShowMediationTestSuite();
	}

	/// <summary>
	/// Needs an object named CamR2; applies a fixed view setup to the Player's config and switches
	/// to smooth follow.
	/// </summary>
	public void SetFollowCamera() {
		GameObject cam = GameObject.Find("CamR2");
		
		if (cam == null) {
			return;
		}
		
		VehicleViewConfig config = GameObject.Find ("Player").GetComponent<VehicleViewConfig>();
		
		config.viewDistance=5.0f;
		config.viewHeight=3.0f;
		config.viewDamping=1.0f;
		config.viewMinDistance=5.0f;
		config.viewMinHeight=0.0f;
		
		vehicleCameraController.SetViewConfig (config);
		vehicleCameraController.SmoothFollowCameraMode ();
		vehicleCameraController.ResetCamera ();
		
	}

	/// <summary>
	/// Prefers an interstitial and falls back to video, then fetches both again; exceptions are
	/// logged and dropped, and TimeOfVideoAd is not updated here.
	/// </summary>
	public void ShowAdvertisement() {
		Debug.Log("Show Interstitial Ad");

		if(VersionType==1 || VersionType==3 || VersionType==4)
		{
			try {
				if(Heyzap.HZInterstitialAd.IsAvailable()){
					Heyzap.HZInterstitialAd.Show();
				}
				else if(Heyzap.HZVideoAd.IsAvailable())
				{
					Heyzap.HZVideoAd.Show();
				}
					
				Heyzap.HZVideoAd.Fetch();
				Heyzap.HZInterstitialAd.Fetch();
			}
			catch(System.Exception){
				Debug.Log("Show fail");
			}
			Debug.Log("Show done");
		}
	}

	/// <summary>
	/// Prefers video and falls back to an interstitial; TimeOfVideoAd is stamped even when neither
	/// was available, which restarts the ad gates.
	/// </summary>
	public void ShowVideoAd()
	{
		Debug.Log("Show Video Ad");
		
		if(VersionType==1 || VersionType==3 || VersionType==4)
		{
			try {
				if(Heyzap.HZVideoAd.IsAvailable()){
					Heyzap.HZVideoAd.Show();
				}
				else if(Heyzap.HZInterstitialAd.IsAvailable())
				{
					Heyzap.HZInterstitialAd.Show();
				}

				TimeOfVideoAd=(int)Time.timeSinceLevelLoad;
				
				Heyzap.HZVideoAd.Fetch();
				Heyzap.HZInterstitialAd.Fetch();
			}
			catch(System.Exception){
				Debug.Log("Show fail");
			}
			Debug.Log("Show done");
		}
	}

	/// <summary>
	/// The id only has to name an existing object; the same fixed view setup is applied and the
	/// camera is switched to static mode.
	/// </summary>
	public void SetCamera(string id) {
		GameObject cam = GameObject.Find(id);
		
		if (cam == null) {
			return;
		}
		
		VehicleViewConfig config = GameObject.Find ("Player").GetComponent<VehicleViewConfig>();

		if(config==null)
		{
			Debug.LogError("Vehicle VehicleViewConfig is null");
		}

		config.viewDistance=5.0f;
		config.viewHeight=3.0f;
		config.viewDamping=1.0f;
		config.viewMinDistance=5.0f;
		config.viewMinHeight=0.0f;

		vehicleCameraController.SetViewConfig (config);
		vehicleCameraController.StaticCameraMode ();
		vehicleCameraController.ResetCamera ();
					
	}

	/// <summary>
	/// Status 3 and 4 screens take priority; otherwise MenuIndex chooses between the HUD and the
	/// menu.
	/// </summary>
	void OnGUI () {
		if(MissionStatus==3)
		{
			GUI.DrawTexture (new Rect(0,0,Screen.width,Screen.height),texture,ScaleMode.StretchToFill,true);
			GUI.Label (new Rect(0,Screen.height*0.35f,Screen.width,80),"Please wait...",CenteredLabelStyle);
		}
		else if(MissionStatus==4)
		{
			// Status 4 covers the screen and stacks centred text lines at 10% height steps.
			GUI.DrawTexture (new Rect(0,0,Screen.width,Screen.height),texture,ScaleMode.StretchToFill,true);
			GUI.Label (new Rect(0,Screen.height*0.15f,Screen.width,80),"Thank you for playing Duty Driver III",CenteredLabelStyle);
			GUI.Label (new Rect(0,Screen.height*0.25f,Screen.width,80),"Download our other free and paid games:",CenteredLabelStyle);
			GUI.Label (new Rect(0,Screen.height*0.35f,Screen.width,80),"Duty Driver",CenteredLabelStyle);
			GUI.Label (new Rect(0,Screen.height*0.45f,Screen.width,80),"Duty Driver Taxi",CenteredLabelStyle);
			GUI.Label (new Rect(0,Screen.height*0.55f,Screen.width,80),"Duty Driver Police",CenteredLabelStyle);
			GUI.Label (new Rect(0,Screen.height*0.65f,Screen.width,80),"Search Google Play for more new games and updates!",CenteredLabelStyle);
		}
		else
		{

			if(MenuIndex==0)
			{
				// Four black copies offset by one pixel, then a white copy on top, give the
				// message an outline.
				if(GameTime<MessageTime)
				{
					CenteredLabelStyle.normal.textColor=Color.black;
					GUI.Label (new Rect(Screen.width*0.1f-1,-1,Screen.width*0.8f,Screen.height),MissionDescription,CenteredLabelStyle);
					GUI.Label (new Rect(Screen.width*0.1f+1,-1,Screen.width*0.8f,Screen.height),MissionDescription,CenteredLabelStyle);
					GUI.Label (new Rect(Screen.width*0.1f-1,1,Screen.width*0.8f,Screen.height),MissionDescription,CenteredLabelStyle);
					GUI.Label (new Rect(Screen.width*0.1f+1,1,Screen.width*0.8f,Screen.height),MissionDescription,CenteredLabelStyle);
					CenteredLabelStyle.normal.textColor=Color.white;
					GUI.Label (new Rect(Screen.width*0.1f,0,Screen.width*0.8f,Screen.height),MissionDescription,CenteredLabelStyle);
				}
				else
				{
					// HUD lines stack downward from 23% of the height, e.g. 248 pixels on a 1080
					// screen, each shown line adding FontOffset.
					int yoffset=(int)(0.23f*Screen.height);

					if(MissionRequiredValue>0)
					{
						GUI.Label (new Rect(3,yoffset,300,300),"Points: "+MissionCurrentValue+"/"+MissionRequiredValue,BigTextStyle);
						yoffset=yoffset+FontOffset;
					}

					if(MissionAllowedNegativeValue>0)
					{
						GUI.Label (new Rect(3,yoffset,300,300),"Hits: "+MissionNegativeValue+"/"+MissionAllowedNegativeValue,BigTextStyle);
						yoffset=yoffset+FontOffset;
					}

					if(EnemyHealthX>0)
					{
						GUI.Label (new Rect(3,yoffset,500,100),"Enemy: "+EnemyHealthX.ToString("0")+"%",BigTextStyle);
						yoffset=yoffset+FontOffset;
					}

					// Lists the health of each car with EnemyMode above 0.
					if(CopCar.EnemyCount>0 && CopCar.Cars.Count>0)
					{
						string s="Enemy health: ";
						
						for(int i=0;i<CopCar.Cars.Count;i++)
						{
							if(CopCar.Cars[i].EnemyMode>0)
							{
								s=s+CopCar.Cars[i].Health.ToString("0")+"% ";
							}
						}
						
						GUI.Label (new Rect(3,yoffset,500,100),s,BigTextStyle);
						yoffset=yoffset+FontOffset;
					}
				}
			}
			else if(MenuIndex==1 || MissionStatus==1 || MissionStatus==2)
			{
				GUI.DrawTexture (new Rect(0,0,Screen.width,Screen.height),texture,ScaleMode.StretchToFill,true);

				// Buttons are squares 2*Diff of the width (0.18) centred at 20%, 40%, 60% and 80%
				// of the width; their size follows the width on both axes.
				float Diff=0.125f;
				Diff=0.09f;
				if(MissionStatus==0 || MissionStatus==2 || MissionStatus==1)
				{
					float LocalOffset=0;
					// With a result shown the Resume button is absent, so the rest shift left by
					// 10% of the width, e.g. Restart moves from 310 to 210 pixels on a 1000-pixel
					// width.
					if(MissionStatus>0)
					{
						LocalOffset=-Screen.width*0.1f;
					}

					if(MissionStatus==1)
					{
						GUI.Label (new Rect(0,Screen.height*0.18f,Screen.width,50),"Mission "+LastMission+" Level  "+LastLevel+" completed!",CenteredLabelStyle);
					
					}
					
					if(MissionStatus==2)
					{
						GUI.Label (new Rect(0,Screen.height*0.18f,Screen.width,50),"Mission "+LastMission+" Level  "+LastLevel+" failed!",CenteredLabelStyle);
					}


					if(MissionStatus==0)
					{
						
						// Resume exists only while the mission is still running.
						if (GUI.Button(new Rect(Screen.width*(0.20f-Diff)+LocalOffset,Screen.height*(0.42f-Diff),Screen.width*2*Diff,Screen.width*2*Diff), "Resume",MenuButtonStyle))
						{
							MenuIndex=0;
							Time.timeScale=1;
							if(SoundStatus==0)
							{
								AudioListener.volume=0;
							}
							if(SoundStatus==1)
							{
								AudioListener.volume=1;
							}
						}
					}
					
					if (GUI.Button(new Rect(Screen.width*(0.40f-Diff)+LocalOffset,Screen.height*(0.42f-Diff),Screen.width*2*Diff,Screen.width*2*Diff), "Restart",MenuButtonStyle))
					{
						PlayerIsAlive=2;
						CopCar.Cars.Clear();
						
						StartCoroutine(ReplayNow());
					}

					// The label changes to "Next" after a win, but both labels lead to
					// MainMenuNow.
					string NextOrMenu="Menu";

					if(MissionStatus==1)
					{
						NextOrMenu="Next";
					}

					if (GUI.Button(new Rect(Screen.width*(0.6f-Diff)+LocalOffset,Screen.height*(0.42f-Diff),Screen.width*2*Diff,Screen.width*2*Diff), NextOrMenu,MenuButtonStyle))
					{
						PlayerIsAlive=2;
						AudioListener.volume=0;
						StartCoroutine(MainMenuNow());
					}

					// Time is restored so QuitNow's wait can complete.
					if (GUI.Button(new Rect(Screen.width*(0.8f-Diff)+LocalOffset,Screen.height*(0.42f-Diff),Screen.width*2*Diff,Screen.width*2*Diff), "Quit",MenuButtonStyle))
					{
						Time.timeScale=1;
						AudioListener.volume=0;
						StartCoroutine(QuitNow());
					}
				}
			}
		}
	}
}
