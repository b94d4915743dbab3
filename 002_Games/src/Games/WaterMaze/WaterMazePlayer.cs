/*
 * Drives the maze player with a CharacterController from four direction buttons and reacts to goal
 * and crystal triggers. PointerEnter and PointerExit set per-axis input in x and z, and Update
 * moves by that input every frame. The first press and the last release bracket the controller's
 * Busy and Free calls. Touching the goal ends the stage, and touching a crystal makes the
 * controller change the water.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.WaterMaze
{
    public class WaterMazePlayer : MonoBehaviour
    {
        [SerializeField] private WaterMazeController watermaze;

        private CharacterController player;
        private float speed = 5f;
        private float x;
        private float z;
        /// <summary>
        /// True until a press starts a movement session; it is reset when all input is released or
        /// the goal is reached.
        /// </summary>
        private bool firstCall = true;
        /// <summary>
        /// Directions currently held, so that a held direction rotates the model only once.
        /// </summary>
        private IList<int> directions = new List<int>();
        /// <summary>
        /// Limits one crystal contact to a single water change until the player leaves that
        /// trigger.
        /// </summary>
        private bool isMovingSwitch = false;

        private void OnEnable()
        {
            player = GetComponent<CharacterController>();
        }

        /// <summary>
        /// Only clears the crystal guard.
        /// </summary>
        public void Destroy()
        {
            isMovingSwitch = false;
        }

        private void OnTriggerEnter(Collider obj)
        {
            // Triggers are matched by the collider object's name. Reaching the goal zeroes the
            // input so the player does not keep walking into the next stage.
            if (obj.name.Contains("Goal"))
            {
                watermaze.Free();
                StartCoroutine(watermaze.LoadNextMeiro());
                firstCall = true;
                x = 0f;
                z = 0f;
            }
            else if (obj.name.Contains("Crystal"))
            {
                if (isMovingSwitch)
                {
                    return;
                }
                isMovingSwitch = true;
                watermaze.ChangeWater();
            }
        }

        private void OnTriggerExit(Collider obj)
        {
            if (obj.name.Contains("Crystal"))
            {
                isMovingSwitch = false;
            }
        }

        /// <summary>
        /// Directions 0 to 3 set z = 1, x = 1, z = -1 and x = -1, and turn the model to 0, 90, 180
        /// and 270 degrees. A press is ignored while the opposite direction on the same axis is
        /// held; for example, direction 0 is ignored while direction 2 holds z at -1.
        /// </summary>
        public void PointerEnter(int dir)
        {
            if (dir == 0 && z == -1f)
            {
                return;
            }
            else if (dir == 1 && x == -1f)
            {
                return;
            }
            else if (dir == 2 && z == 1f)
            {
                return;
            }
            else if (dir == 3 && x == 1f)
            {
                return;
            }

            if (firstCall)
            {
                var audioManager = Singleton<AudioManager>.Instance;
                audioManager.PlaySE(Const.AudioName.SE_MEIROBUTTON);

                watermaze.Busy();
                firstCall = false;
            }

            if (!directions.Contains(dir))
            {
                int y = 0;
                if (dir == 1) y = 90;
                else if (dir == 2) y = 180;
                else if (dir == 3) y = 270;

                iTween.RotateTo(gameObject, new Vector3(0f, y, 0f), 0.5f);
                directions.Add(dir);
            }

            if (dir == 0)
            {
                z = 1f;
            }
            else if (dir == 1)
            {
                x = 1f;
            }
            else if (dir == 2)
            {
                z = -1f;
            }
            else if (dir == 3)
            {
                x = -1f;
            }
        }

        /// <summary>
        /// Clears the axis of the released direction. Once both axes are zero the controller is
        /// freed, and the next press counts as the first again.
        /// </summary>
        public void PointerExit(int dir)
        {
            if (dir == 0)
            {
                z = 0f;
            }
            else if (dir == 1)
            {
                x = 0f;
            }
            else if (dir == 2)
            {
                z = 0f;
            }
            else if (dir == 3)
            {
                x = 0f;
            }

            directions.Remove(dir);

            if (x == 0f && z == 0f)
            {
                watermaze.Free();
                firstCall = true;
            }
        }

        /// <summary>
        /// SimpleMove takes a horizontal speed and applies gravity itself. Holding two axes gives
        /// (5, 0, 5), which is faster than moving along one axis.
        /// </summary>
        private void Update()
        {
            if (x == 0f && z == 0f)
            {
                return;
            }
            Vector3 velocityVector = new Vector3(x, 0f, z);
            player.SimpleMove(velocityVector * speed);
        }
    }
}
