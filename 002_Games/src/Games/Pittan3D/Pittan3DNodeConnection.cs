/*
 * Represents one line segment from a source node to a neighbour index, holding its current state
 * and the state it returns to. Initialize and InitNodeConnection set both states, while a click
 * changes only the current one. Every change goes through UpdateNodeConnection, which resizes the
 * hit area and recolours the image. The identifiers and ToIntArray describe the segment by its two
 * end indexes, as text keys and as an integer record.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Games.Pittan3D {
    public class Pittan3DNodeConnection : MonoBehaviour {
        private Pittan3DNode sourceNode;        
        [SerializeField]
        private Vector3 nodeIndex;
        [SerializeField]
        private ConnectionStates connectionState;
        /// <summary>
        /// State restored when a click reverts a line; only Initialize and InitNodeConnection set
        /// it.
        /// </summary>
        [SerializeField]
        private ConnectionStates originalLineState;
        [SerializeField]
        private ConnectionDirection direction;
        [SerializeField]
        private Image image;
        [SerializeField]
        private RectTransform rectTransform;
        [SerializeField]
        private RectTransform lineCollider;
        [SerializeField]
        private float offset = 75;
        /// <summary>
        /// Thickness of the hit area, while size.y gives its length.
        /// </summary>
        private float colliderSize = 64;
        [SerializeField]
        private Vector2 size = new Vector2(8, 158);
                        
        public void Initialize(Vector3 index, Pittan3DNode source, ConnectionStates state, ConnectionDirection dir) {                        
            nodeIndex = index;            
            sourceNode = source;
            originalLineState = connectionState = state;
            direction = dir;            
            UpdateNodeConnection(connectionState);
        }
        /// <summary>
        /// Both orders exist so a segment can be matched from either end. The key is the two
        /// Vector3.ToString outputs joined, so it depends on that formatting.
        /// </summary>
        public string GetAtoBIdentifier() {
			return GetIdentifier(sourceNode.GetNodeIndex(), nodeIndex);
		}
		public string GetBtoAIdentifier() {
			return GetIdentifier(nodeIndex, sourceNode.GetNodeIndex());
		}
		private string GetIdentifier(Vector3 start, Vector3 end) {
			StringBuilder builder = new StringBuilder();
			builder.Append(start);
			builder.Append(end);
			return builder.ToString();
		}
        public void InitNodeConnection(ConnectionStates lineState) {            
            originalLineState = lineState;
            UpdateNodeConnection(lineState);
        }
        /// <summary>
        /// Seven values: source x, y, z, end x, y, z, then the state's number. The casts truncate
        /// the coordinates to int.
        /// </summary>
        public int[] ToIntArray() {
            int[] nodeArray = {
                    (int)sourceNode.GetNodeIndex().x,
                    (int)sourceNode.GetNodeIndex().y,
                    (int)sourceNode.GetNodeIndex().z,                
                    (int)nodeIndex.x,
                    (int)nodeIndex.y,
                    (int)nodeIndex.z,
                    (int)connectionState,
                }; 
            return nodeArray;
        }
        public void UpdateNodeConnection(ConnectionStates lineState) {            
            connectionState = lineState;
            // With the default size, a horizontal segment gets a 158 by 64 hit area and a vertical
            // one 64 by 158.
            lineCollider.sizeDelta = IsHorizontal() ? new Vector2(size.y, colliderSize) : new Vector2(colliderSize, size.y);
            image.color = GetConnectionColor();            
            transform.localScale = Vector3.one;
            if(Application.isEditor) {
                transform.name = sourceNode.GetNodeIndex().ToString() + " → " + nodeIndex.ToString() + " " + lineState.ToString();
            }
        }
        public bool IsHorizontal() {
            // Any local rotation other than identity counts as horizontal.
            return rectTransform.localRotation != Quaternion.identity;
        }
        public void IncrementNodeConnection() {
            // Cycles states by number 0, 1, 2, 0, so number 3 is never produced here. The new
            // state also becomes the original one.
            int i = (int)connectionState + 1;
            if(i == 3) i = 0;            
            InitNodeConnection((ConnectionStates)i);
        }        
        // Draws a line between start and end and returns true if we should subtract one line from remaining
        public bool OnConnectionClickedAndReturnShouldSubtractRemainingLine() {
			ConnectionStates old = connectionState;
			bool subtract = false;
            // An empty line, or one whose number is 0, becomes state number 3; any other state
            // reverts to the original.
            connectionState = connectionState == ConnectionStates.Empty || (int)connectionState == 0
            ? (ConnectionStates)3 : originalLineState;
			// && binds before ||, so this subtracts when a Filled line whose original is Empty
			// gets reverted, or when an Answer line is clicked. Example: original Empty, current
			// Filled; the click restores Empty and returns true.
			if(old == ConnectionStates.Filled && originalLineState == ConnectionStates.Empty || old == ConnectionStates.Answer) subtract = true;		
            UpdateNodeConnection(connectionState);
            return subtract;
        }
        public void SetConnectionColor(Color color) {
			image.color = color;
        }
        private Color GetConnectionColor() {
            switch(connectionState) {
                case ConnectionStates.Answer:
                    // Same rule as the node's dot: green only in the editor while an
                    // InGameLevelEditor object exists, otherwise hidden.
                    if(Application.isEditor) {
						var inGameLevelEditor = GameObject.Find("InGameLevelEditor");
						if(inGameLevelEditor != null && inGameLevelEditor.GetComponent<Games.InGameEditor.InGameLevelEditor>()) return Color.green;
						else return Color.clear;					
					} else {
						return Color.clear;
					}				
                case ConnectionStates.Filled:
                    // Filled lines use this fixed colour, whereas node dots take the level colour.
                    return new Color(163/255.0f,210/255.0f,232/255.0f,1);
                case ConnectionStates.Prefilled:
                    return new Color(124/255.0f,124/255.0f,124/255.0f,1);
            }
            return Color.clear;
        }
        public bool IsConnectionAnswer() {
            return connectionState == ConnectionStates.Answer;
        }
        public bool IsConnectionNotEmpty() {
            return !(connectionState == ConnectionStates.Empty);
        }        
        public ConnectionStates GetCurrentConnectionState() {
            return connectionState;
        }
        public Pittan3DNode GetSourceNode() {
            return sourceNode;
        }
        public Vector3 GetNodeIndex() {
            return nodeIndex;
        }
    }
}
