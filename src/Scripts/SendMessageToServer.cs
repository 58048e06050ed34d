using UnityEngine;

/// <summary>
///     使用统计: 告诉服务器打开了哪个场景, 不等结果
/// </summary>
public static class SendMessageToServer
{
    public static void SendSceneMessage(string SceneId)
    {
        WWWForm form = new WWWForm();
        form.AddField("a", "sceneclick");
        form.AddField("id", SceneId);
        form.AddField("name", UserDataHelper.User_Name);
        new WWW(GlobalClass.NetworkApi, form);
    }
}
