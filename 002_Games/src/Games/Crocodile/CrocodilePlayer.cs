/*
 * Moves the player one grid step per button press with iTween and reacts to what it touches. A
 * goal with no keys left ends the level, while crocodiles and fences bounce the player back to the
 * previous cell. Crossing a crocodile ray plays that crocodile's attack before the bounce back.
 * Move records the start cell and facing, PlayBack tweens back to them, and CompleteHandler closes
 * each step, telling dev Free after a step that dev was told Busy about. isFinished, isMoving and
 * isTimeOver gate new moves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.Crocodile
{
    public class CrocodilePlayer : MonoBehaviour
    {
        private float speed = 8f; //速度

        private float x;

        private float z;

        /// <summary>
        /// True from the start of a step until CompleteHandler runs, so presses during a step are
        /// ignored.
        /// </summary>
        private bool isMoving;

        /// <summary>
        /// Set on each Move and cleared by ReleaseMoveButton, so holding a button plays the button
        /// sound only once.
        /// </summary>
        private bool isPressing;

        private bool isUndoing;

        /// <summary>
        /// Blocks moves and trigger handling. It is set at the goal and for the length of a ray
        /// attack, and cleared by UnFinished or when the attack ends.
        /// </summary>
        private bool isFinished;

        private bool iTweenMoving;

        private Vector3 direction = new Vector3(0, 0, 0);

        private Vector3 fixedVelocity = new Vector3(0f, 0f, 0f);

        private Vector3 previousPosition = new Vector3(0f, 0f, 0f);

        private Vector3 previousVector = new Vector3(0f, 0f, 0f);

        private bool isFirstFrame = true;

        private float keyX = -2.5f;

        /// <summary>
        /// Cell the current step is heading to; a ray attack aims the beam and particles there.
        /// </summary>
        private Vector3 destination;

        /// <summary>
        /// Position at the start of the latest step, which PlayBack tweens back to.
        /// </summary>
        private Vector3 current = new Vector3(0f, 0f, 0f);

        /// <summary>
        /// Facing the latest step turned to; PlayBack holds this facing while returning.
        /// </summary>
        private Vector3 currentDirection = new Vector3(0f, 0f, 0f);

        /// <summary>
        /// 透明ボックス
        /// </summary>
        [SerializeField] private GameObject transparentBox;

        /// <summary>
        /// Receives the Busy, Free and LoadNextMeiro messages.
        /// </summary>
        [SerializeField] private GameObject dev;

        /// <summary>
        /// Last direction passed to Move: 0 up, 1 right, 2 down, 3 left.
        /// </summary>
        private int dir;

        private bool isTimeOver;

        private void UnFinished()
        {
            isFinished = false;
        }

        /// <summary>
        /// Once set, Move refuses every press; nothing in this class clears it.
        /// </summary>
        private void TimeOver()
        {
            isTimeOver = true;
        }

        /// <summary>
        /// Unity runs this as a coroutine, so the ray branch can wait between effects. Every
        /// trigger is ignored while isFinished is set.
        /// </summary>
        private IEnumerator OnTriggerEnter(Collider obj)
        {
            if (isFinished)
            {
                yield break;
            }
            if (obj.tag == "Finish")
            {
                // The goal only counts once no object tagged key remains in the scene.
                if (GameObject.FindWithTag("key") == null)
                {
                    isFinished = true;
                    dev.SendMessage("LoadNextMeiro");
                }
                yield break;
            }
            if (obj.tag == "crocodile")
            {
                PlayBack();
                AudioManager.Instance.PlaySE(Const.AudioName.SE_CROC_GROWL, false);
                yield break;
            }
            if (obj.tag == "cameraRay")
            {
                isFinished = true;
                AudioManager.Instance.PlaySE(Const.AudioName.SE_CROC_WATER, false);
                var croc = obj.transform.parent.gameObject.GetComponent<CrocodileEnemy>();
                float distance = 0;
                // When moving along z (dir 0 or 2) the distance is taken on x, otherwise on z. Its
                // sign tells the effects which side the crocodile is on.
                if (this.dir == 0 || this.dir == 2)
                {
                    distance = this.transform.position.x - croc.transform.position.x;
                }
                else
                {
                    distance = this.transform.position.z - croc.transform.position.z;
                }
                StartCoroutine(croc.ShootBeam(destination, distance));
                StartCoroutine(croc.ShootParticle(destination, (this.dir == 0 || this.dir == 2), distance));
                // Effects start, the shake begins after 0.3 s and lasts 1.2 s, then the player
                // bounces back, and after 0.5 s more, moves are freed. CompleteHandler skips Free
                // while isFinished is set, so Free is sent here.
                yield return new WaitForSeconds(0.3f);
                iTween.ShakePosition(this.gameObject, new Vector3(0.1f, 0.1f, 0), 1.2f);
                yield return new WaitForSeconds(1.2f);
                PlayBack();
                yield return new WaitForSeconds(0.5f);
                
                isFinished = false;
                dev.SendMessage("Free");
                yield break;
            }
            if (obj.tag == "fence")
            {
                PlayBack();
                AudioManager.Instance.PlaySE(Const.AudioName.SE_MAZE_CRASH, false);
                yield break;
            }
        }

        /// <summary>
        /// Each direction turns the player and tweens it one unit in 0.3 s; dir 1 from (2, 2.5, 4)
        /// goes to (3, 2.5, 4), facing -90 on y.
        /// </summary>
        public void Move(int i) //0:up 1:right 2:down 3:left
        {
            if (isTimeOver || isFinished || isMoving)
            {
                return;
            }
            dir = i;
            this.dev.SendMessage("Busy");
            this.isMoving = true;
            if (!isPressing)
            {
                AudioManager.Instance.PlaySE(Const.AudioName.SE_MEIROBUTTON, false);
            }
            isPressing = true;
            var hash = new Hashtable();
            if (i == 0)
            {
                this.destination = new Vector3(transform.position.x, transform.position.y, transform.position.z + 1);
                iTween.RotateTo(this.gameObject, iTween.Hash("rotation", new Vector3(0, 180, 0)));
                this.currentDirection = new Vector3(0, 180, 0);
                this.current = this.gameObject.transform.position;
                hash.Add("position", destination);
                hash.Add("time", 0.3);
                hash.Add("oncomplete", "CompleteHandler");
                hash.Add("oncompletetarget", this.gameObject);
                iTween.MoveTo(this.gameObject, hash);
            }
            if (i == 2)
            {
                this.destination = new Vector3(transform.position.x, transform.position.y, transform.position.z - 1);
                iTween.RotateTo(this.gameObject, iTween.Hash("rotation", new Vector3(0, 0, 0)));
                this.currentDirection = new Vector3(0, 0, 0);
                this.current = this.gameObject.transform.position;
                hash.Add("position", destination);
                hash.Add("time", 0.3);
                hash.Add("oncomplete", "CompleteHandler");
                hash.Add("oncompletetarget", this.gameObject);
                iTween.MoveTo(this.gameObject, hash);
                hash = new Hashtable();
            }
            if (i == 1)
            {
                this.destination = new Vector3(transform.position.x + 1, transform.position.y, transform.position.z);
                iTween.RotateTo(this.gameObject, iTween.Hash("rotation", new Vector3(0, -90, 0)));
                this.currentDirection = new Vector3(0, -90, 0);
                hash = new Hashtable();
                this.current = this.gameObject.transform.position;
                hash.Add("position", destination);
                hash.Add("time", 0.3);
                hash.Add("oncomplete", "CompleteHandler");
                hash.Add("oncompletetarget", this.gameObject);
                iTween.MoveTo(this.gameObject, hash);
            }
            if (i == 3)
            {
                this.destination = new Vector3(transform.position.x - 1, transform.position.y, transform.position.z);
                iTween.RotateTo(this.gameObject, iTween.Hash("rotation", new Vector3(0, 90, 0)));
                this.currentDirection = new Vector3(0, 90, 0);
                hash = new Hashtable();
                this.current = this.gameObject.transform.position;
                hash.Add("position", destination);
                hash.Add("time", 0.3);
                hash.Add("oncomplete", "CompleteHandler");
                hash.Add("oncompletetarget", this.gameObject);
                iTween.MoveTo(this.gameObject, hash);
            }
        }

        /// <summary>
        /// iTween calls this at the end of a step or a bounce back.
        /// </summary>
        private void CompleteHandler()
        {
            this.isMoving = false;
            if (!isFinished)
            {
                this.dev.SendMessage("Free");
            }
        }

        /// <summary>
        /// Bouncing back also ends in CompleteHandler, so isMoving clears and Free is sent unless
        /// finished.
        /// </summary>
        private void PlayBack()
        {
            var hash = new Hashtable();
            hash.Add("x", this.current.x);
            hash.Add("y", this.current.y);
            hash.Add("z", this.current.z);
            hash.Add("time", 0.3);
            hash.Add("oncomplete", "CompleteHandler");
            hash.Add("oncompletetarget", this.gameObject);
            iTween.MoveTo(this.gameObject, hash);
            iTween.RotateTo(this.gameObject, iTween.Hash("rotation", this.currentDirection));
        }

        /// <summary>
        /// Called when the button is released, so the next press plays the button sound again.
        /// </summary>
        public void ReleaseMoveButton()
        {
            this.isPressing = false;
        }
    }
}
