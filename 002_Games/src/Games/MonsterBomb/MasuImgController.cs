/*
 * Shows one tile of the bomb game as a monster, a wall or nothing, and tracks the monster's life.
 * InitImg hides every image, then shows one chosen by imgNum: 1 to 3 pick a monster whose life
 * equals that number, 4 a wall, and anything else a plain tile. ChangeMonsterImg reads life: at
 * zero or below it swaps the monster for the dead image and returns 0. Otherwise it returns 1
 * while a monster is showing and 0 for walls and plain tiles.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Games.MonsterBomb
{
    public class MasuImgController : MonoBehaviour
    {
        [SerializeField] public GameObject Field;
        [SerializeField] public GameObject Monster;
        [SerializeField] public GameObject Monster2;
        [SerializeField] public GameObject Monster3;
        [SerializeField] public GameObject Wall;
        [SerializeField] public GameObject Bomb;
        [SerializeField] public GameObject Monster_dead;

        public int life = 10;

        public void InitImg(int imgNum, int bombNum, Text cntText)
        {
            // A wall or plain tile starts again from the default life.
            life = 10;
            this.Monster.SetActive(false);
            Monster2.SetActive(false);
            Monster3.SetActive(false);
            Wall.SetActive(false);
            this.Bomb.SetActive(false);
            Monster_dead.SetActive(false);

            if (imgNum == 1)
            {
                this.Monster.SetActive(true);
                life = 1;
            }
            else if (imgNum == 2)
            {
                Monster2.SetActive(true);
                life = 2;
            }
            else if (imgNum == 3)
            {
                Monster3.SetActive(true);
                life = 3;
            }
            else if (imgNum == 4)
            {
                Wall.SetActive(true);
            }
        }
        public int ChangeMonsterImg()
        {
            if (life <= 0)
            {
                this.Monster.SetActive(false);
                Monster2.SetActive(false);
                Monster3.SetActive(false);
                Monster_dead.SetActive(true);
            }
            else if (this.Monster.activeSelf || Monster2.activeSelf || Monster3.activeSelf)
            {
                return 1;
            }
            return 0;
        }
    }
}
