/*
 * Drives the player piece: each move slides it in one grid direction until it strikes something
 * other than ground, and Undo slides it back to where that move began. Move only records a
 * direction and sets flags; Update turns the flags into Rigidbody velocity every frame, and the
 * collision and trigger callbacks end the slide. The piece tells gameController Busy when a move
 * starts and Free on every idle frame, and sends LoadNextMeiro on touching a Finish trigger.
 */
using UnityEngine;
using DG.Tweening;

namespace Games.IceFloor
{
    public class IcePlayer : MonoBehaviour
    {
        [SerializeField]
        GameObject movingModel;
        [SerializeField]
        GameObject stopModel;
        [SerializeField]
        GameObject transparentBox;
        [SerializeField]
        GameObject gameController;
        private float x, z;
        private Vector3 direction = new Vector3(0, 0, 0);
        private Vector3 fixedVelocity = new Vector3(0, 0, 0);
        private float speed = 12;
        private Vector3 previousPosition = new Vector3(0, 0, 0);
        private Vector3 previousVector = new Vector3(0, 0, 0);
        bool isFirstFrame = true;
        /// <summary>
        /// isMoving together with isUndoing selects Update's branch: sliding forward, reversing, or
        /// idle.
        /// </summary>
        private bool isMoving, isPressing, isUndoing, isFinished, isTimeOver;

        float keyX = -2.5f;

        private void Update()
        {
            if (isFirstFrame)
            {
                isFirstFrame = false;
                previousPosition = this.transform.position;
            }
            Rigidbody rb = this.gameObject.GetComponent<Rigidbody>();
            // v is built from last frame's direction, so on the first frame after Move the
            // velocity is still zero and the slide starts one frame later.
            Vector3 v = direction * speed;


            if (isMoving && !isUndoing)
            {
                rb.velocity = fixedVelocity;
                direction = new Vector3(x, 0, z).normalized;
                rb.velocity = new Vector3(v.x, v.y , v.z );
                // Kept so Undo can replay this velocity in reverse.
                previousVector = v;
                transform.Rotate(0, 10, 0);
            }
            else if (isMoving)
            {
                this.gameObject.GetComponent<Rigidbody>().velocity = fixedVelocity;
                v = -previousVector;
                rb.velocity = new Vector3(v.x, v.y , v.z );
                transform.Rotate(0, -10, 0);
                // Stops within the 0.1 tolerance, or once the saved position is no longer ahead
                // of the reverse motion, snapping back onto it.
                if (Vector3.Distance(this.transform.position,previousPosition) < 0.1
                    || Vector3.Dot(previousPosition - this.transform.position, v) <= 0)
                {
                    this.transform.position = previousPosition;
                    x = 0;
                    z = 0;
                    direction = new Vector3(x, 0, z).normalized;
                    v = direction * speed;
                    rb.velocity = new Vector3(v.x, v.y , v.z );
                    isMoving = false;
                    isUndoing = false;
                }
            }
            else if(!isMoving)
            {
                // Clearing x and z on every idle frame means the next Move sets only one axis.
                x = 0;
                z = 0;
                gameController.SendMessage("Free");
            }
		}

        void UnFinished()
        {
            isFinished = false;
        }

        void TimeOver()
        {
            isTimeOver = true;
        }

        void Undo()
        {
            // Ignored while a slide or undo is running; setting both flags sends Update into the
            // reverse branch toward previousPosition.
            if (!isUndoing && !isMoving)
            {
                isUndoing = true;
                isMoving = true;
            }
        }

        public void Move(int i)
        {
            // After a time-over or a reached goal, and during any slide, input is dropped;
            // isFinished stays set until UnFinished is sent.
            if(isTimeOver || isFinished || isMoving)
            {
                return;
            }

            gameController.SendMessage("Busy");

            if (movingModel != null)
            {
                movingModel.SetActive(true);
                stopModel.SetActive(false);
            }

            // 0 is +z, 2 is -z, 1 is +x and 3 is -x; any other value leaves both at zero, so
            // isMoving is set with a zero velocity.
            if (i == 0)
            {
                z = 1;
            }
            if (i == 2)
            {
                z = -1;
            }
            if (i == 1)
            {
                x = 1;
            }
            if (i == 3)
            {
                x = -1;
            }
            // The start point of this slide becomes the Undo target.
            previousPosition = this.transform.position;
            // The button sound plays only on the first Move after ReleaseMoveButton clears
            // isPressing.
            if (!isPressing)
            {
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MEIROBUTTON, false);
            }
            isPressing = true;
            isMoving = true;
        }

        private void OnTriggerEnter(Collider obj)
        {
            if (obj.tag == "Finish")
            {
                isFinished = true;
                isMoving = false;
                // Pulls the piece back against its direction by 1/5.5 of a unit, about 0.18; a
                // slide toward +z that ends at z 3.0 leaves it near 2.82.
                this.gameObject.GetComponent<Transform>().position
                = new Vector3(this.transform.position.x - x / 5.5f,
                this.transform.position.y, this.transform.position.z - z / 5.5f);
                x = 0;
                z = 0;                
                direction = new Vector3(x, 0, z).normalized;
                Vector3 v = direction * speed;
                this.gameObject.GetComponent<Rigidbody>().velocity = new Vector3(v.x, v.y , v.z );
                gameController.SendMessage("LoadNextMeiro");
                if (movingModel != null)
                {
                    movingModel.SetActive(false);
                    stopModel.SetActive(true);
                }
            }
        }

        private void OnCollisionEnter(Collision col)
        {
            // Hitting anything not tagged ground also ends an undo, leaving the piece where it
            // struck.
            if (col.gameObject.tag != "ground")
            {
                isMoving = false;
                isUndoing = false;
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MAZE_CRASH, false);
                this.gameObject.GetComponent<Transform>().position
                    = new Vector3(this.transform.position.x - x / 5.5f,
                    this.transform.position.y, this.transform.position.z - z / 5.5f);
                x = 0;
                z = 0;
                direction = new Vector3(x, 0, z).normalized;
                Vector3 v = direction * speed;
                this.gameObject.GetComponent<Rigidbody>().velocity = new Vector3(v.x, v.y , v.z );
                if (movingModel != null)
                {
                    movingModel.SetActive(false);
                    stopModel.SetActive(true);
                }
            }
        }

        public void ReleaseMoveButton()
        {
            isPressing = false;
        }
    }
}
