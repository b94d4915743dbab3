/*
 * Runs a puzzle in which one to four grid mazes, read as rows of characters, each hold a piece,
 * and every button press tries to move all pieces one cell in the same direction. LoadQuestion
 * parses the mazes into a shared cell table keyed by maze and grid position, sizes them from
 * layout templates, then builds tiles, goal and needle markers and pieces. OnClickButton changes
 * grid positions first and then lets Update slide the piece objects over several frames. When they
 * arrive, OnArriveAnotherTile checks the cells. If any piece is on a needle, the pieces shake and
 * step back. If every piece is on a goal, the answer is submitted as correct.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Games.TwinMaze
{
	public class TwinMazeController : IGameController
	{
		private const int pieceImageCount = 4;
		/// <summary>
		/// Number of frames each stepping sprite stays shown before the pieces switch to the other
		/// stepping frame.
		/// </summary>
		private const int framCountForStepping = 10;
		/// <summary>
		/// Fraction of a tile a piece slides each frame. GoalAnimation also uses it as a duration
		/// in seconds.
		/// </summary>
		private const float movingGridDiffPerFrame = 0.2f;
		/// <summary>
		/// Seconds the needle shake lasts. OnArriveAnotherTile waits this long plus 0.1 s before
		/// stepping back.
		/// </summary>
		private const float freezeFrame = 1f;

		private enum CellType
		{
			Goal = 0,
			Needle,
			Empty
		};


		[SerializeField]
		private UnityEngine.U2D.SpriteAtlas atlas;

		[SerializeField]
		private GameObject tile;

		[SerializeField]
		private GameObject needle;

		[SerializeField]
		private GameObject goal;

		[SerializeField]
		private GameObject piece;

		private GameObject tilePrefab;
		private GameObject needlePrefab;
		private GameObject goalPrefab;
		private GameObject piecePrefab;
		Sprite[] pieceSpriteWhenStepping0;
		Sprite[] pieceSpriteWhenStepping1;
		Sprite[] pieceSpriteWhenMoving;
		Sprite[] pieceSpriteWhenDamaged;

		/// <summary>
		/// Total world-unit side length of the maze area, indexed by maze count minus one, so more
		/// mazes get smaller grids.
		/// </summary>
		private float[] mazeSideSizeTemplate = new float[] { 5f, 4.5f, 4f, 3.8f };
		/// <summary>
		/// Top-left anchor of each maze, one row per maze count: row n - 1 holds n positions.
		/// </summary>
		private Vector3[][] mazePositionsTemplate = new Vector3[][]
		{
			new Vector3[]{ new Vector3(-3.5f, 7.5f, 0f) },
			new Vector3[]{ new Vector3(-4.7f, 3f, 0f), new Vector3(0.2f, 3f, 0f) },
			new Vector3[]{ new Vector3(-6.31f, 2.6f, 0f), new Vector3(-2.01f, 2.6f, 0f), new Vector3(2.28f, 2.6f, 0f) },
			new Vector3[]{ new Vector3(-4.8f, 3.3f, 0f), new Vector3(-0.8f, 3.3f, 0f), new Vector3(-4.8f, -0.7f , 0f), new Vector3(-0.8f, -0.7f, 0f) },
		};
		/// <summary>
		/// Both colour tables are indexed by maze number and alternate in a checkerboard across
		/// that maze's tiles.
		/// </summary>
		private Vector4[] tileColors1 = new Vector4[]
		{
			new Vector4(1f, 0.7764706f, 0.7607843f, 1f),
			new Vector4(0.7607843f, 0.96862745f, 1f, 1f),
			new Vector4(1f, 0.9529412f, 0.7607843f, 1f),
			new Vector4(0.7607843f, 1f, 0.7607843f, 1f),
		};

		private Vector4[] tileColors2 = new Vector4[]
		{
			new Vector4(1f, 0.8862745f, 0.8784314f, 1f),
			new Vector4(0.8784314f, 0.9843137f, 1f, 1f),
			new Vector4(1f, 0.9764706f, 0.8784314f, 1f),
			new Vector4(0.8784314f, 1f, 0.8784314f, 1f),
		};

		private Vector3 cellTypedObjectScale;
		private Vector3 tileObjectScale;

		/// <summary>
		/// Keys come from GetKey. A cell with no entry ('-' or beyond a row's end) cannot be
		/// entered.
		/// </summary>
		Dictionary<string, CellType> cellTypeTable;
		/// <summary>
		/// Grid coordinate of each maze's piece: x is the column, and y is the row counting
		/// downward.
		/// </summary>
		private Vector2[] pieceGlidPositions;
		private Vector3[] mazePositions;
		private GameObject[] mazeObjects;
		private GameObject[] pieceObjects;
		private bool useMovingAnimation = false;
		private bool useSteppingAnimation = false;
		/// <summary>
		/// Grid offset still left to animate. Update shrinks it toward zero.
		/// </summary>
		Vector2 glidDiffToMovePiece;
		private bool isAnsSumitted = false;
		float tileSideSize;
		float defaultTileSlideSize;
		Vector3 defaultTileObjectScale;
		/// <summary>
		/// Direction of the last successful move, so Back can undo it.
		/// </summary>
		int beforeDirection;



		void Awake()
		{
			LoadPrefab();
		}

		/// <summary>
		/// Uses the serialized objects directly as prefabs. Sorting orders make tiles (1) draw
		/// beneath goal and needle markers (2).
		/// </summary>
		void LoadPrefab()
		{
			tilePrefab = tile;
			needlePrefab = needle;
			goalPrefab = goal;
			piecePrefab = piece;

			tilePrefab.GetComponent<SpriteRenderer>().sortingOrder = 1;
			needlePrefab.GetComponent<SpriteRenderer>().sortingOrder = 2;
			goalPrefab.GetComponent<SpriteRenderer>().sortingOrder = 2;

			pieceSpriteWhenStepping0 = new Sprite[pieceImageCount];
			pieceSpriteWhenStepping1 = new Sprite[pieceImageCount];
			pieceSpriteWhenMoving = new Sprite[pieceImageCount];
			pieceSpriteWhenDamaged = new Sprite[pieceImageCount];
			// Sprite set i belongs to maze i. Suffixes 1 and 2 are the stepping frames, 3 the
			// moving or goal frame, and 4 the damaged frame.
			for (int i = 0; i < pieceImageCount; i++)
			{
				string imgName = "player" + (i + 1) + "_";
				pieceSpriteWhenStepping0[i] = atlas.GetSprite($"{imgName}1");
				pieceSpriteWhenStepping1[i] = atlas.GetSprite($"{imgName}2");
				pieceSpriteWhenMoving[i] = atlas.GetSprite($"{imgName}3");
				pieceSpriteWhenDamaged[i] = atlas.GetSprite($"{imgName}4");
			}

			// Native tile width and scale. SetMazeSizeAndPositions rescales tiles against these to
			// fit the computed tile size.
			defaultTileSlideSize = tilePrefab.GetComponent<Renderer>().bounds.size.x;
			defaultTileObjectScale = tilePrefab.transform.localScale;
		}

		void Update()
		{
			// Freezes all animation once a result is reached, so damaged or goal sprites stay in
			// place.
			if (isAnsSumitted)
			{
				return;
			}
			// Because this is an else-if, a slide frame is skipped on every 10th frame while
			// stepping is on. Example: frame 10 gives 10/10 = 1, which is odd, so stepping frame 1
			// is shown; frame 20 shows frame 0.
			if (useSteppingAnimation && Time.frameCount % framCountForStepping == 0)
			{
				bool isFirstImage = Time.frameCount / framCountForStepping % 2 == 0;
				var nextSprites = isFirstImage ? pieceSpriteWhenStepping0 : pieceSpriteWhenStepping1;
				SetEachPieceSprite(nextSprites);
			}
			else if (useMovingAnimation)
			{
				// Example with tileSideSize 1 and offset (1,0): each frame moves 0.2 and scales
				// the remainder by 0.8. On the last frame diffNorm is below the step, so diffRate
				// becomes 0, and the next frame sees a norm of exactly 0 and handles arrival.
				Vector2 diff = tileSideSize * glidDiffToMovePiece;
				float diffNorm = (float)System.Math.Sqrt(diff.x * diff.x + diff.y * diff.y);
				if (diffNorm == 0)
				{
					glidDiffToMovePiece = Vector2.zero;
					useMovingAnimation = false;
					StartCoroutine(OnArriveAnotherTile());
					useSteppingAnimation = true;
				}
				else
				{
					float movingGridDiff = tileSideSize * movingGridDiffPerFrame;
					float movingDiff = diffNorm < movingGridDiff ? diffNorm : movingGridDiff;
					float movingRate = movingDiff / diffNorm;

					// Moves by the grid fraction, not world units, because MoveAllPieceObjects
					// multiplies by tileSideSize itself.
					MoveAllPieceObjects(glidDiffToMovePiece * movingRate);

					float diffRate = (diffNorm - movingDiff) / diffNorm;
					glidDiffToMovePiece *= diffRate < 0 ? 0 : diffRate;
				}
			}
		}

		public override void LoadQuestion(Dictionary<string, object> question)
		{
			base.LoadQuestion(question);
			Debug.Log(question["name"]);
			// "maze" is a list of mazes, and each maze is a list of row strings.
			var maze = question["maze"] as IList;
			DestroyPreviousObjects();

			int mazeCount = maze.Count;
			isAnsSumitted = false;
			// Resets flags so that a question loaded during a move or after a result starts idle.
			useMovingAnimation = false;
			useSteppingAnimation = false;

			cellTypeTable = new Dictionary<string, CellType>();
			pieceGlidPositions = new Vector2[mazeCount];
			mazeObjects = new GameObject[mazeCount];
			pieceObjects = new GameObject[mazeCount];

			// divide maze info
			int maxHeight = 0;
			int maxWidth = 0;
			for (int mazeNumber = 0; mazeNumber < mazeCount; mazeNumber++)
			{
				var mazeInfo = maze[mazeNumber] as IList;
				int mazeHeight = mazeInfo.Count;
				int mazeWidth = 0;
				// set cell type
				for (int posy = 0; posy < mazeHeight; posy++)
				{
					string lineInfo = (string)mazeInfo[posy];
					char[] spaces = lineInfo.ToCharArray();
					// Rows may differ in length. The widest row sets the maze width, and shorter
					// rows simply lack entries for the cells past their end.
					mazeWidth = mazeWidth < spaces.Length ? spaces.Length : mazeWidth;
					for (int posx = 0; posx < spaces.Length; posx++)
					{
						var spaceInfo = spaces[posx];
						LoadSpaceInfo(mazeNumber, posx, posy, spaceInfo);
					}
				}
				maxHeight = maxHeight < mazeHeight ? mazeHeight : maxHeight;
				maxWidth = maxWidth < mazeWidth ? mazeWidth : maxWidth;
			}
			// A single tile size is shared by all mazes, from the largest dimension of any maze.
			// Example: two 5x5 mazes give 4.5 / 5 = 0.9 world units per tile.
			int maxGlidSize = maxWidth < maxHeight ? maxHeight : maxWidth;
			SetMazeSizeAndPositions(mazeCount, maxGlidSize);

			// create maze
			for (int mazeNumber = 0; mazeNumber < mazeCount; mazeNumber++)
			{
				var mazeObject = CreateMazeObject(mazeNumber, maxHeight, maxWidth);
				var pieceObject = CreatePieceObject(mazeNumber);
				// The piece becomes a child of its maze, so destroying the maze also removes it.
				pieceObject.transform.SetParent(mazeObject.transform);

				mazeObjects[mazeNumber] = mazeObject;
				pieceObjects[mazeNumber] = pieceObject;
			}
			useSteppingAnimation = true;
		}

		private void DestroyPreviousObjects()
		{
			// The null checks cover the first load, before any arrays exist.
			for (int i = 0; mazeObjects != null && i < mazeObjects.Length; i++)
			{
				Destroy(mazeObjects[i]);
			}
			for (int i = 0; pieceObjects != null && i < pieceObjects.Length; i++)
			{
				Destroy(pieceObjects[i]);
			}
		}

		// y is reversed
		void LoadSpaceInfo(int mazeNumber, int posx, int posy, char spaceInfo)
		{
			if (spaceInfo == 's')
			{
				pieceGlidPositions[mazeNumber] = new Vector2(posx, posy);
			}
			else if (spaceInfo == '-')
			{
				return;
			}
			CellType type = ToEnum(spaceInfo);
			var key = GetKey(mazeNumber, posx, posy);
			cellTypeTable.Add(key, type);
		}

		CellType ToEnum(char spaceInfo)
		{
			switch (spaceInfo)
			{
				case 'g':
					return CellType.Goal;
				case 'n':
					return CellType.Needle;
				case '.':
				case 's':
					return CellType.Empty;
				default:
					return CellType.Empty;
			}
		}

		string GetKey(int mazeNumber, int posx, int posy)
		{
			// Example: maze 1, x 3, y 0 gives "1-3-0". The separators keep multi-digit values from
			// colliding.
			return string.Empty + mazeNumber + '-' + posx + '-' + posy;
		}

		void SetMazeSizeAndPositions(int numOfMaze, int maxGlidSize)
		{
			// A count above four falls back to a side of 10. mazePositions then keeps its default
			// zero vectors, and only a log is written.
			float sideSize = numOfMaze - 1 < mazeSideSizeTemplate.Length ? mazeSideSizeTemplate[numOfMaze - 1] : 10f;
			tileSideSize = sideSize / maxGlidSize;

			var sizeRate = tileSideSize / defaultTileSlideSize;
			tileObjectScale = new Vector3(sizeRate * defaultTileObjectScale.x, sizeRate * defaultTileObjectScale.y, defaultTileObjectScale.z);
			cellTypedObjectScale = new Vector3(tileObjectScale.x * 1, tileObjectScale.y * 1, tileObjectScale.z * 1);

			mazePositions = new Vector3[numOfMaze];
			if (numOfMaze - 1 < mazePositionsTemplate.Length)
			{
				mazePositionsTemplate[numOfMaze - 1].CopyTo(mazePositions, 0);
				for (int i = 0; i < mazePositions.Length; i++)
				{
					// Shifts each anchor by half a tile, so the anchor is the outer corner of the
					// first tile rather than its centre.
					mazePositions[i].x += tileSideSize / 2;
					mazePositions[i].y -= tileSideSize / 2;
				}
			}
			else
			{
				Debug.Log($"mazePositions is not defined for maze-size {numOfMaze}");
			}
		}

		Vector3 GetTilePositionFromGlidPos(int mazeNumber, int glidx, int glidy) // y is reversed
		{
			Vector3 initPos = mazePositions[mazeNumber];
			// Screen y is subtracted because grid rows grow downward.
			return new Vector3(initPos.x + glidx * tileSideSize, initPos.y - glidy * tileSideSize, initPos.z);
		}

        public void OnClickButton(int direction )
        {
        	// Input is ignored while a slide is in progress or after a result.
        	if (useMovingAnimation || isAnsSumitted)
        	{
        		return;
        	}
        	Vector2 diff = Vector2.zero;
        	switch (direction)
        	{
        		case 0: // left
        			diff.x += -1;
        			break;
        		case 1: // up
        			// Up is -1 because row indices increase downward.
        			diff.y += -1;
        			break;
        		case 2: // right
        			diff.x += 1;
        			break;
        		case 3: // down
        			diff.y += 1;
        			break;
        		default:
        			break;
        	}
        	// Positions are committed before the slide starts, so OnArriveAnotherTile reads the
        	// destination cells.
        	if (MoveAllPieceGlidPositionsIfPossible(diff))
        	{
        		AudioManager.Instance.PlaySE(Const.AudioName.SE_MEIROBUTTON, false);
        		
        		glidDiffToMovePiece = diff;
        		useMovingAnimation = true;
        		beforeDirection = direction;
        	}
        }

        // note: updated the glid positions by diff vector
        // return true if success, return false if fail (for example, it pass the wall)
        bool MoveAllPieceGlidPositionsIfPossible(Vector2 diff)
        {
        	// All-or-nothing: if any piece's target cell is missing from the table, no piece
        	// moves. Needle and goal cells are in the table, so moves onto them succeed.
        	Vector2[] candidatePositions = new Vector2[pieceGlidPositions.Length];
        	for (int i = 0; i < pieceGlidPositions.Length; i++)
        	{
        		var nowPos = pieceGlidPositions[i];
        		var nextPos = new Vector2(nowPos.x + diff.x, nowPos.y + diff.y);
        		var key = GetKey(i, (int)nextPos.x, (int)nextPos.y);
        		if (!cellTypeTable.ContainsKey(key))
        		{
        			return false;
        		}
        		candidatePositions[i] = nextPos;
        	}
        	pieceGlidPositions = candidatePositions;
        	return true;
        }

        void MoveAllPieceObjects(Vector2 glidDiff)
        {
        	for (int i = 0; i < pieceObjects.Length; i++)
        	{
        		var initPos = pieceObjects[i].transform.position;
        		var posAdd = tileSideSize * glidDiff;
        		pieceObjects[i].transform.position = new Vector3(initPos.x + posAdd.x, initPos.y - posAdd.y, initPos.z);
        	}
        }

        IEnumerator OnArriveAnotherTile()
        {
        	int onGoal = 0;
        	List<int> arrivedAtNeedle = new List<int>();

        	for (int i = 0; i < pieceObjects.Length; i++)
        	{
        		var posInfo = pieceGlidPositions[i];
        		var key = GetKey(i, (int)posInfo.x, (int)posInfo.y);
        		// A missing cell is treated the same as a needle.
        		if (!cellTypeTable.ContainsKey(key))
        		{
        			arrivedAtNeedle.Add(i);
        		}
        		else
        		{
        			var cellType = cellTypeTable[key];
        			switch (cellType)
        			{
        				case CellType.Goal:
        					onGoal++;
        					break;
        				case CellType.Needle:
        					arrivedAtNeedle.Add(i);
        					break;
        			}
        		}
        	}
        	if (arrivedAtNeedle.Count != 0)
        	{
        		isAnsSumitted = true;
        		// Paired with the Free call at the end of Back.
        		Busy();
        		foreach (var index in arrivedAtNeedle)
        		{
        			SetSprite(pieceObjects[index], pieceSpriteWhenDamaged[index]);
        			StartCoroutine(DeathAnimation(pieceObjects[index]));
        		}
        		// Waits for the shake to finish before reversing the move.
        		yield return new WaitForSeconds(freezeFrame + 0.1f);
        		Back();
        	}
        	else if (onGoal == pieceObjects.Length)
        	{
        		SetEachPieceSprite(pieceSpriteWhenMoving);

        		foreach (var o in pieceObjects)
        		{
        			StartCoroutine(GoalAnimation(o));
        		}

        		isAnsSumitted = true;
        		StartCoroutine(SubmitAns(true));
        	}
        }

        IEnumerator SubmitAns(bool isAnsCorrect)
        {
        	this.OnClickAnswer();
        	yield return SubmitAnswer(isAnsCorrect);
        }

        void Back()
        {
        	// Maps each direction to its opposite (0 left and 2 right, 1 up and 3 down). The
        	// reverse move always succeeds because each piece returns to a cell it came from.
        	int direction = 0;
        	switch (beforeDirection)
        	{
        		case 0:
        			direction = 2;
        			break;
        		case 1:
        			direction = 3;
        			break;
        		case 2:
        			direction = 0;
        			break;
        		case 3:
        			direction = 1;
        			break;
        		default:
        			break;
        	}
        	// Cleared first, because OnClickButton returns early while this flag is set.
        	isAnsSumitted = false;
        	OnClickButton(direction);
        	Free();
        }

        private void SetSprite(GameObject o, Sprite s)
        {
        	o.GetComponent<SpriteRenderer>().sprite = s;
        }

        private void SetEachPieceSprite(Sprite[] sprites)
        {
        	// Relies on sprites having at least as many entries as there are pieces.
        	for (int i = 0; pieceObjects != null && i < pieceObjects.Length; i++)
        	{
        		SetSprite(pieceObjects[i], sprites[i]);
        	}
        }

        GameObject CreateMazeObject(int mazeNumber, int maxHeight, int maxWidth)
        {
        	GameObject mazeObject = new GameObject();
        	mazeObject.name = "maze" + mazeNumber;
        	mazeObject.layer = LayerMask.NameToLayer("Game");

        	Vector3 initPos = mazePositions[mazeNumber];
        	mazeObject.transform.position = initPos;
        	// mazeObject is created at its anchor. The tiles below are placed by world position
        	// and then parented to it.
        	mazeObject.transform.SetParent(gameObject.transform);

        	// Toggled once per placed tile, so skipped cells do not break the alternation. When
        	// maxHeight is even, the extra flip at each row end offsets the next row. Example: a
        	// full 4x4 grid gives row 0 as 1,2,1,2 and row 1 starting with 2.
        	bool isOdd = true;
        	for (int y = 0; y < maxHeight; y++)
        	{
        		for (int x = 0; x < maxWidth; x++)
        		{
        			string key = GetKey(mazeNumber, x, y);
        			if (!cellTypeTable.ContainsKey(key))
        			{
        				continue;
        			}
        			var cellType = cellTypeTable[key];
        			var pos = GetTilePositionFromGlidPos(mazeNumber, x, y);

        			var tileObject = GameObject.Instantiate(tilePrefab, pos, Quaternion.identity);
        			tileObject.GetComponent<SpriteRenderer>().color = isOdd ? tileColors1[mazeNumber] : tileColors2[mazeNumber];
        			isOdd = !isOdd;
        			tileObject.name = "x" + x + " y" + y;
        			tileObject.transform.SetParent(mazeObject.transform);
        			tileObject.transform.localScale = tileObjectScale;

        			GameObject cellTypedObject = null;
        			switch (cellType)
        			{
        				case CellType.Goal:
        					cellTypedObject = GameObject.Instantiate(goalPrefab, pos, Quaternion.identity);
        					cellTypedObject.name = "goal";
        					break;
        				case CellType.Needle:
        					cellTypedObject = GameObject.Instantiate(needlePrefab, pos, Quaternion.identity);
        					cellTypedObject.name = "needle";
        					break;
        			}

        			if (cellTypedObject != null)
        			{
        				cellTypedObject.transform.SetParent(mazeObject.transform);
        				cellTypedObject.transform.localScale = cellTypedObjectScale;
        			}
        		}
        		if (maxHeight % 2 == 0)
        		{
        			isOdd = !isOdd;
        		}
        	}

        	return mazeObject;
        }

        /// <summary>
        /// Placed in world space here, and later parented to its maze by LoadQuestion.
        /// </summary>
        GameObject CreatePieceObject(int mazeNumber)
        {
        	var initPos = pieceGlidPositions[mazeNumber];
        	int posx = (int)initPos.x;
        	int posy = (int)initPos.y; // y is reversed
        	var pos = GetTilePositionFromGlidPos(mazeNumber, posx, posy);
        	var pieceObject = GameObject.Instantiate(piecePrefab, pos, Quaternion.identity);
        	SetSprite(pieceObject, pieceSpriteWhenStepping0[mazeNumber]);
        	pieceObject.transform.localScale = cellTypedObjectScale;
        	return pieceObject;
        }

        IEnumerator GoalAnimation(GameObject go)
        {
        	AudioManager.Instance.PlaySE(Const.AudioName.SE_TWINMAZE_GOAL, false);
        	// Bounces twice, 0.3 up and 0.3 down, with each half taking 0.2 s.
        	for (int i = 0; i < 2; i++)
        	{
        		iTween.MoveBy(go, iTween.Hash("y", 0.3f, "time", movingGridDiffPerFrame, "easetype", iTween.EaseType.easeOutCubic));
        		yield return new WaitForSeconds(movingGridDiffPerFrame);
        		iTween.MoveBy(go, iTween.Hash("y", -0.3f, "time", movingGridDiffPerFrame, "easetype", iTween.EaseType.easeInCubic));
        		yield return new WaitForSeconds(movingGridDiffPerFrame);
        	}
        }

        IEnumerator DeathAnimation(GameObject go)
        {
        	AudioManager.Instance.PlaySE(Const.AudioName.SE_TWINMAZE_MISS, false);
        	// The shake runs for freezeFrame seconds. The coroutine itself only yields one frame.
        	iTween.ShakePosition(go, iTween.Hash("x", 0.1f, "y", 0.1f, "time", freezeFrame));
        	yield return null;
        }
	}
}
