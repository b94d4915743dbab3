/*
 * Holds a pair of nodes as one edge with an isChecked flag, and measures squared distance between
 * nodes.
 */
using UnityEngine;
using System;

namespace Games.DanmenKaizen.ConcaveHull
{
    public class Line
    {
        public Node[] nodes = new Node[2];
        public bool isChecked = false;
        public Line(Node n1, Node n2)
        {
            nodes[0] = n1;
            nodes[1] = n2;
        }
        public static double getLength(Node node1, Node node2)
        {
            // No square root is taken: nodes (0,0) and (3,4) give 25, not 5.
            double length = Math.Pow((node1.y - node2.y), 2) + Math.Pow((node1.x - node2.x), 2);
            return length;
        }
    }
}
