/*
 * Draws one line from a source node to an adjacent grid cell and tracks its state. Initialize or
 * InitNodeConnection sets the state and the state that clicks revert to. UpdateNodeConnection then
 * recomputes position, size, hit area and color from the two cells and the state. Click handling
 * toggles between Filled and that original state and tells the caller whether a drawn line was
 * removed, while the identifiers and ToIntArray describe the line by its two cells.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Games.Pittan
{
    public class PittanNodeConnection : MonoBehaviour
    {
        /// <summary>
        /// Half the spacing between nodes: the line sits at the sum of the two cells times this,
        /// which is their midpoint times 150.
        /// </summary>
        [SerializeField] private float offset = 75;
        /// <summary>
        /// Thickness of the invisible hit area across the line.
        /// </summary>
        private float colliderSize = 64;
        /// <summary>
        /// Width and length of a vertical line; horizontal lines swap them.
        /// </summary>
        [SerializeField] private Vector2 size = new Vector2(8, 158); 
        [SerializeField] private Vector2 sizePreview = new Vector2(7, 45); 
        [SerializeField] private float offsetPreview = 20;
        
        private PittanNode sourceNode;
        [SerializeField] private Vector2 nodeIndex;
        
        [SerializeField] private ConnectionStates connectionState;
        /// <summary>
        /// State that OnConnectionClickedAndReturnShouldSubtractRemainingLine restores when a
        /// non-empty line is clicked.
        /// </summary>
        [SerializeField] private ConnectionStates originalLineState;
        [SerializeField] private ConnectionDirection direction;

        [SerializeField] private Image image;
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private RectTransform lineCollider;
        
        [SerializeField] private bool isPreview;

        public void Initialize(Vector2 index, PittanNode source,
                               ConnectionStates state, ConnectionDirection dir, bool isPreview = false)
        {
            nodeIndex = index;
            sourceNode = source;
            
            originalLineState = connectionState = state;
            direction = dir;
            this.isPreview = isPreview;

            UpdateNodeConnection(connectionState);
        }

        public bool IsHorizontal()
        {
            return direction == ConnectionDirection.Left || direction == ConnectionDirection.Right ? true : false;
        }

        public string GetAtoBIdentifier()
        {
            return GetIdentifier(sourceNode.GetNodeIndex(), nodeIndex);
        }

        public string GetBtoAIdentifier()
        {
            return GetIdentifier(nodeIndex, sourceNode.GetNodeIndex());
        }

        /// <summary>
        /// Concatenates the two Vector2 texts, so A to B and B to A give different strings for the
        /// same line.
        /// </summary>
        private string GetIdentifier(Vector2 start, Vector2 end)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(start);
            sb.Append(end);
            return sb.ToString();
        }

        public void InitNodeConnection(ConnectionStates lineState)
        {
            originalLineState = lineState;
            UpdateNodeConnection(lineState);
        }

        /// <summary>
        /// Layout is source x, source y, neighbor x, neighbor y, state value, with indices
        /// truncated to int.
        /// </summary>
        public int[] ToIntArray()
        {
            int[] convertedConnection = new int[5];

            convertedConnection[0] = (int)sourceNode.GetNodeIndex().x;
            convertedConnection[1] = (int)sourceNode.GetNodeIndex().y;
            convertedConnection[2] = (int)nodeIndex.x;
            convertedConnection[3] = (int)nodeIndex.y;
            convertedConnection[4] = (int)connectionState;
            
            return convertedConnection;
        }

        public void UpdateNodeConnection(ConnectionStates lineState)
        {
            connectionState = lineState;
            
            var isH = IsHorizontal();
            
            var pos = sourceNode.GetNodeIndex();

            var offsetValue = isPreview ? offsetPreview : offset;
            // Source (1,2) with neighbor (2,2) gives x = 3 * 75 = 225 and y = -4 * 75 = -300, the
            // midpoint (1.5, 2) at a spacing of 150, with rows going downward.
            rectTransform.anchoredPosition3D = new Vector3((pos.x + nodeIndex.x) * offsetValue, -(pos.y + nodeIndex.y) * offsetValue, 0);
            
            var sizeValue = isPreview ? sizePreview : size;
            // Full size gives 8x158 for a vertical line and 158x8 for a horizontal one.
            rectTransform.sizeDelta = isH ? new Vector2(sizeValue.y, sizeValue.x) : new Vector2(sizeValue.x, sizeValue.y);
            
            // The hit area keeps the line's length but is 64 wide across it, easier to hit than
            // the 8-unit line.
            lineCollider.sizeDelta = isH ? new Vector2(sizeValue.y, colliderSize) : new Vector2(colliderSize, sizeValue.y);
            image.raycastTarget = !isPreview;
            
            // Preview lines stop the active child images from catching raycasts, so they cannot be
            // clicked.
            Image[] images = GetComponentsInChildren<Image>();

            for (int i = 0; i < images.Length; i++)
            {
                images[i].raycastTarget = !isPreview;
            }

            image.color = GetLineColor();

            // Resets scale, which reparenting with SetParent can change.
            transform.localScale = Vector3.one;
            
            // Names the object by its two cells and state so it can be told apart in the
            // hierarchy.
            name = sourceNode.GetNodeIndex().ToString() + " → " + nodeIndex.ToString() + " " + lineState.ToString();
        }
        
        public void IncrementNodeConnection()
        {
            // Cycles state values 0, 1, 2 and wraps 2 back to 0; a higher value is just raised by
            // one. InitNodeConnection also makes the result the original state.
            int changeState = (int)connectionState + 1;
            if (changeState == 3)
                changeState = 0;

            InitNodeConnection((ConnectionStates)changeState);
        }

        public bool OnConnectionClickedAndReturnShouldSubtractRemainingLine()
        {
            var oldConnectionState = connectionState;
            
            bool shouldSubtractRemainingLine = false;
            // An Empty line becomes Filled; any other state returns to originalLineState. With an
            // Empty original, the first click goes Empty to Filled and returns false, the second
            // goes Filled to Empty and returns true.
            connectionState = (connectionState == ConnectionStates.Empty || (int)connectionState == 0) ? ConnectionStates.Filled : originalLineState;

            // True when a player-drawn line (Filled over an Empty original) is removed, or when
            // the old state was Answer.
            shouldSubtractRemainingLine = ((oldConnectionState == ConnectionStates.Filled && originalLineState == ConnectionStates.Empty) ||
                                           oldConnectionState == ConnectionStates.Answer) ? true : false;
            
            UpdateNodeConnection(connectionState);

            return shouldSubtractRemainingLine;
        }
        
        public void SetLineColor(Color color)
        {
            image.color = color;
        }

        private Color GetLineColor()
        {
            switch (connectionState)
            {
                case ConnectionStates.Answer:
                    // Answer lines show green only in the editor while an object named
                    // InGameLevelEditor with an InGameLevelEditor component exists; otherwise they
                    // are hidden like Empty.
                    if (Application.isEditor)
                    {
                        var editor = GameObject.Find("InGameLevelEditor");
                        return editor != null && editor.GetComponent<InGameEditor.InGameLevelEditor>() ? Color.green : Color.clear;
                    }
                    return Color.clear;
                case ConnectionStates.Filled:
                    return new Color(0.64f, 0.823f, 0.91f);
                case ConnectionStates.Prefilled:
                    return new Color(0.486f, 0.486f, 0.486f);
            }
            
            // Empty and any unlisted state are drawn clear.
            return Color.clear;
        }

        public bool IsLineAnswer()
        {
            return connectionState == ConnectionStates.Answer;
        }

        public bool IsLineNotEmpty()
        {
            return connectionState != ConnectionStates.Empty;
        }
        
        public ConnectionStates GetCurrentLineState()
        {
            return connectionState;
        }

        public PittanNode GetSourceNode()
        {
            return sourceNode;
        }

        public RectTransform GetRectTransform()
        {
            return rectTransform;
        }
    }
}
