/// <summary>
///     场景摄像机的视角: 在房间里面(全景), 在房间外面环绕
/// </summary>
public enum CameraRotationType
{
    Inside,
    Outside
}
