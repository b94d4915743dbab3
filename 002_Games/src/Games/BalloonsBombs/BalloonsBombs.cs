/*
 * Builds a square grid of balloons, bombs, rocks and arrows from a flat list of numeric cell
 * codes, then plays out and judges a submitted answer. LoadQuestion destroys the previous grid,
 * lets ChangeMasu pick the side length and container placement from the level, and has
 * SelectQuestions reshape the codes, instantiate one object per cell and configure it by code.
 * StartShowAns later runs ShowAns, which locks the balloons, fires the arrows one by one through
 * ShotArrows, waits a matching fixed time and passes CheckAns's verdict to SubmitAnswer. The
 * arrays and the arrows and balloons lists are shared between these steps, so a question must be
 * loaded before an answer is shown.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using DG.Tweening;

namespace Games.BalloonsBombs
{
    /// <summary>
    /// Game controller for one board at a time: the serialized sprites and prefabs are assigned in
    /// the Inspector, and the per-question state lives in the fields below, rebuilt on each
    /// LoadQuestion.
    /// </summary>
    public class BalloonsBombs : IGameController
    {

        [SerializeField]
        private Sprite arrowSprite; // 矢印の画像
        [SerializeField]
        private Sprite bombSprite; // ボムの画像
        [SerializeField]
        private Sprite rockSprite; // 岩の画像
        [SerializeField]
        private Sprite balloonSprite; // 風船の画像
        [SerializeField]
        private Sprite balloonBangSprite; // 風船の爆発画像
        [SerializeField]
        private Sprite balloonBrokenSprite; // 風船の割れ画像
        [SerializeField]
        private Sprite balloonInjuredSprite; // 風船の怪我画像
        [SerializeField]
        private Sprite balloonSelectedSprite; // 風船の選択画像
        [SerializeField]
        private Sprite balloonAliveSprite; // 風船の生き残り画像
        /// <summary>
        /// Instantiated once per grid cell whatever the cell's code; SelectQuestions then gives
        /// each copy its sprite, components and tag, so the prefab must carry a SpriteRenderer.
        /// </summary>
        [SerializeField]
        private GameObject balloonPrefab; // 風船を出すマスのプレファブ
        /// <summary>
        /// Not instantiated here: it is the parent of every cell, and ChangeMasu moves and scales
        /// it per board size, so this one transform places the whole grid.
        /// </summary>
        [SerializeField]
        private GameObject panelPrefab; // 風船を出すためのマスを生成するためのプレファブ

        [HideInInspector]
        public int newlevel;
        /// <summary>
        /// Side length of the square board, set only by ChangeMasu; it stays 0 until a level listed
        /// there has been loaded.
        /// </summary>
        private int initSize;

        /// <summary>
        /// Cell objects indexed [x][y], with x growing rightwards and y upwards in steps of 7 local
        /// units.
        /// </summary>
        private GameObject[][] panels;
        /// <summary>
        /// Codes in data order, [row][column], where row 0 holds the first initSize entries of the
        /// board list.
        /// </summary>
        private int[][] counts;
        /// <summary>
        /// The same codes re-indexed to [x][y] to match panels, so the first data row lands on the
        /// top row of the grid.
        /// </summary>
        private int[][] rotate90Array;
        /// <summary>
        /// Row counter for the rotation loop; LoadQuestion resets it to 0, otherwise o1 - 1 would
        /// run past the end of counts on the next board.
        /// </summary>
        int o1;
        private int[] nums;

        /// <summary>
        /// Arrow cells in the order SelectQuestions finds them, which is also the order ShotArrows
        /// fires them.
        /// </summary>
        private List<GameObject> arrows;
        /// <summary>
        /// Balloon cells, the only objects that CheckAns and ShowAns inspect.
        /// </summary>
        private List<GameObject> balloons;

        /// <summary>
        /// 出題を読み込み、ゲームの設定を行う
        /// </summary>
        /// <param name="question">出題内容</param>
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            // On the first question there is no earlier board to destroy; later calls remove the
            // previous cells before new ones are built.
            if (!isFirstQuestion)
            {
                CleanUp();
            }
            // nextQuestion is neither declared nor assigned in this class, so it comes from the
            // base type; the base call runs before SelectQuestions reads it.
            base.LoadQuestion(question);
            // The level picks the board size; it must be one of the levels handled in ChangeMasu,
            // or initSize keeps its previous value.
            ChangeMasu(Convert.ToInt32(question["level"]));
            o1 = 0;
            SelectQuestions();
        }


        /// <summary>
        /// 出題のためにゲームオブジェクトの設定すべき設定を行う
        /// </summary>
        private void SelectQuestions()
        {
            int i1 = 0;
            // Fresh lists for each question; CleanUp has already used the old arrows list before
            // it is replaced here.
            arrows = new List<GameObject>();
            balloons = new List<GameObject>();
            // The board must arrive as a List<object>; any other type makes the as-cast yield null
            // and the Count access below throws. It must hold at least initSize * initSize codes,
            // read from the top row of the grid down.
            List<object> judgement = nextQuestion["board"] as List<object>;
            nums = new int[judgement.Count];
            for (int i = 0; i < judgement.Count; i++)
            {
                // An entry may be any value Convert accepts, such as a boxed number or a numeric
                // string; values outside the Int16 range throw OverflowException.
                nums[i] = System.Convert.ToInt16(judgement[i]);
            }
            // Jagged arrays of initSize rows, each given a fresh row below; with initSize 0 every
            // loop is skipped and the board is empty.
            panels = new GameObject[initSize][];
            counts = new int[initSize][];
            rotate90Array = new int[initSize][];
            for (int i = 0; i < initSize; i++)
            {
                panels[i] = new GameObject[initSize];
                counts[i] = new int[initSize];
                rotate90Array[i] = new int[initSize];
            }
            for (int i = 0; i < initSize; i++)
            {
                for (int j = 0; j < initSize; j++)
                {
                    // One object per cell, including cells whose code is 0, which are only
                    // deactivated later.
                    panels[i][j] = Instantiate(balloonPrefab, this.transform.position, Quaternion.Euler(0, 0, 0));
                    // Assigning parent keeps the world scale, so localScale is reset to one next
                    // to let each cell inherit the container's 0.7 scale; localPosition is then
                    // set in the container's space.
                    panels[i][j].transform.parent = panelPrefab.transform;
                    panels[i][j].transform.localScale = Vector2.one;
                    // Cells sit 7 local units apart, which is 4.9 units in the container's parent
                    // space at scale 0.7.
                    panels[i][j].transform.localPosition = new Vector3(i * 7, j * 7, 0);
                }
            }
            // i1 walks nums linearly while this nested loop runs, so nums[i * initSize + j] goes
            // to counts[i][j]; on a 5-wide board, nums[7] reaches counts[1][2], since i1 becomes 8
            // at i = 1, j = 2.
            for (int i = 0; i < initSize; i++)
            {
                for (int j = 0; j < initSize; j++)
                {
                    i1++;
                    counts[i][j] = nums[i1-1];
                }
            }
            // Moves counts[k][j] to rotate90Array[j][n - 1 - k]: as i falls from n - 1, o1 - 1
            // rises from 0. With n = 5, data row 0 fills y = 4, the top row, and its column j
            // becomes x = j, so the board list reads left to right, top to bottom.
            for (int i= initSize-1; i>=0; i--)
            {
                o1++;
                for (int j = 0; j < initSize; j++)
                {
                    rotate90Array[j][i] = counts[o1-1][j];
                }
            }
            // Dresses each cell by its code: 0 hides it, 1 makes a balloon, 10 a bomb-sprite cell,
            // 11 a rock-sprite cell, and 2 to 9 and 12 to 23 arrows; any other code leaves the
            // cell as instantiated.
            for (int i = 0; i < initSize; i++)
            {
                for (int j = 0; j < initSize; j++)
                {
                    if (rotate90Array[i][j] == 0)
                    {
                        // Code 0 is not handled in the switch, so the hidden object stays in
                        // panels and is destroyed with the rest of the board.
                        panels[i][j].SetActive(false);
                    }
                    switch (rotate90Array[i][j])
                    {
                        case 10:
                            panels[i][j].SetActive(true);
                            panels[i][j].name = "tnt";
                            // The nudge is applied in world space, so it does not scale with the
                            // container.
                            panels[i][j].transform.position = new Vector3(panels[i][j].transform.position.x + .2f, panels[i][j].transform.position.y + 0.5f, panels[i][j].transform.position.z);
                            panels[i][j].transform.localScale = new Vector3(2.5f, 2.5f, 0);
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 0);
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = bombSprite;
                            panels[i][j].transform.localPosition = panels[i][j].transform.localPosition;
                            // The TNT component receives balloonSprite and balloonSelectedSprite,
                            // not the bomb sprite set above.
                            panels[i][j].AddComponent<TNT>().Init(balloonSprite, balloonSelectedSprite);
                            panels[i][j].AddComponent<SphereCollider>();
                            panels[i][j].GetComponent<SphereCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SphereCollider>().center = new Vector3(-.16f, -0.18f, 0);
                            panels[i][j].GetComponent<SphereCollider>().radius = 1f;
                            panels[i][j].tag = "tnt";
                            break;
                        case 11:
                            panels[i][j].SetActive(true);
                            panels[i][j].name = "iwa";
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = rockSprite;
                            // Rocks use scale 5, balloons 4, arrows 3 and bombs 2.5, all inside
                            // the 0.7 container scale.
                            panels[i][j].transform.localScale = new Vector3(5f, 5, 0);
                            panels[i][j].transform.localPosition = new Vector3(panels[i][j].transform.localPosition.x, panels[i][j].transform.localPosition.y, panels[i][j].transform.localPosition.z);
                            panels[i][j].tag = "iwa";
                            panels[i][j].AddComponent<Iwa>();
                            panels[i][j].AddComponent<SphereCollider>();
                            panels[i][j].GetComponent<SphereCollider>().radius = 0.43f;
                            panels[i][j].GetComponent<SphereCollider>().isTrigger = true;
                            break;
                        //風船
                        case 1:
                            // Added before naming, so balloons are named balloon_1, balloon_2 and
                            // so on in scan order.
                            balloons.Add(panels[i][j]);
                            panels[i][j].SetActive(true);
                            // Balloon2 gets the normal, bang, broken, injured and selected
                            // sprites; the alive sprite is kept here and applied by ShowAns.
                            panels[i][j].AddComponent<Balloon2>().Init(balloonSprite, balloonBangSprite, balloonBrokenSprite, balloonInjuredSprite, balloonSelectedSprite);
                            panels[i][j].tag = "balloon";
                            panels[i][j].name = "balloon_" + balloons.Count;
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 0);
                            panels[i][j].transform.localScale = new Vector3(4, 4, 0);
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = balloonSprite;
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0.21f, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.45f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.31f;
                            // direction 2 lays the capsule's 1.31 height along the local Z axis.
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 2;
                            break;
                        //右
                        case 2:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            // Unity raises trigger events only when one of the two colliders has a
                            // Rigidbody; the balloon, bomb and rock cells get none here, so the
                            // arrow carries it, with gravity off so it does not fall.
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            // direction 0 lays the 1.46-long capsule along local X, so the hit
                            // area turns with the arrow's rotation.
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            // Codes 2 to 5 use 0, 180, 90 and 270 degrees; codes 6 to 9 use 135,
                            // 45, 225 and 315.
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 0);
                            break;
                        case 3:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 180);
                            break;
                        //上
                        case 4:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 90);
                            break;
                        //した
                        case 5:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 270);
                            break;
                        //右上
                        case 6:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 135);
                            break;
                        //右した
                        case 7:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 45);
                            break;
                        //左した
                        case 8:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 225);
                            break;
                        //左上
                        case 9:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 315);
                            break;
                        //斜め右上
                        case 12:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            // The nudge is in world units, not grid units, so it keeps the same
                            // size whatever the container's scale.
                            panels[i][j].transform.position = new Vector3(panels[i][j].transform.position.x + 2, panels[i][j].transform.position.y, panels[i][j].transform.position.z);
                            // A Z angle of 63.44 degrees points local X at about (0.447, 0.894), a
                            // slope of two up per one across; 116.56 and -63.44 are its mirror
                            // images across the vertical and horizontal axes.
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 63.44f);
                            break;
                        //斜め右下
                        case 13:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            panels[i][j].transform.position = new Vector3(panels[i][j].transform.position.x, panels[i][j].transform.position.y - 1.1f, panels[i][j].transform.position.z);
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 210);
                            break;
                        //斜め左上
                        case 14:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            panels[i][j].transform.position = new Vector3(panels[i][j].transform.position.x, panels[i][j].transform.position.y + 3, panels[i][j].transform.position.z);
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 155);
                            break;
                        //斜め左上
                        case 15:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            panels[i][j].transform.position = new Vector3(panels[i][j].transform.position.x, panels[i][j].transform.position.y + 1, panels[i][j].transform.position.z);
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 116.56f);
                            break;
                        //斜め左上
                        case 16:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            // Code 16 mirrors code 12: the same x + 2 nudge with the angle
                            // negated.
                            panels[i][j].transform.position = new Vector3(panels[i][j].transform.position.x+2, panels[i][j].transform.position.y, panels[i][j].transform.position.z);
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, -63.44f);
                            break;
                        //斜め左上
                        case 17:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            // Code 17 shares the 116.56 angle of codes 15 and 20 but has its own
                            // nudge of x - 2.5 and y + 1.
                            panels[i][j].transform.position = new Vector3(panels[i][j].transform.position.x-2.5f, panels[i][j].transform.position.y + 1, panels[i][j].transform.position.z);
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 116.56f);
                            break;
                        //斜め左上
                        case 18:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            // Code 18 uses code 12's angle without its nudge.
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 63.44f);
                            break;
                        //斜めした
                        case 19:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            // Code 19 turns to 205 degrees, unlike the 210 of codes 13 and 22, and
                            // has no nudge.
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 205);
                            break;
                        //斜めした
                        case 20:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 116.56f);
                            break;
                        //斜めした
                        case 21:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            panels[i][j].transform.position = new Vector3(panels[i][j].transform.position.x-1.4f, panels[i][j].transform.position.y + 1, panels[i][j].transform.position.z);
                            // -116.56 points the arrow down and to the left at the same two-to-one
                            // slope.
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, -116.56f);
                            break;
                        //斜めした
                        case 22:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            panels[i][j].transform.position = new Vector3(panels[i][j].transform.position.x, panels[i][j].transform.position.y - 2.1f, panels[i][j].transform.position.z);
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 210);
                            break;
                        //斜めした
                        case 23:
                            panels[i][j].tag = "arrow";
                            panels[i][j].name = "arrow";
                            panels[i][j].AddComponent<Arrow2>();
                            panels[i][j].SetActive(true);
                            panels[i][j].AddComponent<CapsuleCollider>();
                            panels[i][j].transform.localScale = new Vector3(3, 3, 0);
                            panels[i][j].AddComponent<Rigidbody>();
                            panels[i][j].GetComponent<Rigidbody>().useGravity = false;
                            panels[i][j].GetComponent<CapsuleCollider>().isTrigger = true;
                            panels[i][j].GetComponent<SpriteRenderer>().sprite = arrowSprite;
                            panels[i][j].GetComponent<CapsuleCollider>().center = new Vector3(0, 0, 0);
                            panels[i][j].GetComponent<CapsuleCollider>().radius = 0.12f;
                            panels[i][j].GetComponent<CapsuleCollider>().height = 1.46f;
                            panels[i][j].GetComponent<CapsuleCollider>().direction = 0;
                            panels[i][j].transform.position = new Vector3(panels[i][j].transform.position.x, panels[i][j].transform.position.y - 1, panels[i][j].transform.position.z);
                            panels[i][j].transform.rotation = Quaternion.Euler(0, 0, 155);
                            break;
                    }
                    // Only the arrow cases set the plain name arrow, so this test picks them out
                    // after the switch; renaming right away makes each arrow's name unique.
                    if (panels[i][j].name == "arrow")
                    {
                        arrows.Add(panels[i][j]);
                        // Arrows are collected column by column, left to right and bottom to top
                        // within a column, so on a 5-wide board an arrow at x = 0, y = 4 is
                        // numbered before one at x = 1, y = 0.
                        panels[i][j].name = "arrow_" + arrows.Count;
                    }
                }
            }
        }
        /// <summary>
        /// Maps the level to a board side: levels 5, 7, 10, 12, 15 and 30 give 5, and levels 50, 70
        /// and 90 give 6, 7 and 8. The container's x offset is about half the grid's scaled width:
        /// 5 cells span 28 local units, 19.6 after the 0.7 scale, and -10 is close to half of that;
        /// for 8 cells, 49 * 0.7 / 2 is 17.15 against -17. Any other level changes nothing, so the
        /// previous size and placement stay.
        /// </summary>
        private void ChangeMasu(int level)
        {
            switch (level)
            {
                case 5:
                case 7:
                case 10:
                case 12:
                case 15:
                case 30:
                    initSize = 5;
                    panelPrefab.transform.localPosition = new Vector3(-10, -11.5f, -102f);
                    panelPrefab.transform.localScale = new Vector3(.7f, .7f, .7f);
                    break;
                case 50:
                    initSize = 6;
                    panelPrefab.transform.localPosition = new Vector3(-12, -13.5f, -100f);
                    panelPrefab.transform.localScale = new Vector3(.7f, .7f, .7f);
                    break;
                case 70:
                    initSize = 7;
                    panelPrefab.transform.localPosition = new Vector3(-14.5f, -17f, -94f);
                    panelPrefab.transform.localScale = new Vector3(.7f, .7f, .7f);
                    break;
                case 90:
                    initSize = 8;
                    panelPrefab.transform.localPosition = new Vector3(-17f, -19f, -90f);
                    panelPrefab.transform.localScale = new Vector3(.7f, .7f, .7f);
                    break;
            }
        }
        /// <summary>
        /// Starts playing out the answer: it plays the submit sound effect and starts ShowAns,
        /// which this method does not wait for.
        /// </summary>
        public void StartShowAns()
        {
            AudioManager.Instance.PlaySE(Const.AudioName.SE_SUBMIT);
            StartCoroutine(ShowAns());
        }


        /// <summary>
        /// Fires the arrows in list order, 0.6 seconds apart; an entry without Arrow2 is skipped
        /// with no wait. With none skipped the run lasts arrows.Count * 0.6 seconds, which the
        /// fixed wait in ShowAns assumes.
        /// </summary>
        private IEnumerator ShotArrows()
        {
            for (int i = 0; i < arrows.Count; i++)
            {
                var arrow = arrows[i].GetComponent<Arrow2>();
                if (arrow == null) continue;
                arrow.Shot();
                yield return new WaitForSeconds(0.6f);
            }
        }


        /// <summary>
        /// プレイヤーが正解かを判断する
        /// </summary>
        /// <returns>正解かどうか</returns>
        private bool CheckAns()
        {
            // Returns false at the first balloon whose currentAnsState equals its ansState, and
            // true only when the two states differ on every balloon; with no balloons it returns
            // true.
            for (int i = 0; i < balloons.Count; i++)
            {
                if (balloons[i].GetComponent<Balloon2>().currentAnsState == balloons[i].GetComponent<Balloon2>().ansState)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// 解答を表示する
        /// </summary>
        /// <returns></returns>
        private IEnumerator ShowAns()
        {
            // OnClickAnswer is inherited and runs before any arrow moves.
            OnClickAnswer();
            // Balloons stop responding to clicks, so their current state stays fixed while arrows
            // fly and while CheckAns reads it.
            for (int i = 0; i < balloons.Count; i++)
            {
                balloons[i].GetComponent<Balloon2>().isClickable = false;
            }
            // Started without yield, so ShowAns waits on the fixed time below, not on ShotArrows
            // itself.
            StartCoroutine(ShotArrows());
            // With 4 arrows, the shots fall at 0, 0.6, 1.2 and 1.8 seconds and this wait lasts
            // 2.9, so results are read 1.1 seconds after the last shot; changing the 0.6 in
            // ShotArrows means changing it here too.
            yield return new WaitForSeconds(arrows.Count * 0.6f + 0.5f);

            // A balloon whose currentAnsState is false while its ansState is true is shown with
            // the alive sprite.
            for (int i = 0; i < balloons.Count; i++)
            {
                if (!balloons[i].GetComponent<Balloon2>().currentAnsState && balloons[i].GetComponent<Balloon2>().ansState)
                {
                    balloons[i].GetComponent<SpriteRenderer>().sprite = balloonAliveSprite;
                }
            }
            // A short pause so the sprite change is visible before the answer is submitted.
            yield return new WaitForSeconds(0.5f);
            // CheckAns is evaluated here, after every arrow has had its time, and its result goes
            // to the inherited SubmitAnswer.
            yield return SubmitAnswer(CheckAns(),"todo");
        }

        /// <summary>
        /// 回答終了だ
        /// </summary>
        void CleanUp()
        {
            // arrows stays null until the first SelectQuestions, so before that there is nothing
            // to destroy.
            if (arrows == null) return;
            for (int i = 0; i < arrows.Count; i++)
            {
                // Unity's Destroy takes effect at the end of the frame, so old objects can still
                // exist while LoadQuestion builds the new board in the same frame.
                Destroy(arrows[i]);
            }
            // panels holds every cell, balloons and hidden cells included, so this loop removes
            // the rest of the board; the balloons list itself is replaced in SelectQuestions.
            for (int y = 0; y < panels.Length; y++)
            {
                for (int x = 0; x < panels[y].Length; x++)
                {
                    Destroy(panels[y][x]);
                }
            }
        }
    }
}
