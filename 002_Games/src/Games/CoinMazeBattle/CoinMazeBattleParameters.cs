/*
 * Editor asset holding the prefabs, move duration, result sprites and tile sizes.
 */
using UnityEngine;

namespace Games.CoinMazeBattle
{
	[CreateAssetMenu(fileName = "Parameters", menuName = "CoinMazeBattle/Parameters")]
	public class CoinMazeBattleParameters : ScriptableObject
	{
		public GameObject prefabTile;
		public GameObject prefabPlayer1;
		public GameObject prefabPlayer2;
		public GameObject prefabCoin;
		public GameObject prefabWarp;
		public Vector2[] tileSizes;
		public float moveSpeed;
		public Sprite[] resultStateSprite;

		public Vector2 GetTileSize(int mapWidth, int mapHeight)
		{
			// Picks the size by the larger map side, clamped to the last entry. A 7x5 map uses
			// tileSizes[6], or the last element if the array is shorter.
			int index = (mapWidth > mapHeight ? mapWidth : mapHeight) - 1;

			if (index >= tileSizes.Length) {
				return tileSizes [tileSizes.Length - 1];
			}

			return tileSizes[index];
		}
	}
}
