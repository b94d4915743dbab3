/*
 * Models one point of a 6x6 grid and owns a pool of four connection objects, one per neighbor
 * direction. Awake builds the pool. CreateNodeConnections places pooled connections toward each
 * in-bounds neighbor and fills nodeConnections with four slots, null where the neighbor is off the
 * grid. ResetNodeConnections parks them again. GetNodeConnection, SetNodeConnection and
 * GetConnection look up those slots by neighbor cell or by direction, so they depend on
 * CreateNodeConnections having run first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Games.Pittan
{
    public class PittanNode : MonoBehaviour
    {
        /// <summary>
        /// Holds four entries after CreateNodeConnections, in left, right, up, down order, with
        /// null for neighbors outside the grid.
        /// </summary>
        [SerializeField] private List<PittanNodeConnection> nodeConnections = new List<PittanNodeConnection>();
        [SerializeField] private Image image;
        /// <summary>
        /// Grid cell as (column, row), with rows going downward on screen.
        /// </summary>
        [SerializeField] private Vector2 nodeIndex;
        [SerializeField] private PittanNodeConnection prefabConnection;
        /// <summary>
        /// Four pooled connections; slot i always serves direction i.
        /// </summary>
        private PittanNodeConnection[] connectionPool;
        [SerializeField] private Transform poolRootConnections;
        [SerializeField] private Text debugText;
        [SerializeField] private bool isPreview;

        public void UpdateNode()
        {
            if (Application.isEditor)
            {
                // Derives the cell from sibling order in a 6-wide grid, so sibling 14 becomes (2,
                // 2); outside the editor nodeIndex keeps its serialized value.
                nodeIndex = new Vector2(transform.GetSiblingIndex() % 6,
                                        transform.GetSiblingIndex() / 6);

                debugText.text = "(" + nodeIndex.x + "," + nodeIndex.y + ")";
            }
            else
                debugText.text = string.Empty;

            if (Application.isEditor && !Application.isPlaying)
            {
                // In edit mode the hierarchy name mirrors the cell label, e.g. "(2,2)".
                gameObject.name = debugText.text;
            }
            
            debugText.enabled = !isPreview;
        }

        private void Awake()
        {
            debugText.text = string.Empty;
            // The node starts with a clear color; nothing in this class sets another one.
            image.color = Color.clear;
            
            connectionPool = new PittanNodeConnection[4];
            for (int i = 0; i < 4; i++)
            {
                // Each pooled connection is created at the origin and parked under
                // poolRootConnections until CreateNodeConnections reparents it.
                connectionPool[i] = Instantiate(prefabConnection, Vector3.zero, Quaternion.identity).GetComponent<PittanNodeConnection>();
                connectionPool[i].transform.SetParent(poolRootConnections);
            }
        }

        public void ResetNodeConnections()
        {
            for (int i = 0; i < connectionPool.Length; i++)
            {
                // Returns every pooled connection to the pool root and hides it, then empties the
                // slot list, so the slot lookups need another CreateNodeConnections call.
                connectionPool[i].transform.SetParent(poolRootConnections);
                connectionPool[i].gameObject.SetActive(false);
            }
            
            nodeConnections.Clear();
        }
        
        public void CreateNodeConnections(Transform rootConnections, bool isPreview = false)
        {
            nodeConnections.Clear();
            this.isPreview = isPreview;
            
            // In edit mode Awake does not run, so the pool is destroyed with DestroyImmediate and
            // rebuilt on every call; in play mode it is built here only if Awake has not already
            // done so.
            if (Application.isEditor && !Application.isPlaying)
            {
                if (connectionPool != null && connectionPool.Length > 0)
                {
                    foreach (var conn in connectionPool)
                    {
                        if (conn != null)
                            DestroyImmediate(conn.gameObject);
                    }
                }
                
                connectionPool = new PittanNodeConnection[4];
                for (int i = 0; i < 4; i++)
                {
                    connectionPool[i] = Instantiate(prefabConnection, Vector3.zero, Quaternion.identity).GetComponent<PittanNodeConnection>();
                    connectionPool[i].transform.SetParent(poolRootConnections);
                }
            }
            else if (connectionPool == null)
            {
                connectionPool = new PittanNodeConnection[4];
                for (int i = 0; i < 4; i++)
                {
                    connectionPool[i] = Instantiate(prefabConnection, Vector3.zero, Quaternion.identity).GetComponent<PittanNodeConnection>();
                    connectionPool[i].transform.SetParent(poolRootConnections);
                }
            }

            // Neighbor cells in the same order as connectionValues: left (x-1), right (x+1), up
            // (y-1), down (y+1).
            Vector2[] checkConnections = { new Vector2(nodeIndex.x - 1, nodeIndex.y),
                                           new Vector2(nodeIndex.x + 1, nodeIndex.y),
                                           new Vector2(nodeIndex.x, nodeIndex.y - 1),
                                           new Vector2(nodeIndex.x, nodeIndex.y + 1) };
            
            // Every connection starts Empty; GetConnection indexes nodeConnections with (int)dir,
            // so this order has to match the numeric values of ConnectionDirection.
            KeyValuePair<ConnectionStates, ConnectionDirection>[] connectionValues = new KeyValuePair<ConnectionStates, ConnectionDirection>[]
            {
                new KeyValuePair<ConnectionStates, ConnectionDirection>(ConnectionStates.Empty, ConnectionDirection.Left),
                new KeyValuePair<ConnectionStates, ConnectionDirection>(ConnectionStates.Empty, ConnectionDirection.Right),
                new KeyValuePair<ConnectionStates, ConnectionDirection>(ConnectionStates.Empty, ConnectionDirection.Up),
                new KeyValuePair<ConnectionStates, ConnectionDirection>(ConnectionStates.Empty, ConnectionDirection.Down),
            };
            
            for (int i = 0; i < connectionValues.Length; i++)
            {
                // Cells outside 0..5 on either axis get a null slot; for node (0,3) the left
                // neighbor (-1,3) is null while right (1,3), up (0,2) and down (0,4) get pooled
                // connections.
                if (checkConnections[i].x < 0 || checkConnections[i].y < 0 || checkConnections[i].x > 5 ||
                                                                              checkConnections[i].y > 5)
                {
                    nodeConnections.Add(null);
                }
                else
                {
                    var connection = connectionPool[i];
                    connection.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
                    
                    // The connection stores the neighbor cell and this node as its source, which
                    // together decide where it is drawn.
                    connection.Initialize(checkConnections[i], this, connectionValues[i].Key, connectionValues[i].Value, isPreview);
                    connection.transform.SetParent(rootConnections);

                    // Preview nodes hide their own image.
                    image.enabled = !isPreview;
                    nodeConnections.Add(connection);
                }
            }
        }

        /// <summary>
        /// Matches end against the four neighbor cells and returns that slot, which is null for an
        /// off-grid neighbor; returns null when end is not adjacent.
        /// </summary>
        public PittanNodeConnection GetNodeConnection(Vector2 end)
        {
            Vector2[] checkConnections = { new Vector2(nodeIndex.x - 1, nodeIndex.y),
                                           new Vector2(nodeIndex.x + 1, nodeIndex.y),
                                           new Vector2(nodeIndex.x, nodeIndex.y - 1),
                                           new Vector2(nodeIndex.x, nodeIndex.y + 1) };

            for (int i = 0; i < checkConnections.Length; i++)
            {
                if (checkConnections[i] == end)
                    return nodeConnections[i];
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetNodeConnection, but sets the state through InitNodeConnection, which
        /// also makes it the state that clicks revert to.
        /// </summary>
        public PittanNodeConnection SetNodeConnection(Vector2 end, ConnectionStates state, Transform rootConnections)
        {
            Vector2[] checkConnections = { new Vector2(nodeIndex.x - 1, nodeIndex.y),
                                           new Vector2(nodeIndex.x + 1, nodeIndex.y),
                                           new Vector2(nodeIndex.x, nodeIndex.y - 1),
                                           new Vector2(nodeIndex.x, nodeIndex.y + 1) };

            for (int i = 0; i < checkConnections.Length; i++)
            {
                if (checkConnections[i] == end)
                {
                    nodeConnections[i].InitNodeConnection(state);
                    return nodeConnections[i];
                }
            }

            return null;
        }

        public Vector2 GetNodeIndex()
        {
            return nodeIndex;
        }

        public List<PittanNodeConnection> GetConnections()
        {
            return nodeConnections;
        }

        /// <summary>
        /// Returns null for an off-grid slot and for a connection whose GameObject is inactive.
        /// </summary>
        public PittanNodeConnection GetConnection(ConnectionDirection dir)
        {
            PittanNodeConnection conn = nodeConnections[(int)dir];
            if (conn != null && conn.gameObject.activeSelf)
                return conn;
            return null;
        }
    }
}
