/*
 * Runs one question of a block-fitting puzzle: it picks the board and block for the level, paints
 * board and block cells from the question's lists, and places both in random orientations. The
 * player turns and mirrors the block with buttons animated by iTween, then drags it onto the
 * board. Each drop starts CheckAnswer, which maps every visible block cell to the board cell under
 * it and compares colors. A full match submits a correct answer and locks the buttons until the
 * next LoadQuestion, while any mismatch or overhang sends the block home. Button references and
 * the answering flag are static so the drag handler can reach them.
 */
namespace Games.FitTheColorfulBlocks
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using UnityEngine;
    using UnityEngine.UI;
    
    public class FitBlocksController_Colorful : IGameController
    {
        [SerializeField] private GameObject backgroundBoard;
        [SerializeField] private GameObject nineBoard;
        [SerializeField] private GameObject nineBlock;
        [SerializeField] private GameObject sixteenBoard;
        [SerializeField] private GameObject sixteenBlock;
        [SerializeField] private GameObject twentyfiveBoard;
        [SerializeField] private GameObject twentyfiveBlock;
        [SerializeField] private GameObject thirtysixBoard;
        [SerializeField] private GameObject thirtysixBlock;
        [SerializeField] private GameObject gameCanvas;
    	/// <summary>
    	/// These are static and filled in Awake, so the static DisableButtons and EnableButtons
    	/// only work after this controller has awoken.
    	/// </summary>
    	private static Button rotateButtonLeft = null;
        private static Button rotateButtonRight = null;
        private static Button flipButton = null;
    
        private float blockRotationZ;
        private float blockRotationY;
    
        private GameObject[] pieces;
        private bool isFlipped;
        /// <summary>
        /// One entry per board cell, true when the question marks it 1; CheckAnswer indexes it by
        /// the number in the cell's name minus one.
        /// </summary>
        private bool[] isBoColoredList;
        private bool[] isColoredBlockList;
        private bool[] isCheckColoredList;
        private bool blocktoCheckColored;
        private GameObject activeBlock;
        private GameObject activeBoard;
        /// <summary>
        /// Count of Rotator coroutines still animating; the flip button comes back only when it
        /// drops to zero.
        /// </summary>
        private static int rotatingTimes = 0;
        /// <summary>
        /// Set while a correct answer is being submitted, and read by the drag handler to refuse
        /// new drags.
        /// </summary>
        private static bool isAnswering;
        private readonly int correctPoints = 30;
        private bool firstQuestion = true;

        private Sprite currentBlSprite;
        private Sprite currentBoSprite;
	    /// <summary>
	    /// Lets the default level case skip restarting blocks the first time it runs.
	    /// </summary>
	    private bool isFirstlv99 = true;

        private void Awake()
        {
        	rotateButtonLeft = GameObject.Find("RotateButtonLeft").GetComponent<Button>();
            rotateButtonRight = GameObject.Find("RotateButtonRight").GetComponent<Button>();
            flipButton = GameObject.Find("FlipButton").GetComponent<Button>();
        	currentBlSprite = Resources.Load(
                Const.DirPath.GAMEASSETS_DIR_PATH +
                "FittheColorfulBlocks/onaziironikasaneyou_red",
                typeof(Sprite)) as Sprite;
		    currentBoSprite = Resources.Load(
                Const.DirPath.GAMEASSETS_DIR_PATH +
                "FittheColorfulBlocks/onaziironikasaneyou_red",
                typeof(Sprite)) as Sprite;
        }
    
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);
    
            // Order matters: ChangePieces picks activeBoard and activeBlock, LoadPieces collects
            // that board's cells, and makeBoard and makeBlock then index into them.
            ChangePieces(System.Convert.ToInt32(nextQuestion["level"]));
            LoadPieces();
            makeBoard(question);
    
            // ==== make first block ====
            makeBlock(question);
            // isAnswering must be cleared before EnableButtons, which does nothing while it is
            // set.
            isAnswering = false;
			rotatingTimes = 0;
			EnableButtons();
        }
    
        public void ChangePieces(int levelNum)
        {
            // The SetActive calls show the nine pair for levels up to 15, sixteen for exactly 30,
            // twentyfive for exactly 50 and thirtysix above 50. The switch separately picks the
            // pair the rest of the controller works on; for example, level 99 both shows and uses
            // thirtysix.
            nineBoard.SetActive(levelNum <= 15);
            nineBlock.SetActive(levelNum <= 15);
            
            sixteenBlock.SetActive(levelNum == 30);
            sixteenBoard.SetActive(levelNum == 30);
    
            twentyfiveBlock.SetActive(levelNum == 50);
            twentyfiveBoard.SetActive(levelNum == 50);
    
            thirtysixBlock.SetActive(levelNum > 50);
            thirtysixBoard.SetActive(levelNum > 50);
    
            switch (levelNum)
            {
                case 5:
                case 10:
                case 15:
                    activeBoard = nineBoard;
                    activeBlock = nineBlock;
				    currentBlSprite = Resources.Load(
                        Const.DirPath.GAMEASSETS_DIR_PATH +
                        "FittheColorfulBlocks/onaziironikasaneyou_blue",
                        typeof(Sprite)) as Sprite;
				    currentBoSprite = Resources.Load(
                        Const.DirPath.GAMEASSETS_DIR_PATH +
                        "FittheColorfulBlocks/onaziironikasaneyou_blue",
                        typeof(Sprite)) as Sprite;
                    break;
                case 30:
                    activeBoard = sixteenBoard;
                    activeBlock = sixteenBlock;
				    currentBlSprite = Resources.Load(
                        Const.DirPath.GAMEASSETS_DIR_PATH +
                        "FittheColorfulBlocks/onaziironikasaneyou_blue",
                        typeof(Sprite)) as Sprite;
				    currentBoSprite = Resources.Load(
                        Const.DirPath.GAMEASSETS_DIR_PATH +
                        "FittheColorfulBlocks/onaziironikasaneyou_blue",
                        typeof(Sprite)) as Sprite;
                    break;
                case 50:
                    activeBoard = twentyfiveBoard;
                    activeBlock = twentyfiveBlock;
				    currentBlSprite = Resources.Load(
                        Const.DirPath.GAMEASSETS_DIR_PATH +
                        "FittheColorfulBlocks/onaziironikasaneyou_blue",
                        typeof(Sprite)) as Sprite;
				    currentBoSprite = Resources.Load(
                        Const.DirPath.GAMEASSETS_DIR_PATH +
                        "FittheColorfulBlocks/onaziironikasaneyou_blue",
                        typeof(Sprite)) as Sprite;
                    break;
                case 70:
                    activeBoard = thirtysixBoard;
                    activeBlock = thirtysixBlock;
				    currentBlSprite = Resources.Load(
                        Const.DirPath.GAMEASSETS_DIR_PATH +
                        "FittheColorfulBlocks/onaziironikasaneyou_blue",
                        typeof(Sprite)) as Sprite;
				    currentBoSprite = Resources.Load(
                        Const.DirPath.GAMEASSETS_DIR_PATH +
                        "FittheColorfulBlocks/onaziironikasaneyou_blue",
                        typeof(Sprite)) as Sprite;
                    break;
                default:
                    activeBoard = thirtysixBoard;
                    activeBlock = thirtysixBlock;
				    currentBlSprite = Resources.Load(
                        Const.DirPath.GAMEASSETS_DIR_PATH +
                        "FittheColorfulBlocks/onaziironikasaneyou_blue",
                        typeof(Sprite)) as Sprite;
				    currentBoSprite = Resources.Load(
                        Const.DirPath.GAMEASSETS_DIR_PATH +
                        "FittheColorfulBlocks/onaziironikasaneyou_blue",
                        typeof(Sprite)) as Sprite;
                    // In the default case the first pass only clears the flag. Later passes
                    // Restart each block cell so it returns home and can be dragged again.
                    if (isFirstlv99)
                    {
						isFirstlv99 = false;
                    }
                    else
                    {
                        foreach (Transform child in activeBlock.transform)
                        {
                            if (child.tag != "block")
                            {
                                continue;
                            }
                            BlockMoveHandler_Colorful blockMoveHandler = child.gameObject.GetComponent<BlockMoveHandler_Colorful>();
                            blockMoveHandler.Restart();
                        }
                        break;
                    }
                    break;
            }
            // Start initializes a handler only once. On the first visit this records each cell's
            // home position and clears the shared drag state; on later visits it changes nothing.
            foreach (Transform child in activeBlock.transform)
            {
                if (child.tag != "block")
                {
                    continue;
                }
                BlockMoveHandler_Colorful blockMoveHandler = child.gameObject.GetComponent<BlockMoveHandler_Colorful>();
                blockMoveHandler.Start();
            }
        }
    
        private void LoadPieces()
        {
            int i = 0;
            // The array is sized to all children but stores only Piece-tagged ones, so trailing
            // slots may stay null; CheckAnswer skips those.
            pieces = new GameObject[activeBoard.transform.childCount];
            foreach (Transform piece in activeBoard.transform)
            {
                if (piece.tag == "Piece")
                {
                    pieces[i++] = piece.gameObject;
                }
            }
        }
    
        private void makeBoard(Dictionary<string, object> question)
        {
            backgroundBoard.transform.localRotation = Quaternion.identity;
            backgroundBoard.transform.Rotate(new Vector3(0f, 0f, (float)RandomRotationZ()));
    
            List<object> board = question["board"] as List<object>;
    
            isBoColoredList = new bool[board.Count];
    
            // Cells are styled by child order as pieces[i], while CheckAnswer reads
            // isBoColoredList by the number in the piece name. The two agree only when the Piece
            // children appear in order Piece1, Piece2, and so on.
            for (int i = 0; i < board.Count; i++)
            {
                int isBoColored = System.Convert.ToInt16(board[i]);
                isBoColoredList[i] = isBoColored == 1;
                GameObject go = pieces[i];
                // Reset clears the static isAnyDropped flag shared by all grid cells.
                go.GetComponent<GridHandler_Colorful>().Reset();
                if (isBoColored == 1)
                {
                    Image img = go.GetComponentInChildren<Image>();
                    // Board cells are drawn half transparent (alpha 128 of 255) whatever their
                    // color.
                    img.color = new Color32(255, 255, 255, 128);
                    img.sprite = currentBoSprite;
                }
                else
                {
                    Image img = go.GetComponentInChildren<Image>();
                    img.color = new Color32(255, 255, 255, 128);
                    img.sprite =  Resources.Load(
                        Const.DirPath.GAMEASSETS_DIR_PATH +
                        "FittheColorfulBlocks/onaziironikasaneyou_red",
                        typeof(Sprite)) as Sprite;
                }
            }
    
            Debug.LogWarning(question["name"]);
        }
    
        private void makeBlock(Dictionary<string, object> question)
        {
            blockRotationZ = RandomRotationZ();
            blockRotationY = RandomRotationY();
            // isFlipped follows the random Y turn so Rotate can swap directions on a mirrored
            // block.
            if (blockRotationY == 180f) { isFlipped = true; }
            else { isFlipped = false; }
            activeBlock.transform.localRotation = Quaternion.identity;
            activeBlock.transform.Rotate(new Vector3(0f, blockRotationY, blockRotationZ));
    
            List<object> block = question["block"] as List<object>;
    
            for (int i = 0; i < block.Count; i++)
            {
                // Each entry i drives two objects, Block{i+1} and Block{i+1} (1); for i = 0 these
                // are Block1 and Block1 (1). A value of 0 hides both, 2 gives them the blue
                // sprite, and any other nonzero value gives the red one.
                Transform tmp = activeBlock.transform.Find("Block" + (i + 1));
                BlockMoveHandler_Colorful blockMoveHandler = tmp.gameObject.GetComponent<BlockMoveHandler_Colorful>();
                blockMoveHandler.Restart();
                int isColored = System.Convert.ToInt16(block[i]);
                tmp.gameObject.SetActive(isColored != 0);
                Transform tmp1 = activeBlock.transform.Find("Block" + (i + 1) + " (1)");
                BlockMoveHandler_Colorful blockMoveHandler1 = tmp1.gameObject.GetComponent<BlockMoveHandler_Colorful>();
                blockMoveHandler1.Restart();
                tmp1.gameObject.SetActive(isColored != 0);
                int isBlue = System.Convert.ToInt16(block[i]);
                if (isBlue == 2)
                {
                    Image img = tmp.GetComponentInChildren<Image>();
                    Image img1 = tmp1.GetComponentInChildren<Image>();
                    img.sprite = currentBlSprite;
                    img1.sprite = currentBlSprite;
                    // While the mouse button is held, the blue cells are drawn at alpha 100
                    // instead of fully opaque.
                    if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0))
                    {
                        img.color = new Color32(255,255,255,100);
                        img1.color = new Color32(255,255,255,100);
                    }
                    else
                    {
                        img.color = new Color32(255,255,255,255);
                        img1.color = new Color32(255,255,255,255);
                    }
                }
                else
                {
                    // The true argument also searches inactive objects, which is needed because a
                    // 0 entry has just deactivated these cells.
                    Image img = tmp.GetComponentInChildren<Image>(true);
                    img.color = new Color32(255,255,255,255);
                    img.sprite = Resources.Load(
                        Const.DirPath.GAMEASSETS_DIR_PATH +
                        "FittheColorfulBlocks/onaziironikasaneyou_red",
                        typeof(Sprite)) as Sprite;
                    Image img1 = tmp1.GetComponentInChildren<Image>(true);
                    img1.color = new Color32(255,255,255,255);
                    img1.sprite = Resources.Load(
                        Const.DirPath.GAMEASSETS_DIR_PATH +
                        "FittheColorfulBlocks/onaziironikasaneyou_red",
                        typeof(Sprite)) as Sprite;
                }
            }
        }
    
        private int RandomRotationZ()
        {
            int[] rotationZList = { 0, 90, 180, 270 };
            // Random.Range with ints excludes the upper bound, so any of the four angles can come
            // back.
            return rotationZList[Random.Range(0, rotationZList.Length)];
        }
    
        private int RandomRotationY()
        {
            int[] rotationYList = { 0, 180 };
            return rotationYList[Random.Range(0, rotationYList.Length)];
        }

        /// <summary>
        /// Runs synchronously inside GridHandler_Colorful.OnDrop until SubmitAnswer, so a failing
        /// check restarts the block before OnEndDrag runs. The dragged cell and its active
        /// block-tagged children, which OnBeginDrag reparented under it, are each matched to a
        /// board piece by 5-unit position buckets.
        /// </summary>
        public IEnumerator CheckAnswer()
        {
            Transform block = BlockMoveHandler_Colorful.ActiveBlock().transform;
            Image blockcolored = block.GetComponentInChildren<Image>();
            List<Transform> toCheck = new List<Transform>() { block };
            List<Image> toCheckColored = new List<Image>() { blockcolored };
            foreach (Transform blockPiece in block.transform)
            {
                if (blockPiece.gameObject.activeInHierarchy) {
                    if (blockPiece.tag == "block")
                    {
                        toCheck.Add(blockPiece);
                    }
                }
            }
            
            foreach (Transform blockpiece in toCheck)
            {
                float blockPosX = blockpiece.position.x;
                float blockPosY = blockpiece.position.y;
                bool hitSomething = false;
                Image blockpieceColored = blockpiece.GetComponentInChildren<Image>();
                // Blue is decided by reference equality with currentBlSprite, the sprite makeBlock
                // gave to value-2 cells.
                if (blockpieceColored.sprite == currentBlSprite)
                {
                    blocktoCheckColored = true;
                }
                else
                {
                    blocktoCheckColored = false;
                }
                foreach (GameObject piece in pieces)
                {
                    if (piece == null) { continue; }
                    if (Rounder(blockPosX) == Rounder(piece.transform.position.x)) {
                        if (Rounder(blockPosY) == Rounder(piece.transform.position.y)) {
                            // ==== piece detected ====
                            int num = getPieceNum(piece.name);
                            // XOR is true when exactly one side is colored, such as a blue cell
                            // over a plain board cell or a red cell over a colored one; either
                            // case sends the block home.
                            if (isBoColoredList[num - 1] ^ blocktoCheckColored)
                            {
                                BlockMoveHandler_Colorful blockMoveHandler = block.gameObject.GetComponent<BlockMoveHandler_Colorful>();
                                blockMoveHandler.Restart();
                                yield break;
                            }
                            hitSomething = true;
                            break;
                        }
                    }
                }
                // A cell that lands over no board piece, as when the block hangs off the board,
                // also fails.
                if (!hitSomething)
                {
                    BlockMoveHandler_Colorful blockMoveHandler = block.gameObject.GetComponent<BlockMoveHandler_Colorful>();
                    blockMoveHandler.Restart();
                    yield break;
                }
            }
            // Reached only when every checked cell matched; isAnswering then keeps EnableButtons
            // from turning the buttons back on until the next LoadQuestion.
            OnClickAnswer();
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PIECE, false);
            isAnswering = true;
            DisableButtons();
            yield return SubmitAnswer(true, null);
        }

        private int Rounder(float num)
        {
            // Floors to the nearest lower multiple of 5: 12.3 gives 10 and -0.2 gives -5, so
            // positions in the same 5-unit band compare equal.
            return 5 * (int)System.Math.Floor(num / 5);
        }

        public static bool IsAnswering()
        {
            return isAnswering;
        }

        private int getPieceNum(string name)
        {
            // Takes the digits after Piece, so Piece12 gives 12; a name without that pattern
            // yields an empty string and int.Parse throws.
            string strNumber = Regex.Match(name, @"Piece([0-9]+)").Groups[1].Value;
            return int.Parse(strNumber);
        }
    
        public void Rotate(bool left)
        {
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_KAITEN, false);
            // When the block is mirrored, the requested direction is swapped before Rotator
            // starts.
            if (isFlipped) { left = !left; }
            StartCoroutine("Rotator", left);
        }
    
        public IEnumerator Rotator(bool left)
        {
            if (left)
            {
                blockRotationZ += 90;
            }
            else
            {
                blockRotationZ -= 90;
                }
    
            // Wraps at a full turn: from 270, turning left gives 360, which resets to 0.
            if (blockRotationZ <= -360 || blockRotationZ >= 360)
            {
                blockRotationZ = 0f;
            }
            // Overlapping rotations each count up here and down after their wait. With two quick
            // clicks the first to finish leaves 1, and only the second re-enables the flip button.
            rotatingTimes++;
            flipButton.interactable = false;
            // Absolute target angle in z over 0.8 s, matching the wait below.
            iTween.RotateTo(activeBlock, iTween.Hash(
                "z", blockRotationZ,
                "time", .8f
            ));
            yield return new WaitForSeconds(.8f);
            if (--rotatingTimes == 0 && !BlockMoveHandler_Colorful.IsDragging())
            {
                flipButton.interactable = true;
            }
        }
    
        public void Flip()
        {
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_KAITEN, false);
            StartCoroutine("Flipper");
        }
    
        public IEnumerator Flipper()
        {
            // Steps through 0, -180, then -360, which resets to 0, so the local Y angle toggles
            // between facing and mirrored.
            blockRotationY -= 180;
            if (blockRotationY <= -360)
            {
                blockRotationY = 0f;
            }
    
            isFlipped = !isFlipped;
            
            rotateButtonLeft.interactable = false;
            rotateButtonRight.interactable = false;
            flipButton.interactable = false;
            iTween.RotateTo(activeBlock, iTween.Hash(
                "y", blockRotationY,
                "islocal", true,
                "time", .4f
            ));
            yield return new WaitForSeconds(.4f);
            // The buttons stay off if a drag began during the animation; OnEndDrag turns them back
            // on through EnableButtons.
            if (!BlockMoveHandler_Colorful.IsDragging()) {
                rotateButtonLeft.interactable = true;
                rotateButtonRight.interactable = true;
                flipButton.interactable = true;
            }
        }
    
        public static void DisableButtons()
        {
            rotateButtonLeft.interactable = false;
            rotateButtonRight.interactable = false;
            flipButton.interactable = false;
        }
    
        public static void EnableButtons()
        {
            // A no-op while isAnswering, so drags that end after a correct answer do not reopen
            // the buttons.
            if (isAnswering)
            {
                return;
            }
            rotateButtonLeft.interactable = true;
            rotateButtonRight.interactable = true;
            flipButton.interactable = true;
        }
    }
}
