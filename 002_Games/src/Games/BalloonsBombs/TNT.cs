/*
 * A bomb that an arrow arms and that then sets off nearby bombs and balloons. OnTriggerEnter sets
 * boom. While boom is true, Update scans every SpriteRenderer under Masu and starts BoomCount for
 * each tnt-tagged one, or BalloonAnimation for each balloon-tagged one, within 12 local units.
 * BoomCount spawns one explosion effect and arms the neighbouring TNT 0.1 seconds later, so the
 * blast spreads from bomb to bomb. After another 0.1 seconds it removes this bomb. Init must run
 * first, so the balloon sprite checks have sprites to compare against.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Games.BalloonsBombs
{

    public class TNT : MonoBehaviour
    {
        /// <summary>
        /// Other TNT instances set this through BoomCount to pass the chain on. It is cleared only
        /// at the end of this bomb's own BoomCount.
        /// </summary>
        public bool boom;
        SpriteRenderer[] iteams;
        /// <summary>
        /// Zero until the first BoomEffectCount call and 1 after it, so this bomb spawns at most
        /// one explosion effect even though BoomCount may start many times.
        /// </summary>
        int Count;
        GameObject boomEffect;
        Sprite balloonSprite;
        Sprite balloonSelectedSprite;



        public void Init(Sprite balloonSprite, Sprite balloonSelectedSprite)
        {
            this.boom = false;
            this.balloonSprite = balloonSprite;
            this.balloonSelectedSprite = balloonSelectedSprite;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.tag == "arrow")
            {
                // Arms this bomb so that Update acts on it. Clearing the sprite hides the bomb
                // while the object stays active to carry the chain.
                boom = true;
                GetComponent<SpriteRenderer>().sprite = null;
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_BAKUDAN_DOKAAAN);
            }
        }

        private void Update()
        {
            // Runs every frame, so the target list and the collider radius and centre are
            // reapplied each frame.
            iteams = GameObject.Find("Masu").GetComponentsInChildren<SpriteRenderer>();
            GetComponent<SphereCollider>().radius = 1.0f;
            GetComponent<SphereCollider>().center = new Vector3(-0.16f, -0.18f, 0.0f);

            foreach (SpriteRenderer target in iteams)
            {
                // Distance is taken between localPosition values. Since boom stays true until a
                // BoomCount finishes, each target still in range gets a new coroutine on every
                // frame until then.
                if (target.tag == "tnt" && (Vector3.Distance(gameObject.transform.localPosition, target.transform.localPosition)) <= 12f)
                {
                    if (boom == true)
                    {
                        StartCoroutine(BoomCount(target.gameObject));
                    }
                }
            }
            foreach (SpriteRenderer target in iteams)
            {
                if (target.tag == "balloon" && (Vector3.Distance(gameObject.transform.localPosition, target.transform.localPosition)) <= 12f)
                {
                    if (boom == true)
                    {
                        StartCoroutine(BalloonAnimation(target.gameObject));
                        if (target.GetComponent<Balloon2>() != null)
                        {
                            // The balloon's ansState is set false as soon as it is caught in a
                            // blast, before its delayed reaction.
                            target.GetComponent<Balloon2>().ansState = false;
                        }
                    }
                }
            }
        }

        private IEnumerator BalloonAnimation(GameObject balloons)
        {
            // The collider is removed first, so the balloon takes no more trigger hits during the
            // 0.2 second wait. tntBang then runs only if the sprite is still one of the two Init
            // sprites.
            Destroy(balloons.GetComponent<CapsuleCollider>());
           
            yield return new WaitForSeconds(0.2f);
            if (balloons.gameObject.GetComponent<SpriteRenderer>().sprite == balloonSprite || balloons.gameObject.GetComponent<SpriteRenderer>().sprite == balloonSelectedSprite)
            {
                if (balloons.GetComponent<Balloon2>() != null)
                {
                    // The coroutine is started on the Balloon2 component, so it keeps running on
                    // the balloon after this bomb deactivates itself.
                    balloons.GetComponent<Balloon2>().StartCoroutine(balloons.GetComponent<Balloon2>().tntBang());
                }
            }
        }

        private IEnumerator BoomCount(GameObject booms)
        {
            BoomEffectCount();
            yield return new WaitForSeconds(0.1f);
            if(booms.GetComponent<TNT>() != null)
            { 
                booms.GetComponent<TNT>().boom = true;
            }

            yield return new WaitForSeconds(0.1f);
            
            // Teardown order: the collider is removed, boom is reset so Update stops starting
            // coroutines, then the object is deactivated and this component destroyed.
            Destroy(this.GetComponent<SphereCollider>());
            boom = false;
            this.gameObject.SetActive(false);
            Destroy(this.gameObject.GetComponent<TNT>());
        }
        void BoomEffectCount()
        {
            if (Count == 0)
            {
                Count = 1;
                // Picks the prefab from the scene's BalloonsBombs.newlevel: 0 to 5 use Explosion1,
                // 6 uses Explosion2 and 7 uses Explosion3. Any other value spawns nothing, though
                // Count is already 1.
                switch (GameObject.FindObjectOfType<BalloonsBombs>().newlevel)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                        boomEffect = Resources.Load<GameObject>(Const.DirPath.GAMEASSETS_DIR_PATH + "BalloonsBombs/Prefabs/Explosion1");
                        Instantiate(boomEffect, new Vector3(this.transform.position.x, this.transform.position.y, this.transform.position.z), Quaternion.identity);
                        break;
                    case 6:
                        boomEffect = Resources.Load<GameObject>(Const.DirPath.GAMEASSETS_DIR_PATH + "BalloonsBombs/Prefabs/Explosion2");
                        Instantiate(boomEffect, new Vector3(this.transform.position.x, this.transform.position.y, this.transform.position.z), Quaternion.identity);
                        break;
                    case 7:
                        boomEffect = Resources.Load<GameObject>(Const.DirPath.GAMEASSETS_DIR_PATH + "BalloonsBombs/Prefabs/Explosion3");
                        Instantiate(boomEffect, new Vector3(this.transform.position.x, this.transform.position.y, this.transform.position.z), Quaternion.identity);
                        break;

                }

            }
        }
    }


}
