/*
 * Keeps the player's path as a stack of position-and-tile records for stepping back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Games.MathMaze
{
    public class WayRecord
    {
        public Vector2 position;
        public int currentTile;
    }

    public class MathMazeUndo : MonoBehaviour
    {
        /// <summary>
        /// Init replaces this list with one start record, and AddCurrentTile pushes one record per
        /// successful move. Pos, TileNum and Undo all act on the last record, so each needs at
        /// least one.
        /// </summary>
        public IList<WayRecord> way = new List<WayRecord>();

        public void AddCurrentTile(Vector2 pos, int currentTile)
        {
            WayRecord record = new WayRecord();
            record.position = pos;
            record.currentTile = currentTile;
            way.Add(record);
        }

        public Vector2 Pos()
        {
            return way[way.Count - 1].position;
        }
        public int TileNum()
        {
            return way[way.Count - 1].currentTile;
        }
         
        public void Undo()
        {
            way.RemoveAt(way.Count - 1);
        }

        public void Init(Vector2 pos, int currentTile)
        {
            WayRecord record = new WayRecord();
            record.position = pos;
            record.currentTile = currentTile;
            way = new List<WayRecord>();
            way.Add(record);
        }

    }
}
