using UnityEngine;

namespace Games.RotateDoorMaze
{
    /// <summary>
    /// 迷路のタイル。Id は盤面の左上から行ごとに数えた番号（コントローラーが設定する）。
    /// 箱のあるタイルは名前が "box" になる。
    /// </summary>
    public class RotateDoorMazeTile : MonoBehaviour
    {
        public int Id;
    }
}
