/*
 * Drives the bomb-maze player. Move takes a direction code, turns the player and tweens it one
 * unit along the grid with iTween. It also saves the start position and facing, so a wall hit can
 * send the player back there. isMoving blocks new moves until the tween's oncomplete calls
 * CompleteHandler, and isFinished or isTimeOver block them until cleared. Trigger contacts drive
 * the game: a key is lined up on a display spot and marks its matching object as opened, touching
 * an opened object blows it up with a particle effect, walls bounce the player back, and the goal
 * asks the controller for the next maze.
 */
using System.Collections;
using System;
using DG.Tweening;
using Games.Bomb;
using UnityEngine;
using UnityEngine.Networking;

namespace Games.Bomb {
    public class BombPlayer : MonoBehaviour {

        [SerializeField]
        private GameObject transparentBox;
        [SerializeField]
        private GameObject particle;
        [SerializeField]
        private GameObject controller;

		/// <summary>
	    /// スピードです
	    /// </summary>
		private float speed = 8.0f;
        /// <summary>
        /// Unit direction rebuilt in Update from x and z every frame.
        /// </summary>
        private Vector3 direction = new Vector3(0, 0, 0);
        private Vector3 fixedVelocity = new Vector3(0, 0, 0);


        private Vector3 previousPosition = new Vector3(0, 0, 0);
        private Vector3 previousVector = new Vector3(0, 0, 0);
        private bool isFirstFrame = true;

        /// <summary>
        /// Per-frame velocity input on the x axis (z below is the same for z); Update reads both
        /// and resets them to 0, so they must be written again each frame to keep the player
        /// moving.
        /// </summary>
        private int x = 0;

        private int z = 0;

        private bool isMoving = false;

        private bool isUndoing = false;

        private bool isFinished = false;

        private bool isTimeOver = false;

        /// <summary>
        /// Position saved at the start of the last Move; PlayBack returns the player here after a
        /// wall hit.
        /// </summary>
        private Vector3 current;

        /// <summary>
        /// Euler facing set by the last Move, restored by PlayBack.
        /// </summary>
        private Vector3 currentDirection;

        /// <summary>
        /// Where the next collected key is parked; each pickup adds 0.5 to both keyX and keyZ, and
        /// reaching the goal resets them to 2 and -12.
        /// </summary>
        private float keyX = 2.0f;

        private float keyZ = -12.0f;

        void Update()
        {
            if (isFirstFrame)
            {
                isFirstFrame = false;
            }
            // normalized keeps diagonal speed equal to straight speed: x=1, z=1 gives about
            // (0.707, 0, 0.707), times speed 8 about (5.66, 0, 5.66); zero input gives zero
            // velocity.
            direction = new Vector3(x, 0, z).normalized;
            GetComponent<Rigidbody>().velocity = direction * this.speed;
            // Cleared after use so the player stops unless input is written again before the next
            // Update.
            x = 0;
            z = 0;
        }

        /// <summary>
        /// Clearing isFinished lets Move accept input again after the goal was reached.
        /// </summary>
        private void UnFinished()
        {
            isFinished = false;
        }

        /// <summary>
        /// Once set, Move ignores all input; nothing in this class clears it.
        /// </summary>
        private void TimeOver()
        {
            isTimeOver = true;
        }

        void OnTriggerExit(Collider col)
        {
            // Leaving a tile tagged once tweens it to y 1.90 over one second, easing in.
            if (col.gameObject.tag == "once") {
                iTween.MoveTo(col.gameObject, iTween.Hash("y", 1.90F, "time", 1, "easetype", "easeInQuint"));
            }
        }

        void OnTriggerEnter(Collider col)
        {
            // 鍵に触れた時
            if (col.gameObject.tag == "key")
            {
                // Parks the collected key at the current display spot, tilted 50 degrees: the
                // first key goes to (2, 0, -12), the second to (2.5, 0, -11.5).
                col.gameObject.transform.position = new Vector3(keyX, 0, keyZ);
                col.gameObject.transform.rotation = Quaternion.Euler(50, 0, 0);
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_BAKUDAN_GET_BOMB, false);
                keyX += 0.5f;
                keyZ += 0.5f;
                string getItemName = col.gameObject.name;
                // The object this key opens is looked up by the key's name in upper case and
                // retagged opened; such an object is expected to exist, since the result is used
                // directly.
                GameObject openedObj = GameObject.Find(getItemName.ToUpper());
                openedObj.tag = "opened";
            }
            // ゴールに着いた時
            else if (col.tag == "Finish")
            {
                // Blocks further Move calls until UnFinished runs.
                isFinished = true;
                // SendMessage calls LoadNextMeiro on the scripts attached to the controller
                // object.
                controller.SendMessage("LoadNextMeiro");

                // Resets the key display spot so keys from the next maze line up from the start
                // again.
                keyX = 2.0f;
                keyZ = -12.0f;
            }
            // 壁に当たった時
            else if (col.tag == "fence" || col.tag == "block" || col.tag == "door")
            {
                // Bounces the player back to where the interrupted move began.
                PlayBack();
            }
            //　爆破後にobjectに当たった時
            else if (col.gameObject.tag == "opened")
            {
                // 既存のパーティクルを削除
                GameObject[] partices = GameObject.FindGameObjectsWithTag("particle");
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_BAKUDAN_DOKAAAN, false);
                foreach (GameObject particle in partices)
                {
                    GameObject.Destroy(particle);
                }

                // opendのobjectを探して、同じ名前のオブジェクトにparticleをセット
                GameObject[] openedObjects = GameObject.FindGameObjectsWithTag("opened");

                foreach (GameObject go in openedObjects)
                {
                    // Matches by name, so every opened object sharing the touched object's name
                    // gets an effect; the touched object is itself tagged opened, so it is
                    // included.
                    if (go.gameObject.name == col.gameObject.name) {
                        // this.particle is the prefab field; the loop variable named particle
                        // above is out of scope here.
                        GameObject obj = Instantiate(this.particle, go.transform.position, Quaternion.identity);
                        Vector3 worldAngle = obj.transform.rotation.eulerAngles;
                        // The effect was spawned with identity rotation, so overwriting x leaves
                        // it at (-0.5, 0, 0) degrees.
                        worldAngle.x = -0.5f;
                        obj.transform.rotation = Quaternion.Euler(worldAngle);
                    }
                }

                // The touched object is removed only after its effect has been spawned at its
                // position.
                Destroy(col.gameObject);

            }

        }

        public void Move(int i)
        {
            // Ignored while a move tween runs, after the goal, or after time over.
            if (!isTimeOver && !isFinished && !isMoving)
            {
                // Set before any tween starts; cleared by CompleteHandler through iTween's
                // oncomplete.
                isMoving = true;
                // Direction codes: 0 moves +1 on z facing y 180, 2 moves -1 on z facing y 0, 1
                // moves +1 on x facing y -90, 3 moves -1 on x facing y 90; each step takes 0.3
                // seconds. Only 0 to 3 start a tween.
                if (i == 0)
                {
                    iTween.RotateTo(this.gameObject, iTween.Hash("rotation", new Vector3(0.0f, 180.0f, 0.0f)));
                    currentDirection = new Vector3(0.0f, 180.0f, 0.0f);
                    Hashtable args = new Hashtable();
					// 前
					current = this.gameObject.transform.position;
                    args.Add("x", this.gameObject.transform.position.x);
                    args.Add("y", this.gameObject.transform.position.y);
                    args.Add("z", this.gameObject.transform.position.z + 1);
                    args.Add("time", 0.3);
                    // iTween calls CompleteHandler on this object when the move ends, which lets
                    // the next Move through.
                    args.Add("oncomplete", "CompleteHandler");
                    args.Add("oncompletetarget", this.gameObject);
                    iTween.MoveTo(this.gameObject, args);
                }
                if (i == 2)
                {
                    iTween.RotateTo(this.gameObject, iTween.Hash("rotation", new Vector3(0.0f, 0.0f, 0.0f)));
                    currentDirection = new Vector3(0.0f, 0.0f, 0.0f);
                    Hashtable args = new Hashtable();
                    current = this.gameObject.transform.position;
                    args.Add("x", this.gameObject.transform.position.x);
                    args.Add("y", this.gameObject.transform.position.y);
                    args.Add("z", this.gameObject.transform.position.z - 1);
                    args.Add("time", 0.3);
                    args.Add("oncomplete", "CompleteHandler");
                    args.Add("oncompletetarget", this.gameObject);
                    iTween.MoveTo(this.gameObject, args);
                }
                if (i == 1)
                {
                    iTween.RotateTo(this.gameObject, iTween.Hash("rotation", new Vector3(0.0f, -90.0f, 0.0f)));
                    currentDirection = new Vector3(0.0f, -90.0f, 0.0f);
                    Hashtable args = new Hashtable();
                    current = this.gameObject.transform.position;
                    args.Add("x", this.gameObject.transform.position.x + 1);
                    args.Add("y", this.gameObject.transform.position.y);
                    args.Add("z", this.gameObject.transform.position.z);
                    args.Add("time", 0.3);
                    args.Add("oncomplete", "CompleteHandler");
                    args.Add("oncompletetarget", this.gameObject);
                    iTween.MoveTo(this.gameObject, args);
                }
                if (i == 3)
                {
                    iTween.RotateTo(this.gameObject, iTween.Hash("rotation", new Vector3(0.0f, 90.0f, 0.0f)));
                    currentDirection = new Vector3(0.0f, 90.0f, 0.0f);
                    Hashtable args = new Hashtable();
                    current = this.gameObject.transform.position;
                    args.Add("x", this.gameObject.transform.position.x - 1);
                    args.Add("y", this.gameObject.transform.position.y);
                    args.Add("z", this.gameObject.transform.position.z);
                    args.Add("time", 0.3);
                    args.Add("oncomplete", "CompleteHandler");
                    args.Add("oncompletetarget", this.gameObject);
                    iTween.MoveTo(this.gameObject, args);
                }

            }
        }

        /// <summary>
        /// Target of the oncomplete callbacks set in Move and PlayBack.
        /// </summary>
        private void CompleteHandler()
        {
            isMoving = false;
        }

        /// <summary>
        /// Tweens back over 0.3 seconds to the position and facing saved by the last Move; its
        /// oncomplete also clears isMoving.
        /// </summary>
        private void PlayBack()
        {
            Hashtable args = new Hashtable();
            args.Add("x", current.x);
            args.Add("y", current.y);
            args.Add("z", current.z);
            args.Add("time", 0.3f);
            args.Add("oncomplete", "CompleteHandler");
            args.Add("oncompletetarget", this.gameObject);
            iTween.MoveTo(this.gameObject, args);
            iTween.RotateTo(this.gameObject, iTween.Hash("rotation", currentDirection));
        }
    }
}
