/*
 * Moves the maze character from four held direction buttons and handles goal and warp triggers.
 * PointerEnter and PointerExit turn button presses into x and z axis values, which Update feeds to
 * CharacterController.SimpleMove. They also tell RittaiWarpController when input starts (Busy) and
 * ends (Free). Touching a goal makes the controller load the next maze, and touching a warp pad
 * teleports the player to its partner, with warpStatus keeping the arrival pad from sending the
 * player straight back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Games.Rittai;
using UnityEngine;

namespace Games.Rittai
{
    public class RittaiPlayer : MonoBehaviour
    {
        [SerializeField] private RittaiWarpController gameController;

        private float speed = 5f;
        private CharacterController player;
        private bool firstCall = true;
        private float x;
        private float z;

        private IList<int> directions = new List<int>();
        private int warpStatus;

        void OnEnable()
        {
            player = GetComponent<CharacterController>();
        }

        public void Restart()
        {
            warpStatus = 0;
            firstCall = true;
            x = 0;
            z = 0;
        }

        void OnTriggerEnter(Collider obj)
        {
            if (obj.name.Contains("Goal"))
            {
                gameController.Free();
                StartCoroutine(gameController.LoadNextMeiro());
                warpStatus = 0;
                firstCall = true;
                x = 0;
                z = 0;
            }
            
            else if (obj.name.Contains("Warp") && warpStatus == 0)
            {
                StartCoroutine(Teleport(obj.GetComponent<WarpPad>()));
            }
        }

        IEnumerator Teleport(WarpPad warpPad)
        {
            warpPad.Smoke();
            yield return new WaitForSeconds(0.1f);
            // Set to 2 so that leaving the source pad and then the destination pad each count down
            // by one. The arrival pad's OnTriggerEnter sees a non-zero value and does not warp
            // again, and only after the player leaves both pads does warpStatus return to 0.
            warpStatus = 2;
            var warpPadPartner = warpPad.Partner;
            var newPos = warpPadPartner.transform.position;
            transform.position = new Vector3(newPos.x, newPos.y - 0.45f, newPos.z);
            warpPadPartner.Smoke();
        }

        void OnTriggerExit(Collider obj)
        {
            if (obj.name.Contains("Warp"))
            {
                warpStatus -= 1;
                if (warpStatus < 0)
                {
                    warpStatus = 0;
                }
            }
        }

        public void PointerEnter(int dir)
        {
            // A press is ignored while the opposite direction is held; for example, dir 0 (z = 1)
            // is refused while dir 2 has set z to -1.
            if ((dir == 0 && z == -1) || (dir == 1 && x == -1) || (dir == 2 && z == 1) || (dir == 3 && x == 1)) return;

            if (firstCall)
            {
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MEIROBUTTON);
                gameController.Busy();
                firstCall = false;
            }

            if (!directions.Contains(dir))
            {
                // The facing angle is dir × 90 degrees. directions holds the presses already
                // applied, so a repeated enter for the same button does not start the rotation
                // again.
                int angle = 0;
                if (dir == 1)
                    angle = 90;
                else if (dir == 2)
                    angle = 180;
                else if (dir == 3)
                    angle = 270;
                
                iTween.RotateTo(gameObject, new Vector3(0, angle, 0), 0.5f);
                directions.Add(dir);
            }
            
            if (dir == 0)
                z = 1;
            else if (dir == 1)
                x = 1;
            else if (dir == 2)
                z = -1;
            else if (dir == 3)
                x = -1;
        }

        public void PointerExit(int dir)
        {
            if (dir == 0)
                z = 0;
            else if (dir == 1)
                x = 0;
            else if (dir == 2)
                z = 0;
            else if (dir == 3)
                x = 0;

            directions.Remove(dir);
            if (x == 0 && z == 0)
            {
                gameController.Free();
                firstCall = true;
            }
        }

        void Update()
        {
            if (x == 0 && z == 0) return;

            var direction = new Vector3(x, 0, z);
            // SimpleMove treats the vector as units per second and adds gravity; with two axes
            // held, the diagonal has length about 7.07 instead of 5.
            player.SimpleMove(direction * speed);
        }
    }
}
