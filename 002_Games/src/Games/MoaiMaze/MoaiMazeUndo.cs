/*
 * Keeps the path of positions and tile numbers as a stack for undo. Init resets the path to the
 * single starting record, AddCurrentTile pushes a step, Pos and TileNum peek at the last step, and
 * Undo pops it. Nothing guards against an empty list: Undo can remove the start record, after
 * which peeking or popping throws.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Games.MoaiMaze
{
    public class MoaiMazeUndo : MonoBehaviour
    {
        /// <summary>
        /// The last element is the current position.
        /// </summary>
        public IList<WayRecord> way = new List<WayRecord>();

        public void AddCurrentTile(Vector2 pos, int currentTile)
        {
            var wayrecord = new WayRecord();
            wayrecord.position = pos;
            wayrecord.currentTile = currentTile;
            way.Add(wayrecord);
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
            var wayrecord = new WayRecord();
            wayrecord.position = pos;
            wayrecord.currentTile = currentTile;
            way = new List<WayRecord>();
            way.Add(wayrecord);
        }
    }

    /// <summary>
    /// Holds one undo step: an anchored position and its tile number.
    /// </summary>
    public class WayRecord
    {
        public Vector2 position;
        public int currentTile;
    }
}
