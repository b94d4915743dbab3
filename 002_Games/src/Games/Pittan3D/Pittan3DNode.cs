/*
 * Represents one grid point of the puzzle as a UI image that owns up to six line segments to its
 * neighbours. Awake builds a fixed pool of six connection objects. CreateNodeConnections works out
 * the neighbour indexes with GetIndexes, keeps the in-range ones by putting pool object i in slot
 * i, and ResetNodeConnections parks them all again. The nodeConnections list therefore lines up
 * slot for slot with GetIndexes, and the lookups by end index or by direction rely on that.
 * UpdateNodeColor then derives the dot colour from the states of those segments.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.Pittan3D {
    public class Pittan3DNode : MonoBehaviour {
        [SerializeField]
		private Image image;
		[SerializeField]
		private Image dotImage;
		[SerializeField]
        private Vector3 nodeIndex;
        [SerializeField]
        private List<Pittan3DNodeConnection> nodeConnections = new List<Pittan3DNodeConnection>();
		[SerializeField]
		private List<Pittan3DNodeConnection> prefabConnections = new List<Pittan3DNodeConnection>();
		/// <summary>
		/// Six entries are created in Awake, and entry i always serves neighbour slot i, so the
		/// same objects are reused on every rebuild.
		/// </summary>
		private Pittan3DNodeConnection[] connectionPool;
		[SerializeField]
		private Transform poolRootConnections;
		[SerializeField]
		private Text debugText;		

		/// <summary>
		/// The index label appears only in the editor, and the GameObject is renamed only outside
		/// play mode.
		/// </summary>
		public void UpdateNode() {
			// Debug indexes and fix object hierarchy name for editor
			if(Application.isEditor) debugText.text = "(" + nodeIndex.x + "," + nodeIndex.y + "," + nodeIndex.z + ")";
			else debugText.text = string.Empty;
			if(Application.isEditor && !Application.isPlaying) gameObject.name = debugText.text;
		}
		private void Awake() {
			debugText.text = string.Empty;
			image.color = Color.clear;						
			// Create pools
			connectionPool = new Pittan3DNodeConnection[6];
			int n = 0;
			for(int i = 0; i < 6; i++) {
				// Instantiate places the copy in world space at the prefab's local position.
				// Reparenting with worldPositionStays false keeps those values as local ones under
				// the pool root, so the copy matches the prefab's layout. Needs prefabConnections
				// to hold at least six entries.
				connectionPool[n] = GameObject.Instantiate(prefabConnections[i].gameObject, prefabConnections[i].transform.localPosition, prefabConnections[i].transform.localRotation).GetComponent<Pittan3DNodeConnection>();
				connectionPool[n].transform.localScale = Vector3.one;
				connectionPool[n].transform.SetParent(poolRootConnections, false);				
				n++;
			}			
		}
		public void ResetNodeConnections() {						
			// Parks every pooled object, used or not, under the pool root and hides it;
			// GetConnection treats hidden objects as absent.
			for(int i = 0; i < connectionPool.Length; i++) {				
				connectionPool[i].transform.SetParent(poolRootConnections, false);
				connectionPool[i].gameObject.SetActive(false);
			}			
			nodeConnections.Clear();
		}		
		public void CreateNodeConnections(Transform rootConnections) {			
			nodeConnections.Clear();
			Vector3[] indexes = GetIndexes();			
			// The slot order here must match the neighbour order in GetIndexes, because entry i
			// pairs direction i with neighbour i.
			KeyValuePair<ConnectionStates, ConnectionDirection>[] connections = {
				new KeyValuePair<ConnectionStates, ConnectionDirection>(ConnectionStates.Empty, ConnectionDirection.Up),
				new KeyValuePair<ConnectionStates, ConnectionDirection>(ConnectionStates.Empty, ConnectionDirection.Down),
				new KeyValuePair<ConnectionStates, ConnectionDirection>(ConnectionStates.Empty, ConnectionDirection.UpperRight),
				new KeyValuePair<ConnectionStates, ConnectionDirection>(ConnectionStates.Empty, ConnectionDirection.LowerLeft),
				new KeyValuePair<ConnectionStates, ConnectionDirection>(ConnectionStates.Empty, ConnectionDirection.LowerRight),
				new KeyValuePair<ConnectionStates, ConnectionDirection>(ConnectionStates.Empty, ConnectionDirection.UpperLeft),
			}; 
			for(int i = 0; i < connections.Length; i++) {				
				
				// Keeps only neighbours inside x 0..4, y 0..3 and z -5..0. Example: for a node at
				// (0,0,0), the Up neighbour (0,0,1) fails the z > 0 test, so slot 0 stays null.
				if(indexes[i].x < 0 || indexes[i].y < 0 || indexes[i].z > 0
					|| indexes[i].x > 4 || indexes[i].y > 3 || indexes[i].z < -5)
				{
					// Invalid node index, no connection
					nodeConnections.Add(null);
					continue;
				}
				
				Pittan3DNodeConnection connection = connectionPool[i];
				connection.Initialize(indexes[i], this, connections[i].Key, connections[i].Value);
				// Reparents while keeping the world position, so the line stays where the pool
				// layout put it.
				connection.transform.SetParent(rootConnections, true);				
				image.enabled = true; 
				image.raycastTarget = true;				
				nodeConnections.Add(connection);
			}			
		}
		/// <summary>
		/// Linear search over the six neighbour indexes. It returns the matching slot, which is
		/// null when that neighbour was out of range, and returns null when end is not a neighbour
		/// at all.
		/// </summary>
		public Pittan3DNodeConnection GetNodeConnection(Vector3 end) {			
			Vector3[] indexes = GetIndexes();
			for(int i = 0; i < indexes.Length; i++) {
				if(indexes[i] == end) return nodeConnections[i];
			} return null;
		}
		public Pittan3DNodeConnection SetNodeConnection(Vector3 end, ConnectionStates state, Transform rootConnections) {
			Vector3[] indexes = GetIndexes();
			for(int i = 0; i < indexes.Length; i++) {
				if(indexes[i] == end) { 
					nodeConnections[i].InitNodeConnection(state);
					return nodeConnections[i];
				}
			} return null;
		}
		public void UpdateNodeColor(Color currentLevelColor, bool isSolved = false) {
			Vector3[] indexes = GetIndexes();
			// Filled outranks Prefilled: once a Filled segment is seen, later Prefilled ones don't
			// replace it. Example: the states Prefilled, Filled, Prefilled end as Filled, so the
			// dot takes the level colour. With neither state present, star stays Empty and falls
			// through to Color.clear.
			ConnectionStates star = ConnectionStates.Empty;
			for(int i = 0; i < indexes.Length; i++) {
				if(nodeConnections[i] == null) { continue; }
				ConnectionStates current = nodeConnections[i].GetCurrentConnectionState();
				if((int)current == 0) { continue; }
				if(current == ConnectionStates.Filled ||(current == ConnectionStates.Prefilled && star != ConnectionStates.Filled)) {
					star = current;
				}				
			}

			// A solved level paints the dot in the level colour whatever its segments hold.
			if(isSolved == true) {
				Color color = currentLevelColor;
				dotImage.color = color;
			} else {
				dotImage.color = GetColorOfConnectionState(star, currentLevelColor);
			}
		}
		public Vector3 GetNodeIndex() {
			return nodeIndex;
		}
		/// <summary>
		/// The neighbour offsets depend on whether x equals y. Example: node (1,1,-2) takes the
		/// first set, giving (1,1,-1), (1,1,-3), (2,1,-1), (1,0,-2), (2,1,-2), (1,0,-1).
		/// </summary>
		private Vector3[] GetIndexes() {
			Vector3[] indexes = new Vector3[0];
			if(nodeIndex.x == nodeIndex.y) {
				indexes = new Vector3[] {
					new Vector3(nodeIndex.x, nodeIndex.y, nodeIndex.z + 1),
					new Vector3(nodeIndex.x, nodeIndex.y, nodeIndex.z - 1),
					new Vector3(nodeIndex.x + 1, nodeIndex.y, nodeIndex.z + 1),
					new Vector3(nodeIndex.x, nodeIndex.y - 1, nodeIndex.z),
					new Vector3(nodeIndex.x + 1, nodeIndex.y, nodeIndex.z),
					new Vector3(nodeIndex.x, nodeIndex.y - 1, nodeIndex.z + 1),
				};
			} else {
				indexes = new Vector3[] { 
					new Vector3(nodeIndex.x, nodeIndex.y, nodeIndex.z + 1),
					new Vector3(nodeIndex.x, nodeIndex.y, nodeIndex.z - 1),
					new Vector3(nodeIndex.x, nodeIndex.y + 1, nodeIndex.z),
					new Vector3(nodeIndex.x - 1, nodeIndex.y, nodeIndex.z - 1),
					new Vector3(nodeIndex.x, nodeIndex.y + 1, nodeIndex.z - 1),
					new Vector3(nodeIndex.x - 1, nodeIndex.y, nodeIndex.z),
				};
			}
			return indexes;
		}
		public List<Pittan3DNodeConnection> GetConnections() {
			return nodeConnections;
		}
		public Pittan3DNodeConnection GetConnection(ConnectionDirection dir) {
			// Indexes by the enum's number, so it relies on those numbers following the slot order
			// used in CreateNodeConnections. An inactive object counts as no connection.
			Pittan3DNodeConnection nb = nodeConnections[(int)dir];
			if(nb != null && nb.gameObject.activeSelf) return nb;
			return null;
		}
		private Color GetColorOfConnectionState(ConnectionStates state, Color currentLevelColor) {
			switch(state) {
				// Answer is hidden except in the editor while an object named InGameLevelEditor
				// carries that component; there it shows green.
				case ConnectionStates.Answer:
					if(Application.isEditor) {
						var inGameLevelEditor = GameObject.Find("InGameLevelEditor");
						if(inGameLevelEditor != null && inGameLevelEditor.GetComponent<Games.InGameEditor.InGameLevelEditor>()) return Color.green;
						else return Color.clear;					
					} else {
						return Color.clear;
					}				
				case ConnectionStates.Filled:					
					return currentLevelColor;
				case ConnectionStates.Prefilled:				
					// Equal channels at 124/255 give a mid grey, the same grey that Prefilled
					// lines use.
					return new Color(124.0f / 255.0f, 124.0f / 255.0f, 124.0f / 255.0f, 1);
			}
			return Color.clear;
		}
		private void SetNodeColor(Color color) {
			dotImage.color = color;
		}
	}
}
