/*
 * Wind-change button with no members of its own beyond WindMazeButton.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Games.WindMaze
{
    public class WindMazeWindChange : WindMazeButton
    {
    }
}
