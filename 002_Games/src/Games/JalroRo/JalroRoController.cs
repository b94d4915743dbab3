using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.JalroRo
{
    /// <summary>
    /// Builds the board (traps, balloons, arrows) from the question's "board", keeps the counts of
    /// arrows, rocks and bombs left, and on submit shoots the placed arrows: one balloon left is
    /// right (the same rule as IcLeftBalloon).
    /// </summary>
    public class JalroRoController : IGameController
    {
        [SerializeField] private GameObject prefab;
        [SerializeField] private GameObject GameObjOYA;
        [SerializeField] private Text YaCountText;
        [SerializeField] private Text IwaCountText;
        [SerializeField] private Text BombCountText;
        [SerializeField] private Image[] yaButtons;
        [SerializeField] private Image iwaButton;
        [SerializeField] private Image bombButton;
        [SerializeField] private Image button;

        public bool QuestionAnswerin;
        public int Level;
        int InitSize;
        List<GameObject> panels = new List<GameObject>();

        public override void LoadQuestion(Dictionary<string, object> question)
        {
            base.LoadQuestion(question);

            // Destroys the previous question's board, with the arrows, rocks and bombs placed on it
            foreach (var panel in panels)
            {
                Destroy(panel);
            }
            panels.Clear();
            QuestionAnswerin = false;
            Level = Convert.ToInt16(question["level"]);
            switch (Level)
            {
                case 10: InitSize = 5; break;
                case 30: InitSize = 6; break;
                case 50: InitSize = 7; break;
                case 70: InitSize = 8; break;
                case 90: InitSize = 9; break;
            }

            YaCountText.text = Convert.ToInt32(question["ya"]).ToString();
            IwaCountText.text = Convert.ToInt32(question["iwa"]).ToString();
            BombCountText.text = Convert.ToInt32(question["bomb"]).ToString();

            CreateBoard(question["board"] as List<object>);

            ChangeArrowActive();
            ChangeIwaActive();
            ChangeBombActive();
            ChangeBtnActive();
        }

        /// <summary>
        /// Builds the board: 0 is a trap ("wana", a slot for an arrow, rock or bomb), 1 a balloon, 2 to
        /// 9 an arrow in one of 8 directions. board[n*InitSize + m] is the cell in row n from the top
        /// and column m from the left (the same order as IcLeftBalloon).
        /// </summary>
        void CreateBoard(List<object> board)
        {
            float space = 750f / InitSize;
            for (int n = 0; n < InitSize; n++)
            {
                for (int m = 0; m < InitSize; m++)
                {
                    int cell = Convert.ToInt16(board[n * InitSize + m]);
                    GameObject panel = Instantiate(prefab, Vector3.zero, Quaternion.identity);
                    panel.transform.SetParent(GameObjOYA.transform, false);
                    panel.transform.localPosition = new Vector3(m * space, (InitSize - 1 - n) * space, 0);
                    panel.SetActive(true);
                    panels.Add(panel);
                    if (cell == 1)
                    {
                        panel.name = "balloon";
                        panel.GetComponent<Image>().sprite = Resources.Load<Sprite>(Const.DirPath.GAMEASSETS_DIR_PATH + "JalroRo/Sprites/baloon-01");
                        CapsuleCollider2D ca = panel.AddComponent<CapsuleCollider2D>();
                        ca.isTrigger = true;
                        ca.offset = new Vector2(0, 14);
                        ca.size = new Vector2(50, 60);
                    }
                    else if (cell == 0)
                    {
                        panel.name = "wana";
                        panel.AddComponent<JalroRoAnaAction>();
                        panel.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0);
                    }
                    else if (cell >= 2 && cell <= 9)
                    {
                        panel.name = "ya";
                        panel.AddComponent<Rigidbody2D>().gravityScale = 0;
                        panel.AddComponent<JalroRoAnaAction>();
                        float[] angles = { 180, 0, 90, -90, 135, 45, -135, -45 };
                        panel.transform.localRotation = Quaternion.Euler(0, 0, angles[cell - 2]);
                    }
                }
            }
        }

        /// <summary>Dims the arrow buttons when no arrow is left.</summary>
        public void ChangeArrowActive()
        {
            foreach (var yaButton in yaButtons)
            {
                yaButton.color = Count(YaCountText) == 0 ? Color.black * 0.1f : Color.white;
            }
        }

        /// <summary>Dims the rock button when no rock is left.</summary>
        public void ChangeIwaActive()
        {
            iwaButton.color = Count(IwaCountText) == 0 ? Color.black * 0.1f : Color.white;
        }

        /// <summary>Dims the bomb button when no bomb is left.</summary>
        public void ChangeBombActive()
        {
            bombButton.color = Count(BombCountText) == 0 ? Color.black * 0.1f : Color.white;
        }

        /// <summary>The submit button can be pressed once every arrow, rock and bomb is placed.</summary>
        public void ChangeBtnActive()
        {
            bool active = Count(YaCountText) == 0 && Count(IwaCountText) == 0 && Count(BombCountText) == 0;
            button.color = active ? Color.white : new Color(1f, 1f, 1f, 0.5f);
            button.raycastTarget = active;
        }

        int Count(Text countText)
        {
            return Convert.ToInt32(countText.text);
        }

        /// <summary>The submit button.</summary>
        public void MyClick()
        {
            if (button.raycastTarget && !QuestionAnswerin)
            {
                QuestionAnswerin = true;
                button.raycastTarget = false;
                this.OnClickAnswer();
                StartCoroutine(Shoot());
            }
        }

        /// <summary>Shoots the placed arrows every 0.5 seconds, then answers by the balloons left.</summary>
        IEnumerator Shoot()
        {
            List<GameObject> yas = new List<GameObject>();
            foreach (var item in GameObjOYA.GetComponentsInChildren<Transform>())
            {
                if (item.name == "ya")
                {
                    yas.Add(item.gameObject);
                }
            }
            foreach (var ya in yas)
            {
                var co = ya.AddComponent<BoxCollider2D>();
                co.size = new Vector2(133, 9);
                co.isTrigger = true;
                ya.GetComponent<JalroRoAnaAction>().Shoot();
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_ARROW, false);
                Destroy(ya, 1.5f);
                yield return new WaitForSeconds(0.5f);
            }

            Sprite broken = Resources.Load<Sprite>(Const.DirPath.GAMEASSETS_DIR_PATH + "JalroRo/Sprites/baloon_break");
            int nokori = 0;
            foreach (var item in GameObjOYA.GetComponentsInChildren<Transform>())
            {
                if (item.name == "balloon" && item.GetComponent<Image>().sprite != broken)
                {
                    nokori++;
                }
            }
            yield return new WaitForSeconds(0.4f);
            yield return SubmitAnswer(nokori == 1);
        }
    }
}
