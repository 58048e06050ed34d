/*
 * Per-row node data and child flag, set in code by TreeMenuBase.CreatItem. NonSerialized keeps
 * them out of the inspector.
 */
using UnityEngine;

/// <summary>
///     菜单的一行(Resources/TreeViewItem): 节点数据和是否有子节点
/// </summary>
public class TreeViewItem : MonoBehaviour
{
    [System.NonSerialized]
    public TreeViewData Data;

    [System.NonSerialized]
    public bool HaveChild;
}
