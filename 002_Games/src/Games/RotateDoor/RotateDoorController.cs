/*
 * Loads a grid maze from question data, builds its tiles, overlay cells and rotating door sticks
 * inside three grid layouts, and answers movement queries from the player script. LoadQuestion
 * splits each comma-separated row string into one entry per cell and flattens them row by row.
 * GameMazeConstruct creates one tile and one overlay cell per entry. After one frame, WaitAndSet
 * freezes the layouts and CheckKeyFromJSON places the player, goal, blocks and sticks, then passes
 * the layout to RotateDoorPlayer.SetPlayerSetting. During play, CheckDoorBlock may turn a stick
 * through PerformRotation, which rewrites the door slots kept in allTiles, or shake it when the
 * turn is obstructed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.RotateDoor
{
	public class RotateDoorController : IGameController
	{
		#region Variables
		[SerializeField]
		private RotateDoorPlayer playerScript;
		/// <summary>
		/// Index 0 holds the tiles, index 1 the overlay cells built from blueTileLayer, and index 2
		/// the sticks, whose children SetParentGridLayout turns 90 degrees about z.
		/// </summary>
		[SerializeField]
		private GridLayoutGroup[] allGridLayoutGroupArea;

		#region Maze Restricted Variables
		[SerializeField]
		private GameObject goal, player, stick;

		/// <summary>
		/// Cell indices, counted row by row as row * maxColSize + column, taken from the cell
		/// holding 'p' or 's' and the cell holding 'g'.
		/// </summary>
		int playerTileNum, goalTileNum; 
		[SerializeField]
		private GameObject tile, blueTileLayer; 

		/// <summary>
		/// Overwritten by LoadQuestion with the cell count of the rows, so the serialized value
		/// only matters before the first question.
		/// </summary>
		[SerializeField]
		private int maxColSize;

		int maxMazeRow;
		float cellSize;
		#endregion

		#region For Rotation
		/// <summary>
		/// Set while a punch shake runs, so iTweenPunchRotation ignores new shakes until
		/// DoorShakingCompleteHandler clears it.
		/// </summary>
		public bool isShakingDoor = false;
		/// <summary>
		/// PerformRotation sets 1 for clockwise and 0 for anti-clockwise; each CheckDoorBlock call
		/// first resets it to -1.
		/// </summary>
		public int isClockwiseRotation;
		#endregion

		//JSON Data Holder
		IList mazeDataSet;

		/// <summary>
		/// Width shared among the columns; with 5 columns each cell is 645 / 5 = 129 units square.
		/// </summary>
		float mazeDivision = 645f;
		/// <summary>
		/// Lets the first SetPlayerTransform skip the player animation, because OnStartedGame
		/// already plays it.
		/// </summary>
		bool firstTimeAnim = true;

		/// <summary>
		/// Both lists hold one entry per cell, with the same index; a Stick entry stays empty
		/// unless its cell has door letters.
		/// </summary>
		List<Tile> allTiles;
		List<Stick> allSticks;

		/// <summary>
		/// Index of the anchor cell of the stick that the last CheckDoorBlock pushed against, or -1
		/// when none.
		/// </summary>
		public int mainStickDoorDir = -1;

		/// <summary>
		/// Indexed by maxColSize - 3, so grids of 3 to 7 columns map to entries 0 to 4; a 5-column
		/// grid scales blocks, sticks, player and goal to 0.6.
		/// </summary>
		float[] stickScalePerSizes = {1f, 0.75f, 0.6f, 0.5f, 0.42f};
		float[] mazeScaleSizeVaries = {1.0f, 1.04f, 1.07f, 1.12f, 1.15f};
		#endregion

		#region InBuilt Methods

		//OnStartedGame
		public override void OnStartedGame()
		{
			base.OnStartedGame();

			// SetPlayerTransform skips this same animation on its first call so it does not
			// restart.
			playerScript.playerAnim.Play("BatterySignalAnim");
		}

		//LoadQuestion
		public override void LoadQuestion(Dictionary<string, object> question)
		{
			// DestroyPreviousObjects clears the children of all three layout groups; the tile and
			// stick lists are then rebuilt from scratch.
			base.LoadQuestion(question);

			//Maze
			DestroyPreviousObjects();
			IList thisChildData = (IList)question["maze"];

			allSticks = new List<Stick>();
			allTiles = new List<Tile>();

			// Each entry is one cell string: '.' for empty, 'p' or 's' for the player, 'g' for the
			// goal, 'b' for a block, and any of 'l', 'u', 'r', 'd' for stick arms.
			mazeDataSet = new List<string>();

			maxMazeRow = thisChildData.Count;
			for(int i = 0; i < maxMazeRow; i++){
				string s = (string)thisChildData[i];
				string[] sArray = s.Split(',');

				// Set from every row, so the cell count of the last row decides the column count.
				maxColSize = sArray.Length;
				for(int j = 0; j < sArray.Length; j++){
					mazeDataSet.Add(sArray[j]);
				}
			}

			#region Enable Grid Layout Group

			// Layouts are switched on so they can arrange the new children; WaitAndSet switches
			// them off again one frame later.
			for(int i = 0; i < allGridLayoutGroupArea.Length; i++)
				allGridLayoutGroupArea[i].enabled = true;

			#endregion

			playerScript.ResetTurns();
			playerScript.goalAnim.Play("Idle");

			// The column count must already be known here, because cell size, constraint count and
			// scale all come from it.
			GameMazeConstruct(allGridLayoutGroupArea[0], allGridLayoutGroupArea[1], question["maze"] as List<object>);  

			StartCoroutine(WaitAndSet());
		}

		/// <summary>
		/// Waits until the layouts have placed the tiles, since CheckKeyFromJSON copies tile
		/// positions onto the player, goal and sticks. The layouts are then disabled so they no
		/// longer move the objects placed by hand.
		/// </summary>
		IEnumerator WaitAndSet()
		{
			yield return new WaitForEndOfFrame();

			for(int i = 0; i < allGridLayoutGroupArea.Length; i++)
				allGridLayoutGroupArea[i].enabled = false;

			CheckKeyFromJSON();
		}

		#endregion

		#region Core Logic For Maze And Question Generation
		void GameMazeConstruct(GridLayoutGroup layoutTileGroup, GridLayoutGroup blueLayoutTileGroup, List<object> layout){
			int layoutRow = layout.Count;
			GameObject thisTileBack;

			// 645 divided by the column count; 4 columns give cells 161.25 units square.
			cellSize = mazeDivision / maxColSize;

			//Resize Layout Per Height And Width For 3 (3x3) - 7 (7x7)
			#region Resize Layout Per Column
			for(int i = 0; i < allGridLayoutGroupArea.Length; i++)
			{
				allGridLayoutGroupArea[i].spacing = Vector2.zero;

				allGridLayoutGroupArea[i].constraintCount = maxColSize;
				// The whole group is scaled up slightly for larger grids, from 1.0 at 3 columns to
				// 1.15 at 7.
				allGridLayoutGroupArea[i].gameObject.transform.localScale 
					= new Vector3(mazeScaleSizeVaries[maxColSize - 3], mazeScaleSizeVaries[maxColSize - 3],mazeScaleSizeVaries[maxColSize - 3]); 
				allGridLayoutGroupArea[i].gameObject.transform.localPosition = Vector3.zero;

				// The last group, the stick layer, keeps its own cell size.
				if(i != allGridLayoutGroupArea.Length - 1)
				{ 
					allGridLayoutGroupArea[i].cellSize = new Vector2(cellSize, cellSize);
				}
			}
			#endregion

			// One tile and one overlay cell per data entry, so the list index, the child order in
			// the layouts and the cell number all match.
			for(int i = 0; i < mazeDataSet.Count; i++)
			{
				thisTileBack = Instantiate(tile);
				SetParentGridLayout(thisTileBack, layoutTileGroup);

				allTiles.Add(new Tile());
				allSticks.Add(new Stick());
				allTiles[allTiles.Count - 1].tileObj = thisTileBack;

				// The template's second child is given the cell height before cloning, so every
				// overlay copy inherits it.
				Vector2 blueTileVector = blueTileLayer.transform.GetChild(1).GetComponent<RectTransform>().sizeDelta;
				blueTileLayer.transform.GetChild(1).GetComponent<RectTransform>().sizeDelta 
					= new Vector2(blueTileVector.x, cellSize);

				thisTileBack = Instantiate(blueTileLayer);
				SetParentGridLayout(thisTileBack, blueLayoutTileGroup);
			}
		}

		void SetParentGridLayout(GameObject _obj, GridLayoutGroup _layoutGroup){
			_obj.transform.SetParent(_layoutGroup.transform);
			_obj.transform.localScale = new Vector3(1f, 1f, 1f);
			_obj.transform.localPosition = Vector3.zero;

			// Only stick-layer children get the 90-degree z rotation; tiles and overlay cells stay
			// unrotated.
			if(_layoutGroup == allGridLayoutGroupArea[2])
				_obj.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
			else
				_obj.transform.localRotation = Quaternion.identity;
		}

		/// <summary>
		/// Runs after layout, because SetPlayerTransform, SetGoalTransform and PrepareForStick read
		/// tile positions.
		/// </summary>
		void CheckKeyFromJSON(){
			for(int i = 0; i < mazeDataSet.Count; i++)
			{
				string s = (string)mazeDataSet[i];
				char[] c = s.ToCharArray();

				// PrepareForStick reads every arm letter in the whole string, so this flag limits
				// it to one call per cell; for example "lu" builds a single stick with two arms.
				bool isForStick = false;

				for(int j = 0; j < c.Length; j++)
				{			
					if(c[j] != '.')
					{	
						if(c[j] == 'p' || c[j] == 's')	//Position
							SetPlayerTransform(i);
						else if(c[j] == 'g')	//Position
							SetGoalTransform(i);
						else if(isForStick == false)
						{
							if(c[j] == 'l' || c[j] =='u' || c[j] =='r' ||  c[j] =='d')
							{
								isForStick = true;
								PrepareForStick(i, s);
							}	
						}

						// Checked outside the else-if chain, so a cell can hold a block together
						// with other letters.
						if(c[j] == 'b')	
							SetBlockEnable(i);
					}
				}
			}

			// Hands the goal cell, player cell and column count to the player script once every
			// cell has been read.
			playerScript.SetPlayerSetting(goalTileNum, playerTileNum, maxColSize);
		}

		/// <summary>
		/// A stick is anchored at cell _tileNum and touches the 2x2 block of that cell, the cell to
		/// its right (+1) and the two cells below (+maxColSize, +maxColSize+1). The anchor
		/// therefore needs a right neighbour and a row below it in the list.
		/// </summary>
		void PrepareForStick(int _tileNum, string _strData){
			allSticks[_tileNum].stick = Instantiate(stick);
			SetParentGridLayout(allSticks[_tileNum].stick, allGridLayoutGroupArea[2]);
			// Placed at the anchor tile's world position, because the stick layer's layout is
			// disabled by the time this runs.
			allSticks[_tileNum].stick.transform.position = allTiles[_tileNum].tileObj.transform.position;

			// The doors object's children 0 to 3 are the arms in left, up, right, down order,
			// matching doorDirection indices 0 to 3.
			allSticks[_tileNum].doors = allSticks[_tileNum].stick.transform.GetChild(0).GetChild(0).gameObject;
			char[] c = _strData.ToCharArray();

			for(int i = 0; i < c.Length; i++)
			{ 
				if(c[i] == 'l')
				{
					allTiles[_tileNum].doorExisted[3] = true;
					allSticks[_tileNum].doorDirection[0] = true;
					allSticks[_tileNum].doors.transform.GetChild(0).gameObject.SetActive(true);
				}
				else if(c[i] == 'u')
				{
					allTiles[_tileNum].doorExisted[2] = true;
					allSticks[_tileNum].doorDirection[1] = true;
					allSticks[_tileNum].doors.transform.GetChild(1).gameObject.SetActive(true);
				}
				else if(c[i] == 'r')
				{
					// Arm index to door slot: 0 (l) is slot 3 of the anchor, 1 (u) is slot 2 of
					// the anchor, 2 (r) is slot 3 of anchor+1, and 3 (d) is slot 2 of
					// anchor+maxColSize. PerformRotation and CheckDoorBlock use the same mapping.
					allTiles[_tileNum + 1].doorExisted[3] = true;
					allSticks[_tileNum].doorDirection[2] = true;
					allSticks[_tileNum].doors.transform.GetChild(2).gameObject.SetActive(true);
				}
				else if(c[i] == 'd')
				{
					allTiles[_tileNum + maxColSize].doorExisted[2] = true;
					allSticks[_tileNum].doorDirection[3] = true;
					allSticks[_tileNum].doors.transform.GetChild(3).gameObject.SetActive(true);
				}
			}

			// Each of the four touched cells records which corner of the stick block it is: 0
			// anchor, 1 right of it, 2 diagonal below-right, 3 below. CheckDoorBlock recovers the
			// anchor from this, for example corner 2 gives anchor = tile - maxColSize - 1.
			allTiles[_tileNum].stickTilePos[0] = allTiles[_tileNum + 1].stickTilePos[1]
									= allTiles[_tileNum + maxColSize + 1].stickTilePos[2]
									= allTiles[_tileNum + maxColSize].stickTilePos[3] = true;

			SetStickTransform(_tileNum);
		}

		/// <summary>
		/// Perform the rotation by looking into _isClockwise
		/// 0 -> ANTI-CLOCKWISE
		/// 1 -> CLOCKWISE
		/// </summary>
		/// <param name="_isClockwise">If set to <c>true</c> _is _clock wise.</param>
		public void PerformRotation(bool _isClockwise, int _mainStickPos, bool _animate){
			// Sets isRotating until iTween calls RotateCompleteHandler. Passing _animate false
			// applies the 90-degree turn with zero duration.
			bool[] theseDoors = new bool[4];
			playerScript.isRotating = true;

			// Clockwise moves each arm from index k to (k + 1) mod 4, so l goes to u, u to r, r to
			// d and d to l.
			isClockwiseRotation = _isClockwise == true ? 1 : 0;

			if(_isClockwise == true){	//Clockwise
				int lastCounter = 0;
				int iCounter = 1;

				// lastCounter walks the old arms 0 to 3 while iCounter walks their new positions
				// 1, 2, 3, then wraps to 0. Each old arm's door slot is cleared along the way.
				while(lastCounter != allSticks[_mainStickPos].doorDirection.Length)
				{
					iCounter = iCounter == 4 ? 0 : iCounter;
					theseDoors[iCounter] = allSticks[_mainStickPos].doorDirection[lastCounter];

					if(allSticks[_mainStickPos].doorDirection[lastCounter])
					{	 
						if(lastCounter == 0)
							allTiles[_mainStickPos].doorExisted[3] = false;
						if(lastCounter == 1)
							allTiles[_mainStickPos].doorExisted[2] = false;
						if(lastCounter == 2)
							allTiles[_mainStickPos + 1].doorExisted[3] = false;
						if(lastCounter == 3)
							allTiles[_mainStickPos + maxColSize].doorExisted[2] = false;
					}

					lastCounter++;
					iCounter++;
				}

				// All old slots are cleared before any new one is set. For arms l and u turning to
				// u and r, slot 2 of the anchor is vacated by u and refilled by l's new arm;
				// setting before clearing would leave it false.
				allSticks[_mainStickPos].doorDirection = theseDoors;

				for(int i = 0; i < allSticks[_mainStickPos].doorDirection.Length; i++)
				{
					if(allSticks[_mainStickPos].doorDirection[i])
					{	
						if(i == 0)
							allTiles[_mainStickPos].doorExisted[3] = true;
						if(i == 1)
							allTiles[_mainStickPos].doorExisted[2] = true;
						if(i == 2)
							allTiles[_mainStickPos + 1].doorExisted[3] = true;
						if(i == 3)
							allTiles[_mainStickPos + maxColSize].doorExisted[2] = true;
					}
				}

				// The doors object turns +90 about its own y axis, matching the data turn. The
				// completion callback on this object clears isRotating.
				iTween.RotateAdd(allSticks[_mainStickPos].doors, iTween.Hash("y", 90f, "time", true == _animate ? 0.25f : 0f,
					"oncomplete", "RotateCompleteHandler", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeOutCubic));
			}
			else{	//Anti-Clockwise - 3 2 1 0
				// Anti-clockwise moves each arm from k to (k + 3) mod 4, walking 3 down to 0 with
				// targets 2, 1, 0, then wrapping to 3: u goes to l, r to u, d to r, and l to d.
				int lastCounter = 3;
				int iCounter = 2;

				while(lastCounter != -1)
				{
					iCounter = iCounter == -1 ? 3 : iCounter;
					theseDoors[iCounter] = allSticks[_mainStickPos].doorDirection[lastCounter];

					if(allSticks[_mainStickPos].doorDirection[lastCounter])
					{	
						if(lastCounter == 0)
							allTiles[_mainStickPos].doorExisted[3] = false;
						if(lastCounter == 1)
							allTiles[_mainStickPos].doorExisted[2] = false;
						if(lastCounter == 2)
							allTiles[_mainStickPos + 1].doorExisted[3] = false;
						if(lastCounter == 3)
							allTiles[_mainStickPos + maxColSize].doorExisted[2] = false;
					}

					lastCounter--;
					iCounter--;
				}

				allSticks[_mainStickPos].doorDirection = theseDoors;

				for(int i = 0; i < allSticks[_mainStickPos].doorDirection.Length; i++)
				{
					if(allSticks[_mainStickPos].doorDirection[i])
					{	
						if(i == 0)
							allTiles[_mainStickPos].doorExisted[3] = true;
						if(i == 1)
							allTiles[_mainStickPos].doorExisted[2] = true;
						if(i == 2)
							allTiles[_mainStickPos + 1].doorExisted[3] = true;
						if(i == 3)
							allTiles[_mainStickPos + maxColSize].doorExisted[2] = true;
					}
				}

				// The turn of -90 mirrors the data shift above; the clear-then-set order matters
				// here for the same reason.
				iTween.RotateAdd(allSticks[_mainStickPos].doors, iTween.Hash("y", -90f, "time", true == _animate ? 0.25f : 0f,
					"oncomplete", "RotateCompleteHandler", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeOutCubic));
			}
		}

		void SetBlockEnable(int _tileNum){
			// Blocks stop movement through CheckForStoneBlock; the tile's child 0 is the visible
			// block and is scaled to the grid size.
			allTiles[_tileNum].block = true;

			GameObject thisObj = allTiles[_tileNum].tileObj.transform.GetChild(0).gameObject;

			thisObj.SetActive(true);
			thisObj.transform.localScale = new Vector3(stickScalePerSizes[maxColSize - 3], 
				stickScalePerSizes[maxColSize - 3], stickScalePerSizes[maxColSize - 3]);
		}

		void SetStickTransform(int _tileNum){
			allSticks[_tileNum].stick.transform.localScale = new Vector3(stickScalePerSizes[maxColSize - 3], 
				stickScalePerSizes[maxColSize - 3], stickScalePerSizes[maxColSize - 3]);
		}

		void SetPlayerTransform(int _tileNum){
			playerTileNum = _tileNum;
			player.transform.localPosition = allTiles[_tileNum].tileObj.transform.localPosition; 
			player.transform.localScale = new Vector3(stickScalePerSizes[maxColSize - 3], 
				stickScalePerSizes[maxColSize - 3], stickScalePerSizes[maxColSize - 3]);
			player.SetActive(true);

			// Skipped only on the first placement ever, since OnStartedGame plays the same
			// animation; later questions replay it here.
			if(firstTimeAnim == false)
				playerScript.playerAnim.Play("BatterySignalAnim");
			else
				firstTimeAnim = false;
		}

		void SetGoalTransform(int _tileNum){
			goalTileNum = _tileNum;
			goal.transform.localPosition = allTiles[_tileNum].tileObj.transform.localPosition;
			goal.transform.localScale = new Vector3(stickScalePerSizes[maxColSize - 3], 
				stickScalePerSizes[maxColSize - 3], stickScalePerSizes[maxColSize - 3]);
			goal.gameObject.SetActive(true);

			// Marking the goal as a block means CheckForStoneBlock reports it, so CheckDoorBlock
			// treats a move onto the goal like one onto a stone.
			allTiles[_tileNum].block = true;
		}

		#region Maze Variables for Player
		/// <summary>
		/// Returns the layout position the tile was given before the layouts were disabled, with z
		/// set to 0.
		/// </summary>
		public Vector3 TakeTilePosition(int _tileNum){
			return allTiles[_tileNum].tileObj.GetComponent<RectTransform>().anchoredPosition;
		}
		public bool CheckForStoneBlock(int _tileNum){
			return allTiles[_tileNum].block;
		}
		public bool CheckForDoorExisted(int _tileNum, int _dir){
			return allTiles[_tileNum].doorExisted[_dir];
		}
		/// <summary>
		/// Takes a stick anchor index and an arm index from 0 to 3, not a tile and a slot.
		/// </summary>
		bool CheckMainStickDoorDir(int _tileNum, int _dir){	//Return index, the direction for door on stick on tile, not tilenum
			return allSticks[_tileNum].doorDirection[_dir];
		}
		#endregion

		/// <summary>
		/// Check whether the move from the current tile to the next tile is blocked
		/// </summary>
		/// <returns>The door block.</returns>
		/// <param name="_cursorNum">Cursor number.</param>
		/// <param name="_currentTile">Current tile.</param>
		/// <param name="_nextMoveTile">Next move tile.</param>
		public bool CheckDoorBlock(int _cursorNum, int _currentTile, int _nextMoveTile){
			// Returns true when the move from _currentTile to _nextMoveTile is stopped. For the
			// stick corners the current tile touches, each cursor tests one door slot: cursor 0
			// tests slot 3 of tile - maxColSize, 1 tests slot 2 of the tile, 2 tests slot 3 of the
			// tile, and 3 tests slot 2 of tile - 1. If that slot is filled by an arm of the
			// touching stick, the stick is pushed: it turns when nothing obstructs it, and
			// otherwise the move is blocked and the stick shakes.
			bool[] getStickTilePos = allTiles[_currentTile].stickTilePos;
			bool _isStoneBlock = CheckForStoneBlock(_nextMoveTile);
			bool existedBlockSameAsCursor = false, sameAsStandingOnStick = false, theBlock = false;
			// Both are reset on every call, so callers read -1 unless a stick was involved this
			// time.
			mainStickDoorDir = isClockwiseRotation = -1;

			if(_cursorNum == 0){
				for(int i = 0; i < getStickTilePos.Length; i++)
				{
					if(getStickTilePos[i])
					{
						if(i == 2)
						{
							// Corner 2 means the anchor is tile - maxColSize - 1, and its arm 2
							// fills slot 3 of anchor + 1, the slot this cursor tests.
							sameAsStandingOnStick = CheckForDoorExisted(_currentTile - maxColSize, 3) && CheckMainStickDoorDir(_currentTile - maxColSize - 1, 2);
							if(sameAsStandingOnStick){	//RULE THAT WHEN EXISTED SAME DOOR DIRECTION AS THE CURSOR MOVEMENT,
														//THAT CAUSES A BLOCK AND NOT MOVING 3 TILES
								bool __1 = CheckForStoneBlock(_currentTile - maxColSize - 1) 
									&& CheckForDoorExisted(_currentTile - maxColSize - 1, 2) && CheckMainStickDoorDir(_currentTile - maxColSize - 1, 1);
								bool __2 = CheckForStoneBlock(_currentTile - 1) 
									&& CheckForDoorExisted(_currentTile - maxColSize - 1, 3) && CheckMainStickDoorDir(_currentTile - maxColSize - 1, 0);
								bool __3 = CheckForDoorExisted(_currentTile - maxColSize - 1, 2) && !CheckMainStickDoorDir(_currentTile - maxColSize - 1, 1);
								bool __4 = CheckForDoorExisted(_currentTile - maxColSize - 1, 3) && !CheckMainStickDoorDir(_currentTile - maxColSize - 1, 0) && CheckMainStickDoorDir(_currentTile - maxColSize - 1, 1);
								bool __5 = CheckForDoorExisted(_currentTile - 1, 2) && !CheckMainStickDoorDir(_currentTile - maxColSize - 1, 3) && CheckMainStickDoorDir(_currentTile - maxColSize - 1, 0);

								mainStickDoorDir = _currentTile - maxColSize - 1;

								// In every branch, __1 and __2 pair a stone on a nearby tile with
								// a slot filled by this stick's own arm. __3 to __5 catch a slot
								// that holds a door while this stick's matching arm is absent, so
								// the door belongs to another stick; __4 and __5 also need a
								// particular own arm present.
								existedBlockSameAsCursor = __1 || __2 || __3 || __4 || __5;

								// The turn is applied at once, before the result is returned; a
								// stone on the target tile stops the move even when the stick
								// itself is free.
								if(existedBlockSameAsCursor == false && _isStoneBlock == false)
									PerformRotation(false, _currentTile - maxColSize - 1, true);
							}
						}
						else if(i == 3)
						{
							// Corner 3 means the anchor is tile - maxColSize, whose arm 0 fills
							// slot 3 of the anchor, the same slot tested for corner 2.
							sameAsStandingOnStick = CheckForDoorExisted(_currentTile - maxColSize, 3) && CheckMainStickDoorDir(_currentTile - maxColSize, 0);

							if(sameAsStandingOnStick){ //RULE THAT WHEN EXISTED SAME DOOR DIRECTION AS THE CURSOR MOVEMENT,
								//THAT CAUSES A BLOCK AND NOT MOVING 3 TILES
								bool __1 = CheckForStoneBlock(_currentTile - maxColSize + 1) 
								                          && CheckForDoorExisted(_currentTile - maxColSize, 2) && CheckMainStickDoorDir(_currentTile - maxColSize, 1);
								bool __2 = CheckForStoneBlock(_currentTile + 1) 
									&& CheckForDoorExisted(_currentTile - maxColSize + 1, 3) && CheckMainStickDoorDir(_currentTile - maxColSize, 2);
								bool __3 = CheckForDoorExisted(_currentTile - maxColSize, 2) && !CheckMainStickDoorDir(_currentTile - maxColSize, 1);
								bool __4 = CheckForDoorExisted(_currentTile - maxColSize + 1, 3) && !CheckMainStickDoorDir(_currentTile - maxColSize, 2) && CheckMainStickDoorDir(_currentTile - maxColSize, 1);
								bool __5 = CheckForDoorExisted(_currentTile, 2) && !CheckMainStickDoorDir(_currentTile - maxColSize, 3) && CheckMainStickDoorDir(_currentTile - maxColSize, 2);

								mainStickDoorDir = _currentTile - maxColSize;

								existedBlockSameAsCursor = __1 || __2 || __3 || __4 || __5;

								if(existedBlockSameAsCursor == false && _isStoneBlock == false)
									PerformRotation(true, _currentTile - maxColSize, true);
							}
						}
					}
				}
			}
			else if(_cursorNum == 1){
				for(int i = 0; i < getStickTilePos.Length; i++)
				{
					if(getStickTilePos[i])
					{
						if(i == 0)
						{
							// Anchor is the current tile; arm 1 fills its slot 2.
							sameAsStandingOnStick = CheckForDoorExisted(_currentTile, 2) && CheckMainStickDoorDir(_currentTile, 1);
							if(sameAsStandingOnStick){	//RULE THAT WHEN EXISTED SAME DOOR DIRECTION AS THE CURSOR MOVEMENT,
														//THAT CAUSES A BLOCK AND NOT MOVING 3 TILES
								bool __1 = CheckForStoneBlock(_currentTile + maxColSize + 1) 
									&& CheckForDoorExisted(_currentTile + 1, 3) && CheckMainStickDoorDir(_currentTile, 2);
								bool __2 = CheckForStoneBlock(_currentTile + maxColSize) 
									&& CheckForDoorExisted(_currentTile + maxColSize, 2) && CheckMainStickDoorDir(_currentTile, 3);
								bool __3 = CheckForDoorExisted(_currentTile + 1, 3) && !CheckMainStickDoorDir(_currentTile, 2);
								bool __4 = CheckForDoorExisted(_currentTile + maxColSize, 2) && !CheckMainStickDoorDir(_currentTile, 3) && CheckMainStickDoorDir(_currentTile, 2);
								bool __5 = CheckForDoorExisted(_currentTile, 3) && !CheckMainStickDoorDir(_currentTile, 0) && CheckMainStickDoorDir(_currentTile, 3);

								mainStickDoorDir = _currentTile;

								existedBlockSameAsCursor = __1 || __2 || __3 || __4 || __5;

								if(existedBlockSameAsCursor == false && _isStoneBlock == false)
									PerformRotation(true, _currentTile, true);
							}
						}
						else if(i == 3)
						{
							// Anchor is tile - maxColSize; its arm 3 fills slot 2 of anchor +
							// maxColSize, which is the current tile.
							sameAsStandingOnStick = CheckForDoorExisted(_currentTile, 2) && CheckMainStickDoorDir(_currentTile - maxColSize, 3);

							if(sameAsStandingOnStick){ //RULE THAT WHEN EXISTED SAME DOOR DIRECTION AS THE CURSOR MOVEMENT,
								//THAT CAUSES A BLOCK AND NOT MOVING 3 TILES
								bool __1 = CheckForStoneBlock(_currentTile - maxColSize) 
									&& CheckForDoorExisted(_currentTile - maxColSize, 2) && CheckMainStickDoorDir(_currentTile - maxColSize, 1);
								bool __2 = CheckForStoneBlock(_currentTile - maxColSize + 1) 
									&& CheckForDoorExisted(_currentTile - maxColSize + 1, 3) && CheckMainStickDoorDir(_currentTile - maxColSize, 2);
								bool __3 = CheckForDoorExisted(_currentTile - maxColSize + 1, 3) && !CheckMainStickDoorDir(_currentTile - maxColSize, 2);
								bool __4 = CheckForDoorExisted(_currentTile - maxColSize, 2) && !CheckMainStickDoorDir(_currentTile - maxColSize, 1) && CheckMainStickDoorDir(_currentTile - maxColSize, 2);
								bool __5 = CheckForDoorExisted(_currentTile - maxColSize, 3) && !CheckMainStickDoorDir(_currentTile - maxColSize, 0) && CheckMainStickDoorDir(_currentTile - maxColSize, 1);

								mainStickDoorDir = _currentTile - maxColSize;

								existedBlockSameAsCursor = __1 || __2 || __3 || __4 || __5;

								if(existedBlockSameAsCursor == false && _isStoneBlock == false)
									PerformRotation(false, _currentTile - maxColSize, true);
							}
						}
					}
				}
			}
			else if(_cursorNum == 2){
				for(int i = 0; i < getStickTilePos.Length; i++)
				{
					if(getStickTilePos[i])
					{
						if(i == 0)
						{
							// Anchor is the current tile; arm 0 fills its slot 3.
							sameAsStandingOnStick = CheckForDoorExisted(_currentTile, 3) && CheckMainStickDoorDir(_currentTile, 0);
							if(sameAsStandingOnStick){	//RULE THAT WHEN EXISTED SAME DOOR DIRECTION AS THE CURSOR MOVEMENT,
								//THAT CAUSES A BLOCK AND NOT MOVING 3 TILES
								bool __1 = CheckForStoneBlock(_currentTile + 1) 
									&& CheckForDoorExisted(_currentTile + 1, 3) && CheckMainStickDoorDir(_currentTile, 2);
								bool __2 = CheckForStoneBlock(_currentTile + maxColSize + 1) 
									&& CheckForDoorExisted(_currentTile + maxColSize, 2) && CheckMainStickDoorDir(_currentTile, 3);
								bool __3 = CheckForDoorExisted(_currentTile + maxColSize, 2) && !CheckMainStickDoorDir(_currentTile, 3);
								bool __4 = CheckForDoorExisted(_currentTile + 1, 3) && !CheckMainStickDoorDir(_currentTile, 2) && CheckMainStickDoorDir(_currentTile, 3);
								bool __5 = CheckForDoorExisted(_currentTile, 2) && !CheckMainStickDoorDir(_currentTile, 1) && CheckMainStickDoorDir(_currentTile, 2);

								mainStickDoorDir = _currentTile;

								existedBlockSameAsCursor = __1 || __2 || __3 || __4 || __5;

								if(existedBlockSameAsCursor == false && _isStoneBlock == false)
									PerformRotation(false, _currentTile, true);
							}
						}
						else if(i == 1)
						{
							// Anchor is tile - 1; its arm 2 fills slot 3 of anchor + 1, which is
							// the current tile.
							sameAsStandingOnStick = CheckForDoorExisted(_currentTile, 3) && CheckMainStickDoorDir(_currentTile - 1, 2);

							if(sameAsStandingOnStick){ //RULE THAT WHEN EXISTED SAME DOOR DIRECTION AS THE CURSOR MOVEMENT,
								//THAT CAUSES A BLOCK AND NOT MOVING 3 TILES
								bool __1 = CheckForStoneBlock(_currentTile - 1) 
									&& CheckForDoorExisted(_currentTile - 1, 3) && CheckMainStickDoorDir(_currentTile - 1, 0);
								bool __2 = CheckForStoneBlock(_currentTile + maxColSize - 1) 
									&& CheckForDoorExisted(_currentTile + maxColSize - 1, 2) && CheckMainStickDoorDir(_currentTile - 1, 3);
								bool __3 = CheckForDoorExisted(_currentTile + maxColSize - 1, 2) && !CheckMainStickDoorDir(_currentTile - 1, 3);
								bool __4 = CheckForDoorExisted(_currentTile - 1, 3) && !CheckMainStickDoorDir(_currentTile - 1, 0) && CheckMainStickDoorDir(_currentTile - 1, 3);
								bool __5 = CheckForDoorExisted(_currentTile - 1, 2) && !CheckMainStickDoorDir(_currentTile - 1, 1) && CheckMainStickDoorDir(_currentTile - 1, 0);

								mainStickDoorDir = _currentTile - 1;

								existedBlockSameAsCursor = __1 || __2 || __3 || __4 || __5;

								if(existedBlockSameAsCursor == false && _isStoneBlock == false)
									PerformRotation(true, _currentTile - 1, true);
							}
						}
					}
				}
			}
			else if(_cursorNum == 3){
				for(int i = 0; i < getStickTilePos.Length; i++)
				{
					if(getStickTilePos[i])
					{
						if(i == 1)
						{
							// Anchor is tile - 1; arm 1 fills its slot 2.
							sameAsStandingOnStick = CheckForDoorExisted(_currentTile - 1, 2) && CheckMainStickDoorDir(_currentTile - 1, 1);
							if(sameAsStandingOnStick){	//RULE THAT WHEN EXISTED SAME DOOR DIRECTION AS THE CURSOR MOVEMENT,
								//THAT CAUSES A BLOCK AND NOT MOVING 3 TILES
								bool __1 = CheckForStoneBlock(_currentTile + maxColSize - 1) 
									&& CheckForDoorExisted(_currentTile - 1, 3) && CheckMainStickDoorDir(_currentTile - 1, 0);
								bool __2 = CheckForStoneBlock(_currentTile + maxColSize) 
									&& CheckForDoorExisted(_currentTile + maxColSize - 1, 2) && CheckMainStickDoorDir(_currentTile - 1, 3);
								bool __3 = CheckForDoorExisted(_currentTile - 1, 3) && !CheckMainStickDoorDir(_currentTile - 1, 0);
								bool __4 = CheckForDoorExisted(_currentTile + maxColSize - 1, 2) && !CheckMainStickDoorDir(_currentTile - 1, 3) && CheckMainStickDoorDir(_currentTile - 1, 0);
								bool __5 = CheckForDoorExisted(_currentTile, 3) && !CheckMainStickDoorDir(_currentTile - 1, 2) && CheckMainStickDoorDir(_currentTile - 1, 3);

								mainStickDoorDir = _currentTile - 1;

								existedBlockSameAsCursor = __1 || __2 || __3 || __4 || __5;

								if(existedBlockSameAsCursor == false && _isStoneBlock == false)
									PerformRotation(false, _currentTile - 1, true);
							}
						}
						else if(i == 2)
						{
							// Anchor is tile - maxColSize - 1; its arm 3 fills slot 2 of anchor +
							// maxColSize, which is tile - 1.
							sameAsStandingOnStick = CheckForDoorExisted(_currentTile - 1, 2) && CheckMainStickDoorDir(_currentTile - maxColSize - 1, 3);

							if(sameAsStandingOnStick){ //RULE THAT WHEN EXISTED SAME DOOR DIRECTION AS THE CURSOR MOVEMENT,
								//THAT CAUSES A BLOCK AND NOT MOVING 3 TILES
								bool __1 = CheckForStoneBlock(_currentTile - maxColSize - 1) 
									&& CheckForDoorExisted(_currentTile - maxColSize - 1, 3) && CheckMainStickDoorDir(_currentTile - maxColSize - 1, 0);
								bool __2 = CheckForStoneBlock(_currentTile - maxColSize) 
									&& CheckForDoorExisted(_currentTile - maxColSize - 1, 2) && CheckMainStickDoorDir(_currentTile - maxColSize - 1, 1);
								bool __3 = CheckForDoorExisted(_currentTile - maxColSize - 1, 3) && !CheckMainStickDoorDir(_currentTile - maxColSize - 1, 0);
								bool __4 = CheckForDoorExisted(_currentTile - maxColSize - 1, 2) && !CheckMainStickDoorDir(_currentTile - maxColSize - 1, 1) && CheckMainStickDoorDir(_currentTile - maxColSize - 1, 0);
								bool __5 = CheckForDoorExisted(_currentTile - maxColSize, 3) && !CheckMainStickDoorDir(_currentTile - maxColSize - 1, 2) && CheckMainStickDoorDir(_currentTile - maxColSize - 1, 1);

								mainStickDoorDir = _currentTile - maxColSize - 1;

								existedBlockSameAsCursor = __1 || __2 || __3 || __4 || __5;

								if(existedBlockSameAsCursor == false && _isStoneBlock == false)
									PerformRotation(true, _currentTile - maxColSize - 1, true);
							}
						}
					}
				}
			}

			if(playerScript.isRotating == false)
				playerScript.isRotating = false;

			bool _result = existedBlockSameAsCursor || _isStoneBlock;
			theBlock = _result;

			// Shakes only when a stick arm was involved, so mainStickDoorDir was set inside that
			// branch and is a valid index.
			if(_result == true && sameAsStandingOnStick == true)
				iTweenPunchRotation(allSticks[mainStickDoorDir].doors);		//iTween punch rotation

			return theBlock;
		}

		void iTweenPunchRotation(GameObject _obj){
			float _time = 0.5f;

			// Ignores requests while a shake runs, so repeated blocked moves do not stack punch
			// tweens.
			if(isShakingDoor)
				return;

			isShakingDoor = true;
			// The angles are saved first and written back after the tween, so the door ends on the
			// exact angle a rotation left it at.
			Vector3 _rotationValue = _obj.transform.localEulerAngles;

			iTween.PunchRotation(_obj, iTween.Hash("amount", new Vector3(5f, 5f, 5f), "time", _time, "oncomplete", "DoorShakingCompleteHandler", "oncompletetarget", gameObject));
			StartCoroutine(SetBackiTweenShakeRotation(_time, _obj, _rotationValue));
		}

		IEnumerator SetBackiTweenShakeRotation(float _time, GameObject _obj, Vector3 _rotationValue){
			// Waits the same time as the punch so the reset lands after the tween ends.
			yield return new WaitForSeconds(_time);		//To ensure punch rotation has finish 
			_obj.transform.localEulerAngles = _rotationValue;	//Set back rotation values
		}
		#endregion

		/// <summary>
		/// Covers tiles, overlay cells and sticks; allTiles and allSticks are replaced separately
		/// in LoadQuestion.
		/// </summary>
		void DestroyPreviousObjects(){
			foreach(Transform child in allGridLayoutGroupArea[0].transform)
				Destroy(child.gameObject);

			foreach(Transform child in allGridLayoutGroupArea[1].transform)
				Destroy(child.gameObject);

			foreach(Transform child in allGridLayoutGroupArea[2].transform)
				Destroy(child.gameObject);
		}

		#region Handler And IEnumerator
		/// <summary>
		/// Always submits as correct, after the goal animation starts and the 0.5-second delay
		/// passes.
		/// </summary>
		public void NextChangedQuestion(){
			StartCoroutine(SubmitAns(true));
		}

		IEnumerator SubmitAns(bool isAnsCorrect)
		{
			// Started as its own coroutine, so its one-second wait does not delay the submission
			// below.
			StartCoroutine(GoalAnimation());
			OnClickAnswer();
			yield return new WaitForSeconds(0.5f);

			yield return SubmitAnswer(isAnsCorrect, null);
		}

		IEnumerator GoalAnimation(){
			playerScript.goalAnim.Play("ClearGoalAnim");
			yield return new WaitForSeconds(1f);
		}

		/// <summary>
		/// iTween calls this through the oncomplete name given in PerformRotation, letting the
		/// player move again.
		/// </summary>
		void RotateCompleteHandler(){
			playerScript.isRotating = false;
		}

		/// <summary>
		/// Called by name when the punch ends, so iTweenPunchRotation accepts new shakes again.
		/// </summary>
		void DoorShakingCompleteHandler(){
			isShakingDoor = false;
		}
		#endregion

		#region Class

		#region Tile
		class Tile{
			public GameObject tileObj;
			public bool block;

			/// <summary>
			/// Door slots of a cell. Only slots 2 and 3 are written, by stick arms: slot 3 is
			/// filled by an l arm of this cell's stick or an r arm of the stick to its left, and
			/// slot 2 by a u arm of this cell's stick or a d arm of the stick above.
			/// </summary>
			public bool[] doorExisted = new bool[4];
			/// <summary>
			/// Which corner of a stick's 2x2 block this cell is, with 0 as anchor, 1 right, 2
			/// below-right and 3 below; a cell can belong to up to four sticks.
			/// </summary>
			public bool[] stickTilePos = new bool[4];
		}
		#endregion

		#region Stick
		class Stick{
			public GameObject stick;	//THE MAIN OBJECT THAT MAKE THE ROTATING POSSIBLE == SAME COMPONENT AS THE TILE BUT DIFFERNT PARENTING.
										//stick - main object, child(0) - within door, child(0)(0) - myDoors
			public GameObject doors;

			/// <summary>
			/// Arms present in left, up, right, down order; PerformRotation replaces this array
			/// with the shifted copy after each turn.
			/// </summary>
			public bool[] doorDirection = new bool[4];
		}
		#endregion
        #endregion
	}
}
