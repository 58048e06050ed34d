/*
 * LayoutMoveData ties an id to a list of LMoveData entries, each holding a title, a Vector3
 * position and a scene number.
 */
using UnityEngine;
using System.Collections.Generic;

public struct LayoutMoveData
{
    public string Id;
    /// <summary>
    /// A struct copy shares this same List, so adding to MoveList through one copy shows in every
    /// copy.
    /// </summary>
    public List<LMoveData> MoveList;

    public LayoutMoveData(string _id, List<LMoveData> _movelist)
    {
        Id = _id;
        MoveList = _movelist;
    }

    public override string ToString()
    {
        return Id;
    }
}

public struct LMoveData
{
    public string Title;
    public Vector3 Position;
    public string SceneNumber;

    public LMoveData(string _title, Vector3 _position, string _scenenumber)
    {
        Title = _title;
        Position = _position;
        SceneNumber = _scenenumber;
    }
}
