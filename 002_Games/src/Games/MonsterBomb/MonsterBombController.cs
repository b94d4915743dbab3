/*
 * Runs a grid puzzle where the player marks bomb cells and wins by bringing every monster's life
 * down. makeBoard builds six pooled grids (3x3 to 8x8) once at load. Each question picks one of
 * them by its cell count and rewires every cell's click listener to place or remove a bomb and
 * update the remaining count. On submit, CalcDamage lowers the life of the neighbours of each
 * placed bomb, the ChangeMonsterImg results are summed, and checkAns reports the answer as correct
 * only when that sum is zero.
 */
using Games.MonsterBomb;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.MonsterBomb
{
	public class MonsterBombController : IGameController
	{
		[SerializeField] private Sprite hintImage;
		[SerializeField] private GameObject[] masuManager;
		[SerializeField] private GameObject prefab;
		[SerializeField] private Text cntText;
		[SerializeField] private Button submitBtn;

		private bool gameOver;
		private bool isMoving;
		private bool isInited;

		/// <summary>
		/// Points at whichever cell array ChangeBoard last selected; the click setup and the damage
		/// pass both read it.
		/// </summary>
		private GameObject[] masuesCont;
		private GameObject[] masues3x3 = new GameObject[9];
		private GameObject[] masues4x4 = new GameObject[16];
		private GameObject[] masues5x5 = new GameObject[25];
		private GameObject[] masues6x6 = new GameObject[36];
		private GameObject[] masues7x7 = new GameObject[49];
		private GameObject[] masues8x8 = new GameObject[64];

		private int questionLevel;
		private int bombCnt;

		public override void Load()
		{
			makeBoard();
			base.Load();
		}

		private IEnumerator ChangeisInited()
		{
			isInited = true;
			yield return new WaitForSeconds(0.5f);
			isInited = false;
		}

		public override void LoadQuestion(Dictionary<string, object> question)
		{
			base.LoadQuestion(question);
			questionLevel = System.Convert.ToInt32(question["level"]);
			StartCoroutine(ChangeisInited());

			int bombNum;
			int n;

			//爆弾の数を取得
			n = int.Parse(question["bombnum"].ToString());
			// bombNum is a fresh local for each question and is captured by every click listener
			// below, so taps compare against this question's total.
			bombNum = n;
			cntText.text = bombNum.ToString();

			//配置情報を取得
			var board = question["board"] as List<object>;

			//問題レベルによってボードを変える
			ChangeBoard(board.Count);
			// The placed-bomb count is shared by all listeners of the current grid and restarts at
			// zero for each question.
			bombCnt = 0;

			for (var i = 0; i < board.Count; i++)
			{
				// Only cells with a board value of 0 accept a bomb; the value is also handed to
				// InitImg to set the cell's starting picture.
				var imgNum = System.Convert.ToInt16(board[i]);
				
				//マスをタップした時の処理を設定
				var masu = masuesCont[i].GetComponent<Button>();
				GameObject bomb = masuesCont[i].GetComponent<MasuImgController>().Bomb;
				// Cells are reused across questions, so old listeners are removed first; otherwise
				// a tap would also run closures that hold a previous question's imgNum and
				// bombNum.
				masu.onClick.RemoveAllListeners();
				masu.onClick.AddListener(() =>
				{ 

					// While bombs remain, a tap on an empty cell places one only if its value is
					// 0, and a tap on a placed bomb removes it, even after the count reaches zero.
					// With bombNum 2 and bombCnt 2, a tap on an empty cell does nothing, while a
					// tap on a marked cell drops bombCnt to 1 and the label shows 1.
					if (bombNum - bombCnt != 0 && !bomb.activeSelf)
					{
						if (imgNum == 0)
						{
							bomb.SetActive(true);
							++bombCnt;
						}
					}
					//爆弾に丸がついていた場合
					else if (bomb.activeSelf)
					{
						bomb.SetActive(false);
						--bombCnt;
					}

					cntText.text = (bombNum-bombCnt).ToString();

					if(bombNum - bombCnt == 0)
					{
						submitBtn.interactable = true;
					}
				});

				//爆弾マスの初期画像を設定
				masuesCont[i].GetComponent<MasuImgController>().InitImg(imgNum, bombNum, cntText);
			}

			submitBtn.interactable = false;

			LoadNextLevel();
		}

		private void LoadNextLevel()
		{    
			gameOver = false;
		}

		/// <summary>
		/// 答え合わせ
		/// </summary>
		private void SubmitAns()
		{
            // Submit is disabled before scoring. Damage is applied to every cell's life before
            // ChangeMonsterImg runs on each cell.
            this.OnClickAnswer();
			submitBtn.interactable = false;
			CalcDamage();

			int n = 0;
			for (int i = 0; i < masuesCont.Length; i++)
			{
				n += masuesCont[i].GetComponent<MasuImgController>().ChangeMonsterImg();
			}
			StartCoroutine(checkAns(n));
		}


		/// <summary>
		/// モンスターのダメージを計算
		/// </summary>
		private void CalcDamage()
		{
			for(int i = 0; i < masuesCont.Length; ++i)
			{
				GameObject bomb = masuesCont[i].GetComponent<MasuImgController>().Bomb;
				// Each branch takes one life from each of the bomb's in-grid neighbours, never
				// from the bomb cell itself, and adjacent bombs stack damage on shared neighbours.
				if(bomb.activeSelf)
				{
					// The grid is square, so its side is the square root of the cell count (5 for
					// 25 cells), and i % square gives the column.
					int square = (int)System.Math.Sqrt(masuesCont.Length);
					//上の行にあった場合
					if (i < square)
					{
						//左端にあった場合
						if (i % square == 0)
						{
							// Top-left corner: on a 3x3 grid, index 0 hits 1, 3 and 4.
							masuesCont[i + 1].GetComponent<MasuImgController>().life -= 1;
							masuesCont[i + square].GetComponent<MasuImgController>().life -= 1;
							masuesCont[i + square + 1].GetComponent<MasuImgController>().life -= 1;
						}
						//右端にあった場合
						else if (i % square == square - 1)
						{
							masuesCont[i - 1].GetComponent<MasuImgController>().life -= 1;
							masuesCont[i + square - 1].GetComponent<MasuImgController>().life -= 1;
							masuesCont[i + square].GetComponent<MasuImgController>().life -= 1;
						}
						else
						{
							masuesCont[i - 1].GetComponent<MasuImgController>().life -= 1;
							masuesCont[i + 1].GetComponent<MasuImgController>().life -= 1;
							masuesCont[i + square - 1].GetComponent<MasuImgController>().life -= 1;
							masuesCont[i + square].GetComponent<MasuImgController>().life -= 1;
							masuesCont[i + square + 1].GetComponent<MasuImgController>().life -= 1;
						}
					}
					//左端にあった場合
					else if (i % square == 0 && i != 0 && i != masuesCont.Length - square)
					{
						// The bottom-left corner, such as index 6 on 3x3, is excluded here and
						// falls through to the bottom-row branch, which hits 3, 4 and 7.
						masuesCont[i-square].GetComponent<MasuImgController>().life--;
						masuesCont[i-square+1].GetComponent<MasuImgController>().life--;
						masuesCont[i + 1].GetComponent<MasuImgController>().life -= 1;
						masuesCont[i + square].GetComponent<MasuImgController>().life -= 1;
						masuesCont[i + square + 1].GetComponent<MasuImgController>().life -= 1;
					}
					//右端にあった場合
					else if (i % square == square - 1 && i != square - 1 && i != masuesCont.Length - 1)
					{
						masuesCont[i - square-1].GetComponent<MasuImgController>().life--;
						masuesCont[i - square].GetComponent<MasuImgController>().life--;
						masuesCont[i - 1].GetComponent<MasuImgController>().life -= 1;
						masuesCont[i + square - 1].GetComponent<MasuImgController>().life -= 1;
						masuesCont[i + square].GetComponent<MasuImgController>().life -= 1;
					}
					//下の行にあった場合
					else if (i > masuesCont.Length - square - 1)
					{
						//下の行の左端にあった場合
						if (i % square == 0)
						{
							masuesCont[i-square].GetComponent<MasuImgController>().life--;
							masuesCont[i - square + 1].GetComponent<MasuImgController>().life--;
							masuesCont[i + 1].GetComponent<MasuImgController>().life -= 1;
						}
						//下の行の右端にあった場合
						else if(i % square == square-1)
						{
							masuesCont[i - square - 1].GetComponent<MasuImgController>().life--;
							masuesCont[i - square].GetComponent<MasuImgController>().life--;
							masuesCont[i -1].GetComponent<MasuImgController>().life--;
						}
						//下の行の中間部分にあった場合
						else
						{
							masuesCont[i - square - 1].GetComponent<MasuImgController>().life--;
							masuesCont[i - square].GetComponent<MasuImgController>().life--;
							masuesCont[i - square + 1].GetComponent<MasuImgController>().life--;
							masuesCont[i-1].GetComponent<MasuImgController>().life--;
							masuesCont[i + 1].GetComponent<MasuImgController>().life -= 1;
						}
					}
					//中間の行にあった場合
					else
					{
						// Interior cell, all eight neighbours: on 3x3, index 4 hits 0, 1, 2, 3, 5,
						// 6, 7 and 8.
						masuesCont[i - square - 1].GetComponent<MasuImgController>().life--;
						masuesCont[i - square].GetComponent<MasuImgController>().life--;
						masuesCont[i - square + 1].GetComponent<MasuImgController>().life--;
						masuesCont[i - 1].GetComponent<MasuImgController>().life -= 1;
						masuesCont[i + 1].GetComponent<MasuImgController>().life -= 1;
						masuesCont[i + square - 1].GetComponent<MasuImgController>().life -= 1;
						masuesCont[i + square].GetComponent<MasuImgController>().life -= 1;
						masuesCont[i + square + 1].GetComponent<MasuImgController>().life -= 1;
					}
				}
			}
		}

		private void makeBoard()
		{
			// The masuManager index sets the grid size: entries 0 to 5 get 3x3 to 8x8 cells, and
			// later entries get none.
			for (int i = 0; i < masuManager.Length; i++)
			{
				if (i == 0)
				{
					for (int j = 0; j < 9; j++)
					{
						var masuInstance = Instantiate(prefab);
						// Passing false keeps the prefab's local position, rotation and scale
						// under the new parent.
						masuInstance.transform.SetParent(masuManager[i].transform, false);
						masues3x3[j] = masuInstance;
					}
				}
				else if (i == 1)
				{
					for (int j = 0; j < 16; j++)
					{
						var masuInstance = Instantiate(prefab);
						masuInstance.transform.SetParent(masuManager[i].transform, false);
						masues4x4[j] = masuInstance;
					}
				}
				else if (i == 2)
				{
					for (int j = 0; j < 25; j++)
					{
						var masuInstance = Instantiate(prefab);
						masuInstance.transform.SetParent(masuManager[i].transform, false);
						masues5x5[j] = masuInstance;
					}
				}
				else if (i == 3)
				{
					for (int j = 0; j < 36; j++)
					{
						var masuInstance = Instantiate(prefab);
						masuInstance.transform.SetParent(masuManager[i].transform, false);
						masues6x6[j] = masuInstance;
					}
				}
				else if (i == 4)
				{
					for (int j = 0; j < 49; j++)
					{
						var masuInstance = Instantiate(prefab);
						masuInstance.transform.SetParent(masuManager[i].transform, false);
						masues7x7[j] = masuInstance;
					}
				}
				else if (i == 5)
				{
					for (int j = 0; j < 64; j++)
					{
						var masuInstance = Instantiate(prefab);
						masuInstance.transform.SetParent(masuManager[i].transform, false);
						masues8x8[j] = masuInstance;
					}
				}
			}
		}

		/// <summary>
		/// level receives the board's cell count, and only 9, 16, 25, 36, 49 or 64 select a grid.
		/// Any other count leaves every grid hidden and masuesCont on the previous grid, which the
		/// click setup then indexes by that count.
		/// </summary>
		public void ChangeBoard(int level)
		{
			//盤面を初期化
			masuManager[0].SetActive(false);
			masuManager[1].SetActive(false);
			masuManager[2].SetActive(false);
			masuManager[3].SetActive(false);
			masuManager[4].SetActive(false);
			masuManager[5].SetActive(false);

			if (level == 9)
			{
				masuesCont = masues3x3;
				masuManager[0].SetActive(true);
			}
			else if (level == 16)
			{
				masuesCont = masues4x4;
				masuManager[1].SetActive(true);
			}
			else if (level == 25)
			{
				masuesCont = masues5x5;
				masuManager[2].SetActive(true);
			}
			else if (level == 36)
			{
				masuesCont = masues6x6;
				masuManager[3].SetActive(true);
			}
			else if (level == 49)
			{
				masuesCont = masues7x7;
				masuManager[4].SetActive(true);
			}
			else if (level == 64)
			{
				masuesCont = masues8x8;
				masuManager[5].SetActive(true);
			}
		}

		/// <summary>
		/// Static, so this guard is shared by every instance of the controller.
		/// </summary>
		private static bool getScore = false;

        /// <summary>
        /// A call made while getScore is set and gameOver is clear does nothing. Otherwise the
        /// answer is sent as correct only when monster_alive is 0, and then gameOver is set so the
        /// block below clears both flags and waits one second.
        /// </summary>
        private IEnumerator checkAns(int monster_alive)
        {
            //二重に送られないように
            if (!getScore)
            {
                getScore = true;

                yield return SubmitAnswer(monster_alive == 0, null);
                yield return new WaitForSeconds(0.01f);

                gameOver = true;
            }
            if (gameOver)
            {
                gameOver = false;
                getScore = false;

                yield return new WaitForSeconds(1f);
            }
        }

        private IEnumerator ChangeisMoving()
		{
			isMoving = true;
			yield return new WaitForSeconds(0.6f); ;
			isMoving = false;
		}

	}
}
