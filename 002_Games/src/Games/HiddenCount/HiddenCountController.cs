/*
 * Runs a cube-counting puzzle. Each entry of the question's "cubelocation" list is the stack
 * height on one cell of a square base, and the player enters the number of hidden cubes.
 * LoadQuestion derives the side from the entry count, LoadObjects reuses or re-creates one
 * HiddenCountFloorController layer per level, and activeCube spreads the heights across the levels
 * before each layer shows its cubes. HiddenCubeCount then marks each cube as hidden or surface. On
 * submit, Count lifts the surface cubes away from the top level down, and Check compares the
 * entered number with the hidden count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace Games.HiddenCount
{
    /// <summary>
    /// キューブゲーム用のクラス
    /// </summary>
    public class HiddenCountController : IGameController
    {

        #region インスペクタで設定する変数

        /// <summary>
        /// 縦横3個の床のfloorが格納された配列
        /// </summary>
        [SerializeField] private HiddenCountFloorController[] Floors3x3;
        /// <summary>
        /// 縦横4個の床のfloorが格納された配列
        /// </summary>
        [SerializeField] private HiddenCountFloorController[] Floors4x4;
        /// <summary>
        /// 縦横5個の床のfloorが格納された配列
        /// </summary>
        [SerializeField] private HiddenCountFloorController[] Floors5x5;
        /// <summary>
        /// 縦横6個の床のfloorが格納された配列
        /// </summary>
        [SerializeField] private HiddenCountFloorController[] Floors6x6;
        /// <summary>
        /// +ボタン
        /// </summary>
        [SerializeField] private Button incButton;
        /// <summary>
        /// -ボタン
        /// </summary>
        [SerializeField] private Button decButton;
        /// <summary>
        /// 送信ボタン
        /// </summary>
        [SerializeField] private Button submitButton;
        /// <summary>
        /// ボタンが押されている間に表示されるスプライト
        /// </summary>
        [SerializeField] private GameObject pressedButton;
        /// <summary>
        /// 入力された数値を表示するテキスト
        /// </summary>
        public Text inpTextComponent;


        #endregion

        #region 変数
        /// <summary>
        /// 縦横のブロック数
        /// </summary>
        private int maxcolsize;
        /// <summary>
        /// 1つ前の縦横のブロック数
        /// </summary>
        private int previousColSize = 0;
        /// <summary>
        /// 縦横×高さ
        /// </summary>
        private int numOfMaze;
        /// <summary>
        /// キューブが生成される場所
        /// </summary>
        private int activeMaze;
        /// <summary>
        /// 問題ごとの生成されるキューブの2次元配列
        /// </summary>
        private bool[,] activeCube;
        /// <summary>
        /// 床1つにおける2次元目の問題ごとのキューブの配列
        /// </summary>
        private bool[] activeEachFloor;
        /// <summary>
        /// 隠れキューブの数
        /// </summary>
        private int hidCubeNum;
        /// <summary>
        /// 表面キューブの数
        /// </summary>
        private int surCubeNum;
        /// <summary>
        /// 床として生成するゲームオブジェクトの配列
        /// </summary>
        private GameObject[] q;
        /// <summary>
        /// 床として生成するHiddenCountFormController型のゲームオブジェクトの配列
        /// </summary>
        private HiddenCountFloorController[] qfloor;
        /// <summary>
        /// AllFloors*にあるゲームオブジェクトを格納する床floorオブジェクトの2次元配列
        /// </summary>
        private HiddenCountFloorController[][] AllFloors = new HiddenCountFloorController[4][];
        #endregion

        #region 関数


        /// <summary>
        /// 座標情報と配置情報を合わせて2次元配列に格納するメソッド
        /// </summary>
        public void LoadObjects()
        {
            //AllFloorsの行にそれぞれオブジェクトを格納
            AllFloors[0] = Floors3x3;
            // Index 0 to 3 holds the prefabs for sides 3 to 6. Element i of a prefab array becomes
            // level i, so each array needs at least as many entries as its side.
            AllFloors[1] = Floors4x4;
            AllFloors[2] = Floors5x5;
            AllFloors[3] = Floors6x6;

            // These arrays are sized from the new question, so maxcolsize and numOfMaze must
            // already be set; activeCube starts all false.
            activeCube = new bool[maxcolsize, numOfMaze];
            activeEachFloor = new bool[numOfMaze];

            //初期配置の場合
            if (previousColSize == 0)
            {
                //生成するフロアのオブジェクトの配列の配置場所の決定
                q = new GameObject[maxcolsize];
            }
            //縦横のブロック数が前の問題と同じ場合
            if (previousColSize == maxcolsize)
            {
                // When the side matches the previous question, the existing layers are hidden and
                // reused, and LoadQuestion shows them again.
                for (int i = 0; i < q.Length; i++)
                {
                    q[i].SetActive(false);
                }
            }
            //縦横のブロック数が前の問題と違う場合
            else
            {
                //1つ前の問題のフロアゲームオフブジェクトを削除する
                for (int i = 0; i < q.Length; i++)
                {
                    Destroy(q[i]);
                }
                //フロアのゲームオブジェクトの配列の配置場所の決定
                q = new GameObject[maxcolsize];
                //フォアを実際にインスタンスを生成して、初期位置を決める
                for (int i = 0; i < q.Length; i++)
                {
                    // For a new side, one clone per level is made from that side's prefabs, with
                    // level i placed at height y = i.
                    q[i] = Instantiate(AllFloors[maxcolsize - 3][i].gameObject, new Vector3(0, i, 0), Quaternion.identity);
                }
            }
            qfloor = new HiddenCountFloorController[q.Length];

            //生成したインスタンスのフロアをゲームオブジェクトから持ってきて、配列に格納
            for (int i = 0; i < qfloor.Length; i++)
            {
                qfloor[i] = q[i].gameObject.GetComponent<HiddenCountFloorController>();
            }


            //ボタンの初期化
            incButton.interactable = true;
            decButton.interactable = true;
            // Submit stays disabled until the first plus or minus press, and the shown guess
            // restarts at 0.
            submitButton.interactable = false;
            pressedButton.SetActive(false);
            inpTextComponent.text = "0";
        }


        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);
            // データベースから問題情報を取得
            IList cubeloc = (IList)question["cubelocation"];
            // The side is the integer square root of the entry count, so the list must hold a
            // square number of entries for a side from 3 to 6. For example, 16 entries give a 4x4
            // base and four levels.
            numOfMaze = ((ICollection)cubeloc).Count;

            maxcolsize = (int)Mathf.Sqrt(numOfMaze);

            LoadObjects();

            //誤差面倒だから全部Falseに変える
            emptyActiveCube();


            //各床の配置を初期化
            for (int i = 0; i < maxcolsize; i++)
            {
                q[i].gameObject.SetActive(true);
                // ResettingCubeYPos runs up to its first yield inside StartCoroutine, so every
                // cube of the layer is shown and reset here. GenerateActiveCube must come later so
                // it can hide the empty cells again.
                qfloor[i].StartCoroutine("ResettingCubeYPos");
            }

            //ステージ配置とactiveCubeを対応づける
            for (int j = 0; j < numOfMaze; j++)
            {
                // An entry "k" marks levels 0 to k - 1 of cell j; for example, "3" sets
                // activeCube[0, j], [1, j] and [2, j]. "0" and unlisted strings leave the cell
                // empty. Heights must not exceed the side, which is activeCube's first dimension.
                string cubeCount = (string)cubeloc[j];
                if (cubeCount == "0")
                {
                    continue;
                }
                switch (cubeCount)
                {
                    case "6":
                        for (int k = 0; k < 6; k++)
                        {
                            activeCube[k, j] = true;
                        }
                        break;
                    case "5":
                        for (int k = 0; k < 5; k++)
                        {
                            activeCube[k, j] = true;
                        }
                        break;
                    case "4":
                        for (int k = 0; k < 4; k++)
                        {
                            activeCube[k, j] = true;
                        }
                        break;
                    case "3":
                        for (int k = 0; k < 3; k++)
                        {
                            activeCube[k, j] = true;
                        }
                        break;
                    case "2":
                        for (int k = 0; k < 2; k++)
                        {
                            activeCube[k, j] = true;
                        }
                        break;
                    case "1":
                        activeCube[0, j] = true;
                        break;
                    default:
                        break;
                }
            }
            //ようやくキューブを設置
            GenerateActiveCube();
            //直前の問題サイズを保持しておく
            previousColSize = maxcolsize;
            //混乱回避のコルーチン
            StartCoroutine("HiddenCubeCount");
        }

        /// <summary>
        /// 生成するキューブを決める
        /// </summary>
        public void GenerateActiveCube()
        {
            for (int i = 0; i < maxcolsize; i++)
            {
                for (int j = 0; j < numOfMaze; j++)
                {
                    // One buffer is refilled for every level because GenerateCubeForFloor uses it
                    // right away and keeps no reference.
                    activeEachFloor[j] = activeCube[i, j];
                }
                //各床に、生成するかどうか配列を渡す
                qfloor[i].GenerateCubeForFloor(activeEachFloor);
            }
        }

        /// <summary>
        /// 送られた配置情報を空にするメソッド
        /// </summary>
        public void emptyActiveCube()
        {
            for (int i = 0; i < maxcolsize; i++)
            {
                for (int j = 0; j < numOfMaze; j++)
                {
                    activeCube[i, j] = false;
                }
            }
        }

        /// <summary>
        /// HiddenCubeが判定できるかどうか
        /// </summary>
        /// <returns>trueならHiddenCube</returns>
        public bool GetHiddenCubeCond(int i, int j)
        {
            // The cube at level i, cell j counts as hidden when it exists and so do three
            // neighbours: cell j + 1 in its row, cell j + side in the next row, and the cube above
            // at level i + 1. Callers must keep i below the top level and j off the last row and
            // column.
            return activeCube[i, j] && activeCube[i, j + 1] && activeCube[i, j + maxcolsize] && activeCube[i + 1, j];
        }

        /// <summary>
        /// 隠れキューブと表面キューブを判定して数える
        /// </summary>
        public IEnumerator HiddenCubeCount()
        {
            // All counting finishes before the single yield, so hidCubeNum is ready as soon as
            // StartCoroutine returns in LoadQuestion.
            hidCubeNum = 0;
            surCubeNum = 0;
            // Levels and columns 0 to side - 2 are tried on rows 0 to side - 2, with one guarded
            // check per row. Rows 0 and 1 are always checked, row 2 from side 4, row 3 from side 5
            // and row 4 from side 6. On a 3x3 base, for example, row 1, column 1 is cell 1 + 3 =
            // 4.
            for (int i = 0; i < maxcolsize - 1; i++)
            {
                for (int j = 0; j < maxcolsize - 1; j++)
                {
                    if (maxcolsize >= 3)
                    {
                        if (GetHiddenCubeCond(i, j))
                        {
                            hidCubeNum++;
                            qfloor[i].SetHiddenCube(j);
                        }
                        if (GetHiddenCubeCond(i, j + maxcolsize))
                        {
                            hidCubeNum++;
                            qfloor[i].SetHiddenCube(j + maxcolsize);
                        }
                    }
                    if (maxcolsize >= 4 && GetHiddenCubeCond(i, j + maxcolsize * 2))
                    {
                        hidCubeNum++;
                        qfloor[i].SetHiddenCube(j + maxcolsize * 2);
                    }
                    if (maxcolsize >= 5 && GetHiddenCubeCond(i, j + maxcolsize * 3))
                    {
                        hidCubeNum++;
                        qfloor[i].SetHiddenCube(j + maxcolsize * 3);
                    }
                    if (maxcolsize >= 6 && GetHiddenCubeCond(i, j + maxcolsize * 4))
                    {
                        hidCubeNum++;
                        qfloor[i].SetHiddenCube(j + maxcolsize * 4);
                    }
                }
            }
            // Every present cube not marked hidden is counted as surface. This includes every cube
            // on the top level, the last row or the last column.
            for (int i = 0; i < maxcolsize; i++)
            {
                for (int j = 0; j < numOfMaze; j++)
                {
                    if (activeCube[i, j])
                    {
                        if (!qfloor[i].GetHiddenCube(j))
                        {
                            qfloor[i].SetSurfaceCube(j);
                            surCubeNum++;
                        }
                    }
                }
            }
            Debug.Log("hidden cube count" + hidCubeNum);
            yield return new WaitForSeconds(0.3f);
        }

        /// <summary>
        /// 増減ボタンが押されたときの処理
        /// </summary>
        /// <param name="i">1なら増加ボタン、-1の場合減少ボタン</param>
        public void addCount(int i)
        {
            //予測値が存在するので、送信ボタンは有効な状態にしておく
            submitButton.interactable = true;
            // The displayed text is the only place the guess is kept. It is stepped by i and then
            // clamped to 0 to 99, so pressing minus at 0 still shows 0.
            inpTextComponent.text = (int.Parse(inpTextComponent.text) + i).ToString();
            switch (i)
            {
                case 1:
                    AudioManager.Instance.PlaySE(Const.AudioName.SE_PLUS);
                    break;
                case -1:
                    AudioManager.Instance.PlaySE(Const.AudioName.SE_MINUS);
                    break;
            }
            //数値の範囲を制御しておく
            if (int.Parse(inpTextComponent.text) < 0)
            {
                inpTextComponent.text = "0";
            }
            if (int.Parse(inpTextComponent.text) > 99)
            {
                inpTextComponent.text = "99";
            }
        }

        /// <summary>
        /// 送信ボタンが押されたときの処理
        /// </summary>
        public void StartCount()
        {
            //制御のために送信したら、もう1回送信できないようにする
            OnClickAnswer();
            AudioManager.Instance.PlaySE(Const.AudioName.SE_SUBMIT);

            //実際にキューブを数えるコルーチンを実行
            StartCoroutine("Count");

        }

        /// <summary>
        /// 表面キューブを消しながら数えていく
        /// </summary>
        public IEnumerator Count()
        {
            // height is the lift threshold. Each pass lifts surface cubes with y strictly between
            // height and 6 up to y = 10 over 3 seconds, 0.1 seconds apart. Levels sit at y equal
            // to their index, so the first pass (height 2) takes levels 3 to 5 and each later pass
            // one level lower, down to level 0 at height -1.
            int height = 2;

            // FindGameObjectsWithTag returns only active objects, so cells hidden by
            // GenerateCubeForFloor are skipped, and hidden cubes keep their own tag and stay in
            // place.
            GameObject[] cubes = GameObject.FindGameObjectsWithTag("SurfaceCube");

            //操作できないように非活性
            submitButton.interactable = false;
            //ボタン制御
            pressedButton.SetActive(true);
            incButton.interactable = false;
            decButton.interactable = false;

            //表面にあるキューブを1段ずつ下にずらしていく
            while (height > -6)
            {
                foreach (GameObject g in cubes)
                {
                    float x = g.transform.position.x;
                    float z = g.transform.position.z;
                    float y = g.transform.position.y;
                    if (y < 6 && y > height)
                    {
                        iTween.MoveTo(g, iTween.Hash("position", new Vector3(x, 10, z), "time", 3f, "onstart", "PlayCountSound", "onstarttarget", gameObject));

                        yield return new WaitForSeconds(0.1f);
                    }

                }
                height--;
            }
            // Check starts as soon as the last pass has issued its moves, without waiting for the
            // 3-second tweens to finish.
            StartCoroutine("Check");



        }

        /// <summary>
        /// Count names this as the iTween onstart callback, so the count sound plays once per
        /// lifted cube.
        /// </summary>
        public void PlayCountSound()
        {
            AudioManager.Instance.PlaySE(Const.AudioName.SE_COUNTCUBE);
        }

        /// <summary>
        /// 解答が等しいかどうかチェックする
        /// </summary>
        public IEnumerator Check()
        {
            // The entered number is compared with hidCubeNum, which is also passed as the answer
            // text.
            int ans = int.Parse(inpTextComponent.text);
            yield return SubmitAnswer(ans == hidCubeNum, hidCubeNum.ToString());
        }
        #endregion

    }

}
