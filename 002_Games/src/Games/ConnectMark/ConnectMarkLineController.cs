/*
 * Holds the on/off state of one grid line between two nodes, shows that state by colour and depth,
 * and passes each change on to the connection flags of both end nodes. The canvas's Init creates
 * and wires these lines; clicks toggle them through OnLineClick, and drags switch them on through
 * setActive.
 */
using UnityEngine;

namespace Games.ConnectMark
{
    public class ConnectMarkLineController : MonoBehaviour
    {
        private ConnectMarkCanvasController pCanvas;

        [SerializeField]
        private bool _isActive;
        [SerializeField]
        private bool _isVertical;
        [SerializeField]
        private GameObject[] _connectedNode;

        public bool isActive
        {
            get
            {
                return this._isActive;
            }
        }

        /// <summary>
        /// 描画するか、描画をやめるかを切り替える
        /// </summary>
        /// <param name="b">接続する場合は、true、切り離すときには、false</param>
        public void setActive(bool b)
        {
            // Only a real change does anything; a repeated call with the same value leaves the
            // colour, the depth and the nodes untouched.
            if (this._isActive != b)
            {
                this._isActive = b;

                if (b == true)
                {
                    this.GetComponent<LineRenderer>().material.color = ColorPalatte.LightBlue;
                    // An active line moves by -0.1 in z and moves back when it is switched off, so
                    // the offsets cancel over an on/off pair.
                    this.transform.position -= new Vector3(0f, 0f, 0.1f);
                    AudioManager.Instance.PlaySE(Const.AudioName.SE_PIECE, false);
                }
                else
                {
                    this.GetComponent<LineRenderer>().material.color = new Color(0.85f, 0.85f, 0.85f, 1f);

                    this.transform.position += new Vector3(0f, 0f, 0.1f);
                }

                // ライン両側にあるノード.
                var connectedNode = new int[] { 2, 0 };

                // Each node is told which of its sides this line occupies, using the canvas's slot
                // numbering. A vertical line is side 2 (below) of its upper node and side 0
                // (above) of its lower node. A horizontal line is side 1 (right) of its left node
                // and side 3 (left) of its right node.
                if (this._isVertical == false)
                {
                    connectedNode[0] = 1;
                    connectedNode[1] = 3;
                }

                this._connectedNode[0].GetComponent<ConnectMarkNodeController>().OnConnectedLineIsActive(connectedNode[0], b);
                this._connectedNode[1].GetComponent<ConnectMarkNodeController>().OnConnectedLineIsActive(connectedNode[1], b);


            }
        }

        public bool isVertical {
            get
            {
                return this._isVertical;
            }
            set
            {
                this._isVertical = value;
            }
        }


        public GameObject[] connectedNode {
            get
            {
                return this._connectedNode;
            }
            set
            {
                this._connectedNode = value;
            }
        }

        /// <summary>
        /// A click toggles the line, whereas a drag only switches lines on.
        /// </summary>
        public void OnLineClick()
        {
            this.setActive(!this._isActive);
        }

        void Awake()
        {
            this._isActive = true;
            
        }

        void Start()
        {
            pCanvas = GameObject.Find("GameCanvas/DrawPanel").GetComponent<ConnectMarkCanvasController>();
        }
    }
}
