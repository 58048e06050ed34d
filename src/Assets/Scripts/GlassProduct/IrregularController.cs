/*
 * Loads a named model from an asset bundle on disk and builds a toggle list with one button per
 * swappable material slot. Textures from the texture picker, a random shuffle or product records
 * are pushed into the model through IrregularMode.SetTexture, and each button's thumbnail is
 * updated to match. UpdateRenderTexture gives the irregular camera a render texture shown in a
 * RawImage, and GetIrregularTexture then crops that image into a named Texture2D. CreatMode must
 * finish its asynchronous load before the texture methods do anything, because until then UIMode
 * is null. UpdateRenderTexture must run before GetIrregularTexture, which reads OverRenderTexture.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System;
using UnityEngine.UI;

public class IrregularController : MonoBehaviour {
	public RectTransform ButtonList;
	public RectTransform IrregularObject;
	[NonSerialized]
	public RenderTexture OverRenderTexture;
	[NonSerialized]
	public GameObject UIMode;
	[NonSerialized]
	public int Index;
	public int Width;
	public int Height;
	public Texture2D IrregularTexture;
	public Color ZhuanFengColor;
	[NonSerialized]
	public string IrregularCN=string.Empty;
	public Slider SizeScale;
	[NonSerialized]
	public float SizeScaleValue=1;

	/// <summary>
	/// Set in Awake, so it refers to the most recently awakened instance.
	/// </summary>
	public static IrregularController UserIrregular;

	public GameObject Text;
	
	void Awake(){
		UserIrregular=this;
	}
	void Start () {
		// Starts from the first entry of ZFController's colour list until another colour is
		// chosen.
		ZhuanFengColor=ZFController.Init.ZhuanfengColor[0];
	}
	void OnDestroy(){
		IrregularTexture = null;
		OverRenderTexture = null;
	}
	/// <summary>
	/// Asking for the model already loaded only reapplies the colour. A different name destroys the
	/// old model and unloads unused assets before the bundle load starts.
	/// </summary>
	public void CreatMode(string name){
		if(ConventionController.UserConvention.ConventionTexture!=null){
			ConventionController.UserConvention.ConventionTexture=null;
		}
		if(UIMode!=null){
			if(UIMode.name!=name){
				Destroy(UIMode);
				UIMode=null;
				Resources.UnloadUnusedAssets();
			}else{
				SetZhuanFengColor(ZhuanFengColor);
				return;
			}
		}
		StartCoroutine(LoadAssetMode(name,GlobalClass.GetAssetBunlde_Path()+"/"+name));
	}
	IEnumerator LoadAssetMode(string realName,string path)  
    {  
        WWW LoadAsset = new WWW("file://"+GlobalClass.EscapeURL(path));  
        yield return LoadAsset;  
        if (string.IsNullOrEmpty(LoadAsset.error))
		{  
			// The bundle is unloaded with false, so the instance just created keeps its loaded
			// assets.
			GameObject go= Instantiate(LoadAsset.assetBundle.LoadAsset(realName)) as GameObject;
			LoadAsset.assetBundle.Unload(false);
			go.name=realName;
			go.transform.SetParent(PublicModeClass.UserMode.IrregularCamera,false);
			go.transform.localScale=new Vector3(1,1,1);
			// Five units along the camera's local z, so the model sits in front of the camera.
			go.transform.localPosition=new Vector3(0,0,5);
			UIMode=go;
			CreatButtonList();
			SetZhuanFengColor(ZhuanFengColor);
			
			// When the model reports its own product size, the scale slider is hidden and
			// GetRTPixels crops a centred square. Otherwise the slider's current value is recorded
			// in SizeScaleValue.
			if(go.GetComponent<IrregularMode>().IsGetProductSize)
			{
				IsGetProductSize=true;
				SizeScale.gameObject.SetActive(false);
				Text.gameObject.SetActive(true);
			}
			else
			{
				IsGetProductSize=false;
				SizeScaleValue=SizeScale.value;
				SizeScale.gameObject.SetActive(true);
				Text.gameObject.SetActive(false);
			}
		}
		else
		{
			UguiMessageBox.Show ("提示", "缺少文件，加载失败");
		}
    }

	public void UpdateRenderTexture(){
		// Screens taller than 768 pixels get 4x antialiasing instead of 2x.
		float ScreenScale = Screen.height / 768f;
        int AntiAliasing = 2;
        if (ScreenScale > 1) AntiAliasing = 4;
		
		// Height is three quarters of Width, e.g. Width 1024 gives a 1024x768 texture.
		PublicModeClass.UserMode.IrregularCamera.GetComponent<Camera>().targetTexture=new RenderTexture(Mathf.FloorToInt(Width),Mathf.FloorToInt((float)Width/4*3),0,RenderTextureFormat.ARGB32);
		PublicModeClass.UserMode.IrregularCamera.GetComponent<Camera>().targetTexture.antiAliasing=AntiAliasing;
		PublicModeClass.UserMode.IrregularCamera.GetComponent<Camera>().targetTexture.anisoLevel=16;
		PublicModeClass.UserMode.IrregularCamera.GetComponent<Camera>().targetTexture.filterMode = FilterMode.Trilinear;
        
		OverRenderTexture=PublicModeClass.UserMode.IrregularCamera.GetComponent<Camera>().targetTexture;
		IrregularObject.GetComponent<RawImage>().texture=OverRenderTexture;
		if(!IrregularObject.gameObject.activeSelf){
			IrregularObject.gameObject.SetActive(true);
		}
	}
	void CreatButtonList(){
		// ClearList detaches the old buttons, so childCount below counts only the new ones even
		// though Destroy is deferred.
		ClearList(ButtonList);
		for(int i=0;i<UIMode.transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials.Length;i++)
		{
			// Only materials using the Unlit/Texture shader get a button. The button is named with
			// the material's index i, which later maps a button back to its slot.
			if(UIMode.transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials[i].shader.name=="Unlit/Texture")
			{
				Texture2D images= UIMode.transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials[i].mainTexture as Texture2D;
				GameObject BtnBase=Instantiate(Resources.Load("Prefabs/IrregularUIBtnBase")) as GameObject;
				BtnBase.name=i.ToString();
				BtnBase.transform.SetParent(ButtonList,false);
				BtnBase.transform.localScale=new Vector3(1,1,1);
				BtnBase.transform.FindChild("ProductImage").GetComponent<RawImage>().texture=images;
				// Fits the thumbnail inside an 80x80 box while keeping its aspect ratio, e.g.
				// 200x100 becomes 80x40 and 100x200 becomes 40x80.
				if(images.width>images.height){
					BtnBase.transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta=new Vector2(80,80f*images.height/images.width);
				}else if(images.width<images.height){
					BtnBase.transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta=new Vector2(80f*images.width/images.height,80);
				}else{
					BtnBase.transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta=new Vector2(80,80);
				}
				BtnBase.GetComponent<Toggle>().group=ButtonList.GetComponent<ToggleGroup>();
				BtnBase.GetComponent<ToggleValueChange>().ValueChange+=IrregularButton_ValueChange;
				// Only the first button created starts switched on, and Index is reset to that
				// first button's slot.
				if(ButtonList.childCount==1){
					BtnBase.GetComponent<Toggle>().isOn=true;
				}else{
					BtnBase.GetComponent<Toggle>().isOn=false;
				}
				images=null;
				Index=int.Parse(ButtonList.GetChild(0).name);
			}
		}
		Resources.UnloadUnusedAssets();
	}
	void IrregularButton_ValueChange(Toggle Tog){
		// The toggle's name is the material index given in CreatButtonList.
		Index=int.Parse(Tog.name);
	}
	public void SetTexture(){
		if(UIMode!=null){
			UIMode.GetComponent<IrregularMode>().SetTexture(TextureController.UserTexture.SelectTexture,Index);
			// Index selects the slot in the model and also the button whose thumbnail is
			// refreshed.
			ButtonList.FindChild(Index.ToString()).FindChild("ProductImage").GetComponent<RawImage>().texture=TextureController.UserTexture.SelectTexture;
			if(TextureController.UserTexture.SelectTexture.width>TextureController.UserTexture.SelectTexture.height){
				ButtonList.FindChild(Index.ToString()+"/ProductImage").GetComponent<RectTransform>().sizeDelta=new Vector2(80,80f*TextureController.UserTexture.SelectTexture.height/TextureController.UserTexture.SelectTexture.width);
			}else if(TextureController.UserTexture.SelectTexture.width<TextureController.UserTexture.SelectTexture.height){
				ButtonList.FindChild(Index.ToString()+"/ProductImage").GetComponent<RectTransform>().sizeDelta=new Vector2(80f*TextureController.UserTexture.SelectTexture.width/TextureController.UserTexture.SelectTexture.height,80);
			}else{
				ButtonList.FindChild(Index.ToString()+"/ProductImage").GetComponent<RectTransform>().sizeDelta=new Vector2(80,80);
			}
		}
	}
	public void SetZhuanFengColor(Color clr){
		if(UIMode!=null){
			UIMode.GetComponent<IrregularMode>().SetZhuanFengColor(clr);
		}
	}
	public void GetIrregularTexture(){
        if (UIMode != null)
        {
			// Index is 0 for the first slot, but the texture name is built only from slots whose
			// texture is not a default one.
			IrregularTexture=GetRTPixels(OverRenderTexture);
			string mats=string.Empty;
			for(int i=0;i<UIMode.transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials.Length;i++)
			{
				if(UIMode.transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials[i].shader.name=="Unlit/Texture"
				   && IsNotDefaultTextrue(UIMode.transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials[i].mainTexture.name))
				{
					// Names are joined with "$", giving a name made of a fixed prefix, the model
					// name and the texture names separated by "@". With no replaced textures the
					// name is left empty.
					if(mats==string.Empty){
						mats+=UIMode.transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials[i].mainTexture.name;
					}else{
						mats+="$"+UIMode.transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials[i].mainTexture.name;
					}
				}
			}
			if(mats!=string.Empty){
				IrregularTexture.name="不规则铺贴@"+UIMode.name+"@"+mats;
			}else{
				IrregularTexture.name=string.Empty;
			}
			IrregularCN=ZhuanFengColor.ToString()+UIMode.name;
        }
	}
	/// <summary>
	/// Returns false for empty names and for names containing "Irregular", which count as default
	/// textures.
	/// </summary>
	bool IsNotDefaultTextrue(string name){
		if(name.Contains("Irregular") || name==string.Empty){
			return false;
		}
		return true;
	}
	private bool IsGetProductSize=false;
	/// <summary>
	/// Reads a centred crop of the render texture into a mipmapped Texture2D. It needs
	/// RenderTexture.active set to rt while ReadPixels runs, and clears it afterwards.
	/// </summary>
	Texture2D GetRTPixels( RenderTexture rt) { 
		RenderTexture.active=rt; 
		Texture2D tex=null;
		if(IsGetProductSize)
		{
			int TexHeight=rt.height;
			int TexWidth=rt.height;
			tex = new Texture2D (TexWidth,TexHeight, TextureFormat.ARGB32, true); 
			//读取RenderTexture画面到Texture2D 
			tex.ReadPixels (new Rect (Mathf.FloorToInt ((rt.width - TexWidth) / 2f),0,TexWidth, TexHeight), 0, 0);
		}
		else
		{
			if(Width>Height){
				int TexWidth=rt.width;
				// Fits the Width:Height ratio across the full texture width. For a 1024x768
				// texture with Width 2000 and Height 1000, TexHeight is floor(511.9) = 511 and the
				// crop starts at y = 128. The 0.1 keeps an exact result one pixel under.
				int TexHeight=Mathf.FloorToInt ((float)TexWidth * Height / Width-0.1f);
				if(TexHeight<=rt.height){
					tex = new Texture2D (TexWidth,TexHeight, TextureFormat.ARGB32, true); 
					tex.ReadPixels (new Rect (0, Mathf.FloorToInt ((rt.height - TexHeight) / 2f),TexWidth, TexHeight), 0, 0);
				}else{
					// When the ratio would be taller than the texture, the crop is fitted to the
					// full height instead.
					TexHeight=rt.height;
					TexWidth=Mathf.FloorToInt ((float)TexHeight * Width / Height-0.1f);
					tex = new Texture2D (TexWidth,TexHeight, TextureFormat.ARGB32, true); 
					tex.ReadPixels (new Rect (Mathf.FloorToInt ((rt.width - TexWidth) / 2f),0,TexWidth, TexHeight), 0, 0);
				}
			}else if (Width<=Height){
				// For a 1024x768 texture with Width 1000 and Height 2000, TexWidth is floor(383.9)
				// = 383 and the crop starts at x = 320.
				int TexHeight=rt.height;
				int TexWidth=Mathf.FloorToInt ((float)TexHeight * Width / Height-0.1f);
				tex = new Texture2D (TexWidth,TexHeight, TextureFormat.ARGB32, true); 
				tex.ReadPixels (new Rect (Mathf.FloorToInt ((rt.width - TexWidth) / 2f),0,TexWidth, TexHeight), 0, 0);
			}
		}
		RenderTexture.active=null;
		tex.anisoLevel=16;
		// The negative bias makes sampling pick sharper mip levels.
		tex.mipMapBias = -1.5f;
		tex.filterMode = FilterMode.Trilinear;
		tex.Apply (); //应用像素修改
		return tex;
	}
	public void ClearIrregular(){
		ClearList(ButtonList);
		Destroy(UIMode);
		IrregularTexture=null;
		IrregularObject.gameObject.SetActive(false);
		Resources.UnloadUnusedAssets();
	}
	void ClearList(RectTransform List){
		for(int i=0;i<List.childCount;i++){
			Destroy(List.GetChild(i).gameObject);
		}
		// Detaching empties the list at once, because the Destroy calls above take effect only at
		// the end of the frame.
		List.DetachChildren();
		Resources.UnloadUnusedAssets();
	}
	public void SizeSliderValueChange(RectTransform Size){
		// Shows the slider as a whole percentage, e.g. 0.75 shows "75%".
		Size.FindChild("SizeText").GetComponent<Text>().text=(SizeScale.value*100).ToString("0")+"%";
		SizeScaleValue=SizeScale.value;
	}
	public void RandomTexture(){
		if(UIMode!=null){
			List<int> mats;
			List<Texture2D> textures=UIMode.GetComponent<IrregularMode>().GetTextures(out mats);
			List<Texture2D> newtextures=new List<Texture2D>();
			// Fewer than two slots leave everything unchanged, and exactly two are swapped. With
			// more, textures are drawn at random without replacement, which gives a permutation.
			if(mats.Count<2){
				return;
			}else{
				if(mats.Count==2){
					newtextures.Add(textures[1]);
					newtextures.Add(textures[0]);
				}else if(mats.Count>2){
					for(int i=0;i<mats.Count;i++){
						int rand=UnityEngine.Random.Range(0,textures.Count);
						newtextures.Add(textures[rand]);
						textures.RemoveAt(rand);
					}
				}
				for(int i=0;i<mats.Count;i++){
					UIMode.GetComponent<IrregularMode>().SetTexture(newtextures[i],mats[i]);
					// The slot indices returned in mats double as button names.
					ButtonList.Find(mats[i].ToString()).transform.FindChild("ProductImage").GetComponent<RawImage>().texture=newtextures[i];
					if(newtextures[i].width>newtextures[i].height){
						ButtonList.Find(mats[i].ToString()).transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta=new Vector2(80,80f*newtextures[i].height/newtextures[i].width);
					}else if(newtextures[i].width<newtextures[i].height){
						ButtonList.Find(mats[i].ToString()).transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta=new Vector2(80f*newtextures[i].width/newtextures[i].height,80);
					}else{
						ButtonList.Find(mats[i].ToString()).transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta=new Vector2(80,80);
					}
				}
			}
		}
	}
	public void SelectProduct(){
		ProductViewer.Show(ButtonList.childCount,SelectProduct_CallBack);
	}
	void SelectProduct_CallBack(ArrayList Items){
		// Started by its method name, so the string must match the coroutine's name.
		StartCoroutine ("ILoadProduct",Items);
	}
	IEnumerator ILoadProduct(ArrayList Items){
		for(int i=0;i<Items.Count;i++){
			// The i-th selected product goes to the i-th button, and the button's name gives the
			// material slot.
			int Index=int.Parse(ButtonList.GetChild(i).name);
			string ProductId=Items[i].ToString();
			foreach(XmlNode node in GlobalClass.ProductNodes){
				if(node.Attributes["cid"].Value==ProductId)
				{
					WWW LoadTexture = new WWW("file://"+GlobalClass.EscapeURL(GlobalClass.GetProduct_Path()+"/"+node.Attributes["puthumb"].Value));  
					yield return LoadTexture;  
					if (string.IsNullOrEmpty(LoadTexture.error))
					{  
						Texture2D tex=LoadTexture.texture;
						// The texture is named with the product's cid.
						tex.name=node.Attributes["cid"].Value;
						UIMode.GetComponent<IrregularMode>().SetTexture(tex,Index);
						ButtonList.FindChild(Index.ToString()+"/ProductImage").GetComponent<RawImage>().texture=tex;
						if(tex.width>tex.height){
							ButtonList.FindChild(Index.ToString()+"/ProductImage").GetComponent<RectTransform>().sizeDelta=new Vector2(80,80f*tex.height/tex.width);
						}else if(tex.width<tex.height){
							ButtonList.FindChild(Index.ToString()+"/ProductImage").GetComponent<RectTransform>().sizeDelta=new Vector2(80f*tex.width/tex.height,80);
						}else{
							ButtonList.FindChild(Index.ToString()+"/ProductImage").GetComponent<RectTransform>().sizeDelta=new Vector2(80,80);
						}
					}
					// Stops at the first matching cid, even if the thumbnail failed to load.
					break;
				}
			}
		}
		Resources.UnloadUnusedAssets();
	}
}
