using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Gamepad navigation over named objects: the stick moves the selection to the nearest node lying
/// in its direction. Nothing is selected until a caller selects a node or the stick moves.
/// </summary>
public class StickMap
{
    public class Node
    {
        public Node(string name, Vector2 position) { mName = name; mPosition = position; }

        private string mName;
        private Vector2 mPosition;

        public string Name { get { return mName; } }
        // World position of the object when the nodes were built.
        public Vector2 Position { get { return mPosition; } }
    }

    // A node counts as lying in the stick's direction within 45 degrees either side.
    private const float MinDirectionCos = 0.7071f;

    private List<Node> mNodes = new List<Node>();
    private Node mSelectedNode;

    /// <summary>
    /// One node per non-null object. The selected node is kept, found again by name; it is cleared
    /// when no object of that name is left.
    /// </summary>
    public void initNodes(GameObject[] objects)
    {
        mNodes.Clear();
        foreach (GameObject obj in objects)
        {
            if (obj != null) { mNodes.Add(new Node(obj.name, obj.transform.position)); }
        }
        if (mSelectedNode != null) { mSelectedNode = getNode(mSelectedNode.Name); }
    }

    public Node getNode(string name)
    {
        foreach (Node node in mNodes)
        {
            if (node.Name == name) { return node; }
        }
        return null;
    }

    public Node getNearest(Vector2 point)
    {
        Node nearest = null;
        foreach (Node node in mNodes)
        {
            if (nearest == null || (node.Position - point).sqrMagnitude < (nearest.Position - point).sqrMagnitude)
            {
                nearest = node;
            }
        }
        return nearest;
    }

    // From the selected node; null when nothing is selected.
    public Node stickNoNeighbor(Vector2 stickDir)
    {
        return mSelectedNode == null ? null : stickNoNeighbor(mSelectedNode.Position, stickDir);
    }

    /// <summary>
    /// Selects and returns the node nearest fromPoint among those lying in the stick's direction
    /// from it (the selected node excluded). With none, the selection stays and null is returned.
    /// </summary>
    public Node stickNoNeighbor(Vector2 fromPoint, Vector2 stickDir)
    {
        Node best = null;
        float bestDistance = 0;
        foreach (Node node in mNodes)
        {
            Vector2 delta = node.Position - fromPoint;
            float distance = delta.magnitude;
            if (node == mSelectedNode || distance == 0 || Vector2.Dot(delta / distance, stickDir.normalized) < MinDirectionCos)
            {
                continue;
            }
            if (best == null || distance < bestDistance)
            {
                best = node;
                bestDistance = distance;
            }
        }
        if (best != null) { mSelectedNode = best; }
        return best;
    }

    public Node SelectedNode { get { return mSelectedNode; } set { mSelectedNode = value; } }
}
