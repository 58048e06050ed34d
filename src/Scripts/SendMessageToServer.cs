/*
 * Posts usage events to GlobalClass.NetworkApi as a form carrying the action, the id and the
 * current user name. The WWW request is started and dropped, so its response and errors are never
 * read.
 */
using UnityEngine;

/// <summary>
///     使用统计: 告诉服务器打开了哪个场景, 选了哪个产品, 不等结果
/// </summary>
public static class SendMessageToServer
{
    public static void SendSceneMessage(string SceneId)
    {
        Send("sceneclick", SceneId);
    }

    public static void SendProductMessage(string ProductId)
    {
        Send("productclick", ProductId);
    }

    private static void Send(string Action, string Id)
    {
        WWWForm form = new WWWForm();
        form.AddField("a", Action);
        form.AddField("id", Id);
        form.AddField("name", UserDataHelper.User_Name);
        new WWW(GlobalClass.NetworkApi, form);
    }
}
