/*
 * Turns one door of the rotating-door maze by quarter turns when the player stands on one of the
 * four tiles around it. CheckRange compares the player's PlayerID with the Ids of Tile01 to
 * Tile04. Then, using the door Type (T, L or I) and the current Rotation in R, it calls
 * AngleRotate90 with the turn that fits a given NumI value of the player. AngleRotate90 starts a
 * half-second iTween spin of 90 degrees either way and sets R to the new angle at once, so R is
 * ahead of the picture while the tween runs. The controller sets Type, R and the starting
 * transform rotation when a question loads.
 */
using UnityEngine;

namespace Games.RotateDoorMaze
{
    /// <summary>
    /// 門（Door)の動作
    /// プレイヤーが周りのタイルにいるとき、門の向きに応じて回転する。
    /// </summary>
    public class RotateDoorMazeDoor : MonoBehaviour
    {
        /// <summary>
        /// Records whether the player was on one of the four tiles at the last CheckRange.
        /// </summary>
        [SerializeField]
        private bool inRange;

        public enum Rotation
        {
            angle0,
            angle90,
            angle180,
            angle270
        }

        public string Type;
        /// <summary>
        /// The four tiles around the door. CheckRange's tables depend on which tile sits in which
        /// slot.
        /// </summary>
        public RotateDoorMazeTile Tile01;
        public RotateDoorMazeTile Tile02;
        public RotateDoorMazeTile Tile03;
        public RotateDoorMazeTile Tile04;
        public RotateDoorMazePlayer P;
        /// <summary>
        /// R is the door's current angle. R0 to R270 are fixed values the controller copies into R;
        /// R0 holds angle0 as the enum's default.
        /// </summary>
        public Rotation R, R0, R90 = Rotation.angle90, R180 = Rotation.angle180, R270 = Rotation.angle270;

        /// <summary>
        /// Acts only when the player's NumI equals inputnum. num gives the direction, +1 or -1, so
        /// the target z is the current z plus or minus 90 degrees. rotatedangle, one of 0, 90, 180
        /// or 270, is stored in R, and any other value leaves R unchanged. Example: at z 90 with
        /// num -1, the door is tweened to z 0.
        /// </summary>
        private void AngleRotate90(int inputnum, int num, int rotatedangle)
        {
            if (P.NumI == inputnum)
            {
                // The target is computed from the angle at call time, and the tween takes 0.5 s.
                iTween.RotateTo(gameObject, iTween.Hash("z", transform.eulerAngles.z + (90 * num), "time", 0.5f));
                switch (rotatedangle)
                {
                    case 0:
                        R = Rotation.angle0;
                        break;
                    case 90:
                        R = Rotation.angle90;
                        break;
                    case 180:
                        R = Rotation.angle180;
                        break;
                    case 270:
                        R = Rotation.angle270;
                        break;
                }
            }
        }

        public void CheckRange()
        {
            // Only the player's tile decides. When it is none of the four, the door stays as it
            // is.
            if (P.PlayerID == Tile01.Id || P.PlayerID == Tile02.Id || P.PlayerID == Tile03.Id || P.PlayerID == Tile04.Id)
            {
                inRange = true;
                if (P.PlayerID == Tile01.Id)
                {
                    if (Type == "T")
                    {
                        // Worked case: a T door at angle0 with the player on Tile01 turns to 270
                        // when NumI is 1 and to 90 when NumI is 2. With any other NumI, nothing
                        // happens.
                        switch (R)
                        {
                            case Rotation.angle0:
                                // Paired calls test different NumI values, so for one NumI at most
                                // one of them turns the door. R changed by the first call does not
                                // matter, because the switch has already chosen its case.
                                AngleRotate90(1, -1, 270);
                                AngleRotate90(2, 1, 90);
                                break;
                            case Rotation.angle90:
                                AngleRotate90(2, 1, 180);
                                break;
                            case Rotation.angle180:
                                AngleRotate90(1, -1, 90);
                                break;
                            case Rotation.angle270:
                                AngleRotate90(2, 1, 0);
                                AngleRotate90(1, -1, 180);
                                break;
                        }
                    }
                    if (Type == "L")
                    {
                        // An L door has no angle180 case from this tile, so at that angle it does
                        // not turn.
                        switch (R)
                        {
                            case Rotation.angle0:
                                AngleRotate90(1, -1, 270);
                                AngleRotate90(2, 1, 90);
                                break;
                            case Rotation.angle90:
                                AngleRotate90(2, 1, 180);
                                break;
                            case Rotation.angle270:
                                AngleRotate90(1, -1, 180);
                                break;
                        }
                    }
                    if (Type == "I")
                    {
                        switch (R)
                        {
                            case Rotation.angle0:
                                AngleRotate90(1, -1, 90);
                                break;
                            case Rotation.angle90:
                                AngleRotate90(2, 1, 0);
                                break;
                        }
                    }
                }
                // These are separate ifs, not else-if: each slot whose Id matches the player runs
                // its table.
                if (P.PlayerID == Tile02.Id)
                {
                    if (Type == "T")
                    {
                        switch (R)
                        {
                            case Rotation.angle0:
                                AngleRotate90(3, 1, 90);
                                break;
                            case Rotation.angle90:
                                AngleRotate90(2, -1, 0);
                                break;
                            case Rotation.angle180:
                                AngleRotate90(3, 1, 270);
                                AngleRotate90(2, -1, 90);
                                break;
                            case Rotation.angle270:
                                AngleRotate90(3, 1, 0);
                                AngleRotate90(2, -1, 180);
                                break;
                        }
                    }
                    // From Tile02 an L door has no angle90 case, so it stays put at that angle.
                    if (Type == "L")
                    {
                        switch (R)
                        {
                            case Rotation.angle0:
                                AngleRotate90(3, 1, 90);
                                break;
                            case Rotation.angle180:
                                AngleRotate90(2, -1, 90);
                                break;
                            case Rotation.angle270:
                                AngleRotate90(2, -1, 180);
                                break;
                        }
                    }
                    if (Type == "I")
                    {
                        switch (R)
                        {
                            case Rotation.angle0:
                                AngleRotate90(3, 1, 90);
                                break;
                            case Rotation.angle90:
                                AngleRotate90(2, -1, 0);
                                break;
                        }
                    }
                }
                if (P.PlayerID == Tile03.Id)
                {
                    if (Type == "T")
                    {
                        switch (R)
                        {
                            case Rotation.angle0:
                                AngleRotate90(0, -1, 270);
                                AngleRotate90(1, 1, 90);
                                break;
                            case Rotation.angle90:
                                AngleRotate90(0, -1, 0);
                                AngleRotate90(1, 1, 180);
                                break;
                            case Rotation.angle180:
                                AngleRotate90(1, 1, 270);
                                break;
                            case Rotation.angle270:
                                AngleRotate90(0, -1, 180);
                                break;
                        }
                    }
                    if (Type == "L")
                    {
                        // From Tile03 an L door has no angle270 case.
                        switch (R)
                        {
                            case Rotation.angle0:
                                AngleRotate90(0, -1, 270);
                                break;
                            case Rotation.angle90:
                                AngleRotate90(0, -1, 0);
                                AngleRotate90(1, 1, 180);
                                break;
                            case Rotation.angle180:
                                AngleRotate90(1, 1, 270);
                                break;
                        }
                    }
                    if (Type == "I")
                    {
                        switch (R)
                        {
                            case Rotation.angle0:
                                AngleRotate90(1, 1, 90);
                                break;
                            case Rotation.angle90:
                                AngleRotate90(0, -1, 0);
                                break;
                        }
                    }
                }
                if (P.PlayerID == Tile04.Id)
                {
                    if (Type == "T")
                    {
                        switch (R)
                        {
                            case Rotation.angle0:
                                AngleRotate90(3, -1, 270);
                                break;
                            case Rotation.angle90:
                                AngleRotate90(3, -1, 0);
                                AngleRotate90(0, 1, 180);
                                break;
                            case Rotation.angle180:
                                AngleRotate90(0, 1, 270);
                                AngleRotate90(3, -1, 90);
                                break;
                            case Rotation.angle270:
                                AngleRotate90(0, 1, 0);
                                break;
                        }
                    }
                    if (Type == "L")
                    {
                        // From Tile04 an L door has no angle0 case.
                        switch (R)
                        {
                            case Rotation.angle90:
                                AngleRotate90(3, -1, 0);
                                break;
                            case Rotation.angle180:
                                AngleRotate90(3, -1, 90);
                                AngleRotate90(0, 1, 270);
                                break;
                            case Rotation.angle270:
                                AngleRotate90(0, 1, 0);
                                break;
                        }
                    }
                    if (Type == "I")
                    {
                        switch (R)
                        {
                            case Rotation.angle0:
                                AngleRotate90(3, -1, 90);
                                break;
                            case Rotation.angle90:
                                AngleRotate90(0, 1, 0);
                                break;
                        }
                    }
                }
            }
            else
            {
                // Cleared when the player is on none of the four tiles.
                inRange = false;
            }
        }
    }
}
