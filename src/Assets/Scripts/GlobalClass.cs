/*
 * Holds the app's shared static state and helpers: scene names, server addresses, the app version,
 * and lazily loaded XML caches of products, scene types, tile patterns, layouts and layout moves.
 * It also builds per-brand and per-user folders under Application.persistentDataPath. The loaders
 * fill a cache only while it is null and read from GetXml_Path, so UserDataHelper.Brand and
 * User_Name must be set first. ClearMemory nulls most caches so the next load rereads the files,
 * and every path getter goes through GetPath. String, time, URL, hash and DES helpers complete it.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Text;
using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using DG.Tweening;

public class GlobalClass
{
    public static string HideSceneName = string.Empty;
    public static string OpenSceneName = "JXKT110_720";
    public static string UnLoadSceneName = string.Empty;
    public static float AnimSpeed = 0.3f;
    public static bool IsTouch = false;
    public static string UserProductPid = "ulanredex";  

    #region //用户权限 

    /// <summary>
    /// Rebuilt on each read, so it carries the current UserDataHelper.User_Name.
    /// </summary>
    public static string UpdateUrl { get { return "http://app.tileplanner.example/front/?m=api&a=updatepermissions&username=" + UserDataHelper.User_Name; } }

    #endregion

    //场景集簇
    public static Hashtable SceneClicks = new Hashtable();
    //点击激活颜色
    public static Color SelectModeColor = Color.green;
    //平台设备类型
    public static FileDownloaded.AppPlatform App_Type = FileDownloaded.AppPlatform.Ios;
    #region //服务器接口
    //版本号
    public static string AppVersion = "6.1.6";
    //网络地址
    public static string NetworkUrl = "http://app.tileplanner.example";
    //网络接口
    public static string NetworkApi = NetworkUrl + "/front/?m=interface";

    #endregion

    #region //本地缓存数据
    //产品菜单
    public static XmlNodeList ProductMenuNodes = null;
    //产品数据
    public static XmlNodeList ProductNodes = null; 
    //场景分类数据
    public static XmlNodeList SceneTypeNodes = null;
    //瓷砖阵法数据
    public static List<ChamferZFData> ChamferZFList = null;
    //HX整铺开缝数据
    public static Hashtable HXLayout = null;
    //布局移动集簇
    public static List<LayoutMoveData> LayoutMoves = null;

    /// <summary>
    /// Loads the menu and product lists once each; a list that is already non-null is skipped. If
    /// the product step throws after the menu loaded, ProductMenuNodes stays set and ProductNodes
    /// stays null, so a later call retries only the products. Errors are logged, not thrown.
    /// </summary>
    public static void SetProductMenuAndContent()
    {
        XmlDocument XD = new XmlDocument();
        try
        {
            if (ProductMenuNodes == null)
            {
                XD.Load(GetXml_Path() + "/products_menu.xml");
                ProductMenuNodes = XD.SelectSingleNode("note").ChildNodes;
            }

            if (ProductNodes == null)
            {
                XD.Load(GetXml_Path() + "/products_content.xml");
                //用户产品
                if (File.Exists(GetUserProduct_Path() + "/products_content.xml"))
                {
                    XmlDocument XDUser = new XmlDocument();
                    XDUser.Load(GetUserProduct_Path() + "/products_content.xml");
                    XmlNodeList ProductNodesTemp = XDUser.SelectSingleNode("note").ChildNodes;
                    // User products are imported into the brand document with ImportNode, since
                    // nodes cannot be appended across documents. They are appended after the brand
                    // products, last first: user nodes A, B, C end up as C, B, A.
                    for (int i = ProductNodesTemp.Count - 1; i >= 0; i--)
                    {
                        XmlNode newNode = XD.ImportNode(ProductNodesTemp[i], true);
                        XD.SelectSingleNode("note").AppendChild(newNode);
                    }
                }
                ProductNodes = XD.SelectSingleNode("note").ChildNodes;
                Debug.Log(ProductNodes.Count);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    /// <summary>
    /// 重置产品数据
    /// </summary>
    public static void ResetProductContent()
    {
        // Rebuilds ProductNodes unconditionally with the same brand-then-reversed-user merge.
        // Without a catch, a missing or malformed file throws to the caller.
        XmlDocument XD = new XmlDocument();
        XD.Load(GetXml_Path() + "/products_content.xml");
        //用户产品
        if (File.Exists(GetUserProduct_Path() + "/products_content.xml"))
        {
            XmlDocument XDUser = new XmlDocument();
            XDUser.Load(GetUserProduct_Path() + "/products_content.xml");
            XmlNodeList ProductNodesTemp = XDUser.SelectSingleNode("note").ChildNodes;
            for (int i = ProductNodesTemp.Count - 1; i >= 0; i--)
            {
                XmlNode newNode = XD.ImportNode(ProductNodesTemp[i], true);
                XD.SelectSingleNode("note").AppendChild(newNode);
            }
        }
        ProductNodes = XD.SelectSingleNode("note").ChildNodes;
    }

    //获取瓷砖阵法数据
    public static void LoadChamferZFData()
    {
        if (ChamferZFList == null)
        {
            // The list is created before parsing, and any failure swaps in an empty list. The
            // cache is therefore non-null afterwards, and a failed load is not retried until
            // ChamferZFList is set back to null. One node missing id, title, src or bigimage
            // discards every entry.
            ChamferZFList = new List<ChamferZFData>();
            try
            {
                XmlDocument XD = new XmlDocument();
                XD.Load(GetXml_Path() + "/zf.xml");

                XmlNodeList xnl = XD.SelectSingleNode("note").ChildNodes;
                foreach (XmlNode xn in xnl)
                {
                    string id = xn.Attributes["id"].Value;
                    string title = xn.Attributes["title"].Value;
                    // src and bigimage are resolved under GetZF_Path, the brand's uploadfile
                    // folder.
                    string path = GetZF_Path() + "/" + xn.Attributes["src"].Value;
                    string bigimagePath = GetZF_Path() + "/" + xn.Attributes["bigimage"].Value;
                    ChamferZFList.Add(new ChamferZFData(id, title, path,bigimagePath));
                } 
                
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                ChamferZFList = new List<ChamferZFData>();
            }
        }

    }
    //获取Hx一体墙数据
    public static void GetHXLayout()
    {
        if (HXLayout == null)
        {
            HXLayout = new Hashtable();
            try
            {
                XmlDocument XD = new XmlDocument();
                XD.Load(GetXml_Path() + "/layout.xml");

                XmlNodeList xnl = XD.SelectSingleNode("note").ChildNodes;
                foreach (XmlNode xn in xnl)
                {
                    string id = xn.Attributes["id"].Value;
                    // Keyed by id, keeping the first node for a duplicate id. The whole XmlNode is
                    // stored, so callers read its other attributes themselves.
                    if (!HXLayout.Contains(id))
                    {
                        HXLayout.Add(xn.Attributes["id"].Value, xn);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                HXLayout = new Hashtable();
            }
        }
    }

    //获取布局移动数据
    public static void GetLayoutMove()
    {
        // Each top-level node becomes one LayoutMoveData holding its title and a list of
        // LMoveData. That list is built from the children's title, position and movescene
        // attributes. Any failure, including a bad position string, leaves an empty list without
        // logging.
        if (LayoutMoves == null)
        {
            LayoutMoves = new List<LayoutMoveData>();
            try
            {

                XmlDocument XD = new XmlDocument();
                XD.Load(GetXml_Path() + "/layout_move.xml");

                XmlNodeList xnl = XD.SelectSingleNode("note").ChildNodes;
                for (int i = 0; i < xnl.Count; i++)
                {
                    XmlNode XN = xnl[i];
                    string Title = XN.Attributes["title"].Value;

                    XmlNodeList Children = XN.ChildNodes;
                    List<LMoveData> LMoveDatas = new List<LMoveData>();
                    for (int j = 0; j < Children.Count; j++)
                    {
                        XmlNode Node = Children[j];
                        string _Title = Node.Attributes["title"].Value;
                        Vector3 _Position = StringToVector3(Node.Attributes["position"].Value);
                        string _MoveScene = Node.Attributes["movescene"].Value;

                        LMoveDatas.Add(new LMoveData(_Title, _Position, _MoveScene));
                    }
                    LayoutMoves.Add(new LayoutMoveData(Title, LMoveDatas));
                }
            }
            catch (Exception)
            {
                LayoutMoves = new List<LayoutMoveData>();
            }
        }
    }


    /// <summary>
    /// 当前的分辨率高度
    /// </summary>
    public static float GetScaleSceneHeight()
    {
        // Screen height rescaled as if the width were 1024; a 2048 x 1536 screen gives 1536 x 1024
        // / 2048 = 768.
        return Screen.height * (1024.0f / Screen.width);
    }
     
    /// <summary>
    /// 字符串转vector3
    /// </summary>
    public static Vector3 StringToVector3(string text)
    {
        // Strips parentheses and splits on commas, so (1.5, 2, 3) gives 1.5, 2 and 3. float.Parse
        // uses the current culture and accepts the leading spaces. Fewer than three parts throws;
        // extra parts are ignored.
        string[] array = text.Replace("(", string.Empty).Replace(")", string.Empty).Split(',');
        return new Vector3(float.Parse(array[0]), float.Parse(array[1]), float.Parse(array[2]));
    }

    /// <summary>
    /// 字符串转vector2
    /// </summary>
    public static Vector2 StringToVector2(string text)
    {
        // Same parsing as StringToVector3, for two components.
        string[] array = text.Replace("(", string.Empty).Replace(")", string.Empty).Split(',');
        return new Vector2(float.Parse(array[0]), float.Parse(array[1]));
    }

    #endregion

    //获取瓷砖阵法的存储路径
    public static string GetZF_Path()
    {
        string dir = Application.persistentDataPath+"/Files/" + UserDataHelper.Brand + "/uploadfile";
                return GetPath(dir);
    }
    

    #region //获取用户产品路径
    /// <summary>
    /// 获取用户产品路径
    /// </summary>
    public static string GetUserProduct_Path()
            {
        string dir = Application.persistentDataPath + "/Files/user/" + UserDataHelper.User_Name;
                    return GetPath(dir);
            }
    #endregion

    #region //获取帮助路径
    /// <summary>
    /// 获取帮助路径
    /// </summary>
    public static string GetHelp_Path()
    {
        string dir = Application.persistentDataPath + "/Files/help";
        return GetPath(dir);
    }
    #endregion

    #region //获取自定义画片路径
            /// <summary>
            /// 获取自定义画片
            /// </summary> 
            public static string GetZDYHP_Path()
            {
        string dir = Application.persistentDataPath + "/User/" + UserDataHelper.User_Name + "/" + UserDataHelper.Brand + "/ZDYHP";
                return GetPath(dir);
            }
    #endregion

    #region //获取自定义路径

    /// <summary>
    /// 获取自定义变电箱路径
    /// </summary> 
    public static string GetZJBDX_Path()
    {
        string dir = Application.persistentDataPath + "/User/" + UserDataHelper.User_Name + "/" + UserDataHelper.Brand + "/ZJBDX";
        return GetPath(dir);
    }


    /// <summary>
    /// 获取用户方案路径
    /// </summary>
    public static string GetUserPlan_Path()
    {
        string dir = Application.persistentDataPath + "/User/" + UserDataHelper.User_Name + "/Plan";
        return GetPath(dir);
    } 

    /// <summary>
    /// 获取场景路径
    /// </summary>
    public static string GetScene_Path()
            {
        string dir = Application.persistentDataPath + "/Files/scene";
                    return GetPath(dir);
            }

    /// <summary>
    /// 获取产品路径 
    /// </summary>
    public static string GetProduct_Path()
    {
        // Users whose Role is 5 read products from their own user folder instead of the brand's
        // uploadfile folder.
        if (UserDataHelper.Role == "5")
                {
                    return GetUserProduct_Path(); 
                }
        string dir = Application.persistentDataPath + "/Files/" + UserDataHelper.Brand + "/uploadfile";
                    return GetPath(dir);
            }
    #endregion

    #region //获取对应品牌的xml路径
            /// <summary>
            /// 获取对应品牌的xml路径
            /// </summary> 
            public static string GetXml_Path()
            {
        string dir = Application.persistentDataPath + "/Files/" + UserDataHelper.Brand + "/xml";
                return GetPath(dir);
            }
    #endregion

    #region //获取app文件的路径
            /// <summary>
            /// 获取app文件的路径
            /// </summary> 
            public static string GetApp_FilePath()
            {
        string dir = Application.persistentDataPath + "/Files";
                return GetPath(dir);
            }
    #endregion

    #region //获取app临时文件的路径
            /// <summary>
            /// 获取app临时文件的路径 
            /// </summary> 
            public static string GetApp_Temp()
            {
        string dir = Application.persistentDataPath + "/Files/Temp";
                return GetPath(dir);
            }
    #endregion

    #region // 获取文件的路径
            /// <summary>
            /// 获取文件的路径
            /// </summary> 
            public static string GetBrand_TempPath()
            {
                string dir = Application.persistentDataPath + "/Files/" + UserDataHelper.Brand+"/temp";
                return GetPath(dir);
            }
    #endregion

    #region //获取品牌文件路径
            /// <summary>
            /// 获取品牌文件路径
            /// </summary> 
            public static string GetBrand_FilePath()
            {
                string dir = Application.persistentDataPath + "/Files/" + UserDataHelper.Brand;
                return GetPath(dir);
            }
    #endregion

    #region //获取用户文件路径
            /// <summary>
            /// 获取用户文件路径
            /// </summary> 
            public static string GetUser_FilePath()
            {
                string dir = Application.persistentDataPath + "/User/" + UserDataHelper.User_Name;
                return GetPath(dir);
            }
    #endregion

    #region //获取用户VR路径
            /// <summary>
            /// 获取用户VR路径
            /// </summary> 
            public static string GetUser_VRPath()
            {
        string dir = Application.persistentDataPath + "/User/" + UserDataHelper.User_Name+"/VR";
                return GetPath(dir);
            }
    #endregion 

    #region //获取用户打印图片路径
            /// <summary>
            /// 获取用户打印路径
            /// </summary> 
            public static string GetUser_PrintPath()
            {
                string dir = Application.persistentDataPath + "/User/" + UserDataHelper.User_Name+"/Print";
                return GetPath(dir);
            }

            /// <summary>
            /// 获取路径
            /// </summary> 
            public static string GetPath(string path)
            {
                // Creates the folder, including missing parents, on first use, so every getter
                // that calls this has that side effect. The path is returned as given.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
    #endregion

    #region //获取碰花图片路径
            /// <summary>
            /// 获取碰花图片的存储路径
            /// </summary> 
            public static string GetPinhuaImage_Path()
            {
                string dir = Application.persistentDataPath + "/Files/" + UserDataHelper.Brand + "/assetbunldeimages/Pinhua";
                return GetPath(dir);
            }
    #endregion

    #region //获取画片资源包路径
            /// <summary>
            /// 获取画片图片的存储路径
            /// </summary> 
            public static string GetHuapianImage_Path()
            {
                string dir = Application.persistentDataPath + "/Files/" + UserDataHelper.Brand + "/assetbunldeimages/Huapian";
                return GetPath(dir);
            }
    #endregion
 
    #region //获取拼花变电箱面图片路径
            /// <summary>
            /// 获取拼花变电箱面图片存储路径
            /// </summary> 
            public static string GetZjbdxImage_Path()
            {
                string dir = Application.persistentDataPath + "/Files/" + UserDataHelper.Brand + "/assetbunldeimages/ZjBdx";
                return GetPath(dir);
            }
    #endregion

    #region //获取异型砖图片
            /// <summary>
            /// 获取异型砖图片
            /// </summary> 
            public static string GetIrregularImage_Path()
            {
                string dir = Application.persistentDataPath + "/Files/" + UserDataHelper.Brand + "/assetbunldeimages/Irregular";
                return GetPath(dir);
            }
    #endregion

    #region //获取常规砖图片
            /// <summary>
            /// 获取常规砖图片
            /// </summary> 
            public static string GetConventionImage_Path()
            {
                string dir = Application.persistentDataPath + "/Files/" + UserDataHelper.Brand + "/assetbunldeimages/Convention";
                return GetPath(dir);
            }
    #endregion

    #region //获取AssetBunlde下载路径
            /// <summary>
            /// 获取AssetBunlde下载路径
            /// </summary> 
            public static string GetAssetBunlde_Path()
            {
                string dir = Application.persistentDataPath + "/Files/" + UserDataHelper.Brand + "/assetbunldes";
                return GetPath(dir);
            }
    #endregion
             
    #region //获取场景类型

    /// <summary>
    /// 获取场景类型
    /// </summary> 
    public static void GetSceneType()
    {
        XmlDocument XD = new XmlDocument();
        // With no null check or catch, a missing typeclass.xml throws, and each call reloads the
        // file.
        XD.Load(GetBrand_FilePath() + "/xml/typeclass.xml");
        SceneTypeNodes = XD.SelectSingleNode("note").ChildNodes;
    }
     
    #endregion

    #region//通过高度计算全屏分辨率是否完全显示
    /// <summary>
    /// 通过高度计算全屏分辨率是否完全显示
    /// </summary>
    /// <param name="insets"></param>
    /// <returns></returns>
    public static UniWebViewEdgeInsets GetInsetsByHeight(UniWebViewEdgeInsets insets)
    {
        // Scales each inset by screenHeight / 768 and adds to left and right half the width left
        // over after a 1024-wide span at that scale. On 2732 x 1536 the ratio is 2 and the span is
        // 2048, leaving 684. A left inset of 10 becomes 342 + 20 = 362.
        float HeightRatio = UniWebViewHelper.screenHeight / 768f;
        UniWebViewEdgeInsets newInsets = new UniWebViewEdgeInsets(
                          Mathf.FloorToInt(insets.top * HeightRatio), Mathf.FloorToInt((UniWebViewHelper.screenWidth - 1024 * HeightRatio) / 2 + insets.left * HeightRatio),
                          Mathf.FloorToInt(insets.bottom * HeightRatio), Mathf.FloorToInt((UniWebViewHelper.screenWidth - 1024 * HeightRatio) / 2 + insets.right * HeightRatio)
                  );
        return newInsets;
    }
    /// <summary>
    /// 通过宽度计算全屏分辨率是否完全显示
    /// </summary>
    /// <param name="insets"></param>
    /// <returns></returns>
    public static UniWebViewEdgeInsets GetInsetByWidth(UniWebViewEdgeInsets insets)
    {
        // Mirror of GetInsetsByHeight: it scales by screenWidth / 1024 and adds to top and bottom
        // half the height left over after a 768-tall span. On 2048 x 2732 the ratio is 2 and 1536
        // is used, so 598 is added to top and bottom.
        float WidthRatio = UniWebViewHelper.screenWidth / 1024f;
        UniWebViewEdgeInsets newInsets = new UniWebViewEdgeInsets(
                          Mathf.FloorToInt((UniWebViewHelper.screenHeight - 768 * WidthRatio) / 2 + insets.top * WidthRatio), Mathf.FloorToInt(insets.left * WidthRatio),
                          Mathf.FloorToInt((UniWebViewHelper.screenHeight - 768 * WidthRatio) / 2 + insets.bottom * WidthRatio), Mathf.FloorToInt(insets.right * WidthRatio)
                  );
        return newInsets;
    }
    #endregion

    #region//自定义方法
    /// <summary>
    /// //32位MD5加密
    /// </summary>
    /// <param name="EncryptString"></param>
    /// <returns></returns>
    public static string MD5Encrypt(string EncryptString)
    {
        // Hashes the ASCII bytes, so any non-ASCII character becomes '?' before hashing. Returns
        // 32 lowercase hex digits.
        MD5 mi = new MD5CryptoServiceProvider();
        string pwd = "";
        pwd = BitConverter.ToString(mi.ComputeHash(Encoding.ASCII.GetBytes(EncryptString))).Replace("-", "");
        return pwd.ToLower();
    }
   
    /// <summary>
    /// 获取URL的参数
    /// </summary>
    /// <param name="Url"></param>
    /// <param name="ParameterName"></param>
    /// <returns></returns>
    public static string GetUrlParameter(string Url, string ParameterName)
        {
        // Matches the name case-insensitively at the start, after ?, or after &, and captures up
        // to the next &. For a.php?m=api&User=bob&x=1 and user it returns bob. The name enters the
        // pattern as regex syntax, and the value is not URL-decoded. No match gives an empty
        // string.
        Regex reg = new Regex("(?:^|\\?|&)"+ParameterName+"=([^&]*)(?:&|$)", RegexOptions.IgnoreCase);
        Match m;
        m = reg.Match(Url);
        if (m.Success)
        {
        return m.Groups[1].Value;
        }
        return string.Empty;
        }
    
    /// <summary>
    /// 目前在iOS中，对wwwURL字符处理
    /// 1：中文乱码
    /// 2：替换空格为+
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
             public static string EscapeURL(string path)
             { 
                    return path;
              }

    /// <summary>
    /// 是否有vr功能
    /// </summary>
    /// <returns></returns> 
    public static bool IsEnableVR()
    {
        // True when width / height exceeds 1.5: 1920 x 1080 gives 1.78 and qualifies, while 1024 x
        // 768 gives 1.33 and does not.
        return (float)Screen.width / (float)Screen.height > 1.5f;
    }

    /// <summary>
    /// 时间戳转换为DateTime
    /// </summary>
    /// <seealso cref="DateTimeToUnix"/>
    /// <param name="Unix">时间戳的字符串</param>
    /// <returns></returns>
    public static DateTime UnixToDateTime(string Unix)
    {
        try
        {
            // Adds the seconds to the Unix epoch converted to local time, so the result is local.
            // Any exception, from a bad string or a value beyond DateTime's range, returns
            // DateTime.MinValue.
            long unixTimeStamp = long.Parse(Unix);
            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            return dtDateTime.AddSeconds(unixTimeStamp);
        }
        catch
        {
            return DateTime.MinValue;
        }
     }
    /// <summary>
    /// 时间转换为Unix时间戳
    /// </summary>
    /// <seealso cref="UnixToDateTime"/>
    /// <param name="datetime">时间</param>
    /// <returns></returns>
    public static String DateTimeToUnix(System.DateTime datetime)//DateTime时间格式转换为Unix时间戳格式  
    {
        // Inverse of UnixToDateTime with the same local epoch. The cast truncates fractions, so
        // the local epoch plus 90.7 seconds gives 90.
        System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
        long t = (long)(datetime - startTime).TotalSeconds;
        return t.ToString();
    }
             public static Vector2 GetRectSize(RectTransform RT)
             { 
                 // Returns the rect's width and height; the conversion to Vector2 drops the zero z
                 // of the Bounds size.
                 return new Bounds(RT.rect.center, RT.rect.size).size;
             }

    /// <summary>
    /// 清理内存
    /// </summary>
    public static void ClearMemory()
    { 
        // DownSceneController.Init must be non-null here. The caches are nulled so the loaders
        // read their files again, but LayoutMoves is left as is. SceneClicks becomes null rather
        // than empty and must be reassigned before use.
        UnityEngine.Object.Destroy(DownSceneController.Init.gameObject);
        ProductMenuNodes = null;
        ProductNodes = null;
        SceneTypeNodes = null;
        HXLayout = null;
        ChamferZFList = null;
        SceneClicks = null;
        OpenSceneName = string.Empty;
        HideSceneName = string.Empty;
        
        FloatingController.Hide();
    }
    #endregion

    /// <summary>
    /// 获取设备唯一码
    /// </summary>
    /// <returns></returns>
    public static string GetDeviceId()
    {
        string result = string.Empty;
        string pathDevice = Application.persistentDataPath + @"/DeviceId.txt";
        // The id is kept in DeviceId.txt. A missing or empty file makes the call take
        // SystemInfo.deviceUniqueIdentifier and write it there, so later calls return the stored
        // value.
        if (File.Exists(pathDevice))
        {
            result = File.ReadAllText(pathDevice);

        }
        if (result == string.Empty)
        { 
            result = SystemInfo.deviceUniqueIdentifier; 
            Debug.Log(result);
            File.WriteAllText(pathDevice, result);
        } 
        return result;
    }


    /// <summary>
    /// IV shared by EncryptDES and DecryptDES; both sides need the same bytes for a round trip.
    /// </summary>
    private static byte[] Keys = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    /// <summary> 
    /// DES加密字符串 
    /// </summary> 
    /// <param name="encryptString">待加密的字符串</param> 
    /// <param name="encryptKey">加密密钥,要求为8位</param> 
    /// <returns>加密成功返回加密后的字符串，失败返回源串</returns> 
    public static string EncryptDES(string encryptString, string encryptKey = "12345678")
    {
        try
        {
            // Only the first 8 characters of the key are used, and their UTF-8 bytes must total 8.
            // A shorter key makes Substring throw, and any exception returns the input unchanged.
            // Success returns Base64.
            byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
            byte[] rgbIV = Keys;
            byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            cStream.FlushFinalBlock();
            return Convert.ToBase64String(mStream.ToArray());
        }
        catch
        {
            return encryptString;
        }
    }

    /// <summary> 
    /// DES解密字符串 
    /// </summary> 
    /// <param name="decryptString">待解密的字符串</param> 
    /// <param name="decryptKey">解密密钥,要求为8位,和加密密钥相同</param> 
    /// <returns>解密成功返回解密后的字符串，失败返源串</returns> 
    public static string DecryptDES(string decryptString, string decryptKey = "12345678")
    {
        try
        {
            // This side uses the whole key, so it must encode to exactly 8 UTF-8 bytes. Invalid
            // Base64, a different key or bad padding all reach the catch and return the input as
            // given.
            byte[] rgbKey = Encoding.UTF8.GetBytes(decryptKey);
            byte[] rgbIV = Keys;
            byte[] inputByteArray = Convert.FromBase64String(decryptString);
            DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            cStream.FlushFinalBlock();
            return Encoding.UTF8.GetString(mStream.ToArray());
        }
        catch
        {
            return decryptString;
        }
    }


    #region // des-cbc方式加密和其它语言兼容 java c# php 可用

    /// <summary>
    /// des-cbc 方式加密 可对应 php端进行解密
    /// </summary>
    /// <param name="pToEncrypt">需要加密的字符串</param>
    /// <param name="sKey">key</param>
    /// <returns></returns>
    public static string DESEnCodePHP(string pToEncrypt, string sKey = "CHANGEME")
    {
        // The ASCII bytes of sKey serve as both key and IV, so sKey must be 8 ASCII characters.
        // With the provider's default CBC mode and PKCS7 padding, the output is a multiple of 8
        // bytes. Each byte is written as two uppercase hex digits, for example 0x0A as 0A.
        // Exceptions are not caught.
        DESCryptoServiceProvider des = new DESCryptoServiceProvider();

        //把字符串放到byte数组中 
        byte[] inputByteArray = Encoding.GetEncoding("UTF-8").GetBytes(pToEncrypt);

        //将key值加到des算法中去 
        des.Key = ASCIIEncoding.ASCII.GetBytes(sKey);

        //初始化偏移量
        des.IV = ASCIIEncoding.ASCII.GetBytes(sKey);

        MemoryStream ms = new MemoryStream();

        CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);

        cs.Write(inputByteArray, 0, inputByteArray.Length);
        cs.FlushFinalBlock();
        StringBuilder ret = new StringBuilder();
        foreach (byte b in ms.ToArray())
        {
            ret.AppendFormat("{0:X2}", b);
        }

        ret.ToString();

        return ret.ToString();
    }

    /// <summary>
    /// des-cbc 方式解密 
    /// </summary>
    /// <param name="pToDecrypt">需要解密的字符串</param>
    /// <param name="sKey">key</param>
    /// <returns></returns>
    public static string DESCodePHP(string pToDecrypt, string sKey)
    {
        DESCryptoServiceProvider des = new DESCryptoServiceProvider();

        // Reads the hex string two digits per byte; an odd final digit is ignored and a non-hex
        // pair throws. Key and IV follow the same rule as DESEnCodePHP, and the plain bytes are
        // decoded with Encoding.Default.
        byte[] inputByteArray = new byte[pToDecrypt.Length / 2];
        for (int x = 0; x < pToDecrypt.Length / 2; x++)
        {
            int i = (Convert.ToInt32(pToDecrypt.Substring(x * 2, 2), 16));
            inputByteArray[x] = (byte)i;
        }

        //key 
        des.Key = ASCIIEncoding.ASCII.GetBytes(sKey);

        //IV 
        des.IV = ASCIIEncoding.ASCII.GetBytes(sKey);

        MemoryStream ms = new MemoryStream();

        CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);

        cs.Write(inputByteArray, 0, inputByteArray.Length);
        cs.FlushFinalBlock();

        StringBuilder ret = new StringBuilder();
        return System.Text.Encoding.Default.GetString(ms.ToArray());
    }

    #endregion

    /// <summary>
    /// 摧毁全部子类
    /// </summary>
    /// <param name="List"></param>
    public static void ClearList(RectTransform List)
    {
        // Destroy takes effect at the end of the frame, so the indices stay valid during the loop.
        // DetachChildren then empties the list at once, so childCount is zero for code running
        // before the destruction. UnloadUnusedAssets follows to free assets no longer referenced.
        for (int i = 0; i < List.childCount; i++)
        {
            UnityEngine.Object.Destroy(List.GetChild(i).gameObject);
        }
        List.DetachChildren();
        Resources.UnloadUnusedAssets();
    }
}
