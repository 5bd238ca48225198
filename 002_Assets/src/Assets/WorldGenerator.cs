/*
 * Builds a tile world on a grid and streams its geometry around the camera at run time. The world
 * is held as parallel per-cell arrays: grid holds a terrain class, Cells a source index and Rot a
 * quarter-turn. These arrays are either generated from the colour codes of a template image or
 * filled through SaveLoadManager. Start creates the material list, builds or loads the world,
 * draws the minimap, resets clusters, collects road segments for RoadManager, then calls
 * UpdateScene three times in startup mode. After that, each Update queues cells within a Manhattan
 * range of the camera. Queued cells are turned into per-cluster, per-material mesh buffers from
 * lazily parsed cell text assets, and cells that fall out of range are removed again; Status marks
 * which cells are queued or built.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System;

/// <summary>
/// Holds every grid, cache and streaming list for one world. Editing methods (SetCell, RotateCell,
/// RefreshMap, CreateNewMap) reset Status so that the next UpdateScene rebuilds the affected cells.
/// </summary>
public class WorldGenerator:MonoBehaviour
{
	/// <summary>
	/// Grid width in cells. Cells, Rot, Status, Frame and Text are fixed at 260 by 260, so SizeX
	/// and SizeY must not exceed 260.
	/// </summary>
	public int SizeX=256;
	public int SizeY=256;
	/// <summary>
	/// Cells per cluster side. With 10, cell (37,5) belongs to cluster (3,0), and all cells of a
	/// cluster share its material buffers.
	/// </summary>
	int ClusterSize=10;
	
	/// <summary>
	/// Camera cell, recomputed at the start of every UpdateScene from the camera position divided
	/// by CellSize.
	/// </summary>
	int CellX;
	int CellZ;
	public int DebugMode=1;
	
	/// <summary>
	/// Counts frames that took more than 50 ms once the level has run for 5 seconds;
	/// LastShakeOnFrame keeps the frame number of the latest one.
	/// </summary>
	int Shakes=0;
	int LastShakeOnFrame=0;
	
	/// <summary>
	/// Set to 1 when an object named "_Editor" exists. In that case Range becomes 40 and Start
	/// skips handing tracks to RoadManager and starting the tile generator.
	/// </summary>
	int IsEditorMode=0;
	
	/// <summary>
	/// Selects the startup path: 0 generates from the template, saves it and draws the minimap
	/// (except on Android), 2 neither generates nor loads, and any other value loads WorldFileName.
	/// </summary>
	public int LoadWorldFromCache=1;
	public string WorldFileName="Test";
	public int CreateObjects=1;
	public int CreateGrass=1;
	public int CreateTrees=1;
	
	
	public int GraphValueCount=0;
	
	/// <summary>
	/// Source index per cell. A value of 0 builds nothing, and values above 10000 pack a source
	/// index together with a subcell position, which ProcessTile and ProcessRoad decode.
	/// </summary>
	public int[,]  Cells = new int[260,260];
	/// <summary>
	/// Quarter-turn 0 to 3 per cell, which decides the order in which the four cell corners are
	/// passed to ProcessTile and ProcessRoad.
	/// </summary>
	public int[,]  Rot = new int[260,260];
	/// <summary>
	/// Terrain class per cell, decoded from template colours. It steers the generation rules and
	/// the minimap colours only; geometry is built from Cells.
	/// </summary>
	public int[,]  grid = new int[260,260];
	/// <summary>
	/// Build state per cell: UpdateScene sets 1 when it queues a cell. A 0 lets the cell be queued
	/// again, and UpdateObjects(1) removes any tracked object whose cell has 0.
	/// </summary>
	public int[,]  Status = new int[260,260];
	/// <summary>
	/// Whole seconds since level load at the time the cell was last built; DeleteTile resets it to
	/// 0.
	/// </summary>
	public int[,]  Frame = new int[260,260];
	/// <summary>
	/// Last 3x3 neighbourhood string computed for cells that use pattern rules, stored for
	/// inspection.
	/// </summary>
	public string[,] Text = new string[260,260];

	/// <summary>
	/// When 1, UpdateScene moves its search centre to cell 5000,5000, so no grid cell is queued.
	/// Removal in UpdateObjects still measures from the real camera.
	/// </summary>
	public int DeleteAllMode=0;
	
	/// <summary>
	/// 30 by 30 clusters, enough for a grid of up to 299 cells per side with ClusterSize 10;
	/// ClearClusters fills the part that is used.
	/// </summary>
	public Cluster[,] Clusters = new Cluster[30,30];
	
	/// <summary>
	/// Static cache of parsed cell sources, indexed by source index after the /10000 reduction, so
	/// reduced indices must stay below 9100. Entries stay loaded once created.
	/// </summary>
	public static SourceObject[] CellSource = new SourceObject[9100];

	public static string LastCellType=string.Empty;

	/// <summary>
	/// While 1, UpdateScene builds every queued cell and applies every pending buffer in one call;
	/// Start raises it only around its three warm-up calls.
	/// </summary>
	int StartupGeneration=0;

	/// <summary>
	/// Buffers touched by the tile that ProcessTile is building now. The list is cleared at the
	/// start of each tile and passed to FinalizeBuffers at its end.
	/// </summary>
	List<MaterialBuffery> BuffersToFinalize = new List<MaterialBuffery>(256);
	/// <summary>
	/// Buffers whose mesh needs Apply. UpdateScene works them off one per call, or all at once
	/// during startup, and DeleteTile takes out buffers of emptied clusters.
	/// </summary>
	List<MaterialBuffery> BuffersToUpdate = new List<MaterialBuffery>(256);




	/// <summary>
	/// Static list of road segments from every cell, filled by ProcessRoad in Start and copied into
	/// RoadManager's point lists. Start clears it because a static list survives a scene reload.
	/// </summary>
	public static List<RoadPoint> WorldTracks = new List<RoadPoint>();
	
	/// <summary>
	/// Streaming radius in cells, measured as Manhattan distance; Start reads it from PlayerPrefs
	/// and then clamps or overrides it.
	/// </summary>
	int Range=8;
	/// <summary>
	/// Read from PlayerPrefs in Start. ProcessTile skips tree prefabs when DoRenderTrees is 0 and
	/// skips material 67 polygons when DoRenderGrass is 0.
	/// </summary>
	int DoRenderTrees=1;
	int DoRenderGrass=1;
	List<Region> RegionList = new List<Region>();
	
	public int GX=4;
	public int GY=12;
	public bool ShowMiniMap=true;
	public int GenerationMode=0;
	public int MaterialBufferIndex=0;
	
	int SteeringControl;
	bool ShowMap;
	GameObject Scene;
	GameObject MainCamera;
	int Frames;
	
	/// <summary>
	/// World units per cell side: cell (x,z) covers x*20 to x*20+20 and z*20 to z*20+20.
	/// </summary>
	float CellSize=20;
	/// <summary>
	/// Scratch collider mesh for the tile being built, with vertices relative to the cluster
	/// origin; ProcessTile clears both lists after each tile.
	/// </summary>
	public List<Vector3> vectorlist = new List<Vector3>(256);
	public List<int> triangleslist = new List<int>(256);
	/// <summary>
	/// Everything built in the scene, keyed by cell. Status 1 entries are tiles, removed through
	/// DeleteTile, and status 2 entries are game objects, destroyed directly.
	/// </summary>
	public List<SceneObject> ObjectsList = new List<SceneObject>(256);
	/// <summary>
	/// FIFO queue of cells waiting to be built; UpdateScene appends at the back and builds from the
	/// front.
	/// </summary>
	public List<SceneObject> CellsToAdd = new List<SceneObject>(256);
	/// <summary>
	/// Static material table; CreateMaterials adds entries in order, so an entry's position equals
	/// the index passed to its constructor.
	/// </summary>
	static List<MaterialBuffery> MaterialBuffers = new List<MaterialBuffery>();
	
	/// <summary>
	/// Stays 0 until Start has finished its setup, so any UpdateScene before then returns at once.
	/// </summary>
	int Loaded=0;
	public int UpdateCount=0;
	/// <summary>
	/// Milliseconds the last UpdateScene took, written only when that call queued or removed
	/// something.
	/// </summary>
	public int UpdateDuration=0;
	
	/// <summary>
	/// Templates[0] is the colour template for generation, and its name is the default world name
	/// for SaveWorld, LoadWorld and LoadPos, so the list needs at least one entry.
	/// </summary>
	public List<Texture2D> Templates=new List<Texture2D>();
	
	//------------------------------------------------
	// Create Map
	//------------------------------------------------
	void CreateRandomWorld()
	{
		// Rebuilds the world from the template in four passes. The first decodes pixels into grid
		// classes and applies neighbour rules, the second thins grass, the third maps classes to
		// Cells and Rot, and the fourth swaps road pieces beside structures. grid is reallocated
		// to SizeX by SizeY, while Cells and Rot keep their 260 by 260 size.
		grid=new int[SizeX,SizeY];
		for (int x=0;x<SizeX;x++)
		{
			for (int z=0;z<SizeY;z++)
			{
				grid[x,z]=0;
				Cells[x,z]=2000;
				Rot[x,z]=0;
			}
		}
		
		// When the template entry is null, grid stays all 0 and every cell later gets an
		// empty-class piece from 1730 to 1735.
		if (Templates[0]!=null)
		{
			Debug.LogError ("Template size "+Templates[0].width+" "+Templates[0].height+" "+SizeX+" "+SizeY);
			
			// Loops over the template's own size, so the template must not be larger than SizeX by
			// SizeY or the grid writes go out of range.
			for (int x=0;x<Templates[0].width;x++)
			{
				for (int z=0;z<Templates[0].height;z++)
				{
					int x1=x;
					int z1=z;
					
					Color color=Templates[0].GetPixel(x,z);
					int rr= (int)(color.r*255);;
					int gg= (int)(color.g*255);
					int bb= (int)(color.b*255);
					
					// Packs the 8-bit channels into one 24-bit number, red highest. For example
					// r=1, g=2, b=3 gives 65536+512+3=66051; colours that match no code below
					// leave the cell at class 0.
					int WW = 65536*rr + 256*gg +bb;
					
					if (x==0 && z==0)
					{
						Debug.LogError ("Color of pixel is "+color.ToString()+" "+gg+" W="+WW);
					}
					// These checks are not chained with else, so a pixel takes the class of the
					// last code it matches. Each code appears with a single class, so the order
					// does not change the result.
					if (WW==12829635) {grid[x1,z1]= 1;}//asfalt
					if (WW==12829635) {grid[x1,z1]=1;}//tmp
					
					if (WW==16744448) {grid[x1,z1]=130;}//sand0
					if (WW==15539236) {grid[x1,z1]=60;}//railway0
					if (WW==65280) {grid[x1,z1]=8;}//grass
					if (WW==15721648) {grid[x1,z1]=14;}//tmp4
					if (WW==255) {grid[x1,z1]=140;}//tmp9
					if (WW==16020859) {grid[x1,z1]=149;}//tmp9
					
					if (WW==10701220) {grid[x1,z1]=80;}//water tmp11
					if (WW==16756425) {grid[x1,z1]=85;}//dirt road
					if (WW==41704) {grid[x1,z1]=87;}//
					if (WW==8355711) {grid[x1,z1]=90;}// tmp 13
					if (WW==2273612) {grid[x1,z1]=92;}// tmp 14
					if (WW==16651902) {grid[x1,z1]=93;}// tmp 14
					if (WW==0) {grid[x1,z1]=179;}// borders
					if (WW==10983640) {grid[x1,z1]=110;}// road and other structures
					
					if (WW==6323736) {grid[x1,z1]=150;}// canyon lp tmp 20
					if (WW==14416389) {grid[x1,z1]=152;}// tmp 21
					if (WW==6378140) {grid[x1,z1]=153;}// tmp 22
					if (WW==6583931) {grid[x1,z1]=160;}// train rails
					
					
					// Maps
					if (WW==15389314) {grid[x1,z1]=170;}// tmp 16
					if (WW==4138779) {grid[x1,z1]=171;}// tmp 16
					if (WW==735000) {grid[x1,z1]=172;}// tmp 16
					if (WW==0) {grid[x1,z1]=179;}// borders

				}
			}
		}
		
		// Number of variants for each rail piece: Random.Range(0,3) gives 0 to 2, so the pieces
		// fall in 1530 to 1532, 1540 to 1542 and 1550 to 1552.
		int mode=3;
		
		
		// Covers only interior cells, so the one-step neighbour reads stay inside the grid. Cells
		// are changed in place, so later cells see the classes written by earlier ones.
		for (int x=1;x<SizeX-1;x++)
		{
			for (int z=1;z<SizeY-1;z++)
			{
				// Reseeds from the position alone, so a cell gets the same random variants on
				// every run: cell (2,5) always uses seed 251.
				UnityEngine.Random.seed=x*123+z;

				
				
				// A sand cell becomes border class 131 when any four-neighbour is neither 130 nor
				// 131. Cells already turned into 131 still count as sand, so the border stays one
				// cell wide instead of spreading inward.
				if (grid[x,z]==130)
				{
					if ((grid[x-1,z]!=130 && grid[x-1,z]!=131) ||
					    (grid[x+1,z]!=130 && grid[x+1,z]!=131) ||
					    (grid[x,z-1]!=130 && grid[x,z-1]!=131) ||
					    (grid[x,z+1]!=130 && grid[x,z+1]!=131))
					{
						grid[x,z]=131;
					}
				}
				
				
				// A rail cell with road on its low-x side starts a three-cell strip running +x
				// with pieces 1530, 1540 and 1550. At x=10 it fills cells 10, 11 and 12, all with
				// Rot 3 and class 60; the other three blocks do the same for the other road sides.
				if (grid[x,z]==60 && grid[x-1,z]==1)
				{
					Cells[x  ,z]=1530+UnityEngine.Random.Range(0,mode);
					Cells[x+1,z]=1540+UnityEngine.Random.Range(0,mode);
					Cells[x+2,z]=1550+UnityEngine.Random.Range(0,mode);
					Rot[x  ,z]=3;
					Rot[x+1,z]=3;
					Rot[x+2,z]=3;
					grid[x,z]=60;
					grid[x+1,z]=60;
					grid[x+2,z]=60;
				}
				
				if (grid[x,z]==60 && grid[x+1,z]==1)
				{
					Cells[x  ,z]=1530+UnityEngine.Random.Range(0,mode);
					Cells[x-1,z]=1540+UnityEngine.Random.Range(0,mode);
					Cells[x-2,z]=1550+UnityEngine.Random.Range(0,mode);
					Rot[x  ,z]=1;
					Rot[x-1,z]=1;
					Rot[x-2,z]=1;
					grid[x,z]=60;
					grid[x-1,z]=60;
					grid[x-2,z]=60;
				}
				
				if (grid[x,z]==60 && grid[x,z-1]==1)
				{
					Cells[x,z  ]=1530+UnityEngine.Random.Range(0,mode);
					Cells[x,z+1]=1540+UnityEngine.Random.Range(0,mode);
					Cells[x,z+2]=1550+UnityEngine.Random.Range(0,mode);
					Rot[x,z]=0;
					Rot[x,z+1]=0;
					Rot[x,z+2]=0;
					grid[x,z]=60;
					grid[x,z+1]=60;
					grid[x,z+2]=60;
				}
				
				if (grid[x,z]==60 && grid[x,z+1]==1)
				{
					Cells[x,z  ]=1530+UnityEngine.Random.Range(0,mode);
					Cells[x,z-1]=1540+UnityEngine.Random.Range(0,mode);
					Cells[x,z-2]=1550+UnityEngine.Random.Range(0,mode);
					Rot[x,z]=2;
					Rot[x,z-1]=2;
					Rot[x,z-2]=2;
					grid[x,z]=60;
					grid[x,z-1]=60;
					grid[x,z-2]=60;
				}
				
				
				
				// stations
				
				if (grid[x,z]==60 && grid[x-1,z]==1 && grid[x,z+1]==1)
				{
					Cells[x  ,z]=1570;
					Rot[x  ,z]=2;
					
					Cells[x  ,z-1]=1560;
					grid[x,z-1]=61;
					Rot[x  ,z-1]=3;
					
					Cells[x  ,z-2]=1560;
					grid[x,z-2]=61;
					Rot[x  ,z-2]=3;
				}
				
				if (grid[x,z]==60 && grid[x-1,z]==1 && grid[x,z-1]==1)
				{
					Cells[x  ,z]=1570;
					Rot[x  ,z]=3;
					
					Cells[x  ,z+1]=1560;
					grid[x,z+1]=61;
					Rot[x  ,z+1]=3;
					
					Cells[x  ,z+2]=1560;
					grid[x,z+2]=61;
					Rot[x  ,z+2]=3;
				}
				
				if (grid[x,z]==60 && grid[x+1,z]==1 && grid[x,z-1]==1)
				{
					Cells[x  ,z]=1570;
					Rot[x  ,z]=0;
					
					Cells[x  ,z+1]=1560;
					grid[x,z+1]=61;
					Rot[x  ,z+1]=1;
					
					Cells[x  ,z+2]=1560;
					grid[x,z+2]=61;
					Rot[x  ,z+2]=1;
					
					Cells[x-1,z]=1530;
					grid[x-1,z]=61;
					Rot[x-1,z]=0;
					
					Cells[x-2,z]=1530;
					grid[x-2,z]=61;
					Rot[x-2,z]=0;
				}
				
				
				if (grid[x,z]==60 && grid[x+1,z]==1 && grid[x,z+1]==1)
				{
					Cells[x  ,z]=1570;
					Rot[x  ,z]=1;
					
					Cells[x  ,z-1]=1530;
					grid[x,z-1]=61;
					Rot[x  ,z-1]=1;
					
					Cells[x  ,z-2]=1530;
					grid[x ,z-2]=61;
					Rot[x  ,z-2]=1;
					
					
					
					Cells[x-1  ,z-1]=1540;
					grid[x-1 ,z-1]=61;
					Rot[x-1  ,z-1]=1;
					
					Cells[x-1 ,z-2]=1540;
					grid[x-1 ,z-2]=61;
					Rot[x-1  ,z-2]=1;
					
					
					
					Cells[x-2  ,z-1]=1550;
					grid[x-2 ,z-1]=61;
					Rot[x-2 ,z-1]=1;
					
					Cells[x-2 ,z-2]=1550;
					grid[x-2 ,z-2]=61;
					Rot[x-2 , z-2]=1;
					
					
					Cells[x-1  ,z]=1560;
					grid[x-1 , z]=61;
					Rot[x-1 , z]=2;
					
					Cells[x-2  ,z]=1560;
					grid[x-2  ,z]=61;
					Rot[x-2 , z]=2;
				}
				
				// Turns class 140 toward an adjacent road: 3 for road at low x, 1 at high x, 0 at
				// low z, 2 at high z. With several roads the last check wins, so road at high z
				// decides; classes 149, 110 and 150 below follow the same rule.
				if (grid[x,z]==140 && grid[x-1,z]==1)
				{
					grid[x,z]=140;
					Rot[x,z]=3;
				}
				
				if (grid[x,z]==140 && grid[x+1,z]==1)
				{
					grid[x,z]=140;
					Rot[x,z]=1;
				}
				
				if (grid[x,z]==140 && grid[x,z-1]==1)
				{
					grid[x,z]=140;
					Rot[x,z]=0;
				}
				
				if (grid[x,z]==140 && grid[x,z+1]==1)
				{
					grid[x,z]=140;
					Rot[x,z]=2;
				}
				
				
				
				
				if (grid[x,z]==149 && grid[x-1,z]==1)
				{
					grid[x,z]=149;
					Rot[x,z]=3;
				}
				
				if (grid[x,z]==149 && grid[x+1,z]==1)
				{
					grid[x,z]=149;
					Rot[x,z]=1;
				}
				
				if (grid[x,z]==149 && grid[x,z-1]==1)
				{
					grid[x,z]=149;
					Rot[x,z]=0;
				}
				
				if (grid[x,z]==149 && grid[x,z+1]==1)
				{
					grid[x,z]=149;
					Rot[x,z]=2;
				}
				
				
				
				
				
				if (grid[x,z]==110 && grid[x-1,z]==1)
				{
					grid[x,z]=110;
					Rot[x,z]=3;
				}
				
				if (grid[x,z]==110 && grid[x+1,z]==1)
				{
					grid[x,z]=110;
					Rot[x,z]=1;
				}
				
				if (grid[x,z]==110 && grid[x,z-1]==1)
				{
					grid[x,z]=110;
					Rot[x,z]=0;
				}
				
				if (grid[x,z]==110 && grid[x,z+1]==1)
				{
					grid[x,z]=110;
					Rot[x,z]=2;
				}
				
				
				if (grid[x,z]==150 && grid[x-1,z]==1)
				{
					grid[x,z]=150;
					Rot[x,z]=3;
				}
				
				if (grid[x,z]==150 && grid[x+1,z]==1)
				{
					grid[x,z]=150;
					Rot[x,z]=1;
				}
				
				if (grid[x,z]==150 && grid[x,z-1]==1)
				{
					grid[x,z]=150;
					Rot[x,z]=0;
				}
				
				if (grid[x,z]==150 && grid[x,z+1]==1)
				{
					grid[x,z]=150;
					Rot[x,z]=2;
				}
			}
			
			
			
		}
		
		
		// Marks one-cell-wide grass as class 7 in either axis. Because the pass changes cells in
		// place, a cell already turned to 7 counts as non-grass for the cells checked after it.
		for (int x=1;x<SizeX-1;x++)
		{
			for (int z=1;z<SizeY-1;z++)
			{
				
				//grass lanes
				if (grid[x-1,z]!=8 && grid[x,z]==8 && grid[x+1,z]!=8)
				{
					grid[x,z]=7;
				}
				
				if (grid[x,z-1]!=8 && grid[x,z]==8 && grid[x,z+1]!=8)
				{
					grid[x,z]=7;
				}
				
			}
		}
		
		
		// Arrange random terrain
		for (int x=0;x<SizeX;x++)
		{
			// Maps each class to a piece index and rotation over the whole grid, border included.
			// Rules that read neighbours guard with x>0, z>0, x<SizeX-1 and z<SizeY-1.
			for (int z=0;z<SizeY;z++)
			{
				//Asfalt
				if (grid[x,z]==1 && x>0 && z>0 && x<SizeX-1 && z<SizeY-1)
				{
					int rot=0;
					if (grid[x-1,z]==1 && grid[x+1,z]==1 && grid[x,z-1]==1 && grid[x,z+1]==1) {Cells[x,z]=8017+0;rot=0;}
					else
						if (grid[x-1,z]==1 && grid[x+1,z]==1 && grid[x,z-1]!=1 && grid[x,z+1]!=1) {Cells[x,z]=8010+0;rot=0;}
					else
						if (grid[x-1,z]!=1 && grid[x+1,z]!=1 && grid[x,z-1]==1 && grid[x,z+1]==1) {Cells[x,z]=8010+0;rot=1;}
					else
						if (grid[x-1,z]==1 && grid[x+1,z]!=1 && grid[x,z-1]==1 && grid[x,z+1]!=1) {Cells[x,z]=8014+0;rot=1;}
					else
						if (grid[x-1,z]!=1 && grid[x+1,z]==1 && grid[x,z-1]==1 && grid[x,z+1]!=1) {Cells[x,z]=8014+0;rot=2;}
					else
						if (grid[x-1,z]!=1 && grid[x+1,z]==1 && grid[x,z-1]!=1 && grid[x,z+1]==1) {Cells[x,z]=8014+0;rot=3;}
					else
						if (grid[x-1,z]==1 && grid[x+1,z]!=1 && grid[x,z-1]!=1 && grid[x,z+1]==1) {Cells[x,z]=8014+0;rot=0;}
					else
						if (grid[x-1,z]!=1 && grid[x+1,z]==1 && grid[x,z-1]==1 && grid[x,z+1]==1) {Cells[x,z]=8016+0;rot=2;}
					else
						if (grid[x-1,z]==1 && grid[x+1,z]!=1 && grid[x,z-1]==1 && grid[x,z+1]==1) {Cells[x,z]=8016+0;rot=0;}
					else
						if (grid[x-1,z]==1 && grid[x+1,z]==1 && grid[x,z-1]!=1 && grid[x,z+1]==1) {Cells[x,z]=8015+0;rot=3;}
					else
						if (grid[x-1,z]==1 && grid[x+1,z]==1 && grid[x,z-1]==1 && grid[x,z+1]!=1) {Cells[x,z]=8015+0;rot=1;}
					else
						if (grid[x-1,z]==1 && grid[x+1,z]!=1 && grid[x,z-1]!=1 && grid[x,z+1]!=1) {Cells[x,z]=8013+0;rot=2;}
					else
						if (grid[x-1,z]!=1 && grid[x+1,z]==1 && grid[x,z-1]!=1 && grid[x,z+1]!=1) {Cells[x,z]=8013+0;rot=0;}
					else
						if (grid[x-1,z]!=1 && grid[x+1,z]!=1 && grid[x,z-1]==1 && grid[x,z+1]!=1) {Cells[x,z]=8013+0;rot=3;}
					else
						if (grid[x-1,z]!=1 && grid[x+1,z]!=1 && grid[x,z-1]!=1 && grid[x,z+1]==1) {Cells[x,z]=8013+0;rot=1;} 
					else
					{
						Cells[x,z]=8010+0;rot=3;
					}
					
					Rot[x,z]=rot;
				}
				
				if (grid[x,z]==2 )
				{
					// Random.Range with int arguments excludes the upper bound, so Range(0,9) adds
					// 0 to 8 and the piece falls in 2003 to 2011.
					Cells[x,z]=2003+UnityEngine.Random.Range(0,9);
					Rot[x,z]=0;
				}
				
				if (grid[x,z]==3)
				{
					Cells[x,z]=2012+UnityEngine.Random.Range(0,2);
					Rot[x,z]=0;
				}
				
				
				
				if (grid[x,z]==4)
				{
					// Gives a varied but repeatable rotation from the position: cell (2,1) gets
					// (2+3)%4=1.
					Rot[x,z]=(x+z*3)%4;
				}
				if (grid[x,z]==5)
				{
					Rot[x,z]=0;
				}
				if (grid[x,z]==6)
				{
					Rot[x,z]=(x+z*3)%4;
				}
				
				
				
				if (grid[x,z]==14)
				{
					Cells[x,z]=8022+UnityEngine.Random.Range(0,2);
					Rot[x,z]=(x+z*3)%4;
				}
				
				if (grid[x,z]==80)
				{
					Cells[x,z]=1516+UnityEngine.Random.Range(0,4);
					Rot[x,z]=2;
				}
				
				// Dirt road takes 1525 by default. With asphalt at x-1 it becomes 1526, the
				// asphalt cell becomes 1524 turned 1 or 3 at random (1+Range(0,2)*2), and the cell
				// at x-2 gets a mirrored 1526 unless it already holds 1632.
				if (grid[x,z]==85)
				{
					Cells[x,z]=1525;
					Rot[x,z]=1;
					if (x-1>=0 && grid[x-1,z]==1)
					{
						Cells[x,z]=1526;
						Rot[x,z]=1;
						if (x-2>0 && Cells[x-2,z]!=1632)
						{
							Cells[x-2,z]=1526;
							Rot[x-2,z]=3;
						}
						
						Cells[x-1,z]=1524;
						Rot[x-1,z]=1+UnityEngine.Random.Range(0,2)*2;
						
					}
				}
				
				//sand
				if (grid[x,z]==87)
				{
					// Every third z uses 1633 instead of 1630. The cell at z-1 was already handled
					// earlier in this column, so the assignments below overwrite its piece with
					// 1631 beside asphalt or 1632 beside dirt road.
					Cells[x,z]=1630;
					if (z%3==0){ Cells[x,z]=1633;}
					Rot[x,z]=1+UnityEngine.Random.Range(0,2)*2;
					
					if (z-1>=0 && grid[x,z-1]==1)
					{
						Cells[x ,z-1]=1631;
					}
					if (z-1>=0 && grid[x,z-1]==85)
					{
						Cells[x ,z-1]=1632;
					}
					
				}
				
				
				//tmp
				if (grid[x,z]==0 )
				{
					Cells[x,z]=1730+UnityEngine.Random.Range(0,6);
					Rot[x,z]=(x+z*3)%4;
				}
				
				
				
				// yellow lines
				if (grid[x,z]==8 && x>0 && z>0 && x<SizeX-1 && z<SizeY-1)
				{
					string text="";
					for (int ax=-1;ax<=1;ax++)
					{
						for (int az=-1;az<=1;az++)
						{
							if (grid[x+az,z+ax]==8)
							{
								text+="x";
							}
							else
							{
								text+=".";
							}
						}
					}
					
					if (text=="xxxxxxxxx") {Cells[x,z]=8036;Rot[x,z]=0;}
					else
					if (text=="....x....") {Cells[x,z]=8030;Rot[x,z]=0;}
					else
					if (text==".xx.xx.xx") {Cells[x,z]=8038;Rot[x,z]=2;}
					else
					if (text=="...xxxxxx") {Cells[x,z]=8038;Rot[x,z]=3;}
					else
					if (text=="xx.xx.xx.") {Cells[x,z]=8038;Rot[x,z]=0;}
					else
					if (text=="xxxxxx...") {Cells[x,z]=8038;Rot[x,z]=1;}
					else
					if (text=="xxxxx.xx.") {Cells[x,z]=8034;Rot[x,z]=0;}
					else
					if (text=="xxxxxx..x") {Cells[x,z]=8034;Rot[x,z]=1;}
					else
					if (text==".xx.xxxxx") {Cells[x,z]=8034;Rot[x,z]=2;}
					else
					if (text=="x..xxxxxx") {Cells[x,z]=8034;Rot[x,z]=3;}
					else
					if (text=="....xx.xx") {Cells[x,z]=8035;Rot[x,z]=3;}
					else
					if (text=="...xx.xx.") {Cells[x,z]=8035;Rot[x,z]=0;}
					else
					if (text=="xx.xx....") {Cells[x,z]=8035;Rot[x,z]=1;}
					else
					if (text==".xx.xx...") {Cells[x,z]=8035;Rot[x,z]=2;}
					else
					if (text==".xx.xx..x") {Cells[x,z]=8035;Rot[x,z]=2;}
					else
					if (text=="....xxxxx") {Cells[x,z]=8035;Rot[x,z]=3;}
					else
					if (text=="x..xx.xx.") {Cells[x,z]=8035;Rot[x,z]=0;}
					else
					if (text=="xxxxx....") {Cells[x,z]=8035;Rot[x,z]=1;}
					else
					if (text=="xxxxx....") {Cells[x,z]=8035;Rot[x,z]=2;}
					else
					if (text==".xx.xx..x") {Cells[x,z]=8035;Rot[x,z]=3;}
					else
					if (text=="....xxxxx") {Cells[x,z]=8035;Rot[x,z]=0;}
					else
					if (text=="x..xx.xx.") {Cells[x,z]=8035;Rot[x,z]=1;}
					else
					if (text=="...xx.xxx") {Cells[x,z]=8035;Rot[x,z]=0;}
					else
					if (text=="xx.xx.x..") {Cells[x,z]=8035;Rot[x,z]=1;}
					else
					if (text=="xxx.xx...") {Cells[x,z]=8035;Rot[x,z]=2;}
					else
					if (text=="..x.xx.xx") {Cells[x,z]=8035;Rot[x,z]=3;}
					else
					if (text=="xx.xx..xx") {Cells[x,z]=8035;Rot[x,z]=0;}
					else
					if (text==".xxxxxx..") {Cells[x,z]=8035;Rot[x,z]=1;}
					else
					if (text=="xx..xx.xx") {Cells[x,z]=8035;Rot[x,z]=2;}
					else
					if (text=="..xxxxxx.") {Cells[x,z]=8035;Rot[x,z]=3;}
					else
					if (text==".xx.xxxx.") {Cells[x,z]=8035;Rot[x,z]=2;}
					else
					if (text=="x..xxx.xx") {Cells[x,z]=8035;Rot[x,z]=3;}
					else
					if (text==".xxxx.xx.") {Cells[x,z]=8035;Rot[x,z]=0;}
					else
					if (text=="xx.xxx..x") {Cells[x,z]=8035;Rot[x,z]=1;}
					
					else
					if (text=="xxxxxxxx.") {Cells[x,z]=8037;Rot[x,z]=1;}
					else
					if (text=="xxxxxx.xx") {Cells[x,z]=8037;Rot[x,z]=2;}
					else
					if (text==".xxxxxxxx") {Cells[x,z]=8037;Rot[x,z]=3;}
					else
					if (text=="xx.xxxxxx") {Cells[x,z]=8037;Rot[x,z]=0;}
					else
					if (text=="xxxxxx.xx") {Cells[x,z]=8037;Rot[x,z]=1;}
					else
					if (text==".xxxxxxxx") {Cells[x,z]=8037;Rot[x,z]=2;}
					else
					if (text=="xx.xxxxxx") {Cells[x,z]=8037;Rot[x,z]=3;}
					else
					if (text=="xxxxxxxx.") {Cells[x,z]=8037;Rot[x,z]=0;}
					
					
					else
					if (text=="xxxxxx.x.") {Cells[x,z]=8038;Rot[x,z]=1;}
					else
					if (text==".xxxxx.xx") {Cells[x,z]=8038;Rot[x,z]=2;}
					else
					if (text==".x.xxxxxx") {Cells[x,z]=8038;Rot[x,z]=3;}
					else
					if (text=="xx.xxxxx.") {Cells[x,z]=8038;Rot[x,z]=0;}
					else
					if (text=="xxxxxxx..") {Cells[x,z]=8038;Rot[x,z]=1;}
					else
					if (text=="xxx.xx.xx") {Cells[x,z]=8038;Rot[x,z]=2;}
					else
					if (text=="..xxxxxxx") {Cells[x,z]=8038;Rot[x,z]=3;}
					else
					if (text=="xx.xx.xxx") {Cells[x,z]=8038;Rot[x,z]=0;}else
					{
						Cells[x,z]=8031;
					}
				}
				// Class 9 sets only the rotation, so the cell keeps the 2000 set during the reset.
				if (grid[x,z]==9)// white
				{
					Rot[x,z]=0;
				}
				
				if (grid[x,z]==7)// white
				{
					Cells[x,z]=8027;
					Rot[x,z]=0;
				}
				
				// Class 600 uses piece 1514 or 1515, or 1511 to 1513 when rails sit on two
				// adjacent sides, turned toward that corner.
				if (grid[x,z]==600 && x>0 && z>0 && x<SizeX-1 && z<SizeY-1)
				{
					Cells[x,z]=1500+UnityEngine.Random.Range(0,10);
					Cells[x,z]=1514+UnityEngine.Random.Range(0,2);
					if (grid[x-1,z]==60 && grid[x+1,z]!=60 && grid[x,z-1]==60 && grid[x,z+1]!=60) {Cells[x,z]=1511+UnityEngine.Random.Range(0,3);Rot[x,z]=1;}
					if (grid[x-1,z]!=60 && grid[x+1,z]==60 && grid[x,z-1]==60 && grid[x,z+1]!=60) {Cells[x,z]=1511+UnityEngine.Random.Range(0,3);Rot[x,z]=2;}
					if (grid[x-1,z]!=60 && grid[x+1,z]==60 && grid[x,z-1]!=60 && grid[x,z+1]==60) {Cells[x,z]=1511+UnityEngine.Random.Range(0,3);Rot[x,z]=3;}
					if (grid[x-1,z]==60 && grid[x+1,z]!=60 && grid[x,z-1]!=60 && grid[x,z+1]==60) {Cells[x,z]=1511+UnityEngine.Random.Range(0,3);Rot[x,z]=0;}
					
					
				}
				
				if (grid[x,z]==140 && x>0 && z>0 && x<SizeX-1 && z<SizeY-1)
				{
					// Picks from 1520 to 1523 first, then replaces that with 1500 to 1509 on a
					// random half of the cells.
					Cells[x,z]=1520+UnityEngine.Random.Range(0,4);
					if (UnityEngine.Random.Range(0,2)==0)
						Cells[x,z]=1500+UnityEngine.Random.Range(0,10);
				}
				
				if (grid[x,z]==149 && x>0 && z>0 && x<SizeX-1 && z<SizeY-1)
				{
					Cells[x,z]=1880+UnityEngine.Random.Range(0,5);
				}
				
				if (grid[x,z]==110 && x>0 && z>0 && x<SizeX-1 && z<SizeY-1)
				{
					Cells[x,z]=1820+UnityEngine.Random.Range(0,6);
				}
				
				if (grid[x,z]==150 && x>0 && z>0 && x<SizeX-1 && z<SizeY-1)
				{
					Cells[x,z]=1800+UnityEngine.Random.Range(0,10);
				}
				
				
				
				
				if (grid[x,z]==120)
				{
					Cells[x,z]=8018;
					Rot[x,z]=(x+z*3)%4;
				}
				
				if (grid[x,z]==121)
				{
					Cells[x,z]=8000+UnityEngine.Random.Range(0,9);
					Rot[x,z]=(x+z*3)%4;
				}
				
				if (grid[x,z]==130)
				{
					Cells[x,z]=1610+UnityEngine.Random.Range(0,3);
					Rot[x,z]=(x+z*3)%4;
				}
				
				if (grid[x,z]==170)
				{
					Cells[x,z]=1840+UnityEngine.Random.Range(0,4);
					Rot[x,z]=(x+z*3)%4;
				}
				
				if (grid[x,z]==171)
				{
					Cells[x,z]=1890+UnityEngine.Random.Range(0,5);
					Rot[x,z]=(x+z*3)%4;
				}
				if (grid[x,z]==172)
				{
					Cells[x,z]=1900+UnityEngine.Random.Range(0,5);
					Rot[x,z]=(x+z*3)%4;
				}
				// Class 179 gets piece 0, which ProcessTile skips, so these cells build no
				// geometry.
				if (grid[x,z]==179)
				{
					Cells[x,z]=0;
					Rot[x,z]=0;
				}
				// Builds the 3x3 mask with x for class 90 or 91, r for asphalt and a dot
				// otherwise; unmatched masks keep 1649. Matches that set class 91 still read as x
				// for the cells checked after them, so a neighbour's later mask is unchanged by
				// the switch.
				if (grid[x,z]==90)
				{
					
					Cells[x,z]=1649;
					if (x>0 && z>0 && x<SizeX-1 && z<SizeY-1)
					{
						string text="";
						for (int ax=-1;ax<=1;ax++)
						{
							for (int az=-1;az<=1;az++)
							{
                                if (grid[x + az, z + ax] == 90)
                                {
                                    text += "x";
                                }
                                else if (grid[x + az, z + ax] == 91)
                                {
                                    text += "x";
                                }
                                else if (grid[x + az, z + ax] == 1)
                                {
                                    text += "r";
                                }
                                else
                                {
                                    text += ".";
                                }
							}
						}
						
						//Restrictions
						if (text=="abc")
						{
							
							
							
						}
						else
						if (text=="rx.rxxrrr")	{	Cells[x,z]=1680+UnityEngine.Random.Range(0,0);	Rot[x,z]=3;}
						else if (text=="rrrrxxrx.")	{	Cells[x,z]=1680+UnityEngine.Random.Range(0,0);	Rot[x,z]=0;}
						else	if (text=="rrrxxr.xr")	{	Cells[x,z]=1680+UnityEngine.Random.Range(0,0);	Rot[x,z]=1;}
						else 	if (text==".xrxxrrrr")	{	Cells[x,z]=1680+UnityEngine.Random.Range(0,0);	Rot[x,z]=2;}
						
						else    if (text=="..r.xrrrr")	{	Cells[x,z]=1680+UnityEngine.Random.Range(0,0);	Rot[x,z]=1;}
						else 	if (text=="rrr.xr..r")	{	Cells[x,z]=1680+UnityEngine.Random.Range(0,0);	Rot[x,z]=0;}
						else 	if (text=="rrrrx.r..")	{	Cells[x,z]=1680+UnityEngine.Random.Range(0,0);	Rot[x,z]=3;}
						else 	if (text=="r..rx.rrr")	{	Cells[x,z]=1680+UnityEngine.Random.Range(0,0);	Rot[x,z]=2;}
						
						else if (text=="rrr.x..x.")	{Cells[x,z]=1670+UnityEngine.Random.Range(0,5);Rot[x,z]=3;}
						else if (text==".x..x.rrr")	{Cells[x,z]=1670+UnityEngine.Random.Range(0,5);Rot[x,z]=1;}
						else if (text=="r..rxxr..")	{Cells[x,z]=1670+UnityEngine.Random.Range(0,5);Rot[x,z]=2;}
						else if (text=="..rxxr..r")	{Cells[x,z]=1670+UnityEngine.Random.Range(0,5);Rot[x,z]=0;}
						
				
						else if (text=="...xxx...")	{Cells[x,z]=1650+UnityEngine.Random.Range(0,5);Rot[x,z]=0;}
						else if (text=="...xx....")	{Cells[x,z]=1640+UnityEngine.Random.Range(0,2);Rot[x,z]=2;}
						else if (text=="....xx...")	{Cells[x,z]=1640+UnityEngine.Random.Range(0,2);Rot[x,z]=0;}
						
						
						else if (text==".x..x..x.")	{Cells[x,z]=1650+UnityEngine.Random.Range(0,5);Rot[x,z]=1;}
						else if (text==".x..x....")	{Cells[x,z]=1640+UnityEngine.Random.Range(0,2);Rot[x,z]=3;}
						else if (text=="....x..x.")	{Cells[x,z]=1640+UnityEngine.Random.Range(0,2);Rot[x,z]=1;}
						
						
						else if (text=="...xxxrrr"){Cells[x,z]=1660+UnityEngine.Random.Range(0,0);Rot[x,z]=0;grid[x,z]=91;}
						else if (text=="...xx.rrr"){Cells[x,z]=1660+UnityEngine.Random.Range(0,0);Rot[x,z]=0;grid[x,z]=91;}
						else if (text=="....xcrrr"){Cells[x,z]=1660+UnityEngine.Random.Range(0,0);Rot[x,z]=0;grid[x,z]=91;}
						
						
						else if (text=="rrrxxx...") {Cells[x,z]=1660+UnityEngine.Random.Range(0,0);Rot[x,z]=2;grid[x,z]=91;}
						else if (text=="rrr.xx...") {Cells[x,z]=1660+UnityEngine.Random.Range(0,0);Rot[x,z]=2;grid[x,z]=91;}
						else if (text=="rrrxx....") {Cells[x,z]=1660+UnityEngine.Random.Range(0,0);Rot[x,z]=2;grid[x,z]=91;}
						
						
						else if (text==".xr.xr.xr") {Cells[x,z]=1660+UnityEngine.Random.Range(0,0);Rot[x,z]=3;grid[x,z]=91;}
						else if (text=="rx.rx.rx.") {Cells[x,z]=1660+UnityEngine.Random.Range(0,0);Rot[x,z]=1;grid[x,z]=91;}
						else if (text=="r..rxxr..") {Cells[x,z]=1660+UnityEngine.Random.Range(0,0);Rot[x,z]=1;grid[x,z]=91;}
						else if (text=="..rxxr..r") {Cells[x,z]=1660+UnityEngine.Random.Range(0,0);Rot[x,z]=3;grid[x,z]=91;}
				
						
						
						else if (text=="r..rxxrrr")	{Cells[x,z]=1670+UnityEngine.Random.Range(0,0);Rot[x,z]=2;}
						else if (text=="..rxxrrrr")	{Cells[x,z]=1670+UnityEngine.Random.Range(0,0);Rot[x,z]=0;}
						else if (text=="rrrrxxr..")	{Cells[x,z]=1670+UnityEngine.Random.Range(0,0);Rot[x,z]=2;}
						else if (text=="rrrxxr..r")	{Cells[x,z]=1670+UnityEngine.Random.Range(0,0);Rot[x,z]=0;}
						
						else if (text=="rrr.xr.xr")	{Cells[x,z]=1670+UnityEngine.Random.Range(0,0);Rot[x,z]=3;}
						else if (text==".xr.xrrrr")	{Cells[x,z]=1670+UnityEngine.Random.Range(0,0);Rot[x,z]=1;}
						else if (text=="rrrrx.rx.")	{Cells[x,z]=1670+UnityEngine.Random.Range(0,0);Rot[x,z]=3;}
						else if (text=="rx.rx.rrr")	{Cells[x,z]=1670+UnityEngine.Random.Range(0,0);Rot[x,z]=1;}
						
						// Stored after the chain, so the saved mask is the one that chose the
						// piece.
						Text[x,z]=text;
						
						
					}
				}
				
				
				// Same mask scheme as class 90, but only class 92 counts as x. Unmatched masks
				// keep 1720, and the last cases pick 1740 to 1759 by where road lies.
				if (grid[x,z]==92)
				{
					
					Cells[x,z]=1720;
					if (x>0 && z>0 && x<SizeX-1 && z<SizeY-1)
					{
						string text="";
						for (int ax=-1;ax<=1;ax++)
						{
							for (int az=-1;az<=1;az++)
							{
								if (grid[x+az,z+ax]==92)
								{
									text+="x";
								}
                                else if (grid[x+az, z + ax] == 1)
                                {
                                    text += "r";
                                }
                                else
								{
									text+=".";
								}
							}
						}
						
						//Restrictions
						if (text=="abc")
						{
							
							
							
						}
						else
                            if (text == "rx.rxxrrr") { Cells[x, z] = 1711 + UnityEngine.Random.Range(0, 0); Rot[x, z] = 3; }
                            else if (text == "rrrrxxrx.") { Cells[x, z] = 1711 + UnityEngine.Random.Range(0, 0); Rot[x, z] = 0; }
                            else if (text == "rrrxxr.xr") { Cells[x, z] = 1711 + UnityEngine.Random.Range(0, 0); Rot[x, z] = 1; }
                            else if (text == ".xrxxrrrr") { Cells[x, z] = 1711 + UnityEngine.Random.Range(0, 0); Rot[x, z] = 2; }

                            else if (text == "..r.xrrrr") { Cells[x, z] = 1710 + UnityEngine.Random.Range(0, 5); Rot[x, z] = 1; }
                            else if (text == "rrr.xr..r") { Cells[x, z] = 1710 + UnityEngine.Random.Range(0, 5); Rot[x, z] = 0; }
                            else if (text == "rrrrx.r..") { Cells[x, z] = 1710 + UnityEngine.Random.Range(0, 5); Rot[x, z] = 3; }
                            else if (text == "r..rx.rrr") { Cells[x, z] = 1710 + UnityEngine.Random.Range(0, 5); Rot[x, z] = 2; }


                            else if (text == "..rxxrrrr") { Cells[x, z] = 1710 + UnityEngine.Random.Range(0, 5); Rot[x, z] = 1; }
                            else if (text == "rrrxxr..r") { Cells[x, z] = 1710 + UnityEngine.Random.Range(0, 5); Rot[x, z] = 0; }
                            else if (text == "rrrrxxr..") { Cells[x, z] = 1710 + UnityEngine.Random.Range(0, 5); Rot[x, z] = 3; }
                            else if (text == "r..rxxrrr") { Cells[x, z] = 1710 + UnityEngine.Random.Range(0, 5); Rot[x, z] = 2; }

                            else if (text == ".xr.xrrrr") { Cells[x, z] = 1710 + UnityEngine.Random.Range(0, 5); Rot[x, z] = 1; }
                            else if (text == "rrr.xr.xr") { Cells[x, z] = 1710 + UnityEngine.Random.Range(0, 5); Rot[x, z] = 0; }
                            else if (text == "rrrrx.rx.") { Cells[x, z] = 1710 + UnityEngine.Random.Range(0, 5); Rot[x, z] = 3; }
                            else if (text == "rx.rx.rrr") { Cells[x, z] = 1710 + UnityEngine.Random.Range(0, 5); Rot[x, z] = 2; }
						
						
						else if (text==".xr.xr.xr"){Cells[x,z]=1750+UnityEngine.Random.Range(0,10);Rot[x,z]=1;}
						else if (text=="rx.rx.rx."){Cells[x,z]=1750+UnityEngine.Random.Range(0,10);Rot[x,z]=3;}
						
						
						else if (text=="rrrxxx..."){Cells[x,z]=1750+UnityEngine.Random.Range(0,10);Rot[x,z]=0;}
						else if (text=="...xxxrrr"){Cells[x,z]=1750+UnityEngine.Random.Range(0,10);Rot[x,z]=2;}
						
						
						else if (text=="rrrxxxrrr")	{Cells[x,z]=1740+UnityEngine.Random.Range(0,5);Rot[x,z]=2;}
						else if (text=="rxrrxrrxr")	{Cells[x,z]=1740+UnityEngine.Random.Range(0,5);Rot[x,z]=1;}
						
						else if (text=="rrrrxrrxr")	{Cells[x,z]=1745+UnityEngine.Random.Range(0,0);Rot[x,z]=3;}
						else if (text=="rxrrxrrrr")	{Cells[x,z]=1745+UnityEngine.Random.Range(0,0);Rot[x,z]=1;}
						else if (text=="rrrrxxrrr")	{Cells[x,z]=1745+UnityEngine.Random.Range(0,0);Rot[x,z]=2;}
						else if (text=="rrrxxrrrr")	{Cells[x,z]=1745+UnityEngine.Random.Range(0,0);Rot[x,z]=0;}
						
						
						else if (text=="xxxxxxrrr")	{Cells[x,z]=1750+UnityEngine.Random.Range(0,10);Rot[x,z]=1;}
						else if (text=="rxxrxxrxx")	{Cells[x,z]=1750+UnityEngine.Random.Range(0,10);Rot[x,z]=3;}
						else if (text=="rrrxxxxxx")	{Cells[x,z]=1750+UnityEngine.Random.Range(0,10);Rot[x,z]=0;}
						else if (text=="xxrxxrxxr")	{Cells[x,z]=1750+UnityEngine.Random.Range(0,10);Rot[x,z]=2;}
						
						Text[x,z]=text;
					}
					
				}
				
				if (grid[x,z]==93)
				{
					// Picks 1910 to 1918 and faces the cell toward an adjacent road. Road at high
					// z wins because it is checked last.
					Cells[x,z]=1910+UnityEngine.Random.Range(0,9);
					if (x>0 && z>0 && x<SizeX-1 && z<SizeY-1)
					{
						if (grid[x-1,z]==1) {Rot[x,z]=3;}
						if (grid[x,z-1]==1) {Rot[x,z]=0;}
						if (grid[x+1,z]==1) {Rot[x,z]=1;}
						if (grid[x,z+1]==1) {Rot[x,z]=2;}
					}
				}
				
				// Sand border pieces are chosen by a series of overrides in which the last
				// matching rule wins. Rotation first faces a non-sand side, then an asphalt side.
				// Every fifth cell along an edge then uses 1600 to 1604, two adjacent non-border
				// sides give a corner piece from 1590 to 1594, and three sides outside the 130s
				// give 1620; grid/10 != 13 is true for any class outside 130 to 139, for example
				// 125/10 is 12.
				if (grid[x,z]==131)// sand garbege
				{
					Cells[x,z]=1580+UnityEngine.Random.Range(0,10);
					if (grid[x-1,z]!=131) {Rot[x,z]=2;}
					if (grid[x,z-1]!=131) {Rot[x,z]=3;}
					if (grid[x+1,z]!=131) {Rot[x,z]=0;}
					if (grid[x,z+1]!=131) {Rot[x,z]=1;}
					
					if (grid[x-1,z]==1) {Rot[x,z]=2;}
					if (grid[x,z-1]==1) {Rot[x,z]=3;}
					if (grid[x+1,z]==1) {Rot[x,z]=0;}
					if (grid[x,z+1]==1) {Rot[x,z]=1;}
					
					
					
					if (x%5==0  && Rot[x,z]==1 && grid[x,z-1]==130) {Cells[x,z]=1600+UnityEngine.Random.Range(0,5);}
					
					if (x%5==0 &&  Rot[x,z]==3 && grid[x,z+1]==130) {Cells[x,z]=1600+UnityEngine.Random.Range(0,5);}
					
					if (z%5==0 && Rot[x,z]==0 && grid[x-1,z]==130) {Cells[x,z]=1600+UnityEngine.Random.Range(0,5);}
					
					if (z%5==0 && Rot[x,z]==2 && grid[x+1,z]==130) {Cells[x,z]=1600+UnityEngine.Random.Range(0,5);}
					
					
					
					if (grid[x-1,z]!=131 && grid[x,z-1]!=131) {Cells[x,z]=1590+UnityEngine.Random.Range(0,5);Rot[x,z]=2;}
					if (grid[x,z-1]!=131 && grid[x+1,z]!=131) {Cells[x,z]=1590+UnityEngine.Random.Range(0,5);Rot[x,z]=3;}
					if (grid[x+1,z]!=131 && grid[x,z+1]!=131) {Cells[x,z]=1590+UnityEngine.Random.Range(0,5);Rot[x,z]=0;}
					if (grid[x,z+1]!=131 && grid[x-1,z]!=131) {Cells[x,z]=1590+UnityEngine.Random.Range(0,5);Rot[x,z]=1;}
					
					if (grid[x-1,z]/10!=13 && grid[x,z-1]/10!=13 && grid[x+1,z]/10!=13) {Cells[x,z]=1620+UnityEngine.Random.Range(0,0);Rot[x,z]=3;}
					if (grid[x,z-1]/10!=13 && grid[x+1,z]/10!=13 && grid[x,z+1]/10!=13) {Cells[x,z]=1620+UnityEngine.Random.Range(0,0);Rot[x,z]=0;}
					if (grid[x-1,z]/10!=13 && grid[x,z+1]/10!=13 && grid[x+1,z]/10!=13) {Cells[x,z]=1620+UnityEngine.Random.Range(0,0);Rot[x,z]=1;}
					if (grid[x-1,z]/10!=13 && grid[x,z-1]/10!=13 && grid[x,z+1]/10!=13) {Cells[x,z]=1620+UnityEngine.Random.Range(0,0);Rot[x,z]=2;}
				}
				
				
				// Mask of class 152 only; unmatched masks keep 1876. Straight runs, ends, corners,
				// tees and diagonal cases select 1871 to 1875 with a rotation.
				if (grid[x,z]==152)
				{
					Cells[x,z]=1876;
					if (x>0 && z>0 && x<SizeX-1 && z<SizeY-1)
					{
						string text="";
						for (int ax=-1;ax<=1;ax++)
						{
							for (int az=-1;az<=1;az++)
							{
								if (grid[x+az,z+ax]==152)
								{
									text+="x";
								}
								else
								{
									text+=".";
								}
							}
						}
						Text[x,z]=text;
						
						
						if (text=="....x..x."){Cells[x,z]=1872;Rot[x,z]=0;}
						else if (text=="...xx...."){Cells[x,z]=1872;Rot[x,z]=1;}
						else if (text==".x..x...."){Cells[x,z]=1872;Rot[x,z]=2;}
						else if (text=="....xx..."){Cells[x,z]=1872;Rot[x,z]=3;}
						
						
						else if (text==".x..x..x."){Cells[x,z]=1873;Rot[x,z]=1;}
						
						else if (text==".xx.x..x."){Cells[x,z]=1873;Rot[x,z]=1;}
						else if (text==".x..x.xx."){Cells[x,z]=1873;Rot[x,z]=1;}
						else if (text==".x..x..xx"){Cells[x,z]=1873;Rot[x,z]=1;}
						else if (text=="xx..x..x."){Cells[x,z]=1873;Rot[x,z]=1;}
						
						else if (text=="...xxx..."){Cells[x,z]=1873;Rot[x,z]=2;}
						else if (text=="x..xxx..."){Cells[x,z]=1873;Rot[x,z]=2;}
						else if (text=="...xxx..x"){Cells[x,z]=1873;Rot[x,z]=2;}
						else if (text=="..xxxx..."){Cells[x,z]=1873;Rot[x,z]=2;}
						else if (text=="...xxxx.."){Cells[x,z]=1873;Rot[x,z]=2;}
						
						else if (text=="...xx.xx."){Cells[x,z]=1871;Rot[x,z]=2;}
						else if (text=="xx.xx...."){Cells[x,z]=1871;Rot[x,z]=3;}
						
						else if (text==".xx.xx..."){Cells[x,z]=1871;Rot[x,z]=0;}
						else if (text=="....xx.xx"){Cells[x,z]=1871;Rot[x,z]=1;}
						
						else if (text=="...xx..x."){Cells[x,z]=1871;Rot[x,z]=2;}
						else if (text==".x.xx...."){Cells[x,z]=1871;Rot[x,z]=3;}
						else if (text==".x..xx..."){Cells[x,z]=1871;Rot[x,z]=0;}
						else if (text=="....xx.x."){Cells[x,z]=1871;Rot[x,z]=1;}
						else if (text=="....x.xx."){Cells[x,z]=1871;Rot[x,z]=0;}
						else if (text=="x..xx...."){Cells[x,z]=1871;Rot[x,z]=1;}
						else if (text==".xx.x...."){Cells[x,z]=1871;Rot[x,z]=2;}
						else if (text=="....xx..x"){Cells[x,z]=1871;Rot[x,z]=3;}
						
						else if (text==".x.xxx..."){Cells[x,z]=1875;Rot[x,z]=1;}
						else if (text==".x..xx.x."){Cells[x,z]=1875;Rot[x,z]=2;}
						else if (text=="...xxx.x."){Cells[x,z]=1875;Rot[x,z]=3;}
						else if (text==".x.xx..x."){Cells[x,z]=1875;Rot[x,z]=0;}
						
						else if (text=="....x.xxx"){Cells[x,z]=1874;Rot[x,z]=2;}
						else if (text=="x..xx.x.."){Cells[x,z]=1874;Rot[x,z]=3;}
						else if (text=="xxx.x...."){Cells[x,z]=1874;Rot[x,z]=0;}
						else if (text=="..x.xx..x"){Cells[x,z]=1874;Rot[x,z]=1;}
					}
				}
				
				
				// Same mask scheme for class 153 with pieces 1861 to 1866, covering fewer cases
				// than class 152.
				if (grid[x,z]==153)
				{
					Cells[x,z]=1866;
					if (x>0 && z>0 && x<SizeX-1 && z<SizeY-1)
					{
						string text="";
						for (int ax=-1;ax<=1;ax++)
						{
							for (int az=-1;az<=1;az++)
							{
								if (grid[x+az,z+ax]==153)
								{
									text+="x";
								}
								else
								{
									text+=".";
								}
							}
						}
						Text[x,z]=text;
						
						if (text=="....x..x."){Cells[x,z]=1862;Rot[x,z]=0;}
						else if (text=="...xx...."){Cells[x,z]=1862;Rot[x,z]=1;}
						else if (text==".x..x...."){Cells[x,z]=1862;Rot[x,z]=2;}
						else if (text=="....xx..."){Cells[x,z]=1862;Rot[x,z]=3;}
						
						else if (text=="....x.xx."){Cells[x,z]=1862;Rot[x,z]=0;}
						else if (text=="x..xx...."){Cells[x,z]=1862;Rot[x,z]=1;}
						else if (text==".xx.x...."){Cells[x,z]=1862;Rot[x,z]=2;}
						else if (text=="....xx..x"){Cells[x,z]=1862;Rot[x,z]=3;}
						
						
						else if (text==".x..x..x."){Cells[x,z]=1863;Rot[x,z]=1;}
						
						
						else if (text=="...xxx..."){Cells[x,z]=1863;Rot[x,z]=2;}
						
						
						else if (text=="...xx.xx."){Cells[x,z]=1861;Rot[x,z]=2;}
						else if (text=="xx.xx...."){Cells[x,z]=1861;Rot[x,z]=3;}
						
						else if (text==".xx.xx..."){Cells[x,z]=1861;Rot[x,z]=0;}
						else if (text=="....xx.xx"){Cells[x,z]=1861;Rot[x,z]=1;}
						
						else if (text=="...xx..x."){Cells[x,z]=1861;Rot[x,z]=2;}
						else if (text==".x.xx...."){Cells[x,z]=1861;Rot[x,z]=3;}
						else if (text==".x..xx..."){Cells[x,z]=1861;Rot[x,z]=0;}
						else if (text=="....xx.x."){Cells[x,z]=1861;Rot[x,z]=1;}
						
						else if (text==".x.xxx..."){Cells[x,z]=1865;Rot[x,z]=1;}
						else if (text==".x..xx.x."){Cells[x,z]=1865;Rot[x,z]=2;}
						else if (text=="...xxx.x."){Cells[x,z]=1865;Rot[x,z]=3;}
						else if (text==".x.xx..x."){Cells[x,z]=1865;Rot[x,z]=0;}
					}
				}
				
				
				// Keeps piece 1831 and changes the rotation only for the two listed masks; all
				// other masks leave Rot at 0.
				if (grid[x,z]==160)// trains
				{
					Cells[x,z]=1831;
					if (x>0 && z>0 && x<SizeX-1 && z<SizeY-1)
					{
						string text="";
						for (int ax=-1;ax<=1;ax++)
						{
							for (int az=-1;az<=1;az++)
							{
								if (grid[x+az,z+ax]==160)
								{
									text+="x";
								}
								else if (grid[x+az,z+ax]==1)
								{
									text+="r";
								}
								else
								{
									text+=".";
								}
							}
						}
						Text[x,z]=text;
						
						
						if (text=="...xxxxxx"){Cells[x,z]=1831;Rot[x,z]=2;}
						if (text=="xxxxxxrrr"){Cells[x,z]=1831;Rot[x,z]=0;}
						
					}
				}
				
			}
		}
		
		// Road pieces next to other structures
		for (int x=0;x<SizeX;x++)
		{
			// Last pass over road cells, replacing straight pieces 8010 according to what sits
			// beside them. Each check requires the cell to still hold 8010, so the first
			// replacement wins: 1701 beside pieces 1881 to 1882 or 1875 or a perpendicular class
			// 90, and 8012 beside rails, stations, class 93 or pieces 1820 to 1822. This pass
			// needs the Cells and Rot values from the previous pass.
			for (int z=0;z<SizeY;z++)
			{
				if (grid[x,z]==1 && x>0 && z>0 && x<SizeX-1 && z<SizeY-1)
				{
					if (Cells[x,z]==8010 && Cells[x,z-1]>=1881 && Cells[x,z-1]<=1882) {Cells[x,z]=1701;}
					if (Cells[x,z]==8010 && Cells[x-1,z]>=1881 && Cells[x-1,z]<=1882) {Cells[x,z]=1701;}
					if (Cells[x,z]==8010 && Cells[x,z+1]>=1881 && Cells[x,z+1]<=1882) {Cells[x,z]=1701;}
					if (Cells[x,z]==8010 && Cells[x+1,z]>=1881 && Cells[x+1,z]<=1882) {Cells[x,z]=1701;}
					
					if (Cells[x,z]==8010 && (Cells[x,z-1]==1875 || Cells[x-1,z]==1875 || Cells[x,z+1]==1875 || Cells[x+1,z]==1875)) {Cells[x,z]=1701;}
					
					if (Cells[x,z]==8010 && (grid[x,z-1]==60 || grid[x,z+1]==60 || grid[x-1,z]==60 || grid[x+1,z]==60)) {Cells[x,z]=8012;}
					if (Cells[x,z]==8010 && (grid[x,z-1]==61 || grid[x,z+1]==61 || grid[x-1,z]==61 || grid[x+1,z]==61)) {Cells[x,z]=8012;}
					if (Cells[x,z]==8010 && (grid[x,z-1]==93 || grid[x,z+1]==93 || grid[x-1,z]==93 || grid[x+1,z]==93)) {Cells[x,z]=8012;}
					
					if (Cells[x,z]==8010 && Cells[x,z-1]>=1820 && Cells[x,z-1]<=1822) {Cells[x,z]=8012;}
					if (Cells[x,z]==8010 && Cells[x-1,z]>=1820 && Cells[x-1,z]<=1822) {Cells[x,z]=8012;}
					if (Cells[x,z]==8010 && Cells[x,z+1]>=1820 && Cells[x,z+1]<=1822) {Cells[x,z]=8012;}
					if (Cells[x,z]==8010 && Cells[x+1,z]>=1820 && Cells[x+1,z]<=1822) {Cells[x,z]=8012;}
					
					if (Cells[x,z]==8010 && grid[x,z-1]==90 && Rot[x,z-1]%2==1) {Cells[x,z]=1701;}
					if (Cells[x,z]==8010 && grid[x-1,z]==90 && Rot[x-1,z]%2==0) {Cells[x,z]=1701;}
					if (Cells[x,z]==8010 && grid[x,z+1]==90 && Rot[x,z+1]%2==1) {Cells[x,z]=1701;}
					if (Cells[x,z]==8010 && grid[x+1,z]==90 && Rot[x+1,z]%2==0) {Cells[x,z]=1701;}
					
					// Two consecutive straight pieces along z become a 1703 and 1702 pair at every
					// z ending in 0 or 5. At z=20 the cell gets 1703 and z=19 gets 1702 with rot
					// 1; at z=25 the order flips and rot is 3. The x checks below do the same
					// along x.
					if (Cells[x,z]==8010 && Cells[x,z-1]==8010 && z%10==0)
					{
						Cells[x,z]=1703;
						Cells[x,z-1]=1702;
						Rot[x,z]=1;
						Rot[x,z-1]=1;
					}
					if (Cells[x,z]==8010 && Cells[x,z-1]==8010 && z%10==5)
					{
						Cells[x,z]=1702;
						Cells[x,z-1]=1703;
						Rot[x,z]=3;
						Rot[x,z-1]=3;
					}
					if (Cells[x,z]==8010 && Cells[x-1,z]==8010 && x%10==0)
					{
						Cells[x,z]=1702;
						Cells[x-1,z]=1703;
						Rot[x,z]=2;
						Rot[x-1,z]=2;
					}
					if (Cells[x,z]==8010 && Cells[x-1,z]==8010 && x%10==5)
					{
						Cells[x,z]=1703;
						Cells[x-1,z]=1702;
						Rot[x,z]=0;
						Rot[x-1,z]=0;
					}
				}
			}
		}
	}
	
	
	/// <summary>
	/// Writes nine lines: the "Cam Target" position, then the camera position, then the camera
	/// Euler angles, each as x, y, z. The file goes under Assets/Resources/Maps as
	/// &lt;name&gt;_pos.txt. MainCamera is set in Start, so this must run after Start, and an empty
	/// name writes nothing.
	/// </summary>
	public void SavePos(string WorldName)
	{
		Debug.Log ("SavePos");
		Debug.Log (MainCamera.transform.position);
		if (WorldName!=string.Empty)
		{
			string FileName=Application.dataPath+"/Resources/Maps/"+WorldName+"_pos.txt";
			StreamWriter sw=new StreamWriter(FileName);
			Debug.Log ("-SavePosition :"+FileName);
			sw.WriteLine (GameObject.Find("Cam Target").transform.position.x);
			sw.WriteLine (GameObject.Find("Cam Target").transform.position.y);
			sw.WriteLine (GameObject.Find("Cam Target").transform.position.z);
			sw.WriteLine (MainCamera.transform.position.x);
			sw.WriteLine (MainCamera.transform.position.y);
			sw.WriteLine (MainCamera.transform.position.z);
			sw.WriteLine (MainCamera.transform.rotation.eulerAngles.x);
			sw.WriteLine (MainCamera.transform.rotation.eulerAngles.y);
			sw.WriteLine (MainCamera.transform.rotation.eulerAngles.z);
			sw.Close();
		}
	}

	/// <summary>
	/// Keeps the last position asset loaded by LoadPos.
	/// </summary>
	public  UnityEngine.Object LastLoadedPos=null;
	
	/// <summary>
	/// Reads the nine values that SavePos writes, in the same order, from the Resources path
	/// Maps/&lt;name&gt;_pos. It then places "Cam Target" and the object named "_MainCamera"; an
	/// empty name falls back to the template's name.
	/// </summary>
	public void LoadPos(string WorldName)
	{
		Debug.Log ("Load Pos");
		Debug.Log ("LoadWorld Time Before "+DateTime.Now.Second+"s "+DateTime.Now.Millisecond+"ms");
		
		if (WorldName==string.Empty)
		{
			WorldName=Templates[0].name;
		}
		
		string FileName="Maps/"+WorldName+"_pos";
		Debug.Log ("-LoadPos -------------------------------"+FileName+" "+Time.realtimeSinceStartup);
		
		UnityEngine.Object textasset=(TextAsset) Resources.Load(FileName, typeof(TextAsset));
		LastLoadedPos=textasset;
		TextAsset bindata= (TextAsset) textasset;
		StringReader sr1 = new StringReader(bindata.text);
		float x1=float.Parse(sr1.ReadLine());
		float y1=float.Parse(sr1.ReadLine());
		float z1=float.Parse(sr1.ReadLine());
		float x2=float.Parse(sr1.ReadLine());
		float y2=float.Parse(sr1.ReadLine());
		float z2=float.Parse(sr1.ReadLine());
		float u1=float.Parse(sr1.ReadLine());
		float u2=float.Parse(sr1.ReadLine());
		float u3=float.Parse(sr1.ReadLine());
		
		Debug.Log ("Put cam to pos "+x1+" "+z1);
		
		GameObject.Find("Cam Target").transform.position=new Vector3(x1,y1,z1);
		GameObject.Find("_MainCamera").transform.position=new Vector3(x2,y2,z2);
		GameObject.Find("_MainCamera").transform.rotation= Quaternion.Euler(u1,u2,u3);
		sr1.Close();
	}

	/// <summary>
	/// Hands the whole generator to SaveLoadManager under the given name or, when empty, under the
	/// template's name.
	/// </summary>
	public void SaveWorld(string WorldName)
	{
		Debug.Log ("SaveWorld");
		Debug.Log (SizeX);
		Debug.Log (SizeY);
		
		if (WorldName==string.Empty)
		{
			WorldName=Templates[0].name;
		}
		
		Debug.Log ("-SaveWorld :"+WorldName);
		SaveLoadManager.SaveWorld(this,WorldName);
		
	}

	/// <summary>
	/// Reference to the last world asset; LoadWorld unloads it when it is set.
	/// </summary>
	public  UnityEngine.Object LastLoadedWorld=null;
	
	/// <summary>
	/// Removes built objects through UpdateObjects(1), unloads the previous world asset, and loads
	/// the named world through SaveLoadManager. It then parses the source of every cell index now
	/// in Cells, so later tile builds find CellSource already filled.
	/// </summary>
	public void LoadWorld(string WorldName)
	{
		Debug.Log ("LoadWorld1");
		Debug.Log ("LoadWorld Time Before "+DateTime.Now.Second+"s "+DateTime.Now.Millisecond+"ms");
		
		if (WorldName==string.Empty)
		{
			WorldName=Templates[0].name;
		}
		
		string FileName="Maps/"+WorldName;
		string PosFileName=Application.dataPath+"\\Resources\\Maps\\"+WorldName+"_bin.txt";
		
		// UpdateObjects reads MainCamera, so LoadWorld needs it assigned; Start calls LoadWorld
		// before setting it, which only works while ObjectsList is empty.
		UpdateObjects(1);
		
		Debug.Log ("-LoadWorld 1 -------------------------------"+FileName+" "+Time.realtimeSinceStartup);
		if (LastLoadedWorld!=null)
		{
			Debug.Log ("Unload old world and UnloadUnusedAssets");
			Resources.UnloadAsset(LastLoadedWorld);
			LastLoadedWorld=null;
			UnityEngine.Resources.UnloadUnusedAssets();
		}
		
		Debug.Log ("-LoadWorld 2 deserialize -------------------------------"+FileName+" "+Time.realtimeSinceStartup);
		SaveLoadManager.LoadWorld(this,WorldName);
		
		
		Debug.Log ("-LoadWorld 2 unload -------------------------------"+FileName+" "+Time.realtimeSinceStartup);
		
		
		Debug.Log ("-LoadWorld 5 -------------------------------"+FileName+" "+Time.realtimeSinceStartup);
		
		Resources.UnloadAsset(LastLoadedWorld);
		LastLoadedWorld=null;
		UnityEngine.Resources.UnloadUnusedAssets();
		
		Debug.Log ("-LoadWorld 6 -------------------------------"+FileName+" "+Time.realtimeSinceStartup);
		
		// Load all cells
		Debug.LogWarning (Time.realtimeSinceStartup.ToString()+" :: Load all cells");
		// Parses each distinct source once: repeated indices return at the cache check in
		// LoadCellSourceByIndex.
		for (int x=0;x<SizeX;x++)
		{	
			for (int z=0;z<SizeY;z++)
			{
				LoadCellSourceByIndex(Cells[x,z]);
			}
		}
		
		Debug.Log ("-LoadWorld 7 -------------------------------"+FileName+" "+Time.realtimeSinceStartup);
		
		Debug.Log ("-LoadWorld 8 -------------------------------"+FileName+" "+Time.realtimeSinceStartup);
		
		Debug.Log ("LoadWorld Time After "+DateTime.Now.Second+"s "+DateTime.Now.Millisecond+"ms");
		Debug.Log ("-LoadWorld 9 -------------------------------"+FileName+" "+Time.realtimeSinceStartup);
	}
	
	
	public Texture2D image;

	/// <summary>
	/// Draws a SizeX by SizeY minimap with one pixel per cell coloured by grid class. Three cells
	/// on the low sides and two on the high sides stay clear; with SizeX 256, x=254 is clear.
	/// Classes with no colour listed become black.
	/// </summary>
	void  CreateMap()
	{
		image=new Texture2D(SizeX,SizeY);
		
		// make image for minimap
		Color brown = new Color (0.6901961f, 0.2509804f, 0f);
		for (int x=0;x<SizeX;x++)
		{
			for (int z=0;z<SizeY;z++)
			{
				if (x<3 || z<3 || x>=SizeX-2 || z>=SizeY-2)
				{
					//empty
					image.SetPixel(x,z,Color.clear);
				}
				else
				if (grid[x,z]==0)
				{
					//empty
					image.SetPixel(x,z,Color.clear);
				}
				else
				if (grid[x,z]==1)
				{
					//asfalt
					image.SetPixel(x,z,Color.gray);
				}
				else
				if (grid[x,z]==2)
				{
					//empty
					image.SetPixel(x,z,Color.red);
				}
				else
				if (grid[x,z]==3)
				{
					//grass
					image.SetPixel(x,z,Color.green);
				}
				else
				if (grid[x,z]==4)
				{
					//trees
					image.SetPixel(x,z,Color.green);
				}
				else
				if (grid[x,z]==5)
				{
					//bushes
					image.SetPixel(x,z,Color.yellow);
				}
				else
				if (grid[x,z]==6)
				{
					//mixed
					image.SetPixel(x,z,Color.cyan);
				}
				else
				if (grid[x,z]==8)
				{
					// grass
					image.SetPixel(x,z,Color.green);
				}
				else
				if (grid[x,z]==9)
				{
					// white
					image.SetPixel(x,z,Color.blue);
				}
				else
				if (grid[x,z]==60)
				{
					//// train rails
					image.SetPixel(x,z,brown);
				}
				else
				if (grid[x,z]==110)
				{
					//// traffic lanes
					image.SetPixel(x,z,Color.yellow);
				}
				else
				if (grid[x,z]==120)
				{
					// area with trees
					image.SetPixel(x,z,Color.yellow);
				}
				else
				if (grid[x,z]==121)
				{
					// area with RED trees
					image.SetPixel(x,z,Color.red);
				}
				else
				if (grid[x,z]==122)
				{
					// area with cyan trees
					image.SetPixel(x,z,Color.cyan);
				}
				else
				if (grid[x,z]==130)
				{
					// sand with garbage
					image.SetPixel(x,z,Color.yellow);
				}
				else
				if (grid[x,z]==131)
				{
					// sand with garbage
					image.SetPixel(x,z,Color.red);
				}
				else
				if (grid[x,z]==140)
				{
					// sand with grass
					image.SetPixel(x,z,Color.cyan);
				}
				else
				if (grid[x,z]==170)
				{
					// empty
					image.SetPixel(x,z,Color.clear);
				}
				else
				if (grid[x,z]==171)
				{
					//parkinfg place
					image.SetPixel(x,z,Color.yellow);
				}
				
				else
				if (grid[x,z]==179)
				{
					//empty
					image.SetPixel(x,z,Color.clear);
				}else
				{
					//strange
					image.SetPixel(x,z,Color.black);
				}
			}
		}
		
		
		
		// Clamp stops edge pixels from repeating when the texture is sampled outside 0 to 1, and
		// Apply uploads the SetPixel changes to the GPU texture.
		image.wrapMode = TextureWrapMode.Clamp;
		image.Apply();
	}
	
	
	// Create empty world
	
	public void CreateNewMap()
	{
		// Resets the world to 256 by 256 empty-class cells (1730 to 1735 with a positional
		// rotation) and Status 0. It preloads their sources, removes every built object through
		// UpdateObjects(1), and redraws the minimap.
		SizeX=256;
		SizeY=256;
		
		
		Debug.Log (SizeX);
		Debug.Log (SizeY);
		for (int x=0;x<SizeX;x++)
		{
			for (int z=0;z<SizeY;z++)
			{
				grid[x,z]=0;
				Cells[x,z]=1730+UnityEngine.Random.Range(0,6);
				Rot[x,z]=(x+z*3)%4;
				Status[x,z]=0;
			}
		}
		
		
		
		
		for (int x=0;x<SizeX;x++)
		{	
			for (int z=0;z<SizeY;z++)
			{
				LoadCellSourceByIndex(Cells[x,z]);
			}
		}
		
		UpdateObjects(1);
		CreateMap();
	}
	
	
	
	
	
	/// <summary>
	/// Sets Status to 0 everywhere so the next UpdateScene queues every in-range cell again. It
	/// does not remove objects that are already built.
	/// </summary>
	public void RefreshMap()
	{
		Debug.Log ("Refresh Map");
		for (int x=0;x<SizeX;x++)
		{
			for (int z=0;z<SizeY;z++)
			{
				Status[x,z]=0;
			}
		}
		
		
	}
	
	
	public void ClearClusters()
	{
		// (SizeX+ClusterSize)/ClusterSize rounds up with one spare: 256 gives 266/10=26 clusters
		// per axis, covering cells 0 to 259. ProcessTile indexes these clusters, so this must run
		// before any tile is built.
		for (int x=0;x<(SizeX+ClusterSize)/ClusterSize;x++)
		{
			for (int z=0;z<(SizeY+ClusterSize)/ClusterSize;z++)
			{
				Clusters[x,z]=new Cluster();
				Clusters[x,z].Cells=0;
				Clusters[x,z].Triangles=0;
			}
		}
		//clusters ready
	}
	
	
	
	
	//////////////////////////////////////////////
	// START
	// function called begore all other
	//////////////////////////////////////////////
	
	void Start()
	{
		// Order matters: materials, then world data, minimap, clusters, road tracks, camera
		// lookup, road manager, and finally the warm-up UpdateScene calls, each step reading what
		// the previous ones filled.
		Loaded=0;
		DeleteAllMode=0;
		Debug.LogWarning (Time.realtimeSinceStartup.ToString()+" :: WorldGenerator.Start");
		
		///////////////////////////////////////////////////////////////
		// Set same seed for any run
		///////////////////////////////////////////////////////////////
		UnityEngine.Random.seed=1234567;
		
		///////////////////////////////////////////////////////////////
		// Load Settings from player init
		///////////////////////////////////////////////////////////////
		// Steering control
		SteeringControl=PlayerPrefs.GetInt("SteeringControl",0);
		
		///////////////////////////////////////////////////////////////
		// Set render range
		///////////////////////////////////////////////////////////////
		
		Range=PlayerPrefs.GetInt("RenderRange",8);
		DoRenderTrees=PlayerPrefs.GetInt("DoRenderTrees",1);
		DoRenderGrass=PlayerPrefs.GetInt("DoRenderGrass",1);
		Debug.Log ("RenderRange="+Range);
		
		// Values below 6 become 6, and values above 30 are also set to 6; the editor platform then
		// forces 20 and an "_Editor" object forces 40.
		if (Range<6)
			Range=6;

		if (Range>30)
			Range=6;

		if (Application.platform==RuntimePlatform.WindowsEditor)
		{
			Range=20;
		}
		if (GameObject.Find("_Editor"))
		{
			IsEditorMode=1;
			Range=40;
		}

		///////////////////////////////////////////////////////////////
		// WorldGenerator- start
		///////////////////////////////////////////////////////////////
		WorldTracks.Clear();
		
		Debug.LogWarning (Time.realtimeSinceStartup.ToString()+" :: WorldGenerator.Mat");
		
		
		Debug.Log ("LoadWorldFromCache="+LoadWorldFromCache);
		
		// CreateMaterials runs before any world path, so the static material table is ready before
		// tiles are built.
		CreateMaterials();
		if (LoadWorldFromCache==0 && Application.platform!=RuntimePlatform.Android)
		{
			Debug.Log ("Create random world");
			CreateRandomWorld();
			Debug.Log ("Done Create random world");

            SaveWorld(string.Empty);

            CreateMap();
		}
		else
		{
			if (LoadWorldFromCache!=2)
			{
				Debug.LogWarning (Time.realtimeSinceStartup.ToString()+" :: WorldGenerator.LW File="+WorldFileName);
				LoadWorld(WorldFileName);
				Debug.Log ("-Create map -------------------------------"+Time.realtimeSinceStartup);
				CreateMap();
				Debug.Log ("-Create done -------------------------------"+Time.realtimeSinceStartup);
				Debug.LogWarning (Time.realtimeSinceStartup.ToString()+" :: Map Created");
			}
		}
		
		Debug.LogWarning (Time.realtimeSinceStartup.ToString()+" :: Create clusters");
		ClearClusters();
		Debug.Log ("-Clear done -------------------------------"+Time.realtimeSinceStartup);
		
		// Process all path points
		Debug.LogWarning (Time.realtimeSinceStartup.ToString()+" :: Create roads");
		GameObject RoadObject=GameObject.Find("_Roads");
		RoadManager rm=RoadObject.GetComponent<RoadManager>();
		// Collects road segments from every cell, whatever the range. Corners are V0 (x,z), V1
		// (x,z+1), V2 (x+1,z+1) and V3 (x+1,z) times CellSize, so cell (2,3) spans (40,60) to
		// (60,80). Each Rot step shifts the corner order by one quarter-turn, and a Rot outside 0
		// to 3 adds no segments.
		for(int x=0;x<SizeX;x++)
		{	
			for(int z=0;z<SizeY;z++)
			{
				Vector3 V0=new Vector3(CellSize*x,0,CellSize*z);
				Vector3 V1=new Vector3(CellSize*x,0,CellSize*z+CellSize);
				Vector3 V2=new Vector3(CellSize*x+CellSize,0,CellSize*z+CellSize);
				Vector3 V3=new Vector3(CellSize*x+CellSize,0,CellSize*z);
				if(Rot[x,z] ==0)	{	ProcessRoad (Cells[x,z],x,z,0,V0,V1, V2,V3); }
				else if( Rot[x,z] ==1)	{	ProcessRoad (Cells[x,z],x,z,0,V3,V0, V1, V2);	}
				else if( Rot[x,z] ==2)	{	ProcessRoad (Cells[x,z],x,z,0,V2,V3,V0, V1);	}
				else if( Rot[x,z] ==3)	{	ProcessRoad (Cells[x,z],x,z,0,V1,V2, V3,V0);	}
			}
		}

		Debug.Log ("-End process road -------------------------------"+Time.realtimeSinceStartup);
		// Get pointers to objects
		Scene=GameObject.Find("_Scene");
		MainCamera=GameObject.Find("_MainCamera");
		
		Debug.LogWarning (Time.realtimeSinceStartup.ToString()+" :: Sort roads //////////////////////////////////////////////////////");
		
		if (rm!=null && IsEditorMode==0)
		{
			
			Debug.Log ("Total roadpoints in the world: "+WorldTracks.Count.ToString());
			
			rm.PointsFrom.Clear();
			rm.PointsTo.Clear();
			rm.PointsType.Clear();
			
			Debug.LogWarning (Time.realtimeSinceStartup.ToString()+" :: RM Add //////////////////////////////////////////////////////");
			// Splits each segment into three parallel lists, so index i in PointsFrom, PointsTo
			// and PointsType describes the same segment.
			for (int i=0;i<WorldTracks.Count;i++)
			{
				rm.PointsFrom.Add(WorldTracks[i].p0);
				rm.PointsTo.Add(WorldTracks[i].p1);
				rm.PointsType.Add(WorldTracks[i].Type);
			}
			
			
			
			Debug.LogWarning (Time.realtimeSinceStartup.ToString()+" :: Start road manager //////////////////////////////////////////////////////");
			Debug.LogError ("Start Traffic Manager");
			rm.StartManager();
			
			
			GameObject WorldObject=GameObject.Find("_World");
			GameObject PlayerObject=GameObject.Find("Player");
			if (PlayerObject==null)
			{
				Debug.LogError ("No Player");
			}
			
			TileGenerator tg=WorldObject.GetComponent<TileGenerator>();
			
			Debug.LogWarning (Time.realtimeSinceStartup.ToString()+" :: Start tile generator //////////////////////////////////////////////////////");
			
			if (tg!=null)
			{
				tg.StartManager();
			}
			
		}
		Debug.LogWarning (Time.realtimeSinceStartup.ToString()+" :: The wordls is ready!!!!!!!!!!!!!!!!! ///////////////////////////////");
		Loaded=1;
		
		// Moves the camera to "_StartLocation" when it exists, then runs three UpdateScene calls
		// with StartupGeneration set. Each call queues, builds all queued cells and applies all
		// pending buffers, so the start area is complete before the first frame.
		StartupGeneration=1;
		GameObject startlocation=null;
		startlocation=GameObject.Find("_StartLocation");
		if (startlocation!=null)
		{
			MainCamera.transform.position=startlocation.transform.position;
			Debug.Log ("[MC] Camera location will be set to StartPosition in order to pregenerate world");
		}
		
		Debug.Log ("[MC] ----- Startup generation BEGIN -----");
		UpdateScene();
		UpdateScene();
		UpdateScene();
		
		
		Debug.Log ("[MC] ----- Startup generation END -----");
		StartupGeneration=0;
	}
	
	
	void CreateMaterials()
	{
		// The first argument of each entry equals its position in the list, so material index i
		// used by polygons and MaterialBuffery's static arrays means entry i, from 0 to 118.
		int daynight=1;
		MaterialBuffers.Clear();;
		MaterialBuffers.Add(new MaterialBuffery(0 ,1,0,"Materials/grass"));
		MaterialBuffers.Add(new MaterialBuffery(1 ,1,0,"Materials/1001) RoadTextures"));
		MaterialBuffers.Add(new MaterialBuffery(2 ,1,0,"Materials/1002) Collider"));
		MaterialBuffers.Add(new MaterialBuffery(3 ,1,0,"Materials/1023) Mud"));
		MaterialBuffers.Add(new MaterialBuffery(4 ,1,1,"Materials/1004) Grass"));
		MaterialBuffers.Add(new MaterialBuffery(5 ,0,0,"Materials/1005) Vegetation"));
		MaterialBuffers.Add(new MaterialBuffery(6 ,1,0,"Materials/1006) Pavement"));
		MaterialBuffers.Add(new MaterialBuffery(7 ,1,0,"Materials/1007) RoadShoulders"));
		MaterialBuffers.Add(new MaterialBuffery(8 ,1,0,"Materials/1008) Building"));
		MaterialBuffers.Add(new MaterialBuffery(9 ,1,0,"Materials/1009) Building"));
		// 10
		MaterialBuffers.Add(new MaterialBuffery(10 ,1,0,"Materials/1010) Building"));
		MaterialBuffers.Add(new MaterialBuffery(11 ,daynight,0,"Materials/1011) RoadTrack"));
		MaterialBuffers.Add(new MaterialBuffery(12 ,1,0,"Materials/1012) Signs"));
		MaterialBuffers.Add(new MaterialBuffery(13 ,1,0,"Materials/1013) Corn"));
		MaterialBuffers.Add(new MaterialBuffery(14 ,1,0,"Materials/1014) Road"));
		MaterialBuffers.Add(new MaterialBuffery(15 ,1,0,"Materials/1015) RoadShoulders"));
		MaterialBuffers.Add(new MaterialBuffery(16 ,1,0,"Materials/1016) ChainFence"));
		MaterialBuffers.Add(new MaterialBuffery(17 ,1,0,"Materials/1017) CementWall"));
		MaterialBuffers.Add(new MaterialBuffery(18 ,1,0,"Materials/1018) Village1"));
		MaterialBuffers.Add(new MaterialBuffery(19 ,1,0,"Materials/1019) Village2"));
		// 20
		MaterialBuffers.Add(new MaterialBuffery(20 ,1,0,"Materials/1020) Village3"));
		MaterialBuffers.Add(new MaterialBuffery(21 ,1,0,"Materials/1021) Asphalt"));
		MaterialBuffers.Add(new MaterialBuffery(22 ,1,1,"Materials/1022) Dirt"));
		MaterialBuffers.Add(new MaterialBuffery(23 ,1,0,"Materials/1023) Mud"));
		MaterialBuffers.Add(new MaterialBuffery(24 ,1,0,"Materials/1024) Highway"));
		MaterialBuffers.Add(new MaterialBuffery(25 ,1,0,"Materials/1025) RoadFence"));
		MaterialBuffers.Add(new MaterialBuffery(26 ,1,0,"Materials/1026) WallBrick"));
		MaterialBuffers.Add(new MaterialBuffery(27 ,1,0,"Materials/1027) WallCement"));
		MaterialBuffers.Add(new MaterialBuffery(28 ,1,0,"Materials/1028) RockWall"));
		MaterialBuffers.Add(new MaterialBuffery(29 ,1,0,"Materials/1029) WoodTile"));
		// 30
		MaterialBuffers.Add(new MaterialBuffery(30 ,0,0,"Materials/1030) Signs"));
		MaterialBuffers.Add(new MaterialBuffery(31 ,1,0,"Materials/1031) Building03"));
		MaterialBuffers.Add(new MaterialBuffery(32 ,1,0,"Materials/1032) AtlasIndustry"));
		MaterialBuffers.Add(new MaterialBuffery(33 ,1,0,"Materials/1033) Tunnel"));
		MaterialBuffers.Add(new MaterialBuffery(34 ,1,0,"Materials/1034) Containers"));
		MaterialBuffers.Add(new MaterialBuffery(35 ,1,0,"Materials/1035) Fences"));
		MaterialBuffers.Add(new MaterialBuffery(36 ,0,0,"Materials/1036) Water"));
		MaterialBuffers.Add(new MaterialBuffery(37 ,1,0,"Materials/1037) Rock"));
		MaterialBuffers.Add(new MaterialBuffery(38 ,1,0,"Materials/1038) Hedge"));
		MaterialBuffers.Add(new MaterialBuffery(39 ,1,1,"Materials/1039) Sand"));
		// 40
		MaterialBuffers.Add(new MaterialBuffery(40 ,1,1,"Materials/1040) Straw"));
		MaterialBuffers.Add(new MaterialBuffery(41 ,1,0,"Materials/1041) PoliceVan"));
		MaterialBuffers.Add(new MaterialBuffery(42 ,1,0,"Materials/1042) Wall"));
		MaterialBuffers.Add(new MaterialBuffery(43 ,1,0,"Materials/1043) Wood"));
		MaterialBuffers.Add(new MaterialBuffery(44 ,1,0,"Materials/1044) Ads1"));
		MaterialBuffers.Add(new MaterialBuffery(45 ,1,0,"Materials/1045) House1"));
		MaterialBuffers.Add(new MaterialBuffery(46 ,1,0,"Materials/1046) House2"));
		MaterialBuffers.Add(new MaterialBuffery(47 ,1,0,"Materials/1047) House3"));
		MaterialBuffers.Add(new MaterialBuffery(48 ,1,0,"Materials/1048) Roof1"));
		MaterialBuffers.Add(new MaterialBuffery(49 ,1,0,"Materials/1049) Garage1"));
		// 50
		MaterialBuffers.Add(new MaterialBuffery(50 ,1,0,"Materials/1050) Skyscapers1"));
		MaterialBuffers.Add(new MaterialBuffery(51 ,1,0,"Materials/1051) Warehouse"));
		MaterialBuffers.Add(new MaterialBuffery(52 ,1,0,"Materials/1052) Rock"));
		MaterialBuffers.Add(new MaterialBuffery(53 ,1,0,"Materials/1053) MountainRoad"));
		MaterialBuffers.Add(new MaterialBuffery(54 ,1,0,"Materials/1054) Tran"));
		MaterialBuffers.Add(new MaterialBuffery(55 ,1,0,"Materials/1055) Bark"));
		MaterialBuffers.Add(new MaterialBuffery(56 ,0,0,"Materials/1056) Green"));
		MaterialBuffers.Add(new MaterialBuffery(57 ,0,0,"Materials/1056) Green"));//56
		MaterialBuffers.Add(new MaterialBuffery(58 ,1,0,"Materials/1058) Ind1"));
		MaterialBuffers.Add(new MaterialBuffery(59 ,0,0,"Materials/1059) Ind2"));
		// 60
		MaterialBuffers.Add(new MaterialBuffery(60 ,1,0,"Materials/1060) CityWooden"));
		MaterialBuffers.Add(new MaterialBuffery(61 ,1,0,"Materials/1061) ParkingPlace"));
		MaterialBuffers.Add(new MaterialBuffery(62 ,1,0,"Materials/1062) BrickHouse"));
		MaterialBuffers.Add(new MaterialBuffery(63 ,1,0,"Materials/1063) Square1"));
		MaterialBuffers.Add(new MaterialBuffery(64 ,1,0,"Materials/1064) Square2"));
		MaterialBuffers.Add(new MaterialBuffery(65 ,1,0,"Materials/1065) Crossing"));
		MaterialBuffers.Add(new MaterialBuffery(66 ,0,0,"Materials/1066) Plants"));
		MaterialBuffers.Add(new MaterialBuffery(67 ,0,0,"Materials/1067) Plants"));
		MaterialBuffers.Add(new MaterialBuffery(68 ,1,0,"Materials/1068) Highrise"));
		MaterialBuffers.Add(new MaterialBuffery(69 ,1,0,"Materials/1069) Geto"));
		// 70
		MaterialBuffers.Add(new MaterialBuffery(70 ,1,0,"Materials/1070) Warehouse"));
		MaterialBuffers.Add(new MaterialBuffery(71 ,1,0,"Materials/1071) Parkhouse"));
		MaterialBuffers.Add(new MaterialBuffery(72 ,1,0,"Materials/1072) Industry"));
		MaterialBuffers.Add(new MaterialBuffery(73 ,1,0,"Materials/1073) GarageDoor"));
		MaterialBuffers.Add(new MaterialBuffery(74 ,1,0,"Materials/1074) MetalRoof"));
		MaterialBuffers.Add(new MaterialBuffery(75 ,1,0,"Materials/1075) Concrete"));
		MaterialBuffers.Add(new MaterialBuffery(76 ,1,0,"Materials/1076) Bricks"));
		MaterialBuffers.Add(new MaterialBuffery(77 ,1,0,"Materials/1077) IndProps"));
		MaterialBuffers.Add(new MaterialBuffery(78 ,1,0,"Materials/1078) Shops"));
		MaterialBuffers.Add(new MaterialBuffery(79 ,0,0,"Materials/1079) TrafficLights"));
		// 80
		MaterialBuffers.Add(new MaterialBuffery(80 ,0,0,"Materials/1080) LightRed"));
		MaterialBuffers.Add(new MaterialBuffery(81 ,1,0,"Materials/1081) WrongWay"));
		MaterialBuffers.Add(new MaterialBuffery(82 ,1,0,"Materials/1082) LightGreen"));
		MaterialBuffers.Add(new MaterialBuffery(83 ,1,0,"Materials/1083) Tende"));
		MaterialBuffers.Add(new MaterialBuffery(84 ,1,0,"Materials/1084) Logos"));
		MaterialBuffers.Add(new MaterialBuffery(85 ,1,0,"Materials/1085) Dirt1"));
		MaterialBuffers.Add(new MaterialBuffery(86 ,1,0,"Materials/1086) Dirt2"));
		MaterialBuffers.Add(new MaterialBuffery(87 ,1,0,"Materials/1087) Dirt3"));
		MaterialBuffers.Add(new MaterialBuffery(88 ,1,0,"Materials/1088) Farmland"));
		MaterialBuffers.Add(new MaterialBuffery(89 ,1,0,"Materials/1089) Flowers"));
		// 90
		MaterialBuffers.Add(new MaterialBuffery(90 ,1,0,"Materials/1090) WoodHouse"));
		MaterialBuffers.Add(new MaterialBuffery(91 ,1,0,"Materials/1091) Stripes1"));
		MaterialBuffers.Add(new MaterialBuffery(92 ,1,0,"Materials/1092) SkyscapersA"));
		MaterialBuffers.Add(new MaterialBuffery(93 ,1,0,"Materials/1093) SkyscapersB"));
		MaterialBuffers.Add(new MaterialBuffery(94 ,1,0,"Materials/1094) SkyscapersC"));
		MaterialBuffers.Add(new MaterialBuffery(95 ,1,0,"Materials/1095) SkyscapersD"));
		MaterialBuffers.Add(new MaterialBuffery(96 ,1,0,"Materials/1096) SkyscapersE"));
		MaterialBuffers.Add(new MaterialBuffery(97 ,1,0,"Materials/1097) SkyscapersF"));
		MaterialBuffers.Add(new MaterialBuffery(98 ,1,0,"Materials/1098) SkyscapersG"));
		MaterialBuffers.Add(new MaterialBuffery(99 ,1,0,"Materials/1099) SkyscapersH"));
		// 100
		MaterialBuffers.Add(new MaterialBuffery(100 ,1,0,"Materials/1100) WhiteHouse"));
		MaterialBuffers.Add(new MaterialBuffery(101 ,daynight,0,"Materials/1101) RoadElement1"));
		MaterialBuffers.Add(new MaterialBuffery(102 ,1,0,"Materials/1102) GasStation"));
		MaterialBuffers.Add(new MaterialBuffery(103 ,1,0,"Materials/1091) Stripes1"));// 91
		MaterialBuffers.Add(new MaterialBuffery(104 ,1,0,"Materials/1104) FireStation"));
		MaterialBuffers.Add(new MaterialBuffery(105 ,1,0,"Materials/1105) Windows1"));
		MaterialBuffers.Add(new MaterialBuffery(106 ,1,0,"Materials/1106) Windows2"));
		MaterialBuffers.Add(new MaterialBuffery(107 ,1,0,"Materials/1107) Windows3"));
		MaterialBuffers.Add(new MaterialBuffery(108 ,1,0,"Materials/1108) RolloDoors"));
		MaterialBuffers.Add(new MaterialBuffery(109 ,1,0,"Materials/1109) Sidewalk"));
		// 110
		MaterialBuffers.Add(new MaterialBuffery(110 ,1,0,"Materials/1110) Wall"));
		MaterialBuffers.Add(new MaterialBuffery(111 ,1,0,"Materials/1111) Road"));
		MaterialBuffers.Add(new MaterialBuffery(112 ,1,0,"Materials/1112) NY"));
		MaterialBuffers.Add(new MaterialBuffery(113 ,1,0,"Materials/1109) Sidewalk"));
		MaterialBuffers.Add(new MaterialBuffery(114 ,1,0,"Materials/1109) Sidewalk"));
		MaterialBuffers.Add(new MaterialBuffery(115 ,1,0,"Materials/1109) Sidewalk"));
		MaterialBuffers.Add(new MaterialBuffery(116 ,1,0,"Materials/1109) Sidewalk"));
		MaterialBuffers.Add(new MaterialBuffery(117 ,1,0,"Materials/1117) Towers"));
		MaterialBuffers.Add(new MaterialBuffery(118 ,1,0,"Materials/1118) Ranch"));
	}
	
	
	//--------------------------------------
	// GetHeight
	//--------------------------------------
	
	static float GetHeight(Vector3 P, Vector3 p, int HeightMode, float f0, float f1)
	{
		// Sample the active terrain height when there is one
		if (Terrain.activeTerrain!=null)
		{
			// With an active terrain, the height is the terrain height under the point plus 10
			// plus both y offsets; terrain 5, P.y 0 and p.y 0.3 give 15.3. Without a terrain it is
			// just 0.3.
			return ((Terrain.activeTerrain.SampleHeight( new Vector3(P.x,0,P.z))+10+P.y+p.y));
		}
		
		return (P.y+p.y);
	}
	
	//--------------------------------------
	// TransformCoord
	//--------------------------------------
	static Vector3 TransformCoord(int Mode, Vector3 source)
	{
		// Returns its argument unchanged, whatever the mode.
		return (source);
	}
	
	
	//--------------------------------------
	// Load Cell Source
	//--------------------------------------
	public void LoadCellSourceByIndex(int CellIndex)
	{
		// Values above 10000 keep only the source index: 15320305/10000 is 1532. Exactly 10000 is
		// not reduced.
		if (CellIndex>10000)// OVER 10000 objects are subobkjects
		{
			CellIndex/=10000;
		}
		
		// Sources are parsed once. The entry is created before the asset is read, so a second call
		// returns here even if the first parse stopped with an exception.
		if (CellSource[CellIndex]!=null)
		{
			return;
		}
		CellSource[CellIndex]=new SourceObject();
		CellSource[CellIndex].Polys.Clear();
		CellSource[CellIndex].CellTracks.Clear();
		
		// Source assets are named with a four-digit zero-padded index, for example index 87 reads
		// Resources/Cells/Cell0087.
		string FileName1="Cells/Cell"+CellIndex.ToString("0000");
		TextAsset bindata=(TextAsset) Resources.Load(FileName1, typeof(TextAsset));
		
		// Index 0 keeps an empty source with no polygons or tracks, so ProcessTile and ProcessRoad
		// find nothing to add for it.
		if (CellIndex==0)
		{
			return;
		}
		
		StringReader sr1 = new StringReader(bindata.text);
		using (sr1)
		{
			string line;
			while ((line = sr1.ReadLine()) != null) 
			{
				if (line!=null) 
				{
					// Each line is a semicolon-separated record, and records other than
					// properties, poly and roadpoint are ignored. properties must come before poly
					// and roadpoint lines, because those copy ObjectSizeX and ObjectSizeZ as they
					// are parsed.
					string[] words=line.Split(';');
					if (words[0]=="properties")
					{
						CellSource[CellIndex].ObjectSizeX=int.Parse(words[1]);
						CellSource[CellIndex].ObjectSizeZ=int.Parse(words[2]);
					}
					
					
					if (words[0]=="poly")
					{
						// A poly record has 22 fields: an int, four corners of three floats each
						// and four UV pairs. Floats use the invariant culture, so a dot is the
						// decimal separator on any device locale.
						CellSource[CellIndex].Polys.Add(new PolySimple(int.Parse(words[1]),new Vector3(float.Parse(words[2],CultureInfo.InvariantCulture),float.Parse(words[3],CultureInfo.InvariantCulture),float.Parse(words[4],CultureInfo.InvariantCulture)),new Vector3(float.Parse(words[5],CultureInfo.InvariantCulture),float.Parse(words[6],CultureInfo.InvariantCulture),float.Parse(words[7],CultureInfo.InvariantCulture)),new Vector3(float.Parse(words[8],CultureInfo.InvariantCulture),float.Parse(words[9],CultureInfo.InvariantCulture),float.Parse(words[10],CultureInfo.InvariantCulture)),new Vector3(float.Parse(words[11],CultureInfo.InvariantCulture),float.Parse(words[12],CultureInfo.InvariantCulture),float.Parse(words[13],CultureInfo.InvariantCulture)),new Vector2(float.Parse(words[14],CultureInfo.InvariantCulture),float.Parse(words[15],CultureInfo.InvariantCulture)),new Vector2(float.Parse(words[16],CultureInfo.InvariantCulture),float.Parse(words[17],CultureInfo.InvariantCulture)),new Vector2(float.Parse(words[18],CultureInfo.InvariantCulture),float.Parse(words[19],CultureInfo.InvariantCulture)),new Vector2(float.Parse(words[20],CultureInfo.InvariantCulture),float.Parse(words[21],CultureInfo.InvariantCulture)),0,1,1,1,1,CellSource[CellIndex].ObjectSizeX,CellSource[CellIndex].ObjectSizeZ));
					}
					// A roadpoint record holds an int type and two endpoints of three floats each,
					// parsed with the invariant culture.
					if (words[0]=="roadpoint")
					{
						int count=int.Parse(words[1]);
						CellSource[CellIndex].CellTracks.Add(
							new RoadPoint(int.Parse(words[1]),
							              new Vector3(float.Parse(words[2],CultureInfo.InvariantCulture),float.Parse(words[3],CultureInfo.InvariantCulture),float.Parse(words[4],CultureInfo.InvariantCulture)),
							              new Vector3(float.Parse(words[5],CultureInfo.InvariantCulture),float.Parse(words[6],CultureInfo.InvariantCulture),float.Parse(words[7],CultureInfo.InvariantCulture)),
							              CellSource[CellIndex].ObjectSizeX,CellSource[CellIndex].ObjectSizeZ));
					}
				}
			}
			sr1.Close();
		}
	}
	
	public void CreateTemplateMesh(int CellIndex, GameObject go, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		// Builds a preview mesh of a whole source on the MeshFilter of go. Each polygon is scaled
		// by 20/ObjectSize and shifted by its subcell, so multi-cell objects fit the quad p0 to
		// p3. ObjectSizeX and ObjectSizeZ must be nonzero. With ObjectSizeX 40, sx is 0.5, and x
		// 0.2 in subcell 1 maps to (0.2+1)*0.5=0.6.
		float ObjectSizeX=CellSource[CellIndex].ObjectSizeX;
		float ObjectSizeZ=CellSource[CellIndex].ObjectSizeZ;
		float f0=1;
		
		float f1=0;
		
		float sx=20/ObjectSizeX;
		float sz=20/ObjectSizeZ;
		
		MaterialBuffery buff=new MaterialBuffery(10);
		buff.meshverticeslist.Clear();
		buff.MaterialIndex=10;
		
		
		
		for(int i=0;i<CellSource[CellIndex].Polys.Count;i++)
		{
			buff.Modified=1;
			float ax=CellSource[CellIndex].Polys[i].SubCellX*sx;
			float az=CellSource[CellIndex].Polys[i].SubCellZ*sz;
			
			
			
			float x0=CellSource[CellIndex].Polys[i].p0.x*sx+ax;
			float z0=CellSource[CellIndex].Polys[i].p0.z*sz+az;
			// Bilinear placement: x runs from p0 toward p1, then z blends the two edge points.
			// With p0 (0,0,0), p1 (0,0,20), p2 (20,0,20), p3 (20,0,0), x 0.25 and z 0.5 give px0
			// (0,0,5), px1 (20,0,5) and pt0 (10,0,5).
			Vector3 px0=x0*p1+(1-x0)*p0;
			Vector3 px1=x0*p2+(1-x0)*p3;
			Vector3 pt0=z0*px1+(1-z0)*px0;
			pt0.y=GetHeight(pt0,CellSource[CellIndex].Polys[i].p0,CellSource[CellIndex].Polys[i].Height0,f0,f1);
			pt0=TransformCoord(GenerationMode,pt0);
			
			
			float x1=CellSource[CellIndex].Polys[i].p1.x*sx+ax;
			float z1=CellSource[CellIndex].Polys[i].p1.z*sz+az;
			Vector3 px2=x1*p1+(1-x1)*p0;
			Vector3 px3=x1*p2+(1-x1)*p3;
			Vector3 pt1=z1*px3+(1-z1)*px2;
			pt1.y=GetHeight(pt1,CellSource[CellIndex].Polys[i].p1,CellSource[CellIndex].Polys[i].Height1,f0,f1);
			pt1=TransformCoord(GenerationMode,pt1);
			
			
			float x2=CellSource[CellIndex].Polys[i].p2.x*sx+ax;
			float z2=CellSource[CellIndex].Polys[i].p2.z*sz+az;
			Vector3 px4=x2*p1+(1-x2)*p0;
			Vector3 px5=x2*p2+(1-x2)*p3;
			Vector3 pt2=z2*px5+(1-z2)*px4;
			pt2.y=GetHeight(pt2,CellSource[CellIndex].Polys[i].p2,CellSource[CellIndex].Polys[i].Height2,f0,f1);
			pt2=TransformCoord(GenerationMode,pt2);
			
			float x3=CellSource[CellIndex].Polys[i].p3.x*sx+ax;
			float z3=CellSource[CellIndex].Polys[i].p3.z*sz+az;
			Vector3 px6=x3*p1+(1-x3)*p0;
			Vector3 px7=x3*p2+(1-x3)*p3;
			Vector3 pt3=z3*px7+(1-z3)*px6;
			pt3.y=GetHeight(pt3,CellSource[CellIndex].Polys[i].p3,CellSource[CellIndex].Polys[i].Height3,f0,f1);
			pt3=TransformCoord(GenerationMode,pt3);
			
			// Vertices are not shared: each quad adds six, as triangles (pt0,pt1,pt2) and
			// (pt0,pt2,pt3), so the triangle list below is simply 0,1,2,3,4,5 and so on.
			buff.meshverticeslist.Add(pt0);
			buff.meshverticeslist.Add(pt1);
			buff.meshverticeslist.Add(pt2);
			buff.meshverticeslist.Add(pt0);
			buff.meshverticeslist.Add(pt2);
			buff.meshverticeslist.Add(pt3);
			
			// Every quad gets the full 0 to 1 texture square; the polygon's own UVs are not used
			// in the preview.
			buff.meshuvlist.Add(new Vector2(0.0f,0.0f));
			buff.meshuvlist.Add(new Vector2(1.0f,0.0f));
			buff.meshuvlist.Add(new Vector2(1.0f,1.0f));
			
			buff.meshuvlist.Add(new Vector2(0.0f,0.0f));
			buff.meshuvlist.Add(new Vector2(1.0f,1.0f));
			buff.meshuvlist.Add(new Vector2(0.0f,1.0f));
		}
		
		
		
		
		
		buff.meshtriangleslist.Clear();
		
		for (int i=0;i<buff.meshverticeslist.Count/3;i++)
		{
			buff.meshtriangleslist.Add(i*3);
			buff.meshtriangleslist.Add(i*3+1);
			buff.meshtriangleslist.Add(i*3+2);
		}
		
		// A new Mesh replaces the filter's mesh on every call; the buffer only holds the lists and
		// is never applied.
		Mesh mesh = new Mesh ();
		go.GetComponent<MeshFilter>().mesh = mesh;
		
		
		mesh.Clear ();
		mesh.SetVertices(buff.meshverticeslist);
		mesh.SetTriangles(buff.meshtriangleslist,0);
		mesh.SetUVs(0,buff.meshuvlist);
		
	}

    private void ProcessTile(int CellIndex, int x, int z, int GenerationMode, GameObject parent, string tiletype, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        // Index 0 returns before the tile is recorded or counted, while its Status stays 1, so the
        // cell is neither rebuilt nor removed later.
        if (CellIndex == 0)
        {
            return;
        }
        // Registers the tile as status 1 so UpdateObjects later calls DeleteTile for it. The
        // cluster's cell count is raised here and lowered there.
        ObjectsList.Add(new SceneObject(x, z, 0, 1, null));
        float f0 = 1;

        float f1 = 0;
        int c = 0;

        int cellx = 0;
        int cellz = 0;

        cellx = x / ClusterSize;
        cellz = z / ClusterSize;
        Clusters[cellx, cellz].Cells++;

        Frame[x, z] = (int)Time.timeSinceLevelLoad;// Added time for next object update

        // World origin of the cluster: cell (37,5) is in cluster (3,0), giving (600,0,0). Collider
        // vertices are stored relative to it.
        Vector3 p = new Vector3(cellx * ClusterSize * CellSize, 0, cellz * ClusterSize * CellSize);


        int cc = -10;
        int subX = 0;
        int subZ = 0;

        BuffersToFinalize.Clear();
        MaterialBuffery buff = null;

        // Decodes a packed value: 15320305 gives descriptor 305, so subX is 5, subZ is 3 and the
        // source index is 1532.
        if (CellIndex > 10000)
        {
            int descriptor = CellIndex - (CellIndex / 10000) * 10000;
            subX = descriptor % 100;
            subZ = descriptor / 100;

            CellIndex = CellIndex / 10000;

        }

        // Try again
        if (CellSource[CellIndex] == null)
        {
            Debug.Log("Process tile error no content and reload " + CellIndex + " Subcell " + subX + " " + subZ);
            LoadCellSourceByIndex(CellIndex);
            if (CellSource[CellIndex] == null)
            {
                Debug.LogError("Process tile error no content " + CellIndex + " Subcell " + subX + " " + subZ);
                return;
            }
        }

        if (CellSource[CellIndex].Polys == null)
        {
            Debug.LogError("Process tile error no polys " + CellIndex + " Subcell " + subX + " " + subZ);
            return;
        }
		
        // Adds only polygons of the requested subcell. cc remembers the previous material, so a
        // run of polygons with one material skips the buffer search. A buffer that is looked up
        // again is added to BuffersToFinalize again, but to BuffersToUpdate only once.
        for (int i = 0; i < CellSource[CellIndex].Polys.Count; i++)
        {
            if (CellSource[CellIndex].Polys[i].SubCellX == subX && CellSource[CellIndex].Polys[i].SubCellZ == subZ)
            {
                int MatIndex = CellSource[CellIndex].Polys[i].MaterialIndex;
                if (MatIndex != cc)
                {
                    int found = 0;
                    for (int j = 0; j < Clusters[cellx, cellz].MaterialBuffers.Count; j++)
                    {
                        if (Clusters[cellx, cellz].MaterialBuffers[j].MaterialIndex == MatIndex)
                        {
                            buff = Clusters[cellx, cellz].MaterialBuffers[j];
                            found = 1;
                        }
                    }
                    if (found == 0)
                    {
						buff=new MaterialBuffery(MatIndex);
						
                        buff.meshverticeslist.Clear();
                        buff.MaterialIndex = MatIndex;
                        Clusters[cellx, cellz].MaterialBuffers.Add(buff);
                    }
                    BuffersToFinalize.Add(buff);
                    buff.Modified = 1;
                    int found1 = 0;
                    for (int gg = 0; gg < BuffersToUpdate.Count; gg++)
                    {
                        if (BuffersToUpdate[gg] == buff) { found1 = 1; break; }
                    }
                    if (found1 == 0) { BuffersToUpdate.Add(buff); }
                }
                cc = MatIndex;
                // Once the current buffer holds over 63000 vertices, the loop ends for all
                // remaining polygons of this tile, keeping the count below 65535, the vertex limit
                // of a mesh with 16-bit indices.
                if (buff.meshverticeslist.Count > 63000)
                {
                    break;

                }

                // Same bilinear placement as in CreateTemplateMesh, but the polygon coordinates
                // are used unscaled, as 0 to 1 fractions of one cell.
                float MX0 = (CellSource[CellIndex].Polys[i].p0.x);
                float MZ0 = (CellSource[CellIndex].Polys[i].p0.z);
                Vector3 MP0 = MX0 * p1 + (1 - MX0) * p0;
                Vector3 MP1 = MX0 * p2 + (1 - MX0) * p3;
                Vector3 M0 = MZ0 * MP1 + (1 - MZ0) * MP0;
                M0.y = GetHeight(M0, CellSource[CellIndex].Polys[i].p0, CellSource[CellIndex].Polys[i].Height0, f0, f1);
                M0 = TransformCoord(GenerationMode, M0);

                float MX1 = (CellSource[CellIndex].Polys[i].p1.x);
                float MZ1 = (CellSource[CellIndex].Polys[i].p1.z);
                Vector3 MP2 = MX1 * p1 + (1 - MX1) * p0;
                Vector3 MP3 = MX1 * p2 + (1 - MX1) * p3;
                Vector3 M1 = MZ1 * MP3 + (1 - MZ1) * MP2;
                M1.y = GetHeight(M1, CellSource[CellIndex].Polys[i].p1, CellSource[CellIndex].Polys[i].Height1, f0, f1);
                M1 = TransformCoord(GenerationMode, M1);

                float MX2 = (CellSource[CellIndex].Polys[i].p2.x);
                float MZ2 = (CellSource[CellIndex].Polys[i].p2.z);
                Vector3 MP4 = MX2 * p1 + (1 - MX2) * p0;
                Vector3 MP5 = MX2 * p2 + (1 - MX2) * p3;
                Vector3 M2 = MZ2 * MP5 + (1 - MZ2) * MP4;
                M2.y = GetHeight(M2, CellSource[CellIndex].Polys[i].p2, CellSource[CellIndex].Polys[i].Height2, f0, f1);
                M2 = TransformCoord(GenerationMode, M2);

                float MX3 = (CellSource[CellIndex].Polys[i].p3.x);
                float MZ3 = (CellSource[CellIndex].Polys[i].p3.z);
                Vector3 MP6 = MX3 * p1 + (1 - MX3) * p0;
                Vector3 MP7 = MX3 * p2 + (1 - MX3) * p3;
                Vector3 M3 = MZ3 * MP7 + (1 - MZ3) * MP6;
                M3.y = GetHeight(M3, CellSource[CellIndex].Polys[i].p3, CellSource[CellIndex].Polys[i].Height3, f0, f1);
                M3 = TransformCoord(GenerationMode, M3);

				// Create object instead of polygons in mesh
				if (MatIndex==72)
				{
					// Material 72 polygons are placeholders. A prefab is placed at the midpoint of
					// the M0 to M2 diagonal, the v coordinate of uv0 picks the group and u picks
					// the variant, and group 0.2 adds nothing. angl is 90 minus the heading from
					// M1 to M0 in degrees: M0-M1 along +z gives atan2 90 and angl 0.
					if (CreateObjects==1)
					{
						float angl=90-Mathf.Atan2(M0.z-M1.z,M0.x-M1.x)*180/Mathf.PI;
						GameObject gg = null;
						
						
						if (CellSource[CellIndex].Polys[i].uv0[1] ==1.0f)
						{
							if (DoRenderTrees==1)
							{
								if (CellSource[CellIndex].Polys[i].uv0[0] ==0.0f)
								{
									gg = Instantiate ( Resources.Load("Prefabs/baum ld5 mobile"), (M0+M2)*0.5f, Quaternion.Euler(0 ,0 ,0) ) as GameObject; 
								}
								if (CellSource[CellIndex].Polys[i].uv0[0] ==0.1f)
								{
									gg = Instantiate ( Resources.Load("Prefabs/baum ld6 mobile"), (M0+M2)*0.5f, Quaternion.Euler(0 ,0 ,0) ) as GameObject; 
								}
								if (CellSource[CellIndex].Polys[i].uv0[0] ==0.2f)
								{
									gg = Instantiate ( Resources.Load("Prefabs/BeroTree14"), (M0+M2)*0.5f, Quaternion.Euler(0 ,0 ,0) ) as GameObject; 
								}

								if (CellSource[CellIndex].Polys[i].uv0[0] ==0.3f)
								{
									gg = Instantiate ( Resources.Load("Prefabs/DryTrees"), (M0+M2)*0.5f, Quaternion.Euler(0 ,0 ,0) ) as GameObject; 
								}
							}
						}
						else if (CellSource[CellIndex].Polys[i].uv0[1] ==0.9f)
						{
							if (CellSource[CellIndex].Polys[i].uv0[0] ==0.0f)
							{
								gg = Instantiate ( Resources.Load("Prefabs/Garbage"), (M0+M2)*0.5f,Quaternion.Euler(0 ,0 ,0) ) as GameObject; 
							}
							if (CellSource[CellIndex].Polys[i].uv0[0] ==0.1f)
							{
								gg = Instantiate ( Resources.Load("Prefabs/Garbage"), (M0+M2)*0.5f, Quaternion.Euler(0 ,0 ,0) ) as GameObject; 
							}
						}
						else if (CellSource[CellIndex].Polys[i].uv0[1] ==0.8f)
						{
							if (CellSource[CellIndex].Polys[i].uv0[0] ==0)
							{
								gg = Instantiate ( Resources.Load("Prefabs/_CarRepair"), (M0+M2)*0.5f+new Vector3(0,0.8f,0),Quaternion.Euler(0 ,angl+90 ,0) ) as GameObject; 
							}
							if (CellSource[CellIndex].Polys[i].uv0[0] ==0.1f)
							{
								gg = Instantiate ( Resources.Load("Prefabs/_CarRepair"), (M0+M2)*0.5f+new Vector3(0,0.8f,0), Quaternion.Euler(0 ,angl+90 ,0 )) as GameObject; 
							}
						}
						else if (CellSource[CellIndex].Polys[i].uv0[1] ==0.7f)
						{
							if (CellSource[CellIndex].Polys[i].uv0[0] ==0)
							{
								gg = Instantiate ( Resources.Load("Prefabs/Lamp1"), (M0+M2)*0.5f, Quaternion.Euler(270 ,0 ,angl) ) as GameObject; 
							}
							if (CellSource[CellIndex].Polys[i].uv0[0] ==0.1f)
							{
								gg = Instantiate ( Resources.Load("Prefabs/Lamp1"), (M0+M2)*0.5f, Quaternion.Euler(0 ,angl ,0) ) as GameObject; 
							}
						}
						else if (CellSource[CellIndex].Polys[i].uv0[1] ==0.3f)
						{
							
							if (CellSource[CellIndex].Polys[i].uv0[0] ==0)
							{
								gg = Instantiate ( Resources.Load("Prefabs/Rock04"), (M0+M2)*0.5f, Quaternion.Euler(270 ,0 ,angl) ) as GameObject; 
							}
							if (CellSource[CellIndex].Polys[i].uv0[0] ==0.1f)
							{
								gg = Instantiate ( Resources.Load("Prefabs/Rock06"), (M0+M2)*0.5f, Quaternion.Euler(0 ,angl,0) ) as GameObject; 
							}
							if (CellSource[CellIndex].Polys[i].uv0[0] ==0.2f)
							{
								gg = Instantiate ( Resources.Load("Prefabs/Rock02"), (M0+M2)*0.5f, Quaternion.Euler(0 ,angl,0) ) as GameObject; 
							}
							if (CellSource[CellIndex].Polys[i].uv0[0] ==0.3f)
							{
								gg = Instantiate ( Resources.Load("Prefabs/Rock03"), (M0+M2)*0.5f, Quaternion.Euler(0 ,angl,0) ) as GameObject; 
							}
							if (CellSource[CellIndex].Polys[i].uv0[0] ==0.4f)
							{
								gg = Instantiate ( Resources.Load("Prefabs/Rock06big"), (M0+M2)*0.5f, Quaternion.Euler(0 ,angl,0) ) as GameObject; 
							}
						}
						else if (CellSource[CellIndex].Polys[i].uv0[1] ==0.2f)
						{
							continue;
						}else
						{
							Debug.Log ("OBJECT "+CellSource[CellIndex].Polys[i].uv0[0]+" "+CellSource[CellIndex].Polys[i].uv0[1]);
						}
						

						// Spawned objects are tracked as status 2, so UpdateObjects destroys them
						// together with their cell's tile.
						if (gg!=null)
						{
							ObjectsList.Add(new SceneObject(x, z, 0, 2, gg));
						}
						
					}
				}
				else
				{
					if (MatIndex==67)
					{
						if (DoRenderGrass==0)
						{
							continue;
						}
					}
					if (MatIndex==54)// Dont show the trams because there is no rails
					{
						continue;
					}
					else
					{
						if (MatIndex<0)
						{
							Debug.LogError("material is negative "+MatIndex);
						}
						else
						{
							// Tags both triangles of the quad with the cell key x*1024+z, for
							// example (37,5) gives 37893. The key is unique while z stays below
							// 1024.
							buff.wlist.Add(x*1024+z);
							buff.wlist.Add( x*1024+z);
							
							// Six unshared vertices per quad, forming triangles (M0,M1,M2) and
							// (M0,M2,M3) with the polygon's four UVs in the same order.
							buff.meshverticeslist.Add(M0);
							buff.meshverticeslist.Add(M1);
							buff.meshverticeslist.Add(M2);
							buff.meshverticeslist.Add(M0);
							buff.meshverticeslist.Add(M2);
							buff.meshverticeslist.Add(M3);
							
							buff.meshuvlist.Add(CellSource[CellIndex].Polys[i].uv0);
							buff.meshuvlist.Add(CellSource[CellIndex].Polys[i].uv1);
							buff.meshuvlist.Add(CellSource[CellIndex].Polys[i].uv2);
							
							buff.meshuvlist.Add(CellSource[CellIndex].Polys[i].uv0);
							buff.meshuvlist.Add(CellSource[CellIndex].Polys[i].uv2);
							buff.meshuvlist.Add(CellSource[CellIndex].Polys[i].uv3);
							
							MaterialBuffery.PolyCount[MatIndex]+=2;
							
							//------------------
							// Create colliders
							//------------------
							
							if (MaterialBuffery.MakeColliders[MatIndex]==1)
							{
								vectorlist.Add (M0-p); 
								vectorlist.Add (M1-p); 
								vectorlist.Add (M2-p); 
								vectorlist.Add (M3-p); 
								
								
								
								triangleslist.Add (c*4);
								triangleslist.Add (c*4+1);
								triangleslist.Add (c*4+2);
								
								
								triangleslist.Add (c*4);
								triangleslist.Add (c*4+2);
								triangleslist.Add (c*4+3);
						
								c++;
							}
						}
					}
				}
            }
        }


        if (c > 0)
        {
            // One static MeshCollider object per tile that has collider quads, placed at the
            // cluster origin and left at the scene root. It is tracked as status 2 so it is
            // destroyed with the tile.
            GameObject g = new GameObject("Collider_" + x.ToString() + "_" + z.ToString());
            g.transform.position = p;
            g.transform.parent = parent.transform;

            g.transform.parent = null;
            g.isStatic = true;
            MeshCollider mc = g.AddComponent<MeshCollider>();
            Mesh m = new Mesh();
            m.SetVertices(vectorlist);
            m.SetTriangles(triangleslist, 0);
            mc.sharedMesh = m;
            ObjectsList.Add(new SceneObject(x, z, 0, 2, g));
        }

        vectorlist.Clear();
        triangleslist.Clear();
		
		// Hands every buffer touched by this tile the cell and cluster coordinates, after all
		// polygons have been added.
		FinalizeBuffers(parent,x,z,cellx,cellz);
    }
	
	void FinalizeBuffers(GameObject parent, int x, int z, int cx, int cz)
	{
		for(int k=0;k<BuffersToFinalize.Count;k++)
		{
			BuffersToFinalize[k].Finalize(parent,Vector3.zero,x,z,cx,cz);
		}
	}
	
	void ForceUpdateTile(int x, int z)
	{
		
	}
	//////////////////////////////////////////////////////////////////
	// Delete Tile
	//////////////////////////////////////////////////////////////////
	void DeleteTile(int x,int z)
	{
		// Undoes one ProcessTile: the cluster count drops and Status and Frame are reset. An empty
		// cluster destroys every buffer object, drops those buffers from BuffersToUpdate and
		// forgets them, so the next tile there starts new buffers. Otherwise each buffer removes
		// this cell's triangles, and buffers that changed are queued for Apply.
		int cellx=x/ClusterSize;
		int cellz=z/ClusterSize;
		MaterialBuffery buff=null;
		Clusters[cellx,cellz].Cells--;
        Status[x, z] = 0;
        Frame[x, z] = 0;
		// Distory objects in cluster if cluster is empty
        if (Clusters[cellx, cellz].Cells <= 0)
        {
            for (int j = 0; j < Clusters[cellx, cellz].MaterialBuffers.Count; j++)
            {

                UnityEngine.Object.DestroyObject(Clusters[cellx, cellz].MaterialBuffers[j].gameObject);
                Clusters[cellx, cellz].MaterialBuffers[j].gameObject = null;
                Clusters[cellx, cellz].MaterialBuffers[j].meshFilter = null;
                for (int g = 0; g < BuffersToUpdate.Count; g++)
                {
                    if (BuffersToUpdate[g] == Clusters[cellx, cellz].MaterialBuffers[j])
                    {
                        BuffersToUpdate.RemoveAt(g);
                        if (g > 0) g--;
                    }
                }

            }
            Clusters[cellx, cellz].MaterialBuffers.Clear();
        }
        else
        {
            // It is needed to distory only some material buffers
            for (int j = 0; j < Clusters[cellx, cellz].MaterialBuffers.Count; j++)
            {
                buff = Clusters[cellx, cellz].MaterialBuffers[j];
                if (buff.DeleteTrianglesInCell(x, z) > 0)
                {
                    int found = 0;
                    for (int g = 0; g < BuffersToUpdate.Count; g++)
                    {
                        if (BuffersToUpdate[g] == buff) { found = 1; break; }
                    }
                    if (found == 0) { BuffersToUpdate.Add(buff); }
                }
            }
        }
		
	}
	
	private int UpdateObjects(int ForceMode)
	{
		// Removes an entry when the Manhattan distance from the camera to its cell's low corner
		// exceeds (Range+1)*CellSize, or in force mode when its cell's Status is 0. The corner
		// lies at most 10 plus 10 units from the centre used for queuing, so with Range 8 a tile
		// queued at 160 is at most 180 away and is not removed at once. Returns how many entries
		// were removed.
		int count=0;
		for (int i=0;i<ObjectsList.Count;i++)
		{
			float x1=ObjectsList[i].x*CellSize;
			float y1=ObjectsList[i].z*CellSize;
			float x0=MainCamera.transform.position.x;
			float y0=MainCamera.transform.position.z;
			float dx=Mathf.Abs(x1-x0);
			float dy=Mathf.Abs(y1-y0);
			float d=dx+dy;

			if (d>(Range+1)*CellSize || (ForceMode==1 && Status[ObjectsList[i].x,ObjectsList[i].z]==0))
			{	
				if (ObjectsList[i].status==1)
				{
					DeleteTile(ObjectsList[i].x,ObjectsList[i].z);	
				}
				
				if (ObjectsList[i].status==2)
				{
					if (ObjectsList[i].gameObject==null)
					{
						Debug.LogError ("Handle to object is null");
					}
					UnityEngine.Object.DestroyObject(ObjectsList[i].gameObject);				
				}
				// Stepping i back after RemoveAt makes the loop check the entry that moved into
				// this slot.
				ObjectsList.RemoveAt(i);
				i--;
				count++;
			}
		}
		return (count);
	}
	
	//==========================================================
	// Update Scene
	//==========================================================
	public void UpdateScene()
	{
		
		// Queues cells in range, removes what left it, applies at most one pending buffer, and
		// then builds a few queued cells. Each step works on the lists the previous step left
		// behind.
		if (Loaded==0)
		{
			return;
		}
		int modified=0;
		
		DateTime start=DateTime.Now;

		
		Vector3 campos=MainCamera.transform.position;
		
		// The cast truncates toward zero, so a camera at x=105 is in cell 5.
		CellX=(int)(campos.x/CellSize);
		CellZ=(int)(campos.z/CellSize);
		
		int LocalRange=Range;
		if (DeleteAllMode==1)
		{
			CellX=5000;
		}
		if (DeleteAllMode==1)
		{
			CellZ=5000;
		}
		if (DeleteAllMode==1)
		{
			LocalRange=512;
		}

		if (Input.GetKeyDown("m"))
		{
			if(ShowMap){
				ShowMap=false;
			}else
				ShowMap=true;
		}

		
		// minus = close
		// plus  = away
		for (int x=CellX-LocalRange;x<=CellX+LocalRange;x++)
			for (int z=CellZ-LocalRange;z<=CellZ+LocalRange;z++)
			{
				if (x>=0 && z>=0 && x<SizeX && z<SizeY)
				{
					float x1=CellSize*x+CellSize*0.5f;
					float y1=CellSize*z+CellSize*0.5f;
					float x0=MainCamera.transform.position.x;
					float y0=MainCamera.transform.position.z;
					float dx=Mathf.Abs(x1-x0);
					float dy=Mathf.Abs(y1-y0);
					float d=dx+dy;
					if (d<=Range*CellSize)
					{
						if (Status[x,z]==0 )
						{
							
							CellsToAdd.Add(new SceneObject(x,z,null));
							modified++;
							// Status 1 keeps the cell from being queued again until DeleteTile or
							// an edit resets it.
							Status[x,z]=1;
						}
					}
				}
			}

		modified+=UpdateObjects(0);
		// Applies one buffer only on calls that changed nothing, or when more than ten are
		// waiting. The first buffer whose Position projects inside the screen and in front of the
		// camera (z>0) is preferred; otherwise the oldest is used.
		if ( modified==0  || BuffersToUpdate.Count>10)
		{
			int BufferToSolveIndex=-1;	
			for (int i=0;i<BuffersToUpdate.Count;i++)
			{
				Vector3 v=BuffersToUpdate[i].Position;
				Vector3 sp=Camera.main.WorldToScreenPoint(v);
				BuffersToUpdate[i].screenPoint=sp;
				if (sp.x>0 && sp.y>0 && sp.x<Screen.width && sp.y<Screen.height && sp.z>0)
				{
					BufferToSolveIndex=i;
					break;
				}
			}
			if (BuffersToUpdate.Count>0 && BufferToSolveIndex==-1)
			{
				BufferToSolveIndex=0;
			}
			
			if (BuffersToUpdate.Count>0 && BufferToSolveIndex>=0)
			{
				BuffersToUpdate[BufferToSolveIndex].Apply();
				BuffersToUpdate.RemoveAt(BufferToSolveIndex);
			}
		}
		if (StartupGeneration==1 && BuffersToUpdate.Count>0)
		{
			for (int i=0;i<BuffersToUpdate.Count;i++)
			{
				BuffersToUpdate[i].Apply();
			}
			BuffersToUpdate.Clear();
			Debug.Log ("------ Solve all buffers to update in frame="+Frames+" BuffersToUpdate.Count="+BuffersToUpdate.Count);
		}
		if (CellsToAdd.Count>0)
		{
			// Build rate grows with the backlog: up to 16 queued builds 1 per call, 17 to 32 build
			// 2, 33 to 50 build 3 and more than 50 build 4. During startup the 5000 limit
			// effectively builds all of them.
			int GenerateCellPerFrame=1;
			
			if (CellsToAdd.Count>8) 	{	GenerateCellPerFrame=1;		}
			if (CellsToAdd.Count>16) 	{	GenerateCellPerFrame=2;		}
			if (CellsToAdd.Count>32) 	{	GenerateCellPerFrame=3;		}
			if (CellsToAdd.Count>50) 	{	GenerateCellPerFrame=4;		}
			if (StartupGeneration==1)
			{
				GenerateCellPerFrame=5000;
				Debug.Log ("------------ ALLOW GENERATION OF ALL CELLS--------- Frame="+Frames+" Count="+CellsToAdd.Count+" Modified="+modified);
			}
			
			for (int i=0;i<GenerateCellPerFrame;i++)
			{
				int x=CellsToAdd[0].x;
				int z=CellsToAdd[0].z;

				Vector3 v0=new Vector3(CellSize*x,0,CellSize*z);
				Vector3 v1=new Vector3(CellSize*x,0,CellSize*z+CellSize);
				Vector3 v2=new Vector3(CellSize*x+CellSize,0,CellSize*z+CellSize);
				Vector3 v3=new Vector3(CellSize*x+CellSize,0,CellSize*z);
				
                // Rot picks the corner order as in Start. A Rot outside 0 to 3 builds nothing, but
                // the cell still leaves the queue with Status 1.
                if (Rot[x, z] == 0) { ProcessTile(Cells[x, z], x, z, 0, Scene, "none", v0, v1, v2, v3); }
                else if (Rot[x, z] == 1) { ProcessTile(Cells[x, z], x, z, 0, Scene, "none", v3, v0, v1, v2); }
                else if (Rot[x, z] == 2) { ProcessTile(Cells[x, z], x, z, 0, Scene, "none", v2, v3, v0, v1); }
                else if (Rot[x, z] == 3) { ProcessTile(Cells[x, z], x, z, 0, Scene, "none", v1, v2, v3, v0); }


				CellsToAdd.RemoveAt(0);
				if (CellsToAdd.Count==0)
				{
					break;
				}
			}
		}
		DateTime end=DateTime.Now;
		TimeSpan span=end-start;
		
		// Only calls that queued or removed something update the reported duration.
		if (modified>0) UpdateDuration=(int)span.TotalMilliseconds;
	}
	
	void OnGUI()
	{
		float km=(Screen.height/Screen.dpi*2.54f);
	}
	
	void Update()
	{
		// Streams the world every frame. A frame longer than 50 ms after the first 5 seconds
		// counts as a shake, and every 1000th frame forces a full garbage collection.
		UpdateScene();
		Frames++;
		float f=Time.frameCount*0.003f;
		
		int tt=(int)(1000*Time.deltaTime);
		if(tt >50 && Time.timeSinceLevelLoad >5.0f)
		{
			Shakes++;
			LastShakeOnFrame=Time.frameCount;
		}
		
		if(Time.frameCount%1000==0)
		{
			System.GC.Collect();
		}
	}

	
	//-----------------------
	// ProcessRoad
	//-----------------------
	
	private void ProcessRoad(int CellIndex, int x, int z, int GenerationMode,Vector3 p0,Vector3 p1, Vector3 p2, Vector3 p3)
	{
		// Maps each track endpoint of the requested subcell into the rotated cell quad with the
		// same bilinear blend as ProcessTile, gives it a height, and appends the pair with its
		// type to WorldTracks. Index 0 has an empty source and returns at the count check.
		float f0=1;
		
		float f1=0;
		
		
		Vector3 pmid=0.5f*p0+0.5f*p2;
		
		int subX=0;
		int subZ=0;
		
		if (CellIndex>10000)
		{
			// OVER 10000 objects are subobkjects
			int descriptor=CellIndex-(CellIndex/10000)*10000;
			subX=descriptor%100;
			subZ=descriptor/100;
			CellIndex=CellIndex/10000;
		}
		// Unlike ProcessTile, this loads the source on first use, because Start calls it before
		// any tile is built.
		LoadCellSourceByIndex(CellIndex);
		
		if (CellSource[CellIndex].CellTracks==null) 
		{
			return;
		}
		
		if (CellSource[CellIndex].CellTracks.Count==0) 
		{
			return;
		}
		
		
		for (int i=0;i<CellSource[CellIndex].CellTracks.Count;i++)
		{
			
			
			if (CellSource[CellIndex].CellTracks[i].SubCellX==subX && CellSource[CellIndex].CellTracks[i].SubCellZ==subZ)
			{
			
			float x0=CellSource[CellIndex].CellTracks[i].p0.x;
			float z0=CellSource[CellIndex].CellTracks[i].p0.z;
			Vector3 sp0=x0*p1+(1-x0)*p0;
			Vector3 sp1=x0*p2+(1-x0)*p3;
			
			Vector3 s0=z0*sp1+(1-z0)*sp0;
			s0.y=GetHeight(s0,CellSource[CellIndex].CellTracks[i].p0,0,f0,f1); 
			
			Vector3 ss0=s0;
			s0=TransformCoord(GenerationMode,s0);
			
			float x1=CellSource[CellIndex].CellTracks[i].p1.x;
			float z1=CellSource[CellIndex].CellTracks[i].p1.z;
			Vector3 sp2=x1*p1+(1-x1)*p0;
			Vector3 sp3=x1*p2+(1-x1)*p3;
			
			Vector3 sp=z1*sp3+(1-z1)*sp2; 
			sp.y=GetHeight(sp,CellSource[CellIndex].CellTracks[i].p1,0,f0,f1); 
			
			Vector3 ssp=sp;
			sp=TransformCoord(GenerationMode,sp);
			
			WorldTracks.Add(new RoadPoint(CellSource[CellIndex].CellTracks[i].Type,s0,sp));
			}
		}
	}
	
	
	public void SetCell(int x,int z,int CellIndex,int Rotation)
	{
		// Ignores positions outside the grid and calls that change nothing. Status 0 followed by
		// UpdateObjects(1) removes the cell's current tile and objects; setting Status 0 again
		// after the write makes the next UpdateScene build the new piece. WorldTracks, filled in
		// Start, keeps the old cell's segments.
		if (x>=0 && z>=0 && x<SizeX && z<SizeY)
		{
			if (Cells[x,z]!=CellIndex || Rot[x,z]!=Rotation)
			{
				Debug.Log ("SetCell x="+x+" z="+z+" cellindex="+CellIndex+" sizex="+SizeX+" sizez="+SizeY);
				Status[x,z]=0;
				UpdateObjects(1);
				Cells[x,z]=CellIndex;
				Rot[x,z]=Rotation;
				Status[x,z]=0;
			}
		}
	}
	
	public int GetCell(int x,int z)
	{
		// Returns -1 for positions outside the grid, which no built piece uses.
		if (x>=0 && z>=0 && x<SizeX && z<SizeY)
		{
			return Cells[x,z];
		}
		return -1;
	}
	
	public int GetRotation(int x,int z)
	{
		// Returns -1 for positions outside the grid, otherwise the quarter-turn 0 to 3.
		if (x>=0 && z>=0 && x<SizeX && z<SizeY)
		{
			return Rot[x,z];
		}
		return -1;
	}
	
	public void RotateCell(int x,int z,int Direction)
	{
		if (x>=0 && z>=0 && x<SizeX && z<SizeY)
		{
			// Wraps only by setting a fixed value: from 0 a Direction of -1 gives 3, from 3 a +1
			// gives 0, and from 3 a +2 gives 5, which also becomes 0.
			Rot[x,z]+=Direction;
			
			if (Rot[x,z]<0) Rot[x,z]=3;
			if (Rot[x,z]>3) Rot[x,z]=0;
			
			// Update
			Status[x,z]=0;
			// Same rebuild sequence as SetCell: removal through UpdateObjects(1), then Status 0 so
			// the next UpdateScene builds the turned piece.
			UpdateObjects(1);
			Status[x,z]=0;
		}
	}
}

public partial class Region
{
	/// <summary>
	/// Holds a grid position; both coordinates stay -1 until the constructor sets them.
	/// </summary>
	public int x=-1;
	public int z=-1;
	public Region(int xx,int zz)
	{
		x=xx;z=zz;
	}
}
