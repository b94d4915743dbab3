/*
 * Runs a question where a cube is split into left and right halves and the player must pick, from
 * three pieces, the two that form it. LoadQuestion rebuilds the cube in white, deals one wrong and
 * two correct pieces into the button slots, and moves the canvas objects into the GameUI layer.
 * Once two choices are on, SubmitAns checks them, and ShowAns paints each half and its matching
 * piece the same color before reporting. Hint selects one correct piece for the player, and OnGUI
 * lets a horizontal drag spin the cube.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;
using System.Linq;

namespace Games.CubeCube
{
    public class CubeCubeController : IGameController
    {
        [SerializeField] private GameObject gameUICanvas;

        [SerializeField] private Image[] ansBtnImages = new Image[3];
        /// <summary>
        /// Button sprites: wait for an unselected button, selected for a chosen one, and unselected
        /// for the leftover one once two are chosen.
        /// </summary>
        [SerializeField] private Sprite wait, selected, unselected;

        private bool[] selectedChoice = new bool[3];
        /// <summary>
        /// Two slots are true and one is false; the pick is right only if selectedChoice equals
        /// this array.
        /// </summary>
        private bool[] answer = new bool[3];
        private GameObject[] choiceCubes = new GameObject[3];

        /// <summary>
        /// ans1 holds the '-1' piece, paired with the left half, and ans2 the '-2' piece, paired
        /// with the right half.
        /// </summary>
        private int ans1, ans2;            // 正解の箱のインデックス
        private bool showingHint;
        /// <summary>
        /// Mouse x from the last GUI event, used to compute drag deltas.
        /// </summary>
        private float xOldPosition;
        /// <summary>
        /// The half colors come from these two lists, which share no named palette entry.
        /// </summary>
        private Color[] negColors = { ColorPalatte.LightBlue, ColorPalatte.DarkBlue, ColorPalatte.DarkGreen,
            ColorPalatte.Brown, ColorPalatte.Turquoise, ColorPalatte.Purple};
        private Color[] posColors = { ColorPalatte.DarkRed, ColorPalatte.LightRed, ColorPalatte.LightGreen,
            ColorPalatte.Orange, ColorPalatte.Pink, ColorPalatte.Yellow};

        private GameObject prefab;
        private GameObject mainCube;
        private GameObject leftCube, rightCube;
        private Color ansColor1, ansColor2;
        private int selectedAnswer;

        //初期設定を行う
        public override void LoadQuestion(Dictionary<string, object> question)
        {
            // The old pieces are destroyed after the base call; on the first question these fields
            // are still empty.
            base.LoadQuestion(question);

            Destroy(choiceCubes[0]);
            Destroy(choiceCubes[1]);
            Destroy(choiceCubes[2]);
            Destroy(prefab);
            showingHint = false;

            selectedChoice = new bool[3];

            mainCube = (GameObject)Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "CubeCube/Prefabs/Questions/" + question["name"]);
            prefab = Instantiate(mainCube, new Vector3(1, 0, 1), Quaternion.identity);
            prefab.transform.SetParent(transform);
            leftCube = prefab.transform.Find("left").gameObject;
            rightCube = prefab.transform.Find("right").gameObject;
            // Both halves start white, so the cube gives no color cue until the reveal.
            applyColor(leftCube, new Color(1, 1, 1, 1));
            applyColor(rightCube, new Color(1, 1, 1, 1));

            // One random slot becomes the wrong piece, and the other two are correct.
            int ans = UnityEngine.Random.Range(0, 3);
            for (int i = 0; i < 3; i++)
            {
                if (ans == i) { answer[i] = false; }
                else { answer[i] = true; }
            }
            // flag is true when Range returns 0, a one-in-three chance. When true, the first
            // correct slot gets '-1' and the second gets '-2'; otherwise the order is swapped.
            // Example: ans = 0 and flag false give slot 1 '-2' (ans2) and slot 2 '-1' (ans1).
            bool flag = 0 == UnityEngine.Random.Range(0, 3) ? true : false;
            int cnt = 0;
            for (int i = 0; i < 3; i++)
            {
                if (answer[i])
                {
                    if (flag)
                    {
                        if (cnt == 0)
                        {
                            choiceCubes[i] = (GameObject)Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "CubeCube/Prefabs/Choices/" + question["name"] + "-1");
                            ans1 = i;
                        }
                        else
                        {
                            choiceCubes[i] = (GameObject)Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "CubeCube/Prefabs/Choices/" + question["name"] + "-2");
                            ans2 = i;
                        }
                        cnt++;
                    }
                    else
                    {
                        if (cnt == 0)
                        {
                            choiceCubes[i] = (GameObject)Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "CubeCube/Prefabs/Choices/" + question["name"] + "-2");
                            ans2 = i;
                        }
                        else
                        {
                            choiceCubes[i] = (GameObject)Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "CubeCube/Prefabs/Choices/" + question["name"] + "-1");
                            ans1 = i;
                        }
                        cnt++;
                    }
                }
                else
                {
                    choiceCubes[i] = (GameObject)Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "CubeCube/Prefabs/Choices/" + question["name"] + "-false");
                }
            }
            choiceCubes[0] = Instantiate(choiceCubes[0], new Vector3(-50f, 280f, -300f), Quaternion.Euler(30f, 120, 320));
            choiceCubes[1] = Instantiate(choiceCubes[1], new Vector3(-50f, 280f, -300f), Quaternion.Euler(30f, 120, 320));
            choiceCubes[2] = Instantiate(choiceCubes[2], new Vector3(-50f, 280f, -300f), Quaternion.Euler(30f, 120, 320));
            // Scaled to 90 and parented to the button images with worldPositionStays false, so the
            // pose above is local to each image.
            choiceCubes[0].transform.localScale = new Vector3(90f, 90f, 90f);
            choiceCubes[1].transform.localScale = new Vector3(90f, 90f, 90f);
            choiceCubes[2].transform.localScale = new Vector3(90f, 90f, 90f);
            choiceCubes[0].transform.SetParent(ansBtnImages[0].transform, false);
            choiceCubes[1].transform.SetParent(ansBtnImages[1].transform, false);
            choiceCubes[2].transform.SetParent(ansBtnImages[2].transform, false);

            // キャンバスの子オブジェクトを直接GameUIレイヤーに入れる
            Transform[] components = gameUICanvas.transform.GetComponentsInChildren<Transform>();
            foreach (var comp in components)
            {
                comp.gameObject.layer = LayerMask.NameToLayer("GameUI");
            }
        }

        /// <summary>
        /// Sets the color on every direct child's MeshRenderer; each child must have one.
        /// </summary>
        private void applyColor(GameObject obj, Color c)
        {
            Transform childs = obj.transform;
            foreach (Transform child in childs)
            {
                GameObject prefab = child.gameObject;
                prefab.GetComponent<MeshRenderer>().material.color = c;
            }
        }

        private void ChangeBtnSprite(int index)
        {
            if (selectedChoice[index])
            {
                ansBtnImages[index].sprite = selected;
            }
            else
            {
                ansBtnImages[index].sprite = wait;
            }
        }

        /// <summary>
        /// Toggles slot i and its sprite. When two choices are on and the base answering flag is
        /// off, the leftover button is dimmed and the answer is submitted.
        /// </summary>
        public void OnClickChoice(int i)
        {
            if (i < 3)
            {
                // 選択/選択解除
                selectedChoice[i] = !selectedChoice[i];
                if (selectedChoice[i])
                {
                    AudioManager.Instance.PlaySE(Const.AudioName.SE_SUBMIT, false);
                    selectedAnswer = i;
                }

                ChangeBtnSprite(i);
            }

            if (SumOfBoolean(selectedChoice) == 2 && !answering)
            {
                for (int j = 0; j < selectedChoice.Length; j++)
                {
                    if (!selectedChoice[j])
                    {
                        ansBtnImages[j].sprite = unselected;
                    }
                }
                OnClickAnswer();
                SubmitAns();
            }
        }

        private void SubmitAns()
        {
            // Correct only if the two selected slots are exactly the two correct ones.
            bool isCorrect = true;
            for (int i = 0; i < 3; i++)
            {
                if (answer[i] != selectedChoice[i])
                {
                    isCorrect = false;
                }
            }
            StartCoroutine(ShowAns(isCorrect));
        }

        public override void Hint()
        {
            base.Hint();
            StartCoroutine(ShowHintIE());
            showingHint = true;
        }

        /// <summary>
        /// After half a second, picks a correct piece the player has not selected: ans2 if ans1 is
        /// on, ans1 if ans2 is on, otherwise either one at random. All selections are cleared, the
        /// piece is painted with a random negColors entry that becomes ansColor1, and OnClickChoice
        /// then turns it on.
        /// </summary>
        private IEnumerator ShowHintIE()
        {
            yield return new WaitForSeconds(0.5f);
            int selection;
            if (selectedChoice[ans1])
            {
                selection = ans2;
            }
            else if (selectedChoice[ans2])
            {
                selection = ans1;
            }
            else
            {
                selection = UnityEngine.Random.value < 0.5f ? ans1 : ans2;
            }
            selectedChoice = new bool[3];
            ansColor1 = negColors[UnityEngine.Random.Range(0, 6)];
            applyColor(choiceCubes[selection], ansColor1);
            OnClickChoice(selection);
        }

        private IEnumerator ShowAns(bool isCorrect)
        {
            // When usedHint is set, ansColor1 keeps the value from ShowHintIE. The left half and
            // the ans1 piece share ansColor1, and the right half and the ans2 piece share
            // ansColor2.
            if (!usedHint) { ansColor1 = negColors[UnityEngine.Random.Range(0, 6)]; }
            ansColor2 = posColors[UnityEngine.Random.Range(0, 6)];
            applyColor(leftCube, ansColor1);
            applyColor(rightCube, ansColor2);
            applyColor(choiceCubes[ans1], ansColor1);
            applyColor(choiceCubes[ans2], ansColor2);
            yield return SubmitAnswer(isCorrect, "todo");
        }

        private int SumOfBoolean(bool[] bools)
        {
            return bools.Select(x => x ? 1 : 0).Aggregate((x, y) => x + y);
        }

        /// <summary>
        /// A drag rotates the cube about the world up axis through its position by 0.3 degrees per
        /// pixel of horizontal movement; e.g. moving 100 pixels left turns it 30 degrees. Mouse
        /// down sets the reference x, and each drag event updates it so only new movement counts.
        /// </summary>
        private void OnGUI()
        {
            Event e = Event.current;
            if (e.type == EventType.MouseDown)
            {
                xOldPosition = e.mousePosition.x;
            }
            if (e.type == EventType.MouseDrag)
            {
                float range = 0.3f;
                float x_diff = xOldPosition - e.mousePosition.x;
                Vector3 center = 0.5f * (prefab.transform.position + prefab.transform.position);
                prefab.transform.RotateAround(center, Vector3.up, x_diff * range);
                xOldPosition = e.mousePosition.x;
            }
        }
    }
}
