/// <summary>
///     菜单节点数据: 节点ID(tid), 父节点ID(parentid), 标题(title)
/// </summary>
public struct TreeViewData
{
    public string Id;
    public string ParentId;
    public string Title;

    public TreeViewData(string _id, string _parentid, string _title)
    {
        Id = _id;
        ParentId = _parentid;
        Title = _title;
    }

    /// <summary>
    /// Formats as the node id, for example when the struct is logged.
    /// </summary>
    public override string ToString()
    {
        return Id;
    }
}
