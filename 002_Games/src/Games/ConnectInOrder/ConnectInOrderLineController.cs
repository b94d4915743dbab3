/*
 * Holds the on/off state of one grid line between two neighbouring nodes and copies it into those
 * nodes. setActive recolours the line, shifts it 0.1 along z, plays a sound when switching on, and
 * sets the matching side flag on each end node. The canvas controller creates these lines, fills
 * isVertical and connectedNode, and toggles them through OnLineClick or setActive.
 */
using UnityEngine;

namespace Games.ConnectInOrder
{
    public class ConnectInOrderLineController : MonoBehaviour
    {

        private ConnectInOrderCanvasController pCanvas;

        //ConnectInOrderCanvasControllerに割り当てられています
        //ConnectInOrderLineControllerは経路を管理するだけ
        //isActive、isVertical、connectedNodeはGetter
        [SerializeField] private bool _isActive;                //経路が有効か無効か
        [SerializeField] private bool _isVertical;              //経路が縦か否か
        [SerializeField] private GameObject[] _connectedNode;   //繋がっているノード2つ 左または上に小さいindexが入ってる
        public bool isActive
        {
            get { return _isActive; }
        }
        public void setActive(bool b)
        {
            // Only a real change runs, so a repeated call neither shifts the line again nor
            // replays the sound.
            if (_isActive != b)
            {
                _isActive = b;
                if (b)
                {
                    GetComponent<LineRenderer>().material.color = new Color(0.4f, 0.85f, 0.5f, 1.0f);
                    transform.position -= new Vector3(0.0f, 0.0f, 0.1f);
                    Singleton<AudioManager>.Instance.PlaySE(Const.AudioName.SE_PIECE, false);
                }
                else
                {
                    GetComponent<LineRenderer>().material.color = new Color(0.85f, 0.85f, 0.85f, 1.0f);
                    transform.position += new Vector3(0.0f, 0.0f, 0.1f);
                }

                int si, ei;
                // Example: on a vertical line the upper node gets side 2 (down) and the lower node
                // side 0 (up); on a horizontal line the left node gets side 1 (right) and the
                // right node side 3 (left), matching the nodes' nearestNode order.
                if (_isVertical)
                {
                    si = 2;
                    ei = 0;
                }
                else
                {
                    si = 1;
                    ei = 3;
                }
                _connectedNode[0].GetComponent<ConnectInOrderNodeController>().OnConnectedLineIsActive(si, b);
                _connectedNode[1].GetComponent<ConnectInOrderNodeController>().OnConnectedLineIsActive(ei, b);
            }
        }
        public bool isVertical
        {
            get { return _isVertical; }
            set { _isVertical = value; }
        }
        public GameObject[] connectedNode
        {
            get { return _connectedNode; }
            set { _connectedNode = value; }
        }

        public void OnLineClick()
        {
            setActive(!_isActive);
        }

        // Use this for initialization
        private void Awake()
        {
            // Because a line starts active, the canvas's setActive(false) during Init passes the
            // change check and fully resets the line.
            _isActive = true;
        }
        void Start()
        {
            pCanvas = GameObject.Find("CanvasDraw/DrawPanel").GetComponent<ConnectInOrderCanvasController>();
        }

    }
}
