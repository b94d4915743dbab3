/*
 * Moves the ladybug through the maze by turning the whole stage 90 degrees around the player and
 * then raising the player through the open cells above it. Move starts a turn in one of four
 * directions; SlowTurn then calls MoveUp, which raycasts upward, tweens the player with iTween
 * and, through CompleteMoveUp, repeats until no ground is found above. The flags isPlayerMoving,
 * isStageMove, isFinished and isTimeOver block new input while set, and isMoving reports that test
 * to callers. The controller must call SetInitPos before Update follows the center, and touching a
 * "Finish" trigger stops all tweens and submits the answer.
 */
using System.Collections;
using UnityEngine;

namespace Games.LadybugMaze
{
    public class LadybugMazePlayer : MonoBehaviour
    {
        /// <summary>
        /// Supplies the grid size for MoveUp and receives SubmitAnswer at the goal.
        /// </summary>
        public LadybugMazeController ladybugMaze;

        /// <summary>
        /// プレイヤーの速度
        /// </summary>
        private float speed = 12f;
        
        private Vector3 playerDirection = new Vector3 (0f, 0f, 0f);

        /// <summary>
        /// Step used to push the player back on a collision; both are set to zero after each use.
        /// </summary>
        private float player_x;
        private float player_z;

        private float ChangePlayerPos_y;

        /// <summary>
        /// プレイヤーの親オブジェクトの端
        /// </summary>
        private float distance = 1.5f;

        /// <summary>
        /// 取り消し中かを表すフラグ
        /// </summary>
        private bool isUndoing;

        /// <summary>
        /// ゴールに到着したかを表すフラグ
        /// </summary>
        private bool isFinished;

        /// <summary>
        /// タイムオーバしたかを表すフラグ
        /// </summary>
        private bool isTimeOver;

        /// <summary>
        /// プレイヤーが動いているか
        /// </summary>
        private bool isPlayerMoving;

        /// <summary>
        /// ボタンが押されているか
        /// </summary>
        private bool isPressing;

        /// <summary>
        /// 問題文読込が完了しているか
        /// </summary>
        private bool isQuestionLoad;

        /// <summary>
        /// 迷路が動いているか
        /// </summary>
        private bool isStageMove;

        /// <summary>
        /// Facing and position saved by MoveUp before each rise and restored by PlayBack.
        /// </summary>
        private Vector3 previousDirection;

        private Vector3 previousPosition;

        [SerializeField]
        private Camera mainCamera;

        // カメラ用オフセット
        private Vector3 offset;

        private Vector3 beforeCenterPos;

        /// <summary>
        /// Axis used by rotateAroundToValue.
        /// </summary>
        public Vector3 stagePos;

        private GameObject stage;

        /// <summary>
        /// Lerp factor per second for the camera follow in Update.
        /// </summary>
        private float smoothing = 5.0f;

        private GameObject center;

        /// <summary>
        /// プレイヤーが動いている間の操作を禁止する。
        /// 動いている間true。
        /// </summary>
        public bool isMoving()
        {
            // Same test that Move uses to refuse input; MoveUp leaves out isStageMove.
            if (isTimeOver || isFinished || isPlayerMoving || isStageMove)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// タイムオーバー時のフラグ
        /// </summary>
        void TimeOver()
        {
            // Once set, Move and MoveUp return at once and isMoving reports true.
            isTimeOver = true;
        }

        /// <summary>
        /// Needs center assigned, which SetInitPos does just before calling it; the offset comes
        /// from the camera position the controller has just set.
        /// </summary>
        public void Load()
        {
            // カメラオブジェクトの設定
            this.offset = mainCamera.transform.position - center.transform.position;
        }

        public void SetInitPos(GameObject stage, GameObject center)
        {
            this.stage = stage;
            this.center = center;
            // 初期位置に指定
            beforeCenterPos = center.transform.position;
            // Enables Update's camera follow; the goal trigger clears it.
            isQuestionLoad = true;
            Load();
        }

        void Update()
        {
            if (isQuestionLoad)
            {
                if (isStageMove)
                {
                    // 迷路が動いているときは、カメラが中心を追う
                    Vector3 pos = center.transform.position + offset;
                    // Lerp with 5 * deltaTime closes a fraction of the remaining gap each frame,
                    // e.g. about 8% at 60 frames per second.
                    mainCamera.transform.position = Vector3.Lerp(mainCamera.transform.position, pos, smoothing * Time.deltaTime);
                }

                if (center != null)
                {
                    beforeCenterPos = center.transform.position;
                }
            }
        }

        private IEnumerator PlayerMove(float time)
        {
            yield return new WaitForSeconds(time);

            MoveUp();
        }

        /// <summary>
        /// Undoの処理
        /// </summary>
        void Undo()
        {
            if (!isUndoing && !isPlayerMoving)
            {
                isUndoing = true;
                isPlayerMoving = true;
            }
        }

        public void rotateAroundToValue(float value)
        {
            // Each call turns the stage 15 degrees about stagePos through the player's position.
            stage.transform.RotateAround(transform.position, this.stagePos, 15f);
        }

        /// <summary>
        /// 動きの調整のフラグオフ
        /// </summary>
        public void CompleteHandler()
        {
            isPlayerMoving = false;
        }

        /// <summary>
        /// Undoで戻るプレイヤーの処理
        /// </summary>
        public void PlayBack()
        {
            //FromToは遅すぎるので位置微調整だけFromToを使用
            Hashtable MoveHash = new Hashtable();
            // Tweens back over 0.3 s to the position MoveUp saved; CompleteHandler clears
            // isPlayerMoving when it ends.
            MoveHash.Add("x", previousPosition.x);
            MoveHash.Add("y", previousPosition.y);
            MoveHash.Add("z", previousPosition.z);
            MoveHash.Add("time", 0.3f);
            MoveHash.Add("oncomplete", "CompleteHandler");
            MoveHash.Add("oncompletetarget", this.gameObject);
            iTween.MoveTo(this.gameObject, MoveHash);

            iTween.RotateTo(this.gameObject, iTween.Hash("rotation", previousDirection));
        }

        /// <summary>
        /// 迷路移動後にプレイヤーが+方向に移動する処理
        /// </summary>
        public void Move(int i)
        {
            if (isTimeOver || isFinished || isPlayerMoving || isStageMove)
            {
                return;
            }

            // Both flags are set before the turn starts, so repeated calls during it return early.
            isPlayerMoving = true;
            isStageMove = true;

            // isPressing stays set until ReleaseMoveButton, so holding the button plays the sound
            // once.
            if (!isPressing)
            {
                // 1度だけならす
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MEIROBUTTON);
            }
            isPressing = true;

            int[] rotateAngle = { 180, -90, 0, 90 };

            int[] rotateX = { 0, -1, 0, 1 };
            int[] rotateZ = { 1, 0, -1, 0 };

            if (i >= 0 && i <= 3)
            {
                // i = 0 turns about +x, 1 about -z, 2 about -x and 3 about +z. WaitTime clears
                // isPlayerMoving after 0.2 s while the turn goes on, which MoveUp needs, since it
                // returns early while isPlayerMoving is set.
                StartCoroutine(SlowTurn(rotateZ[i], rotateX[i]));
                StartCoroutine(WaitTime(0.2f));
            }
            else
            {
                // Any other i skips the turn and only clears isPlayerMoving.
                CompleteHandler();
            }
        } 

        /// <summary>
        /// 迷路移動の処理(transform)
        /// </summary>
        /// <param name="x">x軸の指定値</param>
        /// <param name="z">z軸の指定値</param>
        private IEnumerator SlowTurn(float x, float z)
        {
            // 18 steps of 5 degrees make one 90-degree turn, one step per physics update.
            int turnCount = 18;
            int turnAngle = 5;

            for (int i = 0; i < turnCount; i++)
            {
                yield return new WaitForFixedUpdate();
                stage.transform.RotateAround(transform.position, new Vector3(x, 0, z), turnAngle);
            }

            yield return new WaitForSeconds(0.1f);
            // isStageMove is cleared only after the 0.1 s pause, then MoveUp lets the player rise
            // into the new layout.
            isStageMove = false;
            MoveUp();
        }

        /// <summary>
        /// 遅延用
        /// </summary>
        /// <param name="time">遅延時間</param>
        private IEnumerator WaitTime(float time)
        {
            // Does nothing if isPlayerMoving was already cleared when it starts.
            if (isPlayerMoving)
            {
                yield return new WaitForSeconds(time);
                isPlayerMoving = false;
            }
        }

        /// <summary>
        /// プレイヤーの垂直移動の処理(Raycast)
        /// 迷路が動いた後に呼び出される
        /// </summary>
        public void MoveUp()
        {
            if (isTimeOver || isFinished || isPlayerMoving)
            {
                return;
            }

            isPlayerMoving = true;
            if(!isPressing)
            {
                // 1度だけならす
                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MEIROBUTTON);
            }
            isPressing = true;

            int[] rotateAngle = { 180, -90, 0, 90 };

            int[] rotateY = { 2, 1, 0, -1 };
            
            // 上方向にマスが何個あるかを確認する
            Vector3 raycastUp = transform.position;
            int cnt = 0;
            // Casts up to GetMasu times, each 1.5 units long; a ground hit counts a cell and moves
            // the origin up 2, while a miss or another hit leaves the origin so later casts repeat
            // it. Example: ground once above, then nothing, gives cnt 1 and a target 2 units
            // higher.
            for (int i = 0; i < GetMasu(); i++)
            {
                Ray ray = new Ray(raycastUp, new Vector3(0f, 1f, 0f));
                RaycastHit hit;

                if (Physics.Raycast(ray, out hit, distance))
                {
                    if (hit.collider.tag == "ground")
                    {
                        cnt++;
                        raycastUp = new Vector3(raycastUp.x, raycastUp.y + rotateY[0], raycastUp.z);
                    }
                    else
                    {
                        continue;
                    }
                }
            }

            // マスの有無判定
            if (cnt != 0)
            {
                iTween.RotateTo(this.gameObject, iTween.Hash("rotation", new Vector3(0, 0, 0)));
                previousDirection = new Vector3(0f, rotateAngle[0], 0f);

                //FromToは遅すぎるので微調整だけFromToを使用
                Hashtable MoveHash = new Hashtable();
                // Saved before the tween so PlayBack can return here.
                previousPosition = this.gameObject.transform.position;
                MoveHash.Add("x", this.gameObject.transform.position.x);
                MoveHash.Add("y", raycastUp.y);
                MoveHash.Add("z", this.gameObject.transform.position.z);
                // Tween time grows by 0.2 s per cell climbed, e.g. cnt 3 takes 0.6 s.
                MoveHash.Add("time", 0.2 * cnt);
                MoveHash.Add("oncomplete", "CompleteMoveUp");
                MoveHash.Add("oncompletetarget", this.gameObject);
                // CompleteMoveUp clears the flag and calls MoveUp again, so rising continues until
                // a check finds no ground.
                iTween.MoveTo(this.gameObject, MoveHash);
            }
            else
            {
                // With nothing above, the flag is cleared after 0.2 s, keeping input blocked for
                // that short time.
                StartCoroutine(PlayerMovingFalse());
            }
        }

        /// <summary>
        /// プレイヤーが動いているかのフラグを解除する処理
        /// </summary>
        private IEnumerator PlayerMovingFalse()
        {
            yield return new WaitForSeconds(0.2f);
            isPlayerMoving = false;
        }
        
        /// <summary>
        /// マスが何×何かを取得
        /// </summary>
        /// <returns>マス数</returns>
        private int GetMasu()
        {
            return ladybugMaze.GetMasu();
        }

        /// <summary>
        /// 動きの調整のフラグをオフ
        /// </summary>
        public void CompleteMoveUp()
        {
            isPlayerMoving = false;

            MoveUp();
        }

        IEnumerator OnTriggerEnter(Collider obj)
        {
            // ゴール
            if (obj.tag == "Finish")
            {
                // Destroying every iTween component ends any rise in progress; isFinished keeps
                // input blocked until the answer has been submitted.
                isFinished = true;
                isPlayerMoving = false;
                var itweens = GetComponents<iTween>();
                foreach (var itween in itweens)
                {
                    Destroy(itween);
                }

                player_x = 0;
                player_z = 0;

                // Direction and velocity are zero here, so the Rigidbody is stopped.
                playerDirection = new Vector3(player_x, 0.0f, player_z).normalized;
                Vector3 velocity = playerDirection * speed;

                GetComponent<Transform>().position = new Vector3(transform.position.x - player_x / 5.5f, transform.position.y, transform.position.z - player_z / 5.5f);
                GetComponent<Rigidbody>().velocity = new Vector3(velocity.x, velocity.y, velocity.z);

                // Stops Update's camera follow for this level.
                isQuestionLoad = false;

                yield return ladybugMaze.SubmitAnswer();

                // Cleared only once SubmitAnswer has finished.
                isFinished = false;
            }
        }

        private void OnCollisionEnter(Collision col)
        {
            // Rayで壁判定が取れるので、壁ならばバックして弾く
            if (col.gameObject.tag != "ground")
            {
                // Any collider not tagged ground counts as a wall: the player is nudged back by
                // player_x and player_z divided by 5.5, then stopped.
                isPlayerMoving = false;

                Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_MAZE_CRASH);
                gameObject.GetComponent<Transform>().position = new Vector3(transform.position.x - player_x / 5.5f, transform.position.y, transform.position.z - player_z / 5.5f);

                player_x = 0;
                player_z = 0;

                playerDirection = new Vector3(player_x, 0.0f, player_z).normalized;
                Vector3 velocity = playerDirection * speed;

                gameObject.GetComponent<Rigidbody>().velocity = new Vector3(velocity.x, velocity.y, velocity.z);
            }
        }

        public void ReleaseMoveButton()
        {
            // Lets the next Move or MoveUp play the button sound again.
            this.isPressing = false;
        }
    }
}
