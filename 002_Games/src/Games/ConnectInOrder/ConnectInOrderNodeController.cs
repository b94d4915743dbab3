/*
 * Stores one board cell's group, its order number, which of its four sides (0 up, 1 right, 2 down,
 * 3 left) has an active line, and its four neighbours. Line controllers set the side flags, and
 * the canvas's Judgement reads them together with nearestNode to walk paths.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Games.ConnectInOrder
{
    public class ConnectInOrderNodeController : MonoBehaviour
    {
        private ConnectInOrderController mainController;
        [SerializeField] private bool _isActive;
        [SerializeField] private int _groupNumber;
        [SerializeField] private int _orderNumber;
        [SerializeField] private bool[] _isConnected;
        [SerializeField] private GameObject[] _nearestNode;

        public bool isActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }
        public int groupNumber
        {
            get { return _groupNumber; }
            set { _groupNumber = value; }
        }
        public int orderNumber
        {
            get { return _orderNumber; }
            set { _orderNumber = value; }
        }
        public void setOrderNumber(int n)
        {
            _orderNumber = n;
            // Cells with order 0 show no number.
            if (orderNumber != 0) GetComponentInChildren<Text>().text = _orderNumber.ToString();

        }
        public bool[] isConnected
        {
            get { return _isConnected; }
            set { _isConnected = value; }
        }
        public GameObject[] nearestNode
        {
            get { return _nearestNode; }
            set { _nearestNode = value; }
        }
        public void OnConnectedLineIsActive(int posNum, bool b)
        {
            _isConnected[posNum] = b;
            // Recomputed after every change: true while at least one side has an active line.
            if (_isConnected[0] || _isConnected[1] || _isConnected[2] || _isConnected[3])
            {
                _isActive = true;
            }
            else
            {
                _isActive = false;
            }
        }

        // Use this for initialization
        void Awake()
        {
            _isActive = false;
            _groupNumber = 0;
            _orderNumber = 0;
            // Sized for the four directions here, so the flags exist before any line sets them.
            _isConnected = new bool[4];
        }
        void Start()
        {
            mainController = gameObject.GetComponentInParent<ConnectInOrderController>();
        }
    }
}
