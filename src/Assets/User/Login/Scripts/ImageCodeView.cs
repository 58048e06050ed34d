/*
 * Runs a two-step code check from a prefab it creates itself. First it fetches an image code and
 * its ID from the server. Then it sends the typed code, with either a phone number or a user name,
 * to request an SMS. Server replies are '*'-separated text, and a first field of "1" means
 * success. On success the window is destroyed and the callback receives the ID the server
 * returned; on failure a new image code is fetched.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;

/// <summary>
///     图形验证码 + 短信验证码: 输入图形验证码后请服务器发短信, 回调服务器给的验证码ID
/// </summary>
public class ImageCodeView : MonoBehaviour
{
    public RawImage CodeImage;
    public InputField CodeInput;

    /// <summary>
    /// Server ID of the image code currently shown; Ok_Click sends it back with the typed code.
    /// </summary>
    private string CodeId = string.Empty;
    private string CoutryCode = string.Empty;
    private string PhoneNumber = string.Empty;
    /// <summary>
    /// When set, Ok_Click sends this name instead of the country code and phone number.
    /// </summary>
    private string UserName = string.Empty;
    private UnityAction<string> CallBack;

    /// <summary>
    ///     注册: 发短信到这个手机
    /// </summary>
    public static void Show(string coutrycode, string phone, UnityAction<string> callback)
    {
        ImageCodeView view = Creat(callback);
        view.CoutryCode = coutrycode;
        view.PhoneNumber = phone;
    }

    /// <summary>
    ///     找回密码: 发短信到这个账号的手机
    /// </summary>
    public static void Show(string username, UnityAction<string> callback)
    {
        Creat(callback).UserName = username;
    }

    static ImageCodeView Creat(UnityAction<string> callback)
    {
        GameObject Temp = Instantiate(Resources.Load("ImageCodeCanvas")) as GameObject;
        Temp.name = "ImageCodeCanvas";
        ImageCodeView view = Temp.GetComponent<ImageCodeView>();
        view.CallBack = callback;
        // The first image code is requested as soon as the window is created.
        view.Refresh_Click();
        return view;
    }

    #region 图形验证码
    public void Refresh_Click()
    {
        CodeInput.text = string.Empty;
        WWWForm form = new WWWForm();
        form.AddField("a", "imagecode");
        UguiWaitingBox.Show("获取验证码...", new WWW(GlobalClass.NetworkApi, form), delegate (WWW Result)
        {
            UguiWaitingBox.Close();
            // A network error is turned into a failed result, so both cases show the same message.
            // A successful reply is read as the ID in field 1 and the image URL in field 2.
            string[] results = string.IsNullOrEmpty(Result.error) ? Result.text.Split('*') : new string[] { "-1" };
            if (results[0] == "1")
            {
                CodeId = results[1];
                StartCoroutine(ILoadImage(results[2]));
            }
            else
            {
                UguiMessageBox.Show("提示", "获取验证码失败，请重试");
            }
        });
    }

    IEnumerator ILoadImage(string url)
    {
        WWW Image = new WWW(url);
        yield return Image;
        // A failed image load leaves the previous texture in place and shows no message.
        if (string.IsNullOrEmpty(Image.error))
        {
            CodeImage.texture = Image.texture;
        }
    }
    #endregion

    #region 按钮
    public void Ok_Click()
    {
        if (CodeInput.text == string.Empty)
        {
            UguiMessageBox.Show("提示", "请输入图形验证码");
            return;
        }
        WWWForm form = new WWWForm();
        form.AddField("a", "sendcode");
        form.AddField("codeid", CodeId);
        form.AddField("imagecode", CodeInput.text);
        // The fields sent depend only on whether a user name was set, so the user-name overload of
        // Show takes precedence over phone fields.
        if (UserName != string.Empty)
        {
            form.AddField("name", UserName);
        }
        else
        {
            form.AddField("coutrycode", CoutryCode);
            form.AddField("tel", PhoneNumber);
        }
        UguiWaitingBox.Show("发送验证码...", new WWW(GlobalClass.NetworkApi, form), delegate (WWW Result)
        {
            UguiWaitingBox.Close();
            if (!string.IsNullOrEmpty(Result.error))
            {
                UguiMessageBox.Show("提示", "网络错误，请重试");
                return;
            }
            string[] results = Result.text.Split('*');
            if (results[0] == "1")
            {
                UguiNoticeBox.Show("验证码已发送");
                // Destroy takes effect only after this frame, so the callback below still runs.
                Destroy(gameObject);
                CallBack(results[1]);
            }
            else
            {
                // Shows the server's message when the reply has a second field, then fetches a new
                // image code for the next try.
                UguiMessageBox.Show("提示", results.Length > 1 ? results[1] : "发送失败，请重试");
                Refresh_Click();
            }
        });
    }

    public void Canel_Click()
    {
        Destroy(gameObject);
    }
    #endregion
}
