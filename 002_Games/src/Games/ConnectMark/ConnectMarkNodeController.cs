/*
 * Holds one node's mark and which of its four sides carry an active line, and shows the mark as a
 * sprite. Lines update the side flags through OnConnectedLineIsActive, which keeps isActive true
 * exactly when at least one side is connected. The canvas's Judgement reads these flags and writes
 * markNumber directly, bypassing the sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Games.ConnectMark
{
    public class ConnectMarkNodeController : MonoBehaviour
    {
        [SerializeField]
        private bool _isActive;
        [SerializeField]
        private int _markNumber;
        [SerializeField]
        private bool[] _isConnected;
        [SerializeField]
        private GameObject[] _nearestNode;

        [SerializeField]
        private Sprite[] images;

        public bool isActive
        {
            get
            {
                return this._isActive;
            }
            set
            {
                this._isActive = value;
            }
        }

        public int markNumber {
            get
            {
                return this._markNumber;
            }
            set
            {
                this._markNumber = value;
            }
        }

        /// <summary>
        /// Mark 0 makes the image fully transparent; any other mark n selects images[n], so the
        /// sprite array needs an entry at every mark index used.
        /// </summary>
        public void setMarkNumber(int n)
        {
            this._markNumber = n;

            if (n == 0)
            {
                GetComponent<Image>().color = new Color(0.8509804f, 0.8509804f, 0.8509804f, 0f);
            }
            else
            {
                GetComponent<Image>().sprite = images[n];
            }
        }

        public bool[] isConnected
        {
            get
            {
                return this._isConnected;
            }
            set
            {
                this._isConnected = value;
            }
        }

        public GameObject[] nearestNode {
            get
            {
                return this._nearestNode;
            }
            set
            {
                this._nearestNode = value;
            }
        }

        /// <summary>
        /// posNum is the side: 0 above, 1 right, 2 below and 3 left, as numbered by the canvas and
        /// the line controller.
        /// </summary>
        public void OnConnectedLineIsActive(int posNum, bool b)
        {
            this._isConnected[posNum] = b;

            if (_isConnected[0] || _isConnected[1] || _isConnected[2] || _isConnected[3])
            {
                this._isActive = true;
            }
            else
            {
                this._isActive = false;
            }

        }

        /// <summary>
        /// Creates the four side flags that OnConnectedLineIsActive and Judgement index by 0 to 3.
        /// </summary>
        void Awake()
        {
            // 長さ4のbool配列を生成していく.
            this._isActive = false;
            this._markNumber = 0;
            this._isConnected = new bool[4];
        }
    }
}
