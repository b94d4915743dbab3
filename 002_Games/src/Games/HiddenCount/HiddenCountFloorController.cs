/*
 * Controls one height level of the cube puzzle, where allFloors holds one cube per base cell in
 * the same cell order as the controller's activeCube. GenerateCubeForFloor shows the cells that
 * hold a cube and clears the flags. The controller then marks each cube through SetHiddenCube and
 * SetSurfaceCube, which also set the tag that Count searches for. ResettingCubeYPos moves the
 * cubes back to the layer's height after Count has lifted them.
 */
using UnityEngine;
using System.Collections;


namespace Games.HiddenCount
{

    /// <summary>
    /// それぞれのマスが格納された床の制御を行うクラス
    /// </summary>
    public class HiddenCountFloorController : MonoBehaviour
    {

        #region インスペクタで設定する変数
        /// <summary>
        /// 各床の配置情報
        /// </summary>
        [SerializeField] private GameObject[] allFloors;

        #endregion

        #region 変数

        /// <summary>
        /// マス（キューブが生成されるかどうか）の配列
        /// </summary>
        private bool[] active;
        /// <summary>
        /// 各マスが表面キューブであるか
        /// </summary>
        private bool[] allSurfaceCube;
        /// <summary>
        /// 各マスが隠れキューブであるか
        /// </summary>
        private bool[] allHiddenCube;
        /// <summary>
        /// それぞれの床ごとの表面キューブの数
        /// </summary>
        private int[] surCubeNum;
        /// <summary>
        /// 表面キューブの場所
        /// </summary>
        private int indexSur;

        private float x, y, z;

        #endregion

        #region 関数

        /// <summary>
        ///生成するキューブから判定する
        /// </summary>
        /// <param name="cubeFromMain">生成するかどうかの配列</param>
        public void GenerateCubeForFloor(bool[] cubeFromMain)
        {
            //それぞれの配列のサイズ設定
            allSurfaceCube = new bool[allFloors.Length];
            // Arrays are sized by this layer's cell count, so cubeFromMain must be at least that
            // long.
            allHiddenCube = new bool[allFloors.Length];
            surCubeNum = new int[allFloors.Length];
            indexSur = 0;


            for (int i = 0; i < allFloors.Length; i++)
            {
                //最初に表面キューブか隠れキューブではないと設定しておく
                allSurfaceCube[i] = false;
                allHiddenCube[i] = false;
                if (cubeFromMain[i])
                {
                    allFloors[i].gameObject.SetActive(true);
                }
                else
                {
                    allFloors[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// マスの高さを各配置に戻すメソッド
        /// </summary>
        public IEnumerator ResettingCubeYPos()
        {
            for (int i = 0; i < allFloors.Length; i++)
            {
                // Every cell is shown here, even an empty one, so GenerateCubeForFloor has to run
                // afterwards to hide the empty cells. x and z are kept, and y is taken from this
                // layer.
                allFloors[i].gameObject.SetActive(true);

                x = allFloors[i].transform.position.x;
                z = allFloors[i].transform.position.z;
                y = this.transform.position.y;
                iTween.MoveTo(allFloors[i], iTween.Hash("position", new Vector3(x, y, z), "time", 0f));
            }
            yield return new WaitForSeconds(0f);
        }

        /// <summary>
        /// 隠れキューブを設定する
        /// </summary>
        /// <param name="cubeNum">マスの位置・らいん画あるので1次元での制御</param>
        public void SetHiddenCube(int cubeNum)
        {
            // The controller checks this flag through GetHiddenCube before marking a cube as
            // surface.
            allHiddenCube[cubeNum] = true;
            allFloors[cubeNum].gameObject.tag = "HiddenCube";

        }
        /// <summary>
        /// 表面キューブを設定する
        /// </summary>
        /// <param name="cubeNum">マスの位置・らいん画あるので1次元での制御</param>
        public void SetSurfaceCube(int cubeNum)
        {
            allFloors[cubeNum].gameObject.tag = "SurfaceCube";
            allSurfaceCube[cubeNum] = true;

            // surCubeNum lists this layer's surface cells in the order they were marked, and
            // indexSur counts them; both are reset by GenerateCubeForFloor.
            surCubeNum[indexSur] = cubeNum;
            indexSur++;
        }

        /// <summary>
        ///表面キューブかどうか問い合わせを行う
        /// </summary>
        /// <param name="cubeNum">マスの位置・らいん画あるので1次元での制御</param>
        public bool GetSurfaceCube(int cubeNum)
        {
            if (allSurfaceCube[cubeNum])
            {
                return true;
            }
            return false;
        }

        /// <summary>
        ///隠れキューブかどうか問い合わせを行う
        /// </summary>
        /// <param name="cubeNum">マスの位置・らいん図あるので1次元での制御</param>
        public bool GetHiddenCube(int cubeNum)
        {
            if (allHiddenCube[cubeNum])
            {
                return true;
            }
            return false;
        }

        #endregion

    }

}
