/*
 * Runs a two-player maze race on a UI canvas. Each question's map rows are parsed into a grid of
 * tiles, and a second pass places players, coins, warps and extra walls on those tiles.
 * LoadQuestion starts a coroutine that builds the grid, waits for the frame to end, places the
 * objects, resets the menus and then plays the instructions and a countdown. A pad press carries
 * both the player and the direction in one number. NextTile checks walls and edges, the player
 * tweens to the tile, and the tween's callback either collects a coin or jumps to the paired warp.
 * Taking the last coin shows the stage-finished popup and then the result sprites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Games.CoinMazeBattle
{
	public class CoinMazeBattleController : BoardGame.IMultiplayerGame
	{
		/// <summary>
		/// Level fields copied out of a question dictionary. map holds one string per grid row,
		/// with cells separated by commas.
		/// </summary>
		public struct LevelData
		{
			public int sortingnum;
			public int id;
			public string name;
			public int level;
			public string subtitle;
			public bool is_hint;
			public bool is_touch_hint;
			public string[] map;

			public LevelData(int sortingnum, int id, string name, int level, string subtitle, bool is_hint, bool is_touch_hint, string[] map)
			{
				this.sortingnum = sortingnum;
				this.id = id;
				this.name = name;
				this.level = level;
				this.subtitle = subtitle;
				this.is_hint = is_hint;
				this.is_touch_hint = is_touch_hint;
				this.map = map;
			}
		}

		private LevelData levelData;

		[SerializeField]
		private CanvasGroup gameCanvasGroup;
		[SerializeField]
		private CanvasGroup uiCanvasGroup;
		[SerializeField]
		private CanvasGroup instructionPopup;
		[SerializeField]
		private CanvasGroup stageFinishedPopup;
		[SerializeField]
		private CanvasGroup resultPopup;

		[SerializeField]
		private Canvas gameCanvas;
		[SerializeField]
		private Camera gameCamera;
		[SerializeField]
		private CoinMazeBattleParameters parameters;
		[SerializeField]
		private GridLayoutGroup rootTilesGrid;
		[SerializeField]
		private RectTransform rootTiles;
		[SerializeField]
		private RectTransform rootObjects;
		/// <summary>
		/// Both sizes are overwritten from the map on each load. Tile ids are row * mapWidth +
		/// column, so every index calculation depends on these two values.
		/// </summary>
		[SerializeField]
		private int mapWidth;
		[SerializeField]
		private int mapHeight;
		/// <summary>
		/// Tiles in row-major order, so a list index is the tile id used by the dictionaries and
		/// the players.
		/// </summary>
		[SerializeField]
		private List<CoinMazeBattleTile> tiles = new List<CoinMazeBattleTile>();
		/// <summary>
		/// Coins still on the board, keyed by tile id. Entries are removed on pickup, and an empty
		/// dictionary ends the stage.
		/// </summary>
		private Dictionary<int, CoinMazeBattleCoin> coinDictionary = new Dictionary<int, CoinMazeBattleCoin>();
		private Dictionary<int, CoinMazeBattleWarp> warpDictionary = new Dictionary<int, CoinMazeBattleWarp>();
		/// <summary>
		/// Indexed by the player number that OnDirectionalPadPressed derives from dir / 4, the same
		/// as the two controllers.
		/// </summary>
		[SerializeField]
		private CoinMazeBattlePlayerMenu[] playerMenus;
		[SerializeField]
		private CoinMazeBattlePlayerController playerController1;
		[SerializeField]
		private CoinMazeBattlePlayerController playerController2;

		/// <summary>
		/// Keeps the game running while the app is unfocused, for as long as this object exists;
		/// OnDestroy restores the default.
		/// </summary>
		private void Awake()
		{
			Application.runInBackground = true;
		}


		private void OnDestroy()
		{
			Application.runInBackground = false;
		}

		public override void OnStartedGame()
		{
			base.OnStartedGame();
		}

		public override void LoadQuestion(Dictionary<string, object> question) {
			base.LoadQuestion (question);
			StartCoroutine(EnumLoadLevel(question));
		}

		/// <summary>
		/// The steps must run in this order, because InitTileObjects reads the tiles and
		/// dictionaries that InitTileMap clears and recreates.
		/// </summary>
		System.Collections.IEnumerator EnumLoadLevel(Dictionary<string, object> questions){
			List<object> map = nextQuestion ["map"] as List<object>;
			SetCanvasGroupsVisible (gameCanvasGroup, false);
			SetCanvasGroupsVisible (uiCanvasGroup, false);
			levelData = new LevelData(Convert.ToInt32(questions["sortingnum"]), Convert.ToInt32(questions["id"]), Convert.ToString(questions["name"]), Convert.ToInt32(questions["level"]), Convert.ToString(questions["subtitle"]), Convert.ToBoolean(questions["is_hint"]), Convert.ToBoolean(questions["is_touch_hint"])
					, map.ConvertAll<string>(x => x.ToString()).ToArray());

			InitTileMap ();
			// Waits until the end of the frame so the old tiles' deferred destruction is done and
			// the grid layout has placed the new tiles before objects copy their positions.
			yield return new WaitForEndOfFrame ();
			InitTileObjects ();
			InitMenu ();

			if (isFirstQuestion) {
				Input.multiTouchEnabled = true;
				InitRemoveDefaultCanvases ();
				SetCanvasGroupsVisible (instructionPopup, true);
				SetCanvasGroupsVisible (gameCanvasGroup, false);
				SetCanvasGroupsVisible (uiCanvasGroup, false);
				SetCanvasGroupsVisible (stageFinishedPopup, false);
				SetCanvasGroupsVisible (resultPopup, false);
			} else {
				SetCanvasGroupsVisible (instructionPopup, true);
				SetCanvasGroupsVisible (gameCanvasGroup, false);
				SetCanvasGroupsVisible (uiCanvasGroup, false);
				SetCanvasGroupsVisible (stageFinishedPopup, false);
				SetCanvasGroupsVisible (resultPopup, false);
			}


			// Runs as its own coroutine, so the instructions and the countdown continue after this
			// loader has finished.
			StartCoroutine (EnumShowInstructions ());

			yield return null;
		}



		/// <summary>
		/// Every character of a cell is handled on its own, so a cell "c|" gets a coin and a right
		/// wall. Example with mapWidth 5: row 2, cell 3 is tile id 13.
		/// </summary>
		private void InitTileObjects()
		{
			playerController1 = null;
			playerController2 = null;

			// Destroy is deferred until the end of the frame, so removing children while iterating
			// the transform does not disturb the loop.
			foreach (RectTransform rect in rootObjects) {
				Destroy (rect.gameObject);
			}
				

			for (int i = 0; i < levelData.map.Length;i++)
			{
                var subString = levelData.map[i].Split(new char[] { ','});
                for (int j = 0; j < subString.Length; j++)
                {
                    for (int n = 0; n < subString[j].Length;n++)
					{
						int tileId = i * mapWidth + j;
						CoinMazeBattleTile tile = tiles[tileId];
	                    Vector3 position = tile.transform.position;

						char type = subString[j][n];

						GameObject prefabObj = null;

						int targetNum =0;
						// Any single digit becomes a warp that carries that number, and continue
						// skips the switch for that character. A tile holds at most one warp and
						// one coin, since Dictionary.Add throws on a second entry for the same
						// tile id.
						if (int.TryParse (string.Empty + type, out targetNum)) {
							CoinMazeBattleWarp warp = Instantiate (parameters.prefabWarp).GetComponent<CoinMazeBattleWarp> ();
							warp.transform.SetParent (rootObjects.transform, false);
							warp.transform.SetPositionAndRotation (position, tile.transform.localRotation);
							warp.Init (targetNum);
							warpDictionary.Add (tileId, warp);

							continue;
						}
						
						switch (type) {
						case 'p':
							prefabObj = Instantiate (parameters.prefabPlayer1);
							prefabObj.transform.SetParent (rootObjects.transform, false);
							prefabObj.transform.SetPositionAndRotation (position, parameters.prefabPlayer1.transform.localRotation);
							if (playerController1 == null) {
								playerController1 = prefabObj.GetComponent<CoinMazeBattlePlayerController> ();
							} else {
								Debug.LogError ("Theres more than 2 player 1!");
							}
							playerController1.Init (tileId, parameters.moveSpeed, parameters.GetTileSize(mapWidth, mapHeight));
							break;
						case 'e':
							prefabObj = Instantiate (parameters.prefabPlayer2);
							prefabObj.transform.SetParent (rootObjects.transform, false);
							prefabObj.transform.SetPositionAndRotation (position, parameters.prefabPlayer2.transform.localRotation);
							if (playerController2 == null) {
								playerController2 = prefabObj.GetComponent<CoinMazeBattlePlayerController> ();
							} else {
								Debug.LogError ("Theres more than 2 player 2!");
							}
							playerController2.Init (tileId, parameters.moveSpeed, parameters.GetTileSize(mapWidth, mapHeight));
							break;
						case 'c':
							CoinMazeBattleCoin coin = Instantiate (parameters.prefabCoin).GetComponent<CoinMazeBattleCoin> ();
							coin.transform.SetParent (rootObjects.transform, false);
							coin.transform.SetPositionAndRotation (position, tile.transform.localRotation);
							coin.Init (parameters.GetTileSize(mapWidth, mapHeight));
							coinDictionary.Add (tileId, coin);
							break;
						// The map only adds walls on a tile's right or bottom side. NextTile also
						// checks the neighbour's opposite border, so one '|' blocks movement both
						// ways between the two tiles.
						case '|':
							tile.SetBorderActive (new TileBorder[] { TileBorder.Right }, true);
							break;
						case '_':
							tile.SetBorderActive (new TileBorder[] { TileBorder.Bottom}, true);
							break;
						}
					}
						
                }
			}

			// Later UI siblings draw on top, so moving the players last puts them above coins and
			// warps.
			if (playerController1 != null) {
				playerController1.transform.SetAsLastSibling ();
			}
			
			if (playerController2 != null) {
				playerController2.transform.SetAsLastSibling ();
			}
		}

		/// <summary>
		/// Width is taken from the first row, so every row needs the same number of cells. The grid
		/// places tiles only by their child order, matching the row-major tile ids.
		/// </summary>
		private void InitTileMap()
		{
			foreach (RectTransform rect in rootTiles) {
				Destroy (rect.gameObject);
			}

			tiles.Clear ();
			coinDictionary.Clear ();
			warpDictionary.Clear ();

			mapHeight = levelData.map.Length;
			mapWidth = levelData.map[0].Split(new char[] { ','}).Length;

			for (int i = 0; i < levelData.map.Length; i++)
			{
				var subString = levelData.map[i].Split(new char[] { ','});
				for (int j = 0; j < subString.Length; j++)
				{
					CoinMazeBattleTile clone = Instantiate(parameters.prefabTile).GetComponent<CoinMazeBattleTile>();
					int tileId = i * mapWidth + j;

					//p is player1 start tile
					//e is player2 start tile

					//c is coin
					//| is vertical border
					//_ in horizontal border

					clone.transform.SetParent(rootTiles.transform, false);
					SetBorderFromIndex(clone, i, j);
					clone.name = "index: " + tileId;
					tiles.Add(clone);
				}
			}

			// The cell size is chosen from the larger map side. Both roots get the full grid size
			// so that objects line up with the tiles. Example: 100x100 cells on a map 5 wide and 4
			// high give 500x400.
			rootTilesGrid.cellSize = parameters.GetTileSize(mapWidth, mapHeight);
			rootTiles.sizeDelta = new Vector2 (rootTilesGrid.cellSize.x * mapWidth, rootTilesGrid.cellSize.y * mapHeight);
			rootObjects.sizeDelta = new Vector2 (rootTilesGrid.cellSize.x * mapWidth, rootTilesGrid.cellSize.y * mapHeight);
		}

		private void InitMenu()
		{
			for (int i = 0; i < playerMenus.Length; i++)
			{
				CoinMazeBattlePlayerMenu menu = playerMenus[i];
				menu.Init();
				menu.FixRect (IsIPhoneX ());
			}
		}

		/// <summary>
		/// dir packs two values: dir / 4 picks the player and dir % 4 picks the direction, so dir 6
		/// means player index 1 moving in direction 2. Presses are ignored while that player is
		/// still tweening.
		/// </summary>
		public void OnDirectionalPadPressed(int dir)
		{
			PlayerIndex playerIndex = (PlayerIndex)(dir / 4);
			CoinMazeBattlePlayerController[] playerController = new CoinMazeBattlePlayerController[]{ playerController1, playerController2};
			CoinMazeBattlePlayerController selectedPlayer = playerController [(int)playerIndex];
			CoinMazeBattlePlayerMenu selectedMenu = playerMenus [(int)playerIndex];

			if (selectedPlayer.IsMoving) {
				return;
			}

			playerMenus [(int)playerIndex].IsDirectionalPadPressed = true;
			int nextTile = NextTile(dir % 4, selectedPlayer.PlayerCurrentTile);

			// NextTile returns the current tile when the move is blocked, so an equal result means
			// no move.
			if (nextTile != selectedPlayer.PlayerCurrentTile) {
				Vector3 anchored = tiles [nextTile].GetAnchoredPosition ();

				selectedPlayer.Move (anchored, nextTile, delegate 
					{
						// The fade callback scores for this player and ends the stage once no
						// coins remain. The entry is removed just after the fade starts, so the
						// count read in the callback already reflects this pickup when the fade
						// finishes later.
						if(coinDictionary.ContainsKey(nextTile)){
							coinDictionary[nextTile].transform.SetAsLastSibling();
							coinDictionary[nextTile].AnimateFade(delegate{
								selectedMenu.AddScore();
								
								if(coinDictionary.Count == 0){
									StartCoroutine(EnumStageFinished());
								}
							}, playerIndex);
							coinDictionary.Remove(nextTile);
						}else if(warpDictionary.ContainsKey(nextTile)){
							CoinMazeBattleWarp warp = warpDictionary[nextTile];
							int targetId = warp.TargetId;
							int paringId = -1;

							if(targetId % 2 == 0){
								paringId = targetId - 1;
							}else{
								paringId = targetId + 1;
							}

							foreach(var it in warpDictionary){
								if(it.Value.TargetId == paringId){
									int destIndex = it.Key;
									Vector3 destAnchred = tiles [destIndex].GetAnchoredPosition ();

									selectedPlayer.Move (destAnchred, destIndex, null, 0.0f);
									break;
								}
							}
						}
					});
			}
		}

		/// <summary>
		/// Here the argument is already the player index, not a packed direction.
		/// </summary>
		public void OnDirectionalPadReleased(int playerIndex)
		{
			PlayerIndex index = (PlayerIndex)playerIndex;
			playerMenus [(int)index].IsDirectionalPadPressed = false;
		}

		public void OnPressedRetry()
		{
			Skip ();
		}

		#region Check Line
		/// <summary>
		/// Returns currentTile whenever the move would leave the grid, wrap into another row or
		/// cross a wall on either tile. Direction 0 goes to index + mapWidth and direction 2 goes
		/// to index - mapWidth. Any other dir leaves next unchanged, so currentTile is returned.
		/// </summary>
		private int NextTile(int dir, int currentTile)
		{
			int next = currentTile;
			CoinMazeBattleTile current = tiles [currentTile];
			CoinMazeBattleTile next_tile = null;

			switch (dir) {
			case 0: //up
				next = currentTile + mapWidth;

				if (next >= tiles.Count) {
					return currentTile;
				}

				next_tile = tiles [next];

				if (current.IsBorderActive (TileBorder.Bottom) || next_tile.IsBorderActive (TileBorder.Top)) {
					return currentTile;
				}

				break;
			case 1: //left
				next = currentTile - 1;

				if (next < 0) {
					return currentTile;
				}

				// A left step from column 0 lands on the previous row's last column. With mapWidth
				// 5, tile 5 gives 4, and 4 % 5 == 4 blocks the move.
				if(next % mapWidth == mapWidth - 1){
					return currentTile;
				}

				next_tile = tiles [next];

				if (current.IsBorderActive (TileBorder.Left) || next_tile.IsBorderActive (TileBorder.Right)) {
					return currentTile;
				}
				break;
			case 2: //down
				next = currentTile - mapWidth;

				if (next < 0) {
					return currentTile;
				}

				next_tile = tiles [next];

				if (current.IsBorderActive (TileBorder.Top) || next_tile.IsBorderActive (TileBorder.Bottom)) {
					return currentTile;
				}
				break;
			case 3: //right
				next = currentTile + 1;

				if(next >= tiles.Count)
				{
					return currentTile;
				}

				// In the same way, a right step from the last column lands on column 0 of the next
				// row, for example tile 4 to tile 5 with mapWidth 5.
				if(next % mapWidth == 0){
					return currentTile;
				}

				next_tile = tiles [next];

				if (current.IsBorderActive (TileBorder.Right) || next_tile.IsBorderActive (TileBorder.Left)) {
					return currentTile;
				}
				break;
			}


			if (0 > next || next >= tiles.Count) {
				Debug.LogWarning ("out of bounds tile: " + next);
				return currentTile;
			}

			return next;
		}
		#endregion


		#region Animate
		/// <summary>
		/// The instructions show for 3.5 s, then slide out over 0.5 s while the game fades in;
		/// after that the popup is hidden and the countdown plays.
		/// </summary>
		IEnumerator EnumShowInstructions(){
			foreach (var it in playerMenus) {
				it.SetInstructionsVisible (true, 0.5f);
			}

			yield return new WaitForSeconds (3.5f);

			foreach (var it in playerMenus) {
				it.SetInstructionsVisible (false, 0.5f);
			}

			SetCanvasGroupsVisible (gameCanvasGroup, true);
			SetCanvasGroupsVisible (uiCanvasGroup, true);

			yield return new WaitForSeconds (0.5f);
			SetCanvasGroupsVisible (instructionPopup, false);

			yield return EnumPlayCountDown5 ();

			yield return null;
		}

		/// <summary>
		/// The 6 s wait matches the menu sequence: 0.5 s in, 5 s of counting and 0.5 s out.
		/// </summary>
		private IEnumerator EnumPlayCountDown5()
		{
            EnableInput(uiCanvasGroup, false);
            uiCanvasGroup.alpha = 1.0f;

			foreach (var it in playerMenus) {
				it.PlayCountDown5 ();
			}

			yield return new WaitForSeconds (6);

			SetCanvasGroupsVisible (uiCanvasGroup, true);

			yield return null;
		}

		IEnumerator EnumStageFinished()
		{
			SetCanvasGroupsVisible (stageFinishedPopup, true);

			yield return new WaitForSeconds (3);

			SetCanvasGroupsVisible (stageFinishedPopup, false);

			yield return EnumShowResult ();
		}

		/// <summary>
		/// Player 0 gets resultStateSprite[0] only when it has strictly fewer coins. A tie takes
		/// the else branch, so player 0 gets sprite 1 and player 1 gets sprite 0.
		/// </summary>
		IEnumerator EnumShowResult()
		{
            EnableInput(gameCanvasGroup, false);
            EnableInput(uiCanvasGroup, false);

			SetCanvasGroupsVisible (resultPopup, true);

			if (playerMenus [0].PlayerScore < playerMenus [1].PlayerScore) {
				playerMenus [0].SetResultSprite(parameters.resultStateSprite[0]);
				playerMenus [1].SetResultSprite(parameters.resultStateSprite[1]);
			} else {
				playerMenus [0].SetResultSprite(parameters.resultStateSprite[1]);
				playerMenus [1].SetResultSprite(parameters.resultStateSprite[0]);
			}

			yield return null;
		}
		#endregion


		#region Utils
		/// <summary>
		/// Sets the outer walls: corner tiles get two sides, other edge tiles get one, and inner
		/// tiles get none. The branches are checked in order. Example on a map 4 wide and 3 high:
		/// index 3 gets Top and Right, and index 8 (row 2, column 0) gets Bottom and Left.
		/// </summary>
		private void SetBorderFromIndex(CoinMazeBattleTile tile, int i, int j) {
			int index = i * mapWidth + j;
			int length = mapHeight * mapWidth;
			tile.HideBorders ();

			if (index == 0) {
				tile.SetBorderActive (new TileBorder[]{ TileBorder.Top, TileBorder.Left }, true);
			} else if (index == mapWidth - 1) {
				tile.SetBorderActive (new TileBorder[]{ TileBorder.Top, TileBorder.Right }, true);
			} else if (i == 0) {
				tile.SetBorderActive (new TileBorder[]{ TileBorder.Top }, true);
			} else if (i == mapHeight - 1 && j == 0) {
				tile.SetBorderActive (new TileBorder[]{ TileBorder.Bottom, TileBorder.Left }, true);
			} else if (index == length - 1) {
				tile.SetBorderActive (new TileBorder[]{ TileBorder.Bottom, TileBorder.Right }, true);
			} else if (j == mapWidth - 1) {
				tile.SetBorderActive (new TileBorder[]{ TileBorder.Right }, true);
			} else if (j == 0) {
				tile.SetBorderActive (new TileBorder[]{ TileBorder.Left }, true);
			} else if (i == mapHeight - 1) {
				tile.SetBorderActive (new TileBorder[]{ TileBorder.Bottom }, true);
			}
		}

		private void EnableInput(CanvasGroup canvasGroup, bool enabled) {
			canvasGroup.blocksRaycasts = enabled;
			canvasGroup.interactable = enabled;
		}
		#endregion
    }
}
