/*
 * Saves and restores a WorldGenerator's grid through a WorldData snapshot serialized with
 * BinaryFormatter. SaveWorld writes to Assets/Resources/Maps with a "_bin.txt" name. LoadWorld
 * reaches that same file through Resources.Load as a TextAsset, giving the name without extension.
 * Loading copies the flat array back into the world's existing arrays, using the cell layout that
 * WorldData builds.
 */
using System.IO;
using System.Xml.Serialization;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;

public static class SaveLoadManager
{
	/// <summary>
	/// Restricts deserialization to the two types a WorldData graph contains. Only the full type
	/// name is matched, the assembly name is ignored, and any other type throws
	/// SerializationException.
	/// </summary>
	sealed class WorldDataBinder : SerializationBinder
	{
		public override System.Type BindToType(string assemblyName, string typeName)
		{
			if (typeName == typeof(WorldData).FullName)
				return typeof(WorldData);
			if (typeName == typeof(int[]).FullName)
				return typeof(int[]);
			throw new SerializationException("Unexpected type in world data: " + typeName);
		}
	}

	public static void SaveWorld(WorldGenerator world, string WorldName)
    {
        string destination = Application.dataPath + "/Resources/Maps/" + WorldName + "_bin.txt";

        Debug.Log("World binary saved to " + destination);

        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = new FileStream(destination, FileMode.Create);
        WorldData stats = new WorldData(world);
        bf.Serialize(file, stats);
        file.Close();
    }

    public static void LoadWorld(WorldGenerator world, string WorldName)
    {
        BinaryFormatter bf = new BinaryFormatter();
        bf.Binder = new WorldDataBinder();

        Debug.Log("SaveLoadManager:LoadWorld:FileName=" + WorldName);

        string filename = "Maps/" + WorldName + "_bin";
        TextAsset bytes = Resources.Load(filename) as TextAsset;
        // The text asset's raw bytes hold the binary stream, so they are wrapped in a MemoryStream
        // instead of reading its text.
        Stream file = new MemoryStream(bytes.bytes);

		WorldData stats = bf.Deserialize(file) as WorldData;
        file.Close();

        // Reading stats[2] to stats[4] assumes the saved world had at least one cell.
        Debug.Log("Stats0 = " + stats.stats[0]);
        Debug.Log("Stats1 = " + stats.stats[1]);
        Debug.Log("StatsG = " + stats.stats[2]);
        Debug.Log("StatsC = " + stats.stats[3]);
        Debug.Log("StatsR = " + stats.stats[4]);
        Debug.Log("StatsLen = " + stats.stats.Length);



        world.SizeX = stats.stats[0];
        world.SizeY = stats.stats[1];

        // Writes into the world's existing grid, Cells and Rot arrays, so they must be at least
        // SizeX by SizeY. With SizeY=3, cell (1,2) is entry 5 and reads stats[17], stats[18] and
        // stats[19].
        for (int i = 0; i < world.SizeX; i++)
        {
            for (int j = 0; j < world.SizeY; j++)
            {
                world.grid[i, j] = stats.stats[2 + (i * world.SizeY + j) * 3];
                world.Cells[i, j] = stats.stats[2 + (i * world.SizeY + j) * 3 + 1];
                world.Rot[i, j] = stats.stats[2 + (i * world.SizeY + j) * 3 + 2];
            }
        }
    }
}
