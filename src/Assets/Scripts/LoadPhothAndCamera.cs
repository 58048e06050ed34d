/*
 * Lets the user pick a local image or take a photo, passes it through TransFormController for
 * editing, then applies the result as the selected texture, optionally uploading it first. Both
 * entry points check the same permission flag and otherwise offer to open GlobalClass.UpdateUrl.
 * SuccessLoadImage chooses between uploading and finishing locally. UpLoadPhoto posts the full
 * image and a thumbnail; on a "1" reply it writes both files and a matching entry into
 * products_content.xml in the user product folder, then reloads the product list. Whatever the
 * reply, the edited texture ends up selected for paving.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Xml;
using UnityEngine.Events;
/// <summary>
/// 修改自定义产品方式，20150128修改，加载本地图片或者拍照
/// </summary>
public class LoadPhothAndCamera : MonoBehaviour 
{
	public Toggle	CutButton;
	/// <summary>
	/// 选择本地图片加载
	/// </summary>
	public void OpenPhotos_Click(GameObject btn)  
	{
        // The second character of Permissions is this feature's flag, and "1" grants it, so
        // Permissions needs at least two characters.
        if (UserDataHelper.Permissions.Substring(1, 1) == "1")
        {
            // A null texture from the picker is treated as a failed operation.
            ImageViewer.GetImageForPhoto(delegate(Texture2D Tex)
            {
                if (Tex != null) SuccessLoadImage(Tex);
                else UguiMessageBox.Show("提示", "操作失败");
            }, btn);
        }
        else
        {
            UguiMessageBox.Show("提示", "您的账号没有该功能权限，是否获取权限？", UguiMessageButtonStyle.OkAndCanel, delegate(UguiMessageButton Ubtn)
            {
                if (Ubtn == UguiMessageButton.OK) Application.OpenURL(GlobalClass.UpdateUrl);
            });
        }
	}
    /// <summary>
    /// 调用照相机
    /// </summary>
    public void OpenCamera_Click()
    {
        // Uses the same permission flag as the local photo picker.
        if (UserDataHelper.Permissions.Substring(1, 1) == "1")
        {
            ImageViewer.GetImageForCamera(delegate(Texture2D Tex)
            {
                if (Tex != null) SuccessLoadImage(Tex);
                else UguiMessageBox.Show("提示", "操作失败");
            });
        }
        else
        {
            UguiMessageBox.Show("提示", "您的账号没有该功能权限，是否获取权限？", UguiMessageButtonStyle.OkAndCanel, delegate(UguiMessageButton Ubtn)
            {
                if (Ubtn == UguiMessageButton.OK) Application.OpenURL(GlobalClass.UpdateUrl);
            });
        }
    }
    #region 加载图片
    /// <summary>
	/// 选择完图片之后进行图片上传或者修改
	/// </summary>
    private void SuccessLoadImage(Texture2D Tex)
	{
        TransFormController.Show(Tex, delegate(Texture2D ResultTexture)
		{
            // Users whose Role is "5" never see the upload prompt and go straight to Complete.
            if (UserDataHelper.Role != "5")
            {
                UguiMessageBox.Show("提示", "是否需要上传到‘自定义产品’栏目中？", UguiMessageButtonStyle.OkAndCanel, delegate(UguiMessageButton Ubtn)
                {
                    if (Ubtn == UguiMessageButton.OK) UpLoadPhoto(ResultTexture);
                    else Complete(ResultTexture);
                });
            }
            else Complete(ResultTexture);
		});
	}
    /// <summary>
    /// 完成加载图片，将图片渲染到factory上面
    /// </summary>
	private void Complete( Texture2D ResultTexture)
	{
        // The timestamp suffix gives each locally loaded image a distinct name, down to the
        // second.
        TextureController.UserTexture.SelectTextureName = "Default" + System.DateTime.Now.ToString("yyyyMMddHHmmss");
        TextureController.UserTexture.SetSelectTexture(ResultTexture, ResultTexture.width, ResultTexture.height);
		// Dropping the local reference before UnloadUnusedAssets lets Unity free assets that
		// nothing references any more.
		ResultTexture =null;
		Resources.UnloadUnusedAssets();
        // In irregular paving while creating a product, the irregular panel opens instead of the
        // ready notice.
        if (TextureController.UserTexture.PavingType == PavingMethod.Irregular && TextureController.UserTexture.PM == ProductModel.Creat)
        {
            UIController.UIObject.Irregular_Show();
        }
        else UguiNoticeBox.Show("图片加载成功，现在可以直接铺贴");
	}
    /// <summary>
    /// 上传图片
    /// </summary>
	private void UpLoadPhoto (Texture2D BigTexture)
	{
        float MinWidth = BigTexture.width;
        float MinHeight = BigTexture.height;
        // Fits the thumbnail inside a 240x240 box and keeps the aspect ratio. A 1200x800 image
        // gives min(0.2, 0.3) = 0.2, so 240x160. Images smaller than the box are enlarged.
        float MinScale = Mathf.Min(240.0f / MinWidth, 240.0f / MinHeight);
        MinWidth *= MinScale;
        MinHeight *= MinScale;
        Texture2D MinTexture = ImageTool.ZoomTextureByTexture(BigTexture, Mathf.FloorToInt(MinWidth), Mathf.FloorToInt(MinHeight), false, false);
		string dirPath = GlobalClass.GetUserProduct_Path();
        // Stays empty when products_content.xml or its version attribute is missing, and is sent
        // to the server as is.
        string Version = string.Empty;
		if(File.Exists(dirPath+"/products_content.xml"))
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(dirPath+"/products_content.xml");
			XmlNode xml_node = xmlDoc.SelectSingleNode("note");
			if (xml_node.Attributes["version"] != null)
			{
				Version=xml_node.Attributes["version"].Value;
			}
		}
		WWWForm form=new WWWForm();
		form.AddField("a","saveuserproduct");
		form.AddField("version",Version);
		form.AddBinaryData("thumb",BigTexture.EncodeToJPG(100));
		form.AddBinaryData("minthumb",MinTexture.EncodeToJPG(100));
        // Pixel dimensions are sent with an "mm" suffix, for example "1200X800mm".
        form.AddField("size", BigTexture.width.ToString() + "X" + BigTexture.height.ToString() + "mm");
        form.AddField("name", UserDataHelper.User_Name);
        WWW www = new WWW(GlobalClass.NetworkApi, form);
        // The callback runs once the request finishes, whether it succeeded or not.
        UguiWaitingBox.Show("图片上传中...", www, delegate(WWW WWWResult)
		{
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
			{
				// The reply is '*'-separated: [0] status, [1] id, [2] title, [3] and [4] file
				// names for the full image and the thumbnail, [5] new version. A "-1" status
				// carries a message in [1].
				string[] Str=WWWResult.text.Split('*');
				switch(Str[0])
				{
					case "-1":
                        UguiMessageBox.Show("提示", Str[1]);
						break;
					case "1":
                        // Both server-supplied file names must resolve inside dirPath before
                        // anything is written.
                        if (!IsInsideFolder(dirPath, Str[3]) || !IsInsideFolder(dirPath, Str[4]))
                        {
                            UguiMessageBox.Show("提示", "操作失败");
                            break;
                        }
                        UguiNoticeBox.Show("上传成功");
						File.WriteAllBytes(dirPath+"/"+Str[3],BigTexture.EncodeToJPG());
						File.WriteAllBytes(dirPath+"/"+Str[4],MinTexture.EncodeToJPG());
						// The server id becomes the texture name, which is later used as
						// SelectTextureName.
						BigTexture.name=Str[1];
                        Resources.UnloadUnusedAssets();
						if(File.Exists(dirPath+"/products_content.xml"))
						{
							XmlDocument xmlDoc = new XmlDocument();
							xmlDoc.Load(dirPath+"/products_content.xml");
							XmlNode xml_node = xmlDoc.SelectSingleNode("note");
							if (xml_node.Attributes["version"] != null)
							{
								// The note element takes the server's new version, either by
								// overwriting the attribute or adding it, and a new xml child
								// records the uploaded product.
								xml_node.Attributes["version"].Value =Str[5];
							}
							else
							{
								XmlElement versionxml=(XmlElement)xml_node;
								versionxml.SetAttribute("version",Str[5]);
							}
							XmlElement xmlElem = xmlDoc.CreateElement("xml");
							xmlElem.SetAttribute("src",Str[4]);
							xmlElem.SetAttribute("puthumb",Str[3]);
							xmlElem.SetAttribute("parentid",GlobalClass.UserProductPid);
							xmlElem.SetAttribute("cid",Str[1]);
							xmlElem.SetAttribute("title",Str[2]);
							xmlElem.SetAttribute("ptitle","自定义产品");
                            xmlElem.SetAttribute("size", BigTexture.width.ToString() + "X" + BigTexture.height.ToString() + "mm");
							xml_node.AppendChild(xmlElem);
							xmlDoc.Save(dirPath+"/products_content.xml");
						}
						else
						{
							// With no existing file, the document is built as text: the "content"
							// placeholder in the note element is replaced by the product element,
							// and server values are escaped with SecurityElement.Escape.
							string NoteString="<?xml version=\"1.0\" encoding=\"UTF-8\" ?><note version='"+System.Security.SecurityElement.Escape(Str[5])+"'>content</note>";
							string XmlString="<xml src='"+System.Security.SecurityElement.Escape(Str[4])+"' puthumb='"+System.Security.SecurityElement.Escape(Str[3])+"' parentid='"+GlobalClass.UserProductPid+"' cid='"+System.Security.SecurityElement.Escape(Str[1])+"' title='"+System.Security.SecurityElement.Escape(Str[2])+"' ptitle='自定义产品' size='"+BigTexture.width.ToString()+"X"+BigTexture.height.ToString()+"mm' />";
							File.WriteAllText(dirPath+"/products_content.xml",NoteString.Replace("content",XmlString));
						}
						// Runs only after the XML has been written, so both reloads read the new
						// entry.
						GlobalClass.ResetProductContent();
                        LoadProduct.LoadProductObject.GetComponent<LoadProduct>().RefreshUserProduct();
						break;
					default:
						UguiMessageBox.Show("提示", "操作失败");
						break;
				}
			}
			else
				UguiMessageBox.Show("提示", "网络连接失败");
            // Reached on every outcome, including network errors; without a "1" reply, BigTexture
            // keeps its previous name.
            TextureController.UserTexture.SelectTextureName = BigTexture.name;
            TextureController.UserTexture.SetSelectTexture(BigTexture, BigTexture.width, BigTexture.height);
			BigTexture =null;
            Resources.UnloadUnusedAssets();
            if (TextureController.UserTexture.PavingType == PavingMethod.Irregular && TextureController.UserTexture.PM == ProductModel.Creat)
            {
                UIController.UIObject.Irregular_Show();
            }
		});
	}
    /// <summary>
    /// 判断文件名拼接后是否仍位于指定目录内
    /// </summary>
    private static bool IsInsideFolder(string dirPath, string fileName)
    {
        // Null or empty names are rejected outright.
        if (string.IsNullOrEmpty(fileName)) return false;
        try
        {
            // Normalises the base to exactly one trailing separator, so that "/data/u" cannot
            // match a sibling such as "/data/u2".
            string basePath = Path.GetFullPath(dirPath + "/").TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(dirPath + "/" + fileName);
            // For dirPath "/data/u", "a.jpg" resolves to "/data/u/a.jpg" and passes, while
            // "../x.jpg" resolves to "/data/x.jpg" and fails. A name that resolves to the folder
            // itself fails the length check.
            return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.Ordinal);
        }
        catch (Exception)
        {
            // Paths that GetFullPath cannot resolve, such as names with invalid characters, count
            // as outside.
            return false;
        }
    }
    #endregion
}
