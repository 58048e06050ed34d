/*
 * Lets the user pick a rectangular region of a texture and turn it into the selected product
 * texture. GetProduct loads a texture into the Product preview, sized so its longer side equals
 * defaultTexSize. The width and height boxes, together with the Area rectangle inside Product,
 * describe the region in source pixels. Rotation and zoom replace Tex and go through
 * RefreshProduct, which re-runs that layout and SetTextureMaskSize. SetFoorTex copies the pixels
 * under Area into a new texture and hands it to TextureController, either directly or, for photos,
 * after an optional upload that also saves the files and adds an entry to the local
 * products_content.xml.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System;
using System.IO;
using UnityEngine.UI;

public class CutController : MonoBehaviour {
	public InputField Width, Height;
	public Button WidthMinus, WidthAdd, HeightMinus, HeightAdd;
	public RectTransform Product, Area;
	public Text ProductSizeText;
	[System.NonSerialized]
	public bool IsCut;
	/// <summary>
	/// Displayed size of Product in UI units; the longer side is defaultTexSize and the other keeps
	/// the texture's aspect ratio, so Tex.width/ProductW converts UI units to pixels.
	/// </summary>
	private float ProductW, ProductH;
	public int defaultTexSize = 300;
    /// <summary>
    /// Working texture that rotation and zoom replace with new copies; all pixel bounds and the cut
    /// are read from it.
    /// </summary>
    public Texture2D Tex;//选中的产品贴图


	/// <summary>
	/// Zoom factor from 1 to 3, shown in ProductSizeText; GetProduct resets it to 1, rotation keeps
	/// it.
	/// </summary>
	private float Scale = 1;
	/// <summary>
	/// When true, SetFoorTex offers to upload the cut; it is cleared once that dialog is answered
	/// and in DisMemory.
	/// </summary>
	public  static bool IsFromPhoto;
	/// <summary>
	/// Static handle that CutRectMove uses to reach Product; it holds the first instance that ran
	/// Awake.
	/// </summary>
	public static CutController UserCut = null;

    /// <summary>
    /// Make sure this object is unique
    /// </summary>
    void Awake()
    {
        // Only the first instance is stored; later ones leave UserCut pointing at it.
        if (UserCut == null)
        {
            UserCut = this;
        }
    }

    void OnDestroy() {
        Tex = null;
        WidthMinus = null;
        WidthAdd = null;
        HeightMinus = null;
        HeightAdd = null;
    }


    /// <summary>
    /// 设置 Product区域内的位置
    /// </summary>
    void SetTextureMaskSize(){
		// With no texture loaded, every size control is disabled and Area collapses; otherwise all
		// controls are enabled here and then disabled one by one at the bounds below.
		if(Product.GetComponent<RawImage>().texture!=null){
			Width.interactable=Height.interactable=WidthMinus.interactable=HeightMinus.interactable=HeightAdd.interactable=WidthAdd.interactable=true;
			if(Width.text!=string.Empty){
				// Clamps each box to 0..texture size, e.g. 1500 typed for a 1200-wide texture
				// becomes 1200 and disables WidthAdd; reaching the bound exactly also disables the
				// button.
				if(int.Parse(Width.text)>=Tex.width){
					Width.text=Tex.width.ToString();
                    WidthAdd.interactable = false;
                }
				if(int.Parse(Width.text)<=0){
					Width.text="0";
					WidthMinus.interactable=false;
                }
			}
			if(Height.text!=string.Empty){
				if(int.Parse(Height.text)>=Tex.height){
					Height.text=Tex.height.ToString();
					HeightAdd.interactable=false;
				}
				if(int.Parse(Height.text)<=0){
					Height.text="0";
					HeightMinus.interactable=false;
				}
			}

			// Converts pixels to preview units: for a 1200x600 texture with ProductW 300 and
			// ProductH 150, a 600x300 request gives an Area of 600*300/1200 = 150 by 300*150/600 =
			// 75.
			if(Width.text!="0" && Height.text!="0"&&Width.text!=string.Empty&&Height.text!=string.Empty){
				float pw=ProductW;
				float ph=ProductH;
				float sizew=float.Parse(Width.text)*pw/Tex.width;
				float sizeh=float.Parse(Height.text)*ph/Tex.height;
				Area.sizeDelta=new Vector2(sizew,sizeh);
			}else{
				Area.sizeDelta=new Vector2(0,0);
			}
		}else{
			Width.interactable=Height.interactable=WidthMinus.interactable=HeightMinus.interactable=HeightAdd.interactable=WidthAdd.interactable=false;
            Area.sizeDelta = new Vector2(0, 0);
		}
		// Every resize recentres Area in Product, so an earlier drag position is lost.
		Area.anchoredPosition=new Vector2(0,0);
	}

    /// <summary>
    /// 加号
    /// </summary>
    /// <param name="Textbox">输入框</param>
    public void AddSum(InputField Textbox){
		// An empty box starts at 100 rather than adding to nothing; SetTextureMaskSize then clamps
		// the result to the texture size.
		if(Textbox.text==string.Empty){
			Textbox.text="100";        
			
		}else{
			Textbox.text=((int.Parse(Textbox.text))+100).ToString();
		}
		SetTextureMaskSize();
	}

    /// <summary>
    /// 当输入框输入值结束时调用
    /// </summary>
	public void TextBoxEndInput(){
		SetTextureMaskSize();
	}

    /// <summary>
    ///  减号
    /// </summary>
    /// <param name="Textbox">输入框</param>
    public void MinusSum(InputField Textbox){
		// An empty box is set to 100 here as well, not to -100.
		if(Textbox.text==string.Empty){
			Textbox.text="100";
		}else{
			Textbox.text=((int.Parse(Textbox.text))-100).ToString();
		}
		SetTextureMaskSize();
	}

    /// <summary>
    ///  获取数据
    /// </summary>
    /// <param name="texture">传递过来的数据 2D文理</param>
    public void GetProduct(Texture2D texture){
		 
		// A null texture is ignored, leaving the previous state in place.
		if(texture!=null){			
			Scale=1;
			Tex=texture;
			// The boxes start at the full texture size, so the initial Area covers the whole
			// preview.
			Width.text=Tex.width.ToString();
			Height.text=Tex.height.ToString();
			Product.GetComponent<RawImage>().texture = Tex;
			ProductSizeText.text=Tex.width.ToString()+"x"+Tex.height.ToString()+"("+Scale.ToString()+")";
			if(Tex.width==Tex.height){
				ProductW=defaultTexSize;
				ProductH=defaultTexSize;
				Product.sizeDelta=new Vector2(ProductW,ProductH);
			}else if(Tex.width>Tex.height){
				ProductW=defaultTexSize;
				ProductH=(float)(defaultTexSize*Tex.height)/(float)Tex.width;
				Product.sizeDelta=new Vector2(ProductW,ProductH);
			}else if(Tex.width<Tex.height){
				ProductH=defaultTexSize;
				ProductW=(float)(defaultTexSize*Tex.width)/(float)Tex.height;
				Product.sizeDelta=new Vector2(ProductW,ProductH);
			}
			SetTextureMaskSize();
		}
	}

    /// <summary>
    /// 设置 Foor Texture 的大小
    /// </summary>
	public void SetFoorTex(){
		// Needs a loaded texture and a non-zero width and height, which SetTextureMaskSize keeps
		// within the texture.
		if(Product.GetComponent<RawImage>().texture!=null&&Width.text!=string.Empty&&Height.text!=string.Empty&&Width.text!="0"&&Height.text!="0"){

			int rect_Farwidth=0,rect_Farheight=0;
			// Takes Area's left edge, measured from Product's centre, shifts it by ProductW/2 and
			// scales it to pixels; e.g. ProductW 300, Tex.width 1200 and Area 150 wide at x 30
			// give (150+30-75)*4 = 420. When Area spans the full width, the offset stays 0.
			if(Area.sizeDelta.x!=ProductW){
				rect_Farwidth=Mathf.FloorToInt(((ProductW/2)+(Area.anchoredPosition.x-Area.sizeDelta.x/2))*Tex.width/ProductW);
			}
			if(Area.sizeDelta.y!=ProductH){
				rect_Farheight=Mathf.FloorToInt(((ProductH/2)+(Area.anchoredPosition.y-Area.sizeDelta.y/2))*Tex.height/ProductH);
			}

			// Pulls the offset back so the requested block ends inside the texture, then floors
			// negative offsets at 0, so the block read by GetPixels lies within Tex.
			if(rect_Farwidth+int.Parse(Width.text)>Tex.width){
				rect_Farwidth=Tex.width-int.Parse(Width.text);
			}
			if(rect_Farheight+int.Parse(Height.text)>Tex.height){
				rect_Farheight=Tex.height-int.Parse(Height.text);
			}

			if(rect_Farwidth<0){rect_Farwidth=0;}
			if(rect_Farheight<0){rect_Farheight=0;}
			
			// RGB24 keeps no alpha from the source pixels.
			Texture2D cutTex=new Texture2D(int.Parse(Width.text),int.Parse(Height.text),TextureFormat.RGB24,false);// 新建 2D文理
			cutTex.anisoLevel=16;
			cutTex.filterMode=FilterMode.Trilinear;
			Color[] cutCol=Tex.GetPixels(rect_Farwidth,rect_Farheight,int.Parse(Width.text),int.Parse(Height.text)); //获取 颜色数组
			cutTex.SetPixels(cutCol);//赋值颜色数组
			cutTex.Apply();			

			//替换场景中的Texture，如需要上传：上传过后，为上传的Texture
			if(IsFromPhoto==true&&UserDataHelper.Role!="5")//普通客户能上传
            {
				// For photo cuts the user chooses: OK uploads, and UpLoadPhoto selects the texture
				// when the server replies; otherwise the cut is selected at once under a
				// timestamped Default name.
				UguiMessageBox.Show ("提示", "是否需要上传到‘自定义产品’栏目中？", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) => {
					if(Ubtn==UguiMessageButton.OK)
                    {
						UpLoadPhoto(cutTex);//图片上传服务器 
                    }
                    else
                    {
                        TextureController.UserTexture.SelectTextureName = "Default" + System.DateTime.Now.ToString("yyyyMMddHHmmss");
                        TextureController.UserTexture.SetSelectTexture(cutTex,cutTex.width,cutTex.height);//设置选中贴图
                        cutTex = null;
                        Resources.UnloadUnusedAssets();
                        if(TextureController.UserTexture.PavingType==PavingMethod.Irregular&&TextureController.UserTexture.PM==ProductModel.Show)
                        {//异形类 
                            UIController.UIObject.Irregular_Show();
                        }
                    }
					// Reset after either choice, so the next cut is not offered for upload unless
					// the flag is set again.
					IsFromPhoto=false;
                });
                
			}
            else
            {//业务员
                // Cuts not from a photo, or made with Role "5", are selected directly with no
                // upload prompt.
                TextureController.UserTexture.SetSelectTexture(cutTex, cutTex.width, cutTex.height);//设置选中贴图
                cutTex = null;
                Resources.UnloadUnusedAssets();
                if (TextureController.UserTexture.PavingType == PavingMethod.Irregular && TextureController.UserTexture.PM == ProductModel.Show)
                {//异形类 
                    UIController.UIObject.Irregular_Show();
                }
            }
		}
	}

    /// <summary>
    ///  上传图片
    /// </summary>
    /// <param name="BigTexture">图片数据</param>
	private void UpLoadPhoto(Texture2D BigTexture){

		// The thumbnail keeps the aspect ratio with its longer side at 240: 1200x600 gives
		// 240x120, and a square falls to the else branch and gives 240x240.
		float Minwidth=BigTexture.width;
		float Minheight=BigTexture.height;
		if(Minwidth>Minheight){
			Minheight=(Minheight*240)/Minwidth;
			Minwidth=240;
		}else{
			Minwidth=(Minwidth*240)/Minheight;
			Minheight=240;
		}

		//生成小图2D文理
        Texture2D MinTexture = ImageTool.ZoomTextureByTexture(BigTexture,Mathf.FloorToInt(Minwidth),Mathf.FloorToInt(Minheight),false,false);

        //本地检测产品的更新情况
        string dirPath = GlobalClass.GetUserProduct_Path();
        // Version of the local products_content.xml, sent empty when the file or its attribute is
        // absent.
        string xmlVersion = string.Empty;
        if (File.Exists(dirPath + "/products_content.xml"))
        {
            //读取本地content的version
            XmlDocument file = new XmlDocument();
            file.Load(dirPath + "/products_content.xml");
            XmlNode root = file.SelectSingleNode("note");
            if (root.Attributes["version"] != null)
            {
                xmlVersion = root.Attributes["version"].Value;
            }
        }

        WWWForm form=new WWWForm();
		form.AddField("a","saveuserproduct");//标志
        form.AddField("version", xmlVersion);
        // Both images are sent at JPEG quality 100; the local copies written later use
        // EncodeToJPG's default quality.
        form.AddBinaryData("thumb",BigTexture.EncodeToJPG(100));
		form.AddBinaryData("minthumb",MinTexture.EncodeToJPG(100));
		form.AddField("size",BigTexture.width.ToString()+"X"+BigTexture.height.ToString()+"mm");
		form.AddField("name",UserDataHelper.User_Name);
		WWW w=new WWW(GlobalClass.NetworkApi,form);
		// The reply is '*'-separated. Field 0 is the status; on "-1" field 1 is a message, and on
		// "1" fields 1 to 5 are the id, title, large file name, small file name and new content
		// version.
		UguiWaitingBox.Show("图片上传中...", w, (WWW WWWResult) => {

			// Runs once the request finishes; whatever the outcome, the code after the switch
			// selects BigTexture.
			UguiWaitingBox.Close();
			if(string.IsNullOrEmpty(WWWResult.error))
			{
				string[] strs= WWWResult.text.Split('*');
				switch(strs[0])
				{
				case "-1":
					UguiMessageBox.Show("提示", strs[1]);
					break;
				case "1":
					UguiNoticeBox.Show("上传成功");
					string filename_big=strs[3];
					string filename_min=strs[4];
					// Server-given names are written only if they resolve inside dirPath;
					// otherwise the files and the XML update are skipped, but the texture is still
					// selected below.
					if (!IsInsideFolder(dirPath, filename_big) || !IsInsideFolder(dirPath, filename_min))
					{
						break;
					}
					File.WriteAllBytes(dirPath + "/"+filename_big, BigTexture.EncodeToJPG());
					File.WriteAllBytes(dirPath + "/"+filename_min, MinTexture.EncodeToJPG());						

					//更换选中的贴图
					BigTexture.name = strs[1];
					Resources.UnloadUnusedAssets();

                    //更新 productscontent.xml
                    if (File.Exists(dirPath + "/products_content.xml"))
                    {
                        // For an existing file, the version attribute is overwritten or added, and
                        // a new xml element for the upload is appended under note.
                        XmlDocument file = new XmlDocument();
                        file.Load(dirPath + "/products_content.xml");
                        XmlNode root = file.SelectSingleNode("note");
						if (root.Attributes["version"] != null)
						{
							root.Attributes["version"].Value = strs[5];
						}
						else
						{
							XmlElement xe1 = (XmlElement)root;
							xe1.SetAttribute("version", strs[5]);
						}
                        XmlElement xmlElem = file.CreateElement("xml");
                        xmlElem.SetAttribute("src", strs[4]);
                        xmlElem.SetAttribute("puthumb", strs[3]);
						xmlElem.SetAttribute("parentid", GlobalClass.UserProductPid);
                        xmlElem.SetAttribute("cid", strs[1]);
                        xmlElem.SetAttribute("title", strs[2]);
                        xmlElem.SetAttribute("ptitle", "自定义产品");
                        xmlElem.SetAttribute("size", BigTexture.width.ToString() + "X" + BigTexture.height.ToString() + "mm");
                        root.AppendChild(xmlElem);
                        file.Save(dirPath + "/products_content.xml");
                    }
                    else
                    {
                        // With no file yet, the document text is built by hand from escaped server
                        // values, with the element string replacing the content placeholder inside
                        // note.
                        string xmlStr = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><note version='"+System.Security.SecurityElement.Escape(strs[5])+"'>content</note>";
                        string str = "<xml src='" + System.Security.SecurityElement.Escape(strs[4]) + "' puthumb='" + System.Security.SecurityElement.Escape(strs[3]) + "' parentid='" + GlobalClass.UserProductPid + "' cid='" + System.Security.SecurityElement.Escape(strs[1]) + "' title='" + System.Security.SecurityElement.Escape(strs[2]) + "' ptitle='自定义产品' size='" + BigTexture.width.ToString() + "X" + BigTexture.height.ToString() + "mm' />";
                        File.WriteAllText(dirPath + "/products_content.xml",xmlStr.Replace("content",str));
                    }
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

			// On failure BigTexture.name keeps its earlier value, since only a successful reply
			// renames it.
			TextureController.UserTexture.SelectTextureName = BigTexture.name;
			TextureController.UserTexture.SetSelectTexture(BigTexture,BigTexture.width,BigTexture.height);//设置选中贴图
			BigTexture = null;
			Resources.UnloadUnusedAssets();
			if (TextureController.UserTexture.PavingType == PavingMethod.Irregular && TextureController.UserTexture.PM == ProductModel.Show)
			{//异形类 
				UIController.UIObject.Irregular_Show();
			}
		});
	}

    /// <summary>
    /// 判断文件名是否位于指定目录内
    /// </summary>
    private static bool IsInsideFolder(string baseDir, string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            return false;
        }
        try
        {
            string basePath = Path.GetFullPath(baseDir + "/");
            string fullPath = Path.GetFullPath(baseDir + "/" + fileName);
            // Requiring a longer path that starts with the base rejects names that resolve to the
            // folder itself or leave it through ".."; the comparison ignores case, and any path
            // exception counts as outside.
            return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// 释放内存
    /// </summary>
	public void DisMemory(){
		// Clears the preview and the cut rectangle and drops Tex so UnloadUnusedAssets can free
		// it; Scale and the boxes keep their values.
		Product.GetComponent<RawImage>().texture =null;
		Tex=null;
		Area.sizeDelta=new Vector2(0,0);
		Area.anchoredPosition=new Vector2(0,0);
		IsFromPhoto=false;
        Resources.UnloadUnusedAssets();
	}

    /// <summary>
    /// 旋转图片
    /// </summary>
    /// <param name="Btn"></param>
	public void RotationImage(Button Btn){
		
		// The button's GameObject name picks the direction; any other name does nothing.
		switch(Btn.name){
		case "RightRotation":
			StartCoroutine(RotationTextureRight(Tex));
			break;
		case "LeftRotation":
			StartCoroutine(RotationTextureLeft(Tex));
			break;
		}
	}


    /// <summary>
    /// 旋转 origin: right rotation
    /// Rotate it 90 degrees;
    /// </summary>
    /// <param name="Texture"></param>
    /// <returns></returns>
    IEnumerator RotationTextureRight(Texture2D Texture){
		// Waits one frame before the per-pixel copy; width and height are swapped in the new
		// texture.
		yield return null;
        int width = Texture.width;
        int height = Texture.height;
		Texture2D NewTexture2d = new Texture2D(height, width, Texture.format, false);
		for (int x_start = 0; x_start < height; x_start++) {
			for (int y_start = 0; y_start< width; y_start++) {
				// New pixel (x, y) takes source (width-1-y, x); with Unity's bottom-left origin
				// this turns the image clockwise, so a 4x2 source's bottom-right pixel (3,0) lands
				// at (0,0).
				NewTexture2d.SetPixel(x_start,y_start,Texture.GetPixel(width-y_start-1, x_start));
			}
		}
		NewTexture2d.Apply();
		Tex = NewTexture2d;
		RefreshProduct();
	}

    /// <summary>
    /// origin: left rotation
    /// Rotate it 90 degrees;
    /// </summary>
    /// <param name="Texture"></param>
    /// <returns></returns>
	IEnumerator RotationTextureLeft(Texture2D Texture){
		yield return null;
        int width = Texture.width;
        int height = Texture.height;
		Texture2D NewTexture2d = new Texture2D(height, width, Texture.format, false);
		for (int x_start = 0; x_start < height; x_start++) {
			for (int y_start = 0; y_start< width; y_start++) {
				// New pixel (x, y) takes source (y, height-1-x), a counterclockwise turn: the
				// source's top-left pixel (0, height-1) lands at (0,0).
				NewTexture2d.SetPixel (x_start, y_start, Texture.GetPixel(y_start, height-x_start-1));
			}

		}
		NewTexture2d.Apply();
		Tex = NewTexture2d;
		RefreshProduct();
	}

    /// <summary>
    /// 刷新产品
    /// </summary>
    void RefreshProduct(){
		// Same layout as GetProduct, but Scale is kept; the boxes are reset to the full size of
		// the new texture.
		Width.text=Tex.width.ToString();
		Height.text=Tex.height.ToString();
		Product.GetComponent<RawImage>().texture = Tex;
		ProductSizeText.text=Tex.width.ToString()+"x"+Tex.height.ToString()+"("+Scale.ToString()+")";

		if(Tex.width==Tex.height){
			ProductW=defaultTexSize;
			ProductH=defaultTexSize;
			Product.sizeDelta=new Vector2(ProductW,ProductH);
		}else if(Tex.width>Tex.height){
			ProductW=defaultTexSize;
			ProductH=(float)(defaultTexSize*Tex.height)/(float)Tex.width;
			Product.sizeDelta=new Vector2(ProductW,ProductH);
		}else if(Tex.width<Tex.height){
			ProductH=defaultTexSize;
			ProductW=(float)(defaultTexSize*Tex.width)/(float)Tex.height;
			Product.sizeDelta=new Vector2(ProductW,ProductH);
		}
		SetTextureMaskSize();
	}

    /// <summary>
    /// 放大
    /// </summary>
    public void Enlarge(){
		if(Scale<3){
			Scale=Scale+1;
            // Dividing by the old factor and multiplying by the new one keeps the size about Scale
            // times the size at Scale 1: 1000 px wide becomes 2000 at Scale 2 and 3000 at Scale 3.
            int WidthRes = Mathf.FloorToInt(Tex.width / (Scale - 1) * Scale);
            int HeightRes = Mathf.FloorToInt(Tex.height / (Scale - 1) * Scale);
            Tex=ImageTool.ZoomTextureByTexture(Tex,WidthRes,HeightRes,false,false);
			RefreshProduct();
		}
	}

    /// <summary>
    /// 缩小
    /// </summary>
    public void Narrow(){
		if(Scale>1){
			Scale=Scale-1;
            // Reverse of Enlarge: 3000 px at Scale 3 becomes 3000/3*2 = 2000 at Scale 2; Scale
            // never goes below 1.
            int WidthRes = Mathf.FloorToInt(Tex.width / (Scale + 1) * Scale);
            int HeightRes = Mathf.FloorToInt(Tex.height / (Scale + 1) * Scale);
            Tex=ImageTool.ZoomTextureByTexture(Tex,WidthRes,HeightRes,false,false);
			RefreshProduct();
		}
	}
}
