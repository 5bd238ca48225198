/*
 * Flattens a WorldGenerator's SizeX-by-SizeY grid, Cells and Rot arrays into one serializable int
 * array. The array holds two size entries, then three values per cell, which is the order in which
 * SaveLoadManager.LoadWorld reads them back.
 */
using UnityEngine;

[System.Serializable]
public class WorldData  {

    public int [] stats;

    public WorldData(WorldGenerator world)
    {
        stats = new int[world.SizeX * world.SizeY * 3 + 2];

        stats[0] = world.SizeX;
        stats[1] = world.SizeY;

        for (int i = 0; i < world.SizeX; i++)
        {
            for (int j = 0; j < world.SizeY; j++)
            {
                stats[2 + (i * world.SizeY + j) * 3] = world.grid[i, j];
                stats[2 + (i * world.SizeY + j) * 3 + 1] = world.Cells[i, j];
                stats[2 + (i * world.SizeY + j) * 3 + 2] = world.Rot[i, j];
            }
        }

        Debug.Log("StatsG = " + stats[2]);
        Debug.Log("StatsC = " + stats[3]);
        Debug.Log("StatsR = " + stats[4]);
    }

}
