/*
 * Turns this bomb panel into an explosion once the object named "ya" touches it: it clears its
 * sprite and plays a blast sound. From then on it checks every transform under GameObjOYA each
 * frame. Bombs within a level-based radius are set off after 0.1 s, and balloons in that radius
 * lose their collider and show a burst sprite after 0.2 s. Start must run first, because it finds
 * the OYA object, the controller and the canvas that later steps use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace Games.JalroRo
{
    public class JalroRoBoomAction : MonoBehaviour
    {

        //OYAの位置管理Obj
        GameObject OYAObj;
        Transform[] iteams;
        int Count;
        public bool boom;
        /// <summary>
        /// Radius in world units for the blast; when the level matches no case, it keeps its
        /// previous value, starting at 0.
        /// </summary>
        private float dist;
        GameObject boomEffect;
        JalroRoController controller;
        GameObject parent;
        GameObject child;
        void Start()
        {
            OYAObj = GameObject.Find("GameObjOYA");
            controller = FindObjectOfType<JalroRoController>();
            parent = GameObject.Find("GameCanvas");
            boom = false;
        }
        void OnTriggerEnter2D(Collider2D other)
        {
            //OYAと接触
            if (other.name == "ya")
            {
                boom = true;
                // Clearing the sprite hides the bomb, while the object stays active to run the
                // blast.
                this.GetComponent<Image>().sprite = null;
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_BAKUDAN_DOKAAAN, false);
            }
        }
        void Update()
        {
            if (boom)
            {
                //段階ごとのサイズ変更
                switch (controller.Level)
                {
                    case 10:
                        dist = 2f;
                        break;
                    case 30:
                        dist = 1.7f;
                        break;
                    case 50:
                        dist = 1.5f;
                        break;
                    case 70:
                        dist = 1.3f;
                        break;
                    case 90:
                        dist = 1.1f;
                        break;
                }
                // The result includes OYAObj's own transform as well as every descendant.
                iteams = OYAObj.transform.GetComponentsInChildren<Transform>();
                //子要素分
                foreach (var item in iteams)
                {
                    //立ってるパネルと子要素間の距離を測って距離以下なら消える
                    if (Vector3.Distance(this.gameObject.transform.position, item.gameObject.transform.position) <= dist)
                    {
                        if (item.name == "bomb")
                        {
                            StartCoroutine(BoomCount(item.gameObject));
                        }
                        if (item.name == "balloon")
                        {
                            StartCoroutine(BalloonAnimation(item.gameObject));
                        }
                    }
                }
            }
        }
        IEnumerator BalloonAnimation(GameObject balloons)
        {
            //バブルを破裂させた後,colliderを消す
            Destroy(balloons.GetComponent<CapsuleCollider>());
            //バルーンを破裂させた後破裂アニメーションを見せる
            yield return new WaitForSeconds(0.2f);
            // Only the intact balloon sprite is swapped, so a balloon that already shows the
            // broken sprite is left unchanged.
            if (balloons.gameObject.GetComponent<Image>().sprite == Resources.Load<Sprite>(Const.DirPath.GAMEASSETS_DIR_PATH + "JalroRo/Sprites/baloon-01"))
            {
                balloons.GetComponent<Image>().sprite = Resources.Load<Sprite>(Const.DirPath.GAMEASSETS_DIR_PATH + "JalroRo/Sprites/baloon_break");;
            }
        }
        //爆発が当たった時の爆発数カウント
        IEnumerator BoomCount(GameObject booms)
        {
            BoomEffectCount();
            yield return new WaitForSeconds(0.1f);
            // Setting another bomb's boom flag makes its own Update run this radius check, so
            // explosions chain from bomb to bomb.
            booms.gameObject.GetComponent<JalroRoBoomAction>().boom = true;
            booms.GetComponent<Image>().sprite = null;
        }
        void BoomEffectCount()
        {
            //爆発の数のカウントを数える
            if (Count == 0)
            {
                // Count is never reset, so each bomb spawns at most one effect, even though
                // BoomCount starts for many neighbours.
                Count = 1;
                boomEffect = Resources.Load<GameObject>(Const.DirPath.GAMEASSETS_DIR_PATH + "JalroRo/Prefabs/JalroRoBoomEffect");
                // The effect appears at this bomb's position, not at the bomb being set off.
                child = Instantiate(boomEffect, new Vector3(transform.position.x, transform.position.y, this.transform.position.z), Quaternion.identity);
                child.transform.parent = parent.transform;
                switch (controller.Level)
                {
                    case 10:
                        // The effect scale shrinks with level, in step with the radius chosen in
                        // Update.
                        child.transform.localScale = new Vector3(1,1,1);
                        break;
                    case 30:
                        child.transform.localScale = new Vector3(0.83f, 0.83f, 1);
                        break;
                    case 50:
                        child.transform.localScale = new Vector3(0.72f, 0.72f, 1);
                        break;
                    case 70:
                        child.transform.localScale = new Vector3(0.63f, 0.63f, 1);
                        break;
                    case 90:
                        child.transform.localScale = new Vector3(0.56f, 0.56f, 1);
                        break;
                }
            }
        }
    }
}
