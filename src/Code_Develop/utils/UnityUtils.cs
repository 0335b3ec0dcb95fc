/*
 * Helpers over Unity's Transform hierarchy: an ancestor check, two recursive depth-first walks (a
 * name search and a layer setter), and copying or rescaling transforms. The scale helpers turn a
 * wanted world scale into a local scale by dividing it, axis by axis, by the parent's lossy scale.
 * The methods share no state and can be called in any order.
 */
using UnityEngine;

public static class UnityUtils
{
    /// <summary>
    /// trans的父节点链上是parent则返回parent，否则返回null
    /// </summary>
    public static Transform FindParent(Transform trans, Transform parent)
    {
        // The walk starts at trans.parent, so passing trans itself as parent gives null.
        for (Transform t = trans.parent; t != null; t = t.parent)
        {
            if (t == parent)
            {
                return t;
            }
        }
        return null;
    }

    /// <summary>
    /// 在root及其子孙中按名字查找
    /// </summary>
    public static Transform SearchHierarchy(Transform root, string name)
    {
        // Pre-order search: root is tested before its children, and the first match in child order
        // wins.
        if (root.name == name)
        {
            return root;
        }
        for (int i = 0; i < root.childCount; i++)
        {
            Transform found = SearchHierarchy(root.GetChild(i), name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static void Reset(Transform trans)
    {
        trans.localPosition = Vector3.zero;
        trans.localRotation = Quaternion.identity;
        trans.localScale = Vector3.one;
    }

    public static void SetLayerRecursively(Transform trans, int layer, bool includeInactive = false)
    {
        // An inactive object stops the walk, so its whole subtree keeps its old layer unless
        // includeInactive is set.
        if (!includeInactive && !trans.gameObject.activeSelf)
        {
            return;
        }
        trans.gameObject.layer = layer;
        for (int i = 0; i < trans.childCount; i++)
        {
            SetLayerRecursively(trans.GetChild(i), layer, includeInactive);
        }
    }

    /// <summary>
    /// 复制世界坐标下的位置、旋转、缩放
    /// </summary>
    public static void CopyTransformSRT(Transform from, Transform to)
    {
        to.position = from.position;
        to.rotation = from.rotation;
        Vector3 parentScale = to.parent == null ? Vector3.one : to.parent.lossyScale;
        to.localScale = new Vector3(from.lossyScale.x / parentScale.x, from.lossyScale.y / parentScale.y, from.lossyScale.z / parentScale.z);
    }

    /// <summary>
    /// 调整localScale使世界缩放为1
    /// </summary>
    public static void ResetLossyScale(Transform trans)
    {
        Vector3 parentScale = trans.parent == null ? Vector3.one : trans.parent.lossyScale;
        // Example: a parent lossyScale of (2, 4, 1) gives a localScale of (0.5, 0.25, 1).
        trans.localScale = new Vector3(1 / parentScale.x, 1 / parentScale.y, 1 / parentScale.z);
    }

    public static T[] GetComponentsInChildren<T>(Transform trans) where T : Component
    {
        return trans.GetComponentsInChildren<T>(true);
    }
}
