/*
 * Runs one round of a grid puzzle: builds a square board of slots, balloons and fixed arrows from
 * the question data, tracks how many arrows the player still has to place, and on the answer
 * button fires every arrow and grades the result. LoadQuestion destroys the previous grid, reads
 * the level and arrow count, sizes the board through ChangeMasu and builds it through TurnArray,
 * in that order. The count is kept only as text in yaListCount, which ChangeArrowActive and
 * ChangeBtnActive parse and which icLeftBalloonYa also updates before calling them. MyClick starts
 * Dice, which fires arrows one by one and submits true only when exactly one balloon is not
 * showing sprites[5].
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Games.IcLeftBalloon
{
    public class icLeftballoonController : IGameController
    {

        [SerializeField]
        private Sprite[] sprites;

        [SerializeField]
        private GameObject prefab;

        [SerializeField]
        private Sprite[] bgSprites;

        [SerializeField]
        private Text yaListCount;

        [SerializeField]
        private GameObject OYAObj;

        [SerializeField]
        private GameObject bgImage;

        [SerializeField]
        private Image button;

        /// <summary>
        /// Index 8 is treated opposite to indices 0–7 in ChangeArrowActive, so the array needs at
        /// least nine entries.
        /// </summary>
        [SerializeField]
        private GameObject[] baseYas = new GameObject[9];

        /// <summary>
        /// Cells indexed [x][y]; panels[i][j] sits at column i and height j on the board.
        /// </summary>
        GameObject[][] panels;
        int InitSize;
        /// <summary>
        /// cubes, counts2 and rotate90Array2 sit beside the working grids counts (board as read)
        /// and rotate90Array (values laid out like panels).
        /// </summary>
        GameObject[][] cubes;
        /// <summary>
        /// num and o1 are running counters TurnArray uses while copying and rotating; LoadQuestion
        /// resets both to 0, otherwise a later round would index past the board list.
        /// </summary>
        int num;
        int o1;
        int[][] counts;
        int[][] rotate90Array;
        int[][] counts2;
        int[][] rotate90Array2;
        private bool isHint;
        private bool answered;

        private float speed = 1f;

        public List<GameObject> imgs;
        List<GameObject> fixBalloons;
        List<GameObject> maxBalloons;
        List<GameObject> lastBalloons;
        Transform[] yas;
        /// <summary>
        /// False until the first LoadQuestion; from then on it tells LoadQuestion there is an old
        /// grid to destroy.
        /// </summary>
        bool firstPlay;

        Vector3 OyaObjPos;
        float ArrayPosX;
        float ArrayPosY;
        /// <summary>
        /// Set while an answer is being fired and scored; icLeftBalloonYa reads it to ignore
        /// releases and slot replacement. Only LoadQuestion clears it.
        /// </summary>
        public bool QuestionAnswerin;
        public int Level;
        /// <summary>
        /// Per-level target scales for the shrink (itweenS) and pop-back (itweenO) tweens in Dice.
        /// </summary>
        float itweenS;
        float itweenO;

        /// <summary>
        /// With no arrows left to place, entries 0–7 are dimmed to black at alpha 0.1 (multiplying
        /// a Color scales alpha too) and entry 8 is shown and clickable; otherwise entries 0–7 are
        /// white and entry 8 dimmed and unclickable. The raycast flag of entries 0–7 is left as it
        /// is.
        /// </summary>
        public void ChangeArrowActive()
        {
            for (int i = 0; i < baseYas.Length; i++)
            {
                if (Convert.ToInt32(yaListCount.text) == 0)
                {
                    if (i != 8)
                    {
                        baseYas[i].GetComponent<Image>().color = Color.black * 0.1f;
                    }
                    else
                    {
                        baseYas[i].GetComponent<Image>().color = Color.white;
                        baseYas[i].GetComponent<Image>().raycastTarget = true;
                    }
                }
                else
                {
                    if (i != 8)
                    {
                        baseYas[i].GetComponent<Image>().color = Color.white;

                    }
                    else
                    {
                        baseYas[i].GetComponent<Image>().color = Color.black * 0.1f;
                        baseYas[i].GetComponent<Image>().raycastTarget = false;
                    }
                }
            }

        }
        /// <summary>
        /// The answer button is clickable only when the count text reads 0; otherwise it is half
        /// transparent and ignores clicks.
        /// </summary>
        public void ChangeBtnActive()
        {
            if (Convert.ToInt32(yaListCount.text) == 0)
            {
                button.color = Color.white;
                button.raycastTarget = true;
            }
            else
            {
                button.color = new Color(1f, 1f, 1f, 0.5f);
                button.raycastTarget = false;

            }
        }
        /// <summary>
        /// Same two looks as above, chosen by the caller instead of by the count.
        /// </summary>
        public void ChangeBtnActive(bool active)
        {
            if (active)
            {
                button.color = Color.white;
                button.raycastTarget = true;
            }
            else
            {
                button.color = new Color(1f, 1f, 1f, 0.5f);
                button.raycastTarget = false;

            }
        }

        /// <summary>
        /// Sets the layout for levels 3, 5, 8, 50 and 70: background, board origin, side length
        /// InitSize from 5 to 9, cell spacing and tween scales. Spacing shrinks as the side grows,
        /// so the board spans about the same width: 5 × 150 = 750 against 9 × 84 = 756. Other
        /// levels keep the previous values.
        /// </summary>
        public void ChangeMasu(int level)
        {

            switch (level)
            {
                case 3:
                    //1
                    bgImage.GetComponent<Image>().sprite = bgSprites[0];
                    OyaObjPos = new Vector3(-439.4f, -301.3f, 0);
                    InitSize = 5;
                    ArrayPosX = 150f;
                    ArrayPosY = 150f;
                    itweenS = 0.1f;
                    itweenO = 1.3f;

                    break;
                case 5:
                    //2
                    bgImage.GetComponent<Image>().sprite = bgSprites[1];
                    OyaObjPos = new Vector3(-452.9f, -314.3f, 0);
                    InitSize = 6;
                    ArrayPosX = 125f;
                    ArrayPosY = 125f;
                    itweenS = 0.07f;
                    itweenO = 1f;

                    break;
                case 8:
                    //3
                    bgImage.GetComponent<Image>().sprite = bgSprites[2];
                    OyaObjPos = new Vector3(-462.4f, -323.5f, 0);
                    InitSize = 7;
                    ArrayPosX = 108f;
                    ArrayPosY = 108f;
                    itweenS = 0.06f;
                    itweenO = 0.9f;

                    break;
                case 50:
                    //5
                    bgImage.GetComponent<Image>().sprite = bgSprites[3];
                    OyaObjPos = new Vector3(-469.2f, -331.3f, 0);
                    InitSize = 8;
                    ArrayPosX = 94.6f;
                    ArrayPosY = 94.6f;
                    itweenS = 0.06f;
                    itweenO = 0.8f;

                    break;
                case 70:
                    //7
                    bgImage.GetComponent<Image>().sprite = bgSprites[4];
                    OyaObjPos = new Vector3(-475.1f, -335.3f, 0);
                    InitSize = 9;
                    ArrayPosX = 84f;
                    ArrayPosY = 84f;
                    itweenS = 0.06f;
                    itweenO = 0.7f;

                    break;
            }

            // Only the outer arrays are allocated here; TurnArray allocates the rows.
            panels = new GameObject[InitSize][];
            counts = new int[InitSize][];
            rotate90Array = new int[InitSize][];
            counts2 = new int[InitSize][];
            rotate90Array2 = new int[InitSize][];
        }


        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);

            // This loop must run before ChangeMasu, because it walks the old panels with the old
            // InitSize before both are replaced.
            for (int i = 0; i < InitSize; i++)
            {
                for (int j = 0; j < InitSize; j++)
                {
                    if (firstPlay)
                    {
                        Destroy(panels[i][j]);

                    }
                }
            }
            QuestionAnswerin = false;
            firstPlay = true;
            // Level must match one of the cases in ChangeMasu for the board to be sized.
            Level = Convert.ToInt16(question["level"]);

            ChangeMasu(Level);

            imgs = new List<GameObject>();
            fixBalloons = new List<GameObject>();
            maxBalloons = new List<GameObject>();
            lastBalloons = new List<GameObject>();

            isHint = false;
            answered = false;

        

            // Counters restart so TurnArray reads the board list from its first entry.
            num = 0;
            o1 = 0;





            // Number of arrows the player must place, kept only as text and parsed again wherever
            // it is needed.
            this.yaListCount.text = (Convert.ToInt32(question["count"])).ToString();

            Transform[] objs = OYAObj.transform.GetComponentsInChildren<Transform>();

            // Runs after ChangeMasu so InitSize, the origin, the spacing and the outer arrays are
            // already set.
            TurnArray();


            // Buttons are refreshed to match the new count.
            ChangeArrowActive();
            ChangeBtnActive();

        }

        /// <summary>
        /// The guard stops a second Dice from starting while one is running, since QuestionAnswerin
        /// stays true until the next LoadQuestion.
        /// </summary>
        public void MyClick()
        {
            if (Convert.ToInt32(yaListCount.text) == 0 && !QuestionAnswerin)
            {
                
                QuestionAnswerin = true;
                ChangeBtnActive(false);

                this.OnClickAnswer();
               
                StartCoroutine(Dice());
            }



        }
        /// <summary>
        /// Collects every object named "ya" under the board at the moment of the click and fires
        /// them 0.5 s apart, so with 6 arrows the last leaves 2.5 s after the first and the
        /// balloons are checked 0.5 s after that.
        /// </summary>
        public IEnumerator Dice()
        {

            yas = OYAObj.transform.GetComponentsInChildren<Transform>();

            foreach (var item in yas)
            {
                if (item.name == "ya")
                {
                    imgs.Add(item.gameObject);
                }
            }

            for (int i = 0; i < imgs.Count; i++)
            {

                MoveYa(imgs[i]);
                yield return new WaitForSeconds(0.5f);
            }


            // Balloons are classified by current sprite: sprites[5] counts as fixed, sprites[1],
            // the sprite TurnArray gives every balloon, as still remaining.
            Transform[] oyaobjs = OYAObj.transform.GetComponentsInChildren<Transform>();

            foreach (var item2 in oyaobjs)
            {
                if (item2.name == "balloon"&& item2.gameObject.GetComponent<Image>().sprite == this.sprites[5])
                {
                    fixBalloons.Add(item2.gameObject);
                }
            }

            foreach (var item2 in oyaobjs)
            {
                if (item2.name == "balloon")
                {
                    maxBalloons.Add(item2.gameObject);
                }
            }

            foreach (var item2 in oyaobjs)
            {
                if (item2.name == "balloon" && item2.gameObject.GetComponent<Image>().sprite == this.sprites[1])
                {
                    lastBalloons.Add(item2.gameObject);
                }
            }

            //あと何個を計算
            int nokori;
            // Example: 7 balloons, 6 of them showing sprites[5], gives nokori 1 and a correct
            // answer. Fixed balloons are a subset of all balloons, so nokori is never negative.
            nokori = maxBalloons.Count - fixBalloons.Count;



            // Exactly one left: it shrinks to itweenS in 0.1 s and springs back to itweenO with
            // overshoot, takes sprites[4], and the fixed ones take sprites[3]. This branch uses
            // lastBalloons[0], so the remaining balloon must still show sprites[1].
            if (nokori == 1)
            {
                yield return new WaitForSeconds(0.2f);

                iTween.ScaleTo(lastBalloons[0], iTween.Hash("x", itweenS, "y", itweenS, "time", 0.1f, "easetype", iTween.EaseType.easeOutCubic));
                yield return new WaitForSeconds(0.1f);

                iTween.ScaleTo(lastBalloons[0], iTween.Hash("x", itweenO, "y", itweenO, "time", 0.5f, "easetype", iTween.EaseType.easeOutBack));


                lastBalloons[0].GetComponent<Image>().sprite = this.sprites[4];
                for (int i = 0; i < fixBalloons.Count; i++)
                {
                    fixBalloons[i].GetComponent<Image>().sprite = this.sprites[3];
                }

                yield return new WaitForSeconds(0.4f);
                yield return SubmitAnswer(true);


            }


            // Two or more left: the fixed balloons take sprites[3], then each remaining one
            // shrinks, switches to sprites[8] and springs back, and the answer is submitted as
            // false.
            if (nokori != 1 && nokori != 0)
            {
                yield return new WaitForSeconds(0.2f);
                for (int i = 0; i < fixBalloons.Count; i++)
                {
                    fixBalloons[i].GetComponent<Image>().sprite = this.sprites[3];
                }

                yield return new WaitForSeconds(0.1f);
                for (int i = 0; i < lastBalloons.Count; i++)
                {
                    iTween.ScaleTo(lastBalloons[i], iTween.Hash("x", itweenS, "y", itweenS, "time", 0.1f, "easetype", iTween.EaseType.easeOutCubic));


                }
                yield return new WaitForSeconds(0.1f);
                for (int i = 0; i < lastBalloons.Count; i++)
                {

                    lastBalloons[i].GetComponent<Image>().sprite = this.sprites[8];
                    iTween.ScaleTo(lastBalloons[i], iTween.Hash("x", itweenO, "y", itweenO, "time", 0.5f, "easetype", iTween.EaseType.easeOutBack));

                }


                yield return new WaitForSeconds(0.4f);
                yield return SubmitAnswer(false);

            }
            // None left: every balloon takes sprites[6] and the answer is false.
            if (nokori == 0)
            {
                yield return new WaitForSeconds(0.2f);

                for (int i = 0; i < maxBalloons.Count; i++)
                {
                    maxBalloons[i].GetComponent<Image>().sprite = this.sprites[6];

                }

                yield return new WaitForSeconds(0.4f);
                yield return SubmitAnswer(false);

            }

        }



        /// <summary>
        /// Gives the arrow a thin trigger box 133 by 9 along its local x axis, starts its anaAction
        /// shot, plays the arrow sound and destroys it 1.5 s later.
        /// </summary>
        void MoveYa(GameObject imgsl)
        {
            var co = imgsl.AddComponent<BoxCollider2D>();
            co.size = new Vector2(133, 9);
            co.isTrigger = true;
            imgsl.GetComponent<anaAction>().Shoot();
            Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_ARROW, false);
            Destroy(imgsl, 1.5f);

        }


        /// <summary>
        /// Builds the board for the current level from nextQuestion["board"]; needs ChangeMasu to
        /// have run first.
        /// </summary>
        void TurnArray()
        {

            for (int i = 0; i < InitSize; i++)
            {
                panels[i] = new GameObject[InitSize];
                this.counts[i] = new int[InitSize];
                rotate90Array[i] = new int[InitSize];
            }
            OYAObj.transform.localPosition = OyaObjPos;

            for (int i = 0; i < InitSize; i++)
            {
                for (int j = 0; j < InitSize; j++)
                {
                    panels[i][j] = Instantiate(prefab, new Vector3(0, 0, 0), Quaternion.Euler(0, 0, 0));
                    panels[i][j].transform.SetParent(OYAObj.transform, false);
                    // Example at level 3: panels[4][0] sits at (600, 0) from the board origin.
                    panels[i][j].transform.localPosition = new Vector3(i * ArrayPosX, j * ArrayPosY, 0);

                    // Scale with z 0 for every cell; cells that become arrows get their scale
                    // replaced below.
                    switch (this.Level)
                    {
                        case 3:
                            panels[i][j].transform.localScale = new Vector3(1.6f, 1.6f, 0);
                            break;
                        case 5:
                            panels[i][j].transform.localScale = new Vector3(1.1f, 1.1f, 0);
                            break;
                        case 8:
                        case 50:
                            panels[i][j].transform.localScale = new Vector3(1f, 1f, 0);
                            break;
                        case 70:
                            panels[i][j].transform.localScale = new Vector3(0.8f, 0.8f, 0);
                            break;
                        default:
                            break;
                    }

                    // Keeps x and y and forces z to 0.
                    panels[i][j].GetComponent<RectTransform>().localPosition = new Vector3(panels[i][j].GetComponent<RectTransform>().localPosition.x, panels[i][j].GetComponent<RectTransform>().localPosition.y, 0);



                }
            }



            // The board is a flat list of cell codes and needs at least InitSize × InitSize
            // entries.
            var list = nextQuestion["board"] as List<object>;
            var counts = new int[list.Count];
            for (var i = 0; i < list.Count; i++)
            {
                counts[i] = Convert.ToInt16(list[i]);
            }




            //問題
            for (int i = 0; i < InitSize; i++)
            {
                for (int j = 0; j < InitSize; j++)
                {
                    // Fills counts row by row: counts[i][j] gets flat entry i × InitSize + j, e.g.
                    // with InitSize 5, counts[1][2] is entry 7.
                    num = num + 1;
                    this.counts[i][j] = counts[num - 1];
                }

            }
            //回転
            for (int i = InitSize - 1; i >= 0; i--)
            {
                // o1 − 1 equals InitSize − 1 − i, so rotate90Array[j][InitSize − 1 − r] =
                // counts[r][j]: flat row 0 becomes the top row read left to right and the last row
                // the bottom. With InitSize 5, entries 0–4 fill height 4.
                o1 = o1 + 1;
                for (int j = 0; j < InitSize; j++)
                {
                    rotate90Array[j][i] = this.counts[o1 - 1][j];
                }
            }

            for (int i = 0; i < InitSize; i++)
            {
                for (int j = 0; j < InitSize; j++)
                {

                    // Codes: 1 balloon, 0 empty slot, 2–9 fixed arrows; any other value leaves the
                    // cell as instantiated from the prefab.
                    switch (rotate90Array[i][j])
                    {
                        //状態１（風船）
                        case 1:
                            panels[i][j].SetActive(true);
                            panels[i][j].name = "balloon";
                            panels[i][j].GetComponent<Image>().sprite = this.sprites[1];
                            // Trigger capsule 50 by 60, raised 14 units.
                            CapsuleCollider2D ca = panels[i][j].AddComponent<CapsuleCollider2D>();
                            ca.isTrigger = true;
                            ca.offset = new Vector2(0, 14);
                            ca.size = new Vector2(50, 60);
  
                            break;
                        case 0:
                            panels[i][j].SetActive(true);
                            // icLeftBalloonYa finds slots by this name; alpha 0 keeps them
                            // invisible until a drag highlights one.
                            panels[i][j].name = "wana";
                            panels[i][j].AddComponent<anaAction>();
                            panels[i][j].GetComponent<Image>().sprite = this.sprites[0];
                            panels[i][j].GetComponent<Image>().color = new Color(1f, 1f, 1f, 0);
                            break;
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                        case 8:
                        case 9:
                            panels[i][j].SetActive(true);
                            // Dice fires objects by this name, so every arrow cell here is fired
                            // on the answer.
                            panels[i][j].name = "ya";




                            panels[i][j].GetComponent<Image>().sprite = this.sprites[2];

                            switch (Level)
                            {
                                case 3:
                                    panels[i][j].transform.localScale = new Vector3(1.7f, 1.7f, 1);
                                    break;
                                case 5:
                                    panels[i][j].transform.localScale = new Vector3(1.5f, 1.5f, 1);
                                    break;
                                case 8:
                                    panels[i][j].transform.localScale = new Vector3(1.2f, 1.2f, 1);
                                    break;
                                case 50:
                                    panels[i][j].transform.localScale = new Vector3(1.1f, 1.1f, 1);
                                    break;
                                case 70:
                                    panels[i][j].transform.localScale = new Vector3(1, 1, 1);
                                    break;

                            }
                            


                            // The rigidbody has no gravity, so the arrow stays in place while
                            // trigger contacts can still be reported.
                            panels[i][j].AddComponent<Rigidbody2D>().gravityScale = 0;
                            panels[i][j].AddComponent<anaAction>();
                            // Code to angle about z: 3 → 0°, 4 → 90°, 2 → 180°, 5 → −90°, 7 → 45°,
                            // 6 → 135°, 9 → −45°, 8 → −135°.
                            switch (rotate90Array[i][j])
                            {
                                case 2:
                                    panels[i][j].transform.localRotation = Quaternion.Euler(0, 0, 180);

                                    break;
                                case 3:
                                    panels[i][j].transform.localRotation = Quaternion.Euler(0, 0, 0);

                                    break;
                                case 4:
                                    panels[i][j].transform.localRotation = Quaternion.Euler(0, 0, 90);


                                    break;
                                case 5:
                                    panels[i][j].transform.localRotation = Quaternion.Euler(0, 0, -90);


                                    break;
                                case 6:
                                    panels[i][j].transform.localRotation = Quaternion.Euler(0, 0, 135);

                                    break;
                                case 7:
                                    panels[i][j].transform.localRotation = Quaternion.Euler(0, 0, 45);

                                    break;
                                case 8:
                                    panels[i][j].transform.localRotation = Quaternion.Euler(0, 0, -135);

                                    break;
                                case 9:
                                    panels[i][j].transform.localRotation = Quaternion.Euler(0, 0, -45);

                                    break;
                                default:
                                    break;
                            }

                            break;
                        default:
                            break;
                    }

                }
            }


        }
    }


}
