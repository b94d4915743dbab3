/*
 * Drives a maze robot's on-screen image. It places and sizes the robot from a cell size, picks a
 * facing sprite from a move direction, tweens it to a target in local coordinates with iTween,
 * and, as a coroutine, alternates sprite frames while it moves. Each direction dictionary must
 * hold "x" and "y" keys, where a value of 1 or -1 selects up, down, right or left.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;


namespace Game.MissionMaze
{
    public class RobotController : MonoBehaviour {
        /// <summary>
        /// Index 0 of each array is the resting frame. Up and down also use indices 1 and 2, so
        /// they need three sprites; right and left use index 1, so they need two.
        /// </summary>
        [SerializeField]
        private Sprite[] upMoveImage = null;
        [SerializeField]
        private Sprite[] downMoveImage = null;
        [SerializeField]
        private Sprite[] rightMoveImage = null;
        [SerializeField]
        private Sprite[] leftMoveImage = null;

        //スタート位置設定
        public void SetStartPosition(Vector3 position, float cellSize) {

            // Robotの位置を設定
            this.GetComponent<RectTransform>().localPosition = position;
            // Keeps a 120:176 width-to-height ratio scaled to the cell; a cellSize of 208 gives
            // 120 by 176, and 104 gives 60 by 88.
            float height = cellSize / 208 * 176;
            float width = cellSize / 208 * 120;
        // ロボットのサイズ設定
            this.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        }

        //画像切り替え
        public void ChangeRobotRotation(Dictionary<string, int> md) {
            //汎用性高すぎ画像が増えたら変える
            Image robotImage = this.GetComponent<Image>();
            // The checks are independent, so if x and y are both nonzero the x sprite wins; values
            // other than 1 or -1 leave the sprite unchanged.
            if (md["y"] == 1) {
                robotImage.sprite = upMoveImage[0];
            }
            if (md["y"] == -1) {
                robotImage.sprite = downMoveImage[0];
            }
            if (md["x"] == 1) {
                robotImage.sprite = rightMoveImage[0];
            }
            if (md["x"] == -1) {
                robotImage.sprite = leftMoveImage[0];
            }
        }

        //RobotをMoveTo
        public void ChangeRobotPosition(Vector3 targetPos, float moveTime) {
            //ローカル座標の移動（ローカル座標合わせているので、移動後の座標<Vector2>を指定してる）
            iTween.MoveTo(this.gameObject,iTween.Hash("position", targetPos, "time", moveTime, "easetype", iTween.EaseType.linear, "islocal", true));
        }

        //Robot画像入れ替え（多分）
        public IEnumerator MoveRobotImage(Dictionary<string, int> md, float waitTime) {
            Image image = GetComponent<Image>();
            float time = 0;
            // A pass with a matching direction waits twice and adds 0.4 to time; with waitTime 1,
            // passes start at 0, 0.4 and 0.8, so the coroutine runs about 1.2s in total.
            while (time <= waitTime * .9f) {
                if (md["y"] == 1) {
                    //paku↑
                    image.sprite = upMoveImage[1];
                    yield return new WaitForSeconds(0.2f);
                    time += 0.2f;
                    //paku↑
                    image.sprite = upMoveImage[2];
                }
                if (md["y"] == -1) {
                    //paku↓
                    image.sprite = downMoveImage[1];
                    yield return new WaitForSeconds(0.2f);
                    time += 0.2f;
                    //paku↓
                    image.sprite = downMoveImage[2];
                }
                if (md["x"] == 1) {
                    //paku→
                    image.sprite = rightMoveImage[1];
                    yield return new WaitForSeconds(0.2f);
                    time += 0.2f;
                    //paku→
                    image.sprite = rightMoveImage[0];
                }
                if (md["x"] == -1) {
                    //paku←
                    image.sprite = leftMoveImage[1];
                    yield return new WaitForSeconds(0.2f);
                    time += 0.2f;
                    //paku←
                    image.sprite = leftMoveImage[0];
                }
                // Holds the second frame for 0.2s before the next pass; this wait runs even when
                // no direction matches.
                yield return new WaitForSeconds(0.2f);
                time += 0.2f;
            }
        }
        }
}
