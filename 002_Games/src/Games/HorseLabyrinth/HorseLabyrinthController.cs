/*
 * Runs a knight-move puzzle on square boards of seven sizes. LoadQuestion picks the board with
 * ChangeBoard, shows or hides squares from the question's "board" list and places the knight and
 * goal. ChangeMasu then names every active square one knight move away "green" and shows its hint.
 * Update polls OnClick each frame: clicking a green square hides the old square, animates a sprite
 * over two legs through MoveKnight and iTween callbacks, moves the knight and recomputes.
 * addVelocity submits once when the knight reaches the goal, guarded by the static getScore;
 * isInited and isMoving are short timed flags.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;

namespace Games.HorseLabyrinth{
	public class horseLabyrinthController : IGameController {


		[SerializeField] private GameObject TUTORIALObject;
		[SerializeField] private Transform spwainPoint;

		[SerializeField] private int mapx;
		[SerializeField] private int mapy;
		[SerializeField] private Vector3 KnightStartPos;
		[SerializeField] private Vector3 FinalObjectStartPos;
		[SerializeField] private GameObject KnightObj ;
		[SerializeField] private GameObject FinalObject;
		[SerializeField] private Sprite hintImage;
		/// <summary>
		/// Index 0 holds the knight's logical position, 1 the goal, and 2 the sprite that iTween
		/// animates and the tutorial is parented to; ChangeBoard scales all three per level.
		/// </summary>
		[SerializeField] private GameObject[] KnightAndFinal;
		/// <summary>
		/// Seven board containers, index 0 to 6 for levels 1 to 7; level 0 reuses index 2.
		/// </summary>
		[SerializeField] private GameObject[] masuManager;
		/// <summary>
		/// Squares of one board size, in the same order as the question's "board" list, so
		/// LoadQuestion's index j addresses both.
		/// </summary>
		[SerializeField] private GameObject[] masues3x3;
		[SerializeField] private GameObject[] masues4x4;
		[SerializeField] private GameObject[] masues5x5;
		[SerializeField] private GameObject[] masues6x6;
		[SerializeField] private GameObject[] masues7x7;
		[SerializeField] private GameObject[] masues8x8;
		[SerializeField] private GameObject[] masues9x9;
		
		private bool firstQuestion = true;
		/// <summary>
		/// Spacing between square centres on the current board; ChangeMasu multiplies the knight
		/// offsets by it, so it must match the square layout or no square gets marked.
		/// </summary>
		private float beishu;
		private GameObject horse;
		private bool gameOver;
		private bool isMoving; 
		private float time=0.1f;
		private bool isInited;
		private GameObject[] masuesCont;
        /// <summary>
        /// Read by horseLabyrinthTutorial while its trigger overlaps; MoveKnight sets alpha to 0
        /// during a level 0 move and back to 255 after both legs.
        /// </summary>
        public static UnityEngine.Color TUTORIALColor = new UnityEngine.Color(255, 255, 255, 255);
        /// <summary>
        /// The two legs of the animated move: first horizontally to the target column at the
        /// sprite's current height with z of 1, then straight onto the target square.
        /// </summary>
        private Vector3[] wayPos=new Vector3[2];
		/// <summary>
		/// Index of the next wayPos leg, from 0 up to 2.
		/// </summary>
		private int pointi;
		/// <summary>
		/// Square the knight stands on; OnClick disables it when the knight leaves, so visited
		/// squares drop out of the board.
		/// </summary>
		private GameObject touchedMasu;
        /// <summary>
        /// Static fields keep their values across scene loads and controller instances; getScore is
        /// cleared when the next question loads.
        /// </summary>
        private static int[] startPos = new int[2];
        private int questionLevel;
        private static bool getScore = false;

		private static int roundMoves = 0;
		private static int bestMoves = 0;
		/// <summary>
		/// Clicks are polled every frame until a solved board sets getScore, and input stays off
		/// until LoadNextLevel clears it.
		/// </summary>
		void Update(){
			time += Time.deltaTime;
			if(time>1){
				time = 0.1f;
			} 

				if(!getScore){
					OnClick();
				}
        }

        /// <summary>
        /// addVelocity checks the knight's position as soon as it starts, so a move onto the goal
        /// submits before the squares are relabelled.
        /// </summary>
        void ChangeMasu(){
			StartCoroutine (addVelocity ());

			foreach (GameObject obj2 in masuesCont) {
				obj2.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = hintImage;

				if (obj2 != null && KnightObj != null) {
					// Unity's Vector3 equality allows only a tiny tolerance, so only squares
					// exactly one knight move away match; e.g. on level 1 with the knight at
					// (0,0,0), a square at (2.73,5.46,0) matches the (1,2) offset times 2.73.
					if (obj2.transform.position == KnightObj.transform.position + new Vector3(1, 2, 0)*beishu
					   || obj2.transform.position == KnightObj.transform.position + new Vector3(2, 1, 0)*beishu
					   || obj2.transform.position == KnightObj.transform.position + new Vector3(2, -1, 0)*beishu
					   || obj2.transform.position == KnightObj.transform.position + new Vector3(1, -2, 0)*beishu
					   || obj2.transform.position == KnightObj.transform.position + new Vector3(-1, -2, 0)*beishu
					   || obj2.transform.position == KnightObj.transform.position + new Vector3(-2, -1, 0)*beishu
					   || obj2.transform.position == KnightObj.transform.position + new Vector3(-2, 1, 0)*beishu
					   || obj2.transform.position == KnightObj.transform.position + new Vector3(-1, 2, 0)*beishu) {
						// Only active squares become "green", the name OnClick requires; the hint
						// child appears after 0.5 s.
						if (obj2.activeSelf) {
							obj2.name = "green";
							StartCoroutine (ActivateGuide (0.5f, obj2.transform.GetChild (0).gameObject));
						} 
					} else {
						// Unreachable squares lose their hint and the "green" name, so a square
						// marked on the previous turn can't be clicked.
						obj2.transform.GetChild (0).gameObject.SetActive (false);
						obj2.name = "masuObj";
					}
				}
		}
	}

		private IEnumerator ActivateGuide(float f, GameObject obj){
			yield return new WaitForSeconds(f);
			// A hint whose delay ends while ChangeisInited's 0.5 s window is still open stays
			// hidden.
			if(!isInited){
				obj.SetActive(true);
				obj.GetComponent<SpriteRenderer>().color = new Color(255,255,255,255);
			}
		}
		private IEnumerator ChangeisInited(){
			isInited = true;
			yield return new WaitForSeconds(0.5f);
			isInited = false;
		}
		/// <summary>
		/// ChangeBoard must run before the loop because it sets masuesCont, which the board list
		/// indexes. A missing "level", "playerPos", "Goal" or "board" key throws from the
		/// dictionary indexer.
		/// </summary>
		public override void LoadQuestion(Dictionary<string, object> question) {
			base.LoadQuestion(question);
            questionLevel = System.Convert.ToInt32(question ["level"]);
            ChangeBoard(questionLevel);
			StartCoroutine(ChangeisInited());

			Debug.Log(question["name"]+" lv."+question["level"]);

			int PlayerPos = int.Parse( question["playerPos"].ToString() );

			int goalPos = int.Parse(question["Goal"].ToString()) ;

			// A value of 1 shows the square at that index and 0 hides it; any other value leaves
			// it as it was. Example: playerPos 4 on level 1 puts the knight on masues3x3[4].
			List<object> list = question["board"] as List<object>;
			for (int j = 0; j < list.Count; j++) {
				int square = System.Convert.ToInt16 (list[j]);
				if (square == 1) {
					masuesCont[j].SetActive(true);
				} else if (square == 0) {
					masuesCont[j].SetActive(false);
				} else {
				}

				if (j == PlayerPos) {
					KnightObj = KnightAndFinal [0];
					KnightObj.transform.position = masuesCont[j].transform.position;
					touchedMasu = masuesCont[j];
				}
				if (j == goalPos) {
					FinalObject = KnightAndFinal [1];
					FinalObject.transform.position = masuesCont[j].transform.position;
				}
			}
            // Starts the animated sprite on the knight's square, since iTween moves it from
            // wherever it currently stands.
            KnightAndFinal[2].transform.position = KnightAndFinal[0].transform.position;


            // getScore has to be cleared before ChangeMasu starts addVelocity, or a flag left set
            // by the last solved question would block both the submission and Update's click
            // polling.
            LoadNextLevel();
            ChangeMasu();
        }

        void LoadNextLevel() {
			gameOver=false;
			getScore = false;
        }

        //マウスが押されたとき(押した瞬間)に実行される
        public void OnClick()
        {
            //左クリックされたら
			if (Input.GetMouseButtonDown(0) && !isMoving)
            {
                // A ray of zero length returns the collider under the pointer, if there is one.
                RaycastHit2D hit2d = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
                if (hit2d.collider != null)
                {
                    GameObject circle = hit2d.collider.GetComponent<SpriteRenderer>().gameObject;
                    if (circle.name == "green")
                    {
						pointi = 0;
						wayPos[0] = new Vector3(hit2d.collider.gameObject.transform.position.x,KnightAndFinal[2].transform.position.y,1);
						wayPos[1] = hit2d.collider.gameObject.transform.position;

						// Disabling the square being left also keeps it out of later checks, since
						// ChangeMasu marks only active squares.
						if(touchedMasu != hit2d.collider.gameObject){
							touchedMasu.gameObject.SetActive(false);
						}

						// The logical knight jumps to the target right after the animation starts,
						// so ChangeMasu's goal test and new hints use the destination while the
						// sprite is still travelling.
						MoveKnight();

						touchedMasu = hit2d.collider.gameObject;
						KnightObj.transform.position = hit2d.collider.gameObject.transform.position;

						ChangeMasu();
					}
				}
			}
        }

		/// <summary>
		/// All boards and the tutorial are hidden first; a level outside 0 to 7 shows no board and
		/// leaves masuesCont and beishu unchanged.
		/// </summary>
		public void ChangeBoard(int level){
			masuManager [0].SetActive (false);
			masuManager [1].SetActive (false);
			masuManager [2].SetActive (false);
			masuManager [3].SetActive (false);
			masuManager [4].SetActive (false);
			masuManager [5].SetActive (false);
			masuManager [6].SetActive (false);
			TUTORIALObject.SetActive(false);

			if(level==1){
				masuesCont = masues3x3;
				beishu=2.73f;
				masuManager [0].SetActive (true);
				KnightAndFinal [0].transform.localScale = new Vector3 (1, 1, 0);
				KnightAndFinal [2].transform.localScale = new Vector3 (1, 1, 0);
				KnightAndFinal [1].transform.localScale = new Vector3 (1, 1, 0);
			}
			else if(level==2){
				masuesCont = masues4x4;
				beishu=1.89f;
				masuManager [1].SetActive (true);
				KnightAndFinal [0].transform.localScale = new Vector3 (0.9f, 0.9f, 0);
				KnightAndFinal [2].transform.localScale = new Vector3 (0.9f, 0.9f, 0);
				KnightAndFinal [1].transform.localScale = new Vector3 (0.8f, 0.8f, 0);
			}
			else if(level==3||level==0){
				if(level==0){ 
					// Parented to the animated sprite, the tutorial follows every move.
					TUTORIALObject.transform.parent = KnightAndFinal[2].transform;
					TUTORIALObject.SetActive(true);
					TUTORIALObject.transform.localPosition = new Vector3(0,0,1);
					TUTORIALObject.transform.localScale = new Vector3(0.71f,0.71f,0f);
				}
				masuesCont = masues5x5;
				beishu=1.47f;
				masuManager [2].SetActive (true);
				KnightAndFinal [0].transform.localScale = new Vector3 (0.8f, 0.8f, 0);
				KnightAndFinal [2].transform.localScale = new Vector3 (0.8f, 0.8f, 0);
				KnightAndFinal [1].transform.localScale = new Vector3 (0.7f, 0.7f, 0);
			}
			else if(level==4){
				masuesCont = masues6x6;
				beishu=1.218f;
				masuManager [3].SetActive (true);
				KnightAndFinal [0].transform.localScale = new Vector3 (0.7f, 0.7f, 0);
				KnightAndFinal [2].transform.localScale = new Vector3 (0.7f, 0.7f, 0);
				KnightAndFinal [1].transform.localScale = new Vector3 (0.6f, 0.6f, 0);
			}
			else if(level==5){
				masuesCont = masues7x7;
				beishu=1.113f;
				masuManager [4].SetActive (true);
				KnightAndFinal [0].transform.localScale = new Vector3 (0.6f, 0.6f, 0);
				KnightAndFinal [2].transform.localScale = new Vector3 (0.6f, 0.6f, 0);
				KnightAndFinal [1].transform.localScale = new Vector3 (0.5f, 0.5f, 0);
			}
			else if(level==6){
				masuesCont = masues8x8;
				beishu=1.008f;
				masuManager [5].SetActive (true);
				KnightAndFinal [0].transform.localScale = new Vector3 (0.5f, 0.5f, 0);
				KnightAndFinal [2].transform.localScale = new Vector3 (0.5f, 0.5f, 0);
				KnightAndFinal [1].transform.localScale = new Vector3 (0.4f, 0.4f, 0);
			}
			else if(level==7){
				masuesCont = masues9x9;
				beishu=0.903f;
				masuManager [6].SetActive (true);
				KnightAndFinal [0].transform.localScale = new Vector3 (0.4f, 0.4f, 0);
				KnightAndFinal [2].transform.localScale = new Vector3 (0.4f, 0.4f, 0);
				KnightAndFinal [1].transform.localScale = new Vector3 (0.3f, 0.3f, 0);
			}
		}

		/// <summary>
		/// getScore is set before the yield, so further calls and Update's polling stop while
		/// SubmitAnswer runs; gameOver follows 0.01 s after that yield.
		/// </summary>
		private IEnumerator addVelocity(){
			if ((FinalObject != null) && KnightObj.transform.position == FinalObject.transform.position ) {			
				if (!getScore) {
					getScore = true;
					yield return SubmitAnswer(true, null);
					yield return new WaitForSeconds(0.01f);
					gameOver = true;
				}	
			}

		}

		/// <summary>
		/// OnClick calls this with pointi at 0, then iTween calls it again by name on
		/// this.gameObject after each leg; the third call, at pointi 2, only restores the tutorial
		/// colour.
		/// </summary>
		void MoveKnight(){
			if(TUTORIALObject!=null&&questionLevel==0){
				TUTORIALColor = new UnityEngine.Color(255, 255, 255, 0);
			}
			if(pointi<2){
				// Each leg blocks clicks for 0.6 s through isMoving, whatever the leg's length at
				// speed 20.
				StartCoroutine(ChangeisMoving());
				iTween.MoveTo (KnightAndFinal[2],iTween.Hash(
						"position",wayPos[pointi],"speed",20f,"easeType","linear",
						"oncomplete","MoveKnight","oncompletetarget", this.gameObject));
				pointi++;
			}else{
				if(questionLevel==0){
					TUTORIALColor = new UnityEngine.Color(255,255,255,255);
				}
			}
		}
		private IEnumerator ChangeisMoving(){
			isMoving = true;
			yield return new WaitForSeconds(0.6f);
			isMoving = false;
		}

    }
}
