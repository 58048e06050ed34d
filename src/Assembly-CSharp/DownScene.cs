/*
 * A download queue entry. The first constructor wraps one scene: Type is "Scene" and SceneNumbers
 * holds just its number. The second sets Type to "HX" and keeps the caller's list of scene
 * numbers.
 */
using System.Collections;

/// <summary>
///     下载队列中的一项: 单个场景(Scene), 或一个户型的多个场景(HX)
/// </summary>
public struct DownScene
{
    public string Id;
    public string Number;
    /// <summary>
    ///     0 等待, 1 下载中, -1 失败
    /// </summary>
    public int State;
    public string Type;
    public ArrayList SceneNumbers;

    public DownScene(string id, string number, int state)
    {
        Id = id;
        Number = number;
        State = state;
        Type = "Scene";
        SceneNumbers = new ArrayList { number };
    }

    public DownScene(string id, string number, int state, ArrayList sceneNumbers)
    {
        Id = id;
        Number = number;
        State = state;
        Type = "HX";
        // The caller's ArrayList is kept by reference, so later changes the caller makes to that
        // list show up in this entry.
        SceneNumbers = sceneNumbers;
    }
}
