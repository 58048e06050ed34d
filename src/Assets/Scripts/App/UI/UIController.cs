/*
 * Drives the paving scene's on-screen controls. It slides panels and windows in and out with
 * DOTween, fills picture lists from local files and the user's saved modes, and forwards clicks to
 * the scene controllers (TextureController, CutController, CombinationClass, PinhuaController,
 * IrregularController and others). Awake records the first instance in the static UIObject, and
 * Start runs a coroutine that fits the side panels to the scaled screen height. The rest is driven
 * by UI events. Floating windows park at anchored y 700 when closed and slide down to GetPanelPosY
 * when shown. ShowWindows remembers the last window shown so that other panels can close or
 * restore it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using DG.Tweening;
using static ModeStaticClass;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// UI管理类
/// </summary>
public class UIController : MonoBehaviour
{
    /// <summary>
    /// 动画速度
    /// </summary>
    public float AnimSpeed = 0.3f;

    /// <summary>
    /// 已加载的贴图资源包
    /// </summary>
    public Dictionary<string, AssetBundle> TextureAssetBundles = new Dictionary<string, AssetBundle>();

    /// <summary>
    /// 左方面板
    /// </summary>
    public RectTransform Left;

    /// <summary>
    /// 下方面板
    /// </summary>
    public RectTransform Bottom;

    /// <summary>
    /// 施工方式下面的按键列表
    /// </summary>
    public RectTransform BottomList;

    /// <summary>
    /// 底部中间区域
    /// </summary>
    public GameObject BottomMiddle;

    /// <summary>
    /// 下方按键中的阻断者
    /// </summary>
    public GameObject BottomBlocker;

    /// <summary>
    /// 产品和样式的面板
    /// </summary>
    public RectTransform ProductPanel;

    /// <summary>
    /// 产品和样式按钮的面板
    /// </summary>
    public RectTransform ProductButtonPanel;

    /// <summary>
    /// 产品面板
    /// </summary>
    public RectTransform Product;

    /// <summary>
    /// 样式面板
    /// </summary>
    public RectTransform Style;

    /// <summary>
    /// 造型转换的toggle
    /// </summary>
    public GameObject StyleToggle;

    /// <summary>
    /// Fitted sizes recorded in InitializeUI. They are the targets the show animations in
    /// ControllerButton_Click and ProductShow return to after a hide has shrunk the panels.
    /// </summary>
    Vector2 LeftSize;
    Vector2 ProductPanelSize;

    /// <summary>
    /// 常规UI
    /// </summary>
    public RectTransform ConventionPanel;

    /// <summary>
    /// 常规物体列表
    /// </summary>
    public RectTransform ConventionList;

    /// <summary>
    /// 常规UI的标签
    /// </summary>
    public RectTransform Convention;

    /// <summary>
    /// 自由造型UI
    /// </summary>
    public RectTransform IrregularPanel;

    /// <summary>
    /// 自由造型物体列表
    /// </summary>
    public RectTransform IrregularList;

    /// <summary>
    /// 自由造型UI的标签
    /// </summary>
    public RectTransform Irregular;

    /// <summary>
    /// 自由造型UI的物件面板
    /// </summary>
    public RectTransform IrregularWindows;

    /// <summary>
    /// 拼花UI
    /// </summary>
    public RectTransform CombinationPanel;

    /// <summary>
    /// 拼花UI的标签
    /// </summary>
    public RectTransform Combination;

    /// <summary>
    /// 拼花UI的物件面板
    /// </summary>
    public RectTransform CombinationWindows;

    /// <summary>
    /// 拼花的物件列表
    /// </summary>
    public RectTransform CombinationUIList;

    /// <summary>
    /// 拼花UI
    /// </summary>
    [Header("拼花UI")]
    public RectTransform PinhuaPanel;

    /// <summary>
    /// 拼花UI的标签
    /// </summary>
    public RectTransform Pinhua;

    /// <summary>
    /// 拼花UI的物件面板
    /// </summary>
    public RectTransform PinhuaWindows;

    /// <summary>
    /// 拼花的物件列表
    /// </summary>
    public RectTransform PinhuaUIList;

    /// <summary>
    /// 拼花的已创建物件管理列表
    /// </summary>
    public RectTransform PinhuaManageUIList;

    /// <summary>
    /// 拼花的创建UI
    /// </summary>
    public RectTransform PinhuaCreatPanel;

    /// <summary>
    /// 拼花的管理UI
    /// </summary>
    public RectTransform PinhuaManagePanel;

    /// <summary>
    /// 拼花UI的左侧按键按扭
    /// </summary>
    public RectTransform PinhuaButtonPanel;

    /// <summary>
    /// 切割UI
    /// </summary>
    [Header("切割UI")]
    public RectTransform Cut;

    /// <summary>
    /// 切割的物件面板
    /// </summary>
    public RectTransform CutWindows;

    /// <summary>
    /// 二维码UI
    /// </summary>
    [Header("二维码UI")]
    public RectTransform QRWindows;

    /// <summary>
    /// 二维码图像
    /// </summary>
    public RawImage QRImage;

    /// <summary>
    /// VR按扭对象
    /// </summary>
    public GameObject VRGameObject;

    /// <summary>
    /// UI对象
    /// </summary>
    public static UIController UIObject;

    /// <summary>
    /// The floating window most recently slid in (reject, cut, ZF, QR, irregular, combination or
    /// pinhua window). BottomButtonValueChange slides it away, and ControllerButton_Click hides and
    /// restores it.
    /// </summary>
    RectTransform ShowWindows;
    /// <summary>
    /// The bottom toggle that opened the current panel. BottomButtonValueChange(null) switches it
    /// off when every panel is being closed from code.
    /// </summary>
    Toggle ShowWindowsToggle;

    /// <summary>
    /// 撤销按扭
    /// </summary>
    public Button ChexiaoBtn;

    /// <summary>
    /// 还原按扭
    /// </summary>
    public Button HuanyuanBtn;

    /// <summary>
    /// 产品设置面板
    /// </summary>
    public GameObject SetCreatWindows;

    /// <summary>
    /// 全景按扭
    /// </summary>
    public Toggle QuanjingBtn;

    /// <summary>
    /// UI总按扭当前状态
    /// </summary>
    [NonSerialized]
    public Toggle IsSelect;

    /// <summary>
    /// LOGO贴图
    /// </summary>
    public Image Logo;

    /// <summary>
    /// 主UI对象
    /// </summary>
    public GameObject UIWindow;

    /// <summary>
    /// 分享按钮
    /// </summary>
    public GameObject ShareBtn;

    /// <summary>
    /// VR按扭
    /// </summary>
    public GameObject VRButton;

    /// <summary>
    /// 正在给设置面板赋值
    /// </summary>
    bool SetValue;

    /// <summary>
    /// Only the first instance becomes the static UIObject. A later instance keeps working through
    /// its own serialized references but is not reachable through UIObject.
    /// </summary>
    void Awake()
    {
        if (UIObject == null)
        {
            UIObject = GetComponent<UIController>();
        }

        // The floating overlay stays hidden while this scene is open. BackSceneKu shows it again
        // when returning to the hidden scene.
        FloatingController.Hide();

        // A custom logo is used only if DIYLogo.png exists in the brand folder. It is loaded at
        // 110 by 40, and otherwise the serialized sprite stays.
        string LogoPath = GlobalClass.GetBrand_FilePath() + "/DIYLogo.png";
        if (File.Exists(LogoPath))
        {
            Logo.sprite = ImageTool.LoadSpritByPath(LogoPath, 110, 40, true);
        }
    }

    /// <summary>
    /// 获得铺贴面板的高度
    /// </summary>
    /// <returns></returns>
    public static float GetPanelPosY()
    {
        // The space left above the panels is half the scaled screen height minus 315 (120 + 195).
        // With a scaled height of 800 that gives 400 - 315 = 85, so the window sits at y 0. With
        // 500 it gives 250 - 315 = -65, so the window is pushed to y 65 to stay on screen.
        float h = (UICanvesScaler.GetScaleHeight() / 2) - 120 - 195;
        if (h >= 0)
        {
            return 0;
        }
        return -h;
    }

    /// <summary>
    /// The layout work runs as a coroutine so that its last step can wait one frame.
    /// </summary>
    void Start()
    {
        StartCoroutine(InitializeUI());
    }

    /// <summary>
    /// Sets the one-time starting state: location marker off, panorama wiring, reject setup, left
    /// panel height, undo and redo disabled, the style toggle, the scene QR code and the VR button
    /// position. The bottom bar is sized last.
    /// </summary>
    private IEnumerator InitializeUI()
    {
        if (ModeClass.LocationObject != null)
        {
            ModeClass.LocationObject.SetActive(false);
        }

        // In panorama mode the focus event is routed to FocusClick and the panorama toggle starts
        // on. Otherwise the panorama toggle is hidden entirely.
        if (ModeClass.IsPanoramic)
        {
            ModeClass.Focus_Click += FocusClick;
            QuanjingBtn.isOn = true;
        }
        else
        {
            QuanjingBtn.gameObject.SetActive(false);
        }

        RejectController.Init.InitializeReject();

        #region 屏幕缩放适应
        // Left panel height is the scaled height minus 180, capped by the button list. With a
        // scaled height of 800 and a 400-high list, 620 > 400, so the panel becomes 430 and "More"
        // is hidden. With a 900-high list the panel stays 620 and "More" is shown for paging.
        float LeftHeight = UICanvesScaler.GetScaleHeight() - 180;
        float ListHeight = Left.FindChild("ScrollView/Viewport/ButtonList").GetComponent<RectTransform>().sizeDelta.y;
        if (LeftHeight > ListHeight)
        {
            LeftHeight = ListHeight + 30;
            Left.FindChild("More").gameObject.SetActive(false);
            Left.sizeDelta = new Vector2(60, LeftHeight);
        }
        else
        {
            Left.FindChild("More").gameObject.SetActive(true);
            Left.sizeDelta = new Vector2(60, LeftHeight);
        }

        ChexiaoBtn.interactable = false;
        HuanyuanBtn.interactable = false;

        // These values must be captured after the height fit above. Otherwise the show animations
        // would restore the unfitted prefab sizes.
        LeftSize = Left.sizeDelta;
        ProductPanelSize = ProductPanel.sizeDelta;

        // Unloads the AssetBundle held in SceneTemp while keeping the objects already loaded from
        // it (Unload(false)).
        if (PeiZhuanController.SceneTemp != null)
        {
            PeiZhuanController.SceneTemp.Unload(false);
        }

        // The style-switch toggle is offered only when ModeClass.IsPSB is set.
        StyleToggle.SetActive(ModeClass.IsPSB);

        // The QR code encodes the open scene name. SaveQRCode and PrintQR build their share image
        // from the same name.
        QRImage.texture = QRTool.CreatQRTextureForString(GlobalClass.OpenSceneName, 1);

        // Places the VR button 60 units above the top edge of the fitted left panel.
        VRButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(5, LeftHeight + 60);
        #endregion

        // The bottom bar is sized one frame after the rest. By then the button list has had a
        // frame to update its own size.
        yield return null;

        Bottom.sizeDelta = new Vector2(BottomList.sizeDelta.x + 10, 60);
    }

    /// <summary>
    /// 左方列表更多按扭
    /// </summary>
    public void LeftMore_Click(RectTransform List)
    {
        // Stops any inertial scroll first, so the tween below is not fought by leftover velocity.
        Left.Find("ScrollView").GetComponent<ScrollRect>().velocity = Vector2.zero;

        // cH is the visible list height: the panel height minus the 30 units taken by the "More"
        // button.
        float cH = Left.sizeDelta.y - 30;

        // Pages down by one visible height while more than a full page remains below; otherwise it
        // jumps to the end. Take list 1000 and cH 400. From 0, 1000 - 400 - 0 = 600 > 400, so it
        // moves to 400. From 400, 200 is not > 400, so it moves to 1000 - 400 = 600, the last
        // page.
        if (List.sizeDelta.y - cH - List.anchoredPosition.y > cH)
        {
            List.DOAnchorPosY(List.anchoredPosition.y + cH, AnimSpeed, true);
        }
        else
        {
            List.DOAnchorPosY(List.sizeDelta.y - cH, AnimSpeed, true);
        }
    }



    /// <summary>
    /// 在铺贴时全景需要关闭自身的状态
    /// </summary>
    /// <param name="Btn"></param>
    void FocusClick(Button Btn)
    {
        // Turning the panorama toggle off first routes through QuanJing_ValueChange. That stops
        // camera orbiting before the focus view opens for the clicked button.
        QuanjingBtn.isOn = false;
        FocusController.Init.FocusShow(Btn.name);
    }

    /// <summary>
    /// 全景开关值改变
    /// </summary>
    /// <param name="Tog"></param>
    public void QuanJing_ValueChange(Toggle Tog)
    {
        // Does nothing outside panorama mode. Turning panorama on also releases the selected
        // rotate or move tool, and turning it off turns that tool back on.
        if (ModeClass.IsPanoramic)
        {
            if (Tog.isOn)
            {
                // IsSelect is the right-hand tool toggle kept by RightButton_Click. It may be null
                // when no tool is selected.
                if (IsSelect != null)
                {
                    IsSelect.isOn = false;
                }

                // The orbit camera may move only while panorama is on.
                ModeClass.CameraOrbitController.IsMove = true;
                // The toggle's highlight graphic is switched to whichever child is visible, so
                // colour transitions apply to the shown image.
                Tog.targetGraphic = Tog.transform.FindChild("Mark").GetComponent<Graphic>();
                QuanjingBtn.transform.FindChild("Mark").gameObject.SetActive(true);
                QuanjingBtn.transform.FindChild("BackGround").gameObject.SetActive(false);
            }
            else
            {
                if (IsSelect != null)
                {
                    IsSelect.isOn = true;
                }

                ModeClass.CameraOrbitController.IsMove = false;
                Tog.targetGraphic = Tog.transform.FindChild("BackGround").GetComponent<Graphic>();
                QuanjingBtn.transform.FindChild("BackGround").gameObject.SetActive(true);
                QuanjingBtn.transform.FindChild("Mark").gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 造型选择开关值改变
    /// </summary>
    /// <param name="Tog"></param>
    public void ChangeModel_Value(Toggle Tog)
    {
        // On means creating new products (ProductModel.Creat), and off means paving
        // (ProductModel.Paving). ParsingURL reads this mode to decide whether to open the
        // irregular window.
        if (Tog.isOn)
        {
            TextureController.UserTexture.PM = ProductModel.Creat;
            Tog.targetGraphic = Tog.transform.FindChild("Mark").GetComponent<Graphic>();

            Tog.transform.FindChild("Mark").gameObject.SetActive(true);
            Tog.transform.FindChild("BackGround").gameObject.SetActive(false);
        }
        else
        {
            TextureController.UserTexture.PM = ProductModel.Paving;
            Tog.targetGraphic = Tog.transform.FindChild("BackGround").GetComponent<Graphic>();

            Tog.transform.FindChild("BackGround").gameObject.SetActive(true);
            Tog.transform.FindChild("Mark").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 阻断点击的时候提示当前产品不允许使用这个功能
    /// </summary>
    public void ButtonListBlocker_Click()
    {
        // Shown when the blocker over the bottom buttons is clicked.
        UguiNoticeBox.Show("当前产品不允许使用这个功能");
    }

    #region 基础属性设置

    /// <summary>
    /// 显示设置产品基础属性
    /// </summary>
    public void ShowSetCreatWindows()
    {
        // Opens the settings panel only while a product object is selected (DragMode.ModeBase). It
        // first closes every bottom panel and panorama.
        if (DragMode.ModeBase != null)
        {
            // A null toggle makes BottomButtonValueChange close all panels and switch off the last
            // opened toggle without opening anything new.
            BottomButtonValueChange(null);
            QuanjingBtn.isOn = false;
            SetCreatWindows.SetActive(true);
            // The controls are filled only after the slide-in ends. ModeBase is read at that
            // moment, not at the click.
            SetCreatWindows.transform.FindChild("ProductSet").GetComponent<RectTransform>().DOLocalMoveY(0, AnimSpeed, true).OnComplete(() =>
            {
                // SetValue stays true while the controls are written. Every Set* handler below
                // returns early on it, so loading values does not write them back into the
                // product.
                SetValue = true;

                // The preview comes from the main texture on the product's "Zhuan" child. This
                // expects that texture to be a Texture2D.
                Texture2D ProductTexture = DragMode.ModeBase.transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material.mainTexture as Texture2D;

                SetCreatWindows.transform.FindChild("ProductSet/ProductImage").GetComponent<Image>().sprite = Sprite.Create(ProductTexture, new Rect(0, 0, ProductTexture.width, ProductTexture.height), new Vector2(0f, 0f));

                SetCreatWindows.transform.FindChild("ProductSet/IsZhuanFeng").GetComponent<Toggle>().isOn = DragMode.ModeBase.IsZhuanFeng;
                SetCreatWindows.transform.FindChild("ProductSet/IsLockUV").GetComponent<Toggle>().isOn = DragMode.ModeBase.IsLockUV;
                // Width maps to DefaultScale.x and height to DefaultScale.z, the product's
                // horizontal extents.
                SetCreatWindows.transform.FindChild("ProductSet/WidthSlider").GetComponent<Slider>().value = DragMode.ModeBase.DefaultScale.x;
                SetCreatWindows.transform.FindChild("ProductSet/HeightSlider").GetComponent<Slider>().value = DragMode.ModeBase.DefaultScale.z;
                SetCreatWindows.transform.FindChild("ProductSet/WidthInputField").GetComponent<InputField>().text = DragMode.ModeBase.DefaultScale.x.ToString();
                SetCreatWindows.transform.FindChild("ProductSet/HeightInputField").GetComponent<InputField>().text = DragMode.ModeBase.DefaultScale.z.ToString();
                SetCreatWindows.transform.FindChild("ProductSet/IsLockPosition").GetComponent<Toggle>().isOn = DragMode.ModeBase.IsLockPosition;

                // Clears the flag once the values are loaded, so later user edits reach the
                // product again.
                SetValue = false;
            }
            );
        }
    }

    /// <summary>
    /// 关闭设置产品基础属性
    /// </summary>
    public void ColoseSetCreatWindows()
    {
        // Slides the panel to y 700, out of view. After that it drops the preview sprite,
        // deactivates the panel and asks Unity to free unreferenced assets.
        SetCreatWindows.transform.FindChild("ProductSet").GetComponent<RectTransform>().DOLocalMoveY(700, AnimSpeed, true).OnComplete(() =>
        {
            SetCreatWindows.transform.FindChild("ProductSet/ProductImage").GetComponent<Image>().sprite = null;
            SetCreatWindows.SetActive(false);
            // The sprite made in ShowSetCreatWindows is no longer referenced at this point, so it
            // can be released here.
            Resources.UnloadUnusedAssets();
        });
    }

    /// <summary>
    /// 删除创建module物体
    /// </summary>
    public void DeleteCreatBase()
    {
        // Deletes only after the user confirms with OK. Cancel leaves the product and the panel as
        // they are.
        UguiMessageBox.Show("提示", "是否要删除该产品？", UguiMessageButtonStyle.OkAndCanel, new UguiMessageBox.MessageBoxButtonEventArgs(Ubtn =>
        {
            if (Ubtn == UguiMessageButton.Ok)
            {
                // Destroys the currently selected product object and then slides the settings
                // panel away.
                Destroy(DragMode.ModeBase.gameObject);
                ColoseSetCreatWindows();
            }
        }));
    }

    /// <summary>
    /// 设置转角值改变
    /// </summary>
    /// <param name="Tog"></param>
    public void SetZhuanFeng(Toggle Tog)
    {
        // Ignores toggle events raised while ShowSetCreatWindows is loading the current values.
        if (SetValue)
        {
            return;
        }
        // The flag is written only when it differs, so an unchanged toggle does not reassign it.
        if (DragMode.ModeBase.IsZhuanFeng != Tog.isOn)
        {
            DragMode.ModeBase.IsZhuanFeng = Tog.isOn;
        }
    }

    /// <summary>
    /// 设置物件宽度
    /// </summary>
    /// <param name="WidthSlider"></param>
    public void SetModeWidth(Slider WidthSlider)
    {
        if (SetValue)
        {
            return;
        }
        if (DragMode.ModeBase != null)
        {
            // Applies the slider value to the product and mirrors it into the width text box,
            // keeping both controls in step.
            DragMode.ModeBase.SetWidth(WidthSlider.value);
            SetCreatWindows.transform.FindChild("ProductSet/WidthInputField").GetComponent<InputField>().text = WidthSlider.value.ToString();
        }
    }

    /// <summary>
    /// 设置物件宽度输入框
    /// </summary>
    /// <param name="TextBox"></param>
    public void SetModeWidthInputFiled(InputField TextBox)
    {
        if (SetValue)
        {
            return;
        }

        // Typed width is parsed and clamped to the slider's range before it is applied.
        if (DragMode.ModeBase != null)
        {
            Slider WidthSlider = SetCreatWindows.transform.FindChild("ProductSet/WidthSlider").GetComponent<Slider>();
            float value;
            // Text that does not parse as a float falls back to the slider's current value and is
            // rewritten, so the box never keeps an invalid entry.
            if (!float.TryParse(TextBox.text, out value))
            {
                value = WidthSlider.value;
                TextBox.text = value.ToString();
            }

            // Out-of-range values are clamped and the box shows the clamped number. With a range
            // of 10 to 200, typing 250 applies 200 and typing 3 applies 10.
            if (value > WidthSlider.maxValue)
            {
                TextBox.text = WidthSlider.maxValue.ToString();
                value = WidthSlider.maxValue;
            }

            if (value < WidthSlider.minValue)
            {
                TextBox.text = WidthSlider.minValue.ToString();
                value = WidthSlider.minValue;
            }

            DragMode.ModeBase.SetWidth(value);
            // The slider is moved to the applied value so the two controls agree.
            WidthSlider.value = value;
        }
    }

    /// <summary>
    /// 设置物件高度
    /// </summary>
    /// <param name="HeightSlider"></param>
    public void SetModeHeight(Slider HeightSlider)
    {
        if (SetValue)
        {
            return;
        }
        if (DragMode.ModeBase != null)
        {
            DragMode.ModeBase.SetHeight(HeightSlider.value);
            SetCreatWindows.transform.FindChild("ProductSet/HeightInputField").GetComponent<InputField>().text = HeightSlider.value.ToString();
        }
    }

    /// <summary>
    /// 设置物件高度输入框
    /// </summary>
    /// <param name="TextBox"></param>
    public void SetModeHeightInputFiled(InputField TextBox)
    {
        if (SetValue)
        {
            return;
        }

        if (DragMode.ModeBase != null)
        {
            // Same parse and clamp steps as the width box, against the height slider's range. The
            // result goes to SetHeight.
            Slider HeightSlider = SetCreatWindows.transform.FindChild("ProductSet/HeightSlider").GetComponent<Slider>();
            float value;
            if (!float.TryParse(TextBox.text, out value))
            {
                value = HeightSlider.value;
                TextBox.text = value.ToString();
            }

            if (value > HeightSlider.maxValue)
            {
                TextBox.text = HeightSlider.maxValue.ToString();
                value = HeightSlider.maxValue;
            }

            if (value < HeightSlider.minValue)
            {
                TextBox.text = HeightSlider.minValue.ToString();
                value = HeightSlider.minValue;
            }

            DragMode.ModeBase.SetHeight(value);
            HeightSlider.value = value;
        }
    }

    /// <summary>
    /// 重设宽度
    /// </summary>
    public void ResetWidth()
    {
        if (DragMode.ModeBase != null)
        {
            // SetValue is raised around the control updates, so the slider change does not come
            // back through SetModeWidth and apply the width a second time.
            SetValue = true;
            // ResetWidth on the product returns the width it reset to, and that value is shown in
            // both controls.
            float value = DragMode.ModeBase.ResetWidth();
            Slider WidthSlider = SetCreatWindows.transform.FindChild("ProductSet/WidthSlider").GetComponent<Slider>();

            SetCreatWindows.transform.FindChild("ProductSet/WidthInputField").GetComponent<InputField>().text = value.ToString();
            WidthSlider.value = value;
            SetValue = false;
        }
    }

    /// <summary>
    /// 重设高度
    /// </summary>
    public void ResetHeight()
    {
        if (DragMode.ModeBase != null)
        {
            SetValue = true;
            // Same pattern as ResetWidth, for the height slider and text box.
            float value = DragMode.ModeBase.ResetHeight();

            Slider HeightSlider = SetCreatWindows.transform.FindChild("ProductSet/HeightSlider").GetComponent<Slider>();

            SetCreatWindows.transform.FindChild("ProductSet/HeightInputField").GetComponent<InputField>().text = value.ToString();
            HeightSlider.value = value;
            SetValue = false;
        }
    }

    /// <summary>
    /// 设置是否锁定UV
    /// </summary>
    /// <param name="Tog"></param>
    public void SetLockUV(Toggle Tog)
    {
        if (SetValue)
        {
            return;
        }
        if (DragMode.ModeBase != null)
        {
            // Copies the toggle state to the product only when a product is selected and the state
            // differs.
            if (DragMode.ModeBase.IsLockUV != Tog.isOn)
            {
                DragMode.ModeBase.IsLockUV = Tog.isOn;
            }
        }
    }

    /// <summary>
    /// 设置是否锁定位置
    /// </summary>
    /// <param name="Tog"></param>
    public void SetModeLockPosition(Toggle Tog)
    {
        if (SetValue)
        {
            return;
        }
        if (DragMode.ModeBase != null)
        {
            // Same guard and copy as SetLockUV, for the position lock.
            if (DragMode.ModeBase.IsLockPosition != Tog.isOn)
            {
                DragMode.ModeBase.IsLockPosition = Tog.isOn;
            }
        }
    }
    #endregion

    /// <summary>
    /// 施工方式选择按扭
    /// </summary>
    /// <param name="Tog"></param>
    public void ControllerButton_Click(Toggle Tog)
    {
        // The toggle is disabled until its open or close animation ends, so a second click cannot
        // start the opposite animation halfway through.
        Tog.interactable = false;
        if (Tog.isOn)
        {
            Tog.transform.FindChild("Background").gameObject.SetActive(false);
            Tog.transform.FindChild("CheckMark").gameObject.SetActive(true);
            Tog.targetGraphic = Tog.transform.FindChild("CheckMark").GetComponent<Graphic>();

            // Grows the left panel back to its fitted size, and the bottom bar to the button list
            // width plus 10.
            Left.DOSizeDelta(LeftSize, AnimSpeed);
            Bottom.DOSizeDelta(new Vector2(BottomList.sizeDelta.x + 10, 60), AnimSpeed).OnComplete(() =>
            {
                BottomMiddle.SetActive(true);
                Tog.interactable = true;
                // After showing the bars, a floating window that was only hidden (still at x 0,
                // not slid away) is made visible again.
                if (ShowWindows != null)
                {
                    if (ShowWindows.anchoredPosition.x == 0)
                    {
                        ShowWindows.gameObject.SetActive(true);
                    }
                }
            }
            );
        }
        else
        {
            Tog.transform.FindChild("Background").gameObject.SetActive(true);
            Tog.transform.FindChild("CheckMark").gameObject.SetActive(false);
            Tog.targetGraphic = Tog.transform.FindChild("Background").GetComponent<Graphic>();

            // Hiding the bars also hides an open floating window in place, without moving it. That
            // lets the show branch bring it back.
            if (ShowWindows != null)
            {
                if (ShowWindows.anchoredPosition.x == 0 && (ShowWindows.gameObject.activeSelf))
                {
                    ShowWindows.gameObject.SetActive(false);
                }
            }

            BottomMiddle.SetActive(false);
            // Collapses the left panel to zero height and the bottom bar to zero width. The toggle
            // is enabled again only when the bottom animation finishes.
            Left.DOSizeDelta(new Vector2(Left.sizeDelta.x, 0), AnimSpeed);
            Bottom.DOSizeDelta(new Vector2(0, Bottom.sizeDelta.y), AnimSpeed).OnComplete(() => Tog.interactable = true);
        }
    }

    /// <summary>
    /// 切换产品和样式按扭
    /// </summary>
    /// <param name="Tog"></param>
    public void ProductShow(Toggle Tog)
    {
        // Opening expands the button strip to 100 wide and then the product panel. Closing runs in
        // reverse order. The toggle stays disabled until the second tween finishes.
        Tog.interactable = false;
        if (Tog.isOn)
        {
            Tog.transform.FindChild("Background").gameObject.SetActive(false);
            Tog.transform.FindChild("CheckMark").gameObject.SetActive(true);

            ProductButtonPanel.DOSizeDelta(new Vector2(100, 50), AnimSpeed, true).OnComplete(() =>
            {
                ProductPanel.DOSizeDelta(ProductPanelSize, AnimSpeed).OnComplete(() =>
                {
                    Tog.interactable = true;
                }
                );
            }
            );
        }
        else
        {
            Tog.transform.FindChild("Background").gameObject.SetActive(true);
            Tog.transform.FindChild("CheckMark").gameObject.SetActive(false);

            // Closing sets the panel height to minus the scaled screen height, so it collapses out
            // of view whatever the screen size.
            ProductPanel.DOSizeDelta(new Vector2(ProductPanelSize.x, -UICanvesScaler.GetScaleHeight()), AnimSpeed).OnComplete(() =>
            {
                ProductButtonPanel.DOSizeDelta(new Vector2(0, 50), AnimSpeed, true).OnComplete(() =>
                {
                    Tog.interactable = true;
                }
                );
            }
            );
        }
    }

    /// <summary>
    /// 切换产品和样式
    /// </summary>
    /// <param name="Tog"></param>
    public void ChangeProductAndStyle(Toggle Tog)
    {
        // The product and style views slide past each other. The one going out is deactivated when
        // its tween ends.
        if (Tog.isOn)
        {
            // The selected toggle is locked, so clicking it again cannot replay the slide. It is
            // unlocked when another toggle takes over and it turns off.
            Tog.interactable = false;
            switch (Tog.name)
            {
                case "Product":
                    Product.gameObject.SetActive(true);
                    Product.DOLocalMoveX(0, AnimSpeed);
                    Style.DOLocalMoveX(150, AnimSpeed).OnComplete(() =>
                    {
                        Style.gameObject.SetActive(false);
                    }
                    );
                    break;
                case "Style":
                    Style.gameObject.SetActive(true);
                    Style.DOLocalMoveX(0, AnimSpeed);
                    // Product moves out to x -160 and style moves out to x 150, so each leaves on
                    // its own side.
                    Product.DOLocalMoveX(-160, AnimSpeed).OnComplete(() =>
                    {
                        Product.gameObject.SetActive(false);
                    }
                    );
                    break;
            }
        }
        else
        {
            Tog.interactable = true;
        }
    }

    /// <summary>
    /// 显示帮助信息
    /// </summary>
    public void Help_Click()
    {
        HelpController.HelpShow("DIYHelp");
    }

    /// <summary>
    /// 底部按钮的切换和反关闭
    /// </summary>
    /// <param name="Tog"></param>
    public void BottomButtonValueChange(Toggle Tog)
    {
        #region 关闭所有操作面板
        // Each call first resets everything: panorama off, all four paving panels hidden, the
        // middle area hidden, and the last floating window sent away.
        QuanjingBtn.isOn = false;
        ConventionPanel.gameObject.SetActive(false);
        IrregularPanel.gameObject.SetActive(false);
        CombinationPanel.gameObject.SetActive(false);
        PinhuaPanel.gameObject.SetActive(false);
        BottomMiddle.SetActive(false);

        if (ShowWindows != null)
        {
            Vector2 v2 = ShowWindows.anchoredPosition;
            // Only a window that is visibly down (y below 100) is slid up to y 700. One already
            // parked is left alone.
            if (v2.y < 100)
            {
                // The window is kept in a local so that the completion callback deactivates this
                // window, even if ShowWindows is replaced before the tween ends.
                RectTransform tempWindows = ShowWindows;
                tempWindows.DOAnchorPos(new Vector2(0, 700), AnimSpeed).OnComplete(() =>
                {
                    tempWindows.gameObject.SetActive(false);
                });
            }
        }
        #endregion

        // Called with null from ShowSetCreatWindows. It switches off the remembered toggle, which
        // calls this handler again with that toggle turning off, and then stops.
        if (Tog == null)
        {
            if (ShowWindowsToggle != null)
            {
                ShowWindowsToggle.isOn = false;
            }
            return;
        }

        if (Tog.isOn)
        {
            // Opening any panel also slides the product settings panel away.
            ColoseSetCreatWindows();
            ShowWindowsToggle = Tog;

            // The active toggle is locked until it turns off, so only another button in its group
            // can switch panels.
            Tog.interactable = false;
            switch (Tog.name)
            {
                case "Convention":
                    BottomMiddle.SetActive(true);
                    // Opening the regular panel also sets the paving method to regular.
                    TextureController.UserTexture.PavingType = PavingMethod.Convention;
                    ConventionPanel.gameObject.SetActive(true);
                    CreatConventionList();
                    break;
                case "Irregular":
                    BottomMiddle.SetActive(true);
                    IrregularPanel.gameObject.SetActive(true);
                    CreatIrregularList();
                    break;
                case "Combination":
                    BottomMiddle.SetActive(true);
                    CombinationClass.CmbObject.IsChangeTexture = true;
                    CombinationPanel.gameObject.SetActive(true);
                    // The combination list is built only the first time. Later openings reuse the
                    // existing items.
                    if (CombinationUIList.childCount == 0)
                    {
                        CreatCombinationList();
                    }
                    break;
                case "Pinhua":
                    BottomMiddle.SetActive(true);
                    PinhuaPanel.gameObject.SetActive(true);
                    break;
                case "RejectButton":
                    // The reject and ZF controllers open their own windows and return them, so
                    // that they are closed like the others later.
                    ShowWindows = RejectController.Init.ShowWindow();
                    break;
                case "CutButton":
                    CutWindows.gameObject.SetActive(true);
                    CutWindows.DOAnchorPos(new Vector2(0, GetPanelPosY()), AnimSpeed);
                    ShowWindows = CutWindows;
                    // Cutting is enabled and the currently selected texture is handed to the cut
                    // controller.
                    CutController.UserCut.IsCut = true;
                    CutController.UserCut.GetProduct(TextureController.UserTexture.SelectTexture);
                    break;
                case "ZFButton":
                    ShowWindows = ZFController.Init.Show();
                    break;
                case "SaveVRButton":
                    // VR saving needs the fourth character of the permissions string to be "1".
                    // Without it the toggle is switched back off and the user is offered the
                    // upgrade page.
                    if (UserDataHelper.Permissions.Substring(3, 1) == "1")
                    {
                        Tog.transform.FindChild("Mark").gameObject.SetActive(true);
                        Tog.transform.FindChild("Background").gameObject.SetActive(false);
                        VRGameObject.SetActive(true);
                        // The VR user list is requested only after the panel has slid down to y
                        // 60.
                        VRGameObject.transform.FindChild("VRPanel").GetComponent<RectTransform>().DOAnchorPos(new Vector2(0, 60), AnimSpeed, true).OnComplete(() =>
                        {
                            VRController.Init.GetUserList();
                        }
                        );
                    }
                    else
                    {
                        Tog.interactable = true;
                        Tog.isOn = false;
                        UguiMessageBox.Show("提示", "您的账号没有该功能权限，是否获取权限？", UguiMessageButtonStyle.OkAndCanel, new UguiMessageBox.MessageBoxButtonEventArgs(Ubtn =>
                        {
                            if (Ubtn == UguiMessageButton.Ok)
                            {
                                Application.OpenURL(GlobalClass.UpdateUrl);
                            }
                        }));
                    }
                    break;
                case "QRCode":
                    QRWindows.gameObject.SetActive(true);
                    QRWindows.DOAnchorPos(new Vector2(0, GetPanelPosY()), AnimSpeed);
                    ShowWindows = QRWindows;
                    break;
            }
        }
        else
        {
            // Turning off releases the lock and undoes the mode the panel enabled. Toggles without
            // an entry here need no cleanup.
            Tog.interactable = true;
            switch (Tog.name)
            {
                case "CutButton":
                    CutController.UserCut.IsCut = false;
                    break;
                case "Combination":
                    CombinationClass.CmbObject.IsChangeTexture = false;
                    break;
                case "Pinhua":
                    PinhuaController.UserController.IsChangeTexture = false;
                    break;
                case "SaveVRButton":
                    Tog.transform.FindChild("Background").gameObject.SetActive(true);
                    Tog.transform.FindChild("Mark").gameObject.SetActive(false);
                    // The VR panel slides up to y 700. Then it is deactivated and its user list is
                    // closed.
                    VRGameObject.transform.FindChild("VRPanel").GetComponent<RectTransform>().DOAnchorPos(new Vector2(0, 700), AnimSpeed, true).OnComplete(() =>
                    {
                        VRGameObject.SetActive(false);
                        VRController.Init.CloseVRList();
                    }
                    );
                    break;
                case "QRCode":
                    QRWindows.DOAnchorPos(new Vector2(0, 700), AnimSpeed).OnComplete(() =>
                    {
                        QRWindows.gameObject.SetActive(false);
                    });
                    break;
            }
        }
    }

    /// <summary>
    /// 关闭二维码
    /// </summary>
    public void CloseQRCode(Toggle QRToggle)
    {
        // Turning the QR toggle off runs the "QRCode" off case in BottomButtonValueChange, which
        // slides the window away. The toggle is unlocked first.
        QRToggle.interactable = true;
        QRToggle.isOn = false;
    }

    /// <summary>
    /// 保存二维码
    /// </summary>
    public void SaveQRCode()
    {
        if (GlobalClass.OpenSceneName != null)
        {
            string ScenenNumber = GlobalClass.OpenSceneName;
            // The first two entries returned for the scene number are its style and type. They are
            // passed to the share image builder.
            string[] st = DataHelper.GetSceneStyleAndType(ScenenNumber);
            string Style = st[0];
            string Type = st[1];
            CreatPrint.CreatSceneShare(ScenenNumber, ScenenNumber, Style, Type, (texture) =>
            {
                // The share image is encoded as a JPEG at quality 100 and saved under the scene
                // number. A success notice or a failure message is shown accordingly.
                byte[] bytes = texture.EncodeToJPG(100);

                if (ImageViewer.SaveImage(bytes, ScenenNumber))
                {
                    UguiNoticeBox.Show("二维码保存成功");
                }
                else
                {
                    UguiMessageBox.Show("提示", "二维码保存失败");
                }
            });
        }
    }

    public void PrintQR()
    {
        if (GlobalClass.OpenSceneName != null)
        {
            string ScenenNumber = GlobalClass.OpenSceneName;
            string[] st = DataHelper.GetSceneStyleAndType(ScenenNumber);
            string Style = st[0];
            string Type = st[1];
            CreatPrint.CreatSceneShare(ScenenNumber, ScenenNumber, Style, Type, (texture) =>
            {
                // The share image is scaled to 384 by 384 before it is sent to the Bluetooth print
                // view.
                BlueToothPrintController.Show(ImageTool.ZoomTextureByTexture(texture, 384, 384, false, false));
            });
        }
    }

    /// <summary>
    /// 定位显示
    /// </summary>
    public void Location(Toggle Tog)
    {
        // Does nothing if the scene has no location object. Otherwise the marker and the toggle's
        // visuals follow the toggle state.
        if (ModeClass.LocationObject != null)
        {
            if (Tog.isOn)
            {
                Tog.transform.FindChild("Background").gameObject.SetActive(false);
                Tog.transform.FindChild("Checkmark").gameObject.SetActive(true);
                ModeClass.LocationObject.SetActive(true);
            }
            else
            {
                Tog.transform.FindChild("Background").gameObject.SetActive(true);
                Tog.transform.FindChild("Checkmark").gameObject.SetActive(false);
                ModeClass.LocationObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 扫码
    /// </summary>
    public void QRShow()
    {
        // The scan result is handled in a coroutine, because the local-file branch waits on a WWW
        // load.
        QRViewer.Show(Result =>
        {
            StartCoroutine(ParsingURL(Result));
        });
    }

    /// <summary>
    /// 解析扫码得到的内容
    /// </summary>
    /// <param name="ResultText"></param>
    /// <returns></returns>
    IEnumerator ParsingURL(string ResultText)
    {
        // Waits one frame before parsing. Scans whose text lacks GlobalClass.NetworkUrl are
        // ignored.
        yield return null;

        if (ResultText.Contains(GlobalClass.NetworkUrl))
        {
            string product_id = GlobalClass.GetUrlParameter(ResultText, "id");

            // With an "id" parameter the product is loaded. Without one, the scanned link is
            // simply opened in the browser.
            if (product_id != string.Empty)
            {
                string ImagePath = string.Empty;

                // A product found in the local catalogue (cid matches after trimming) is loaded
                // from its local thumbnail path. Its protype is recorded as the product type.
                foreach (XmlNode node in GlobalClass.ProductNodes)
                {
                    if (node.Attributes["cid"].Value.Trim() == product_id.Trim())
                    {
                        ImagePath = "file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["puthumb"].Value);
                        LoadProduct.LoadProductObject.ProductType = node.Attributes["protype"].Value;
                        break;
                    }
                }

                // An empty ImagePath means the id is not in the local catalogue. The scanned URL
                // is then requested with "&type=peizhuanbao" appended, and the response text is
                // used as the image address to download next.
                if (ImagePath == string.Empty)
                {
                    UguiWaitingBox.Show("下载中...", new WWW(ResultText + "&type=peizhuanbao"), WWWResult =>
                    {
                        if (string.IsNullOrEmpty(WWWResult.error))
                        {
                            ImagePath = WWWResult.text;
                            UguiWaitingBox.Show("下载中...", new WWW(ImagePath), Result =>
                            {
                                UguiWaitingBox.Close();

                                if (string.IsNullOrEmpty(Result.error))
                                {
                                    int w = Result.texture.width;
                                    int h = Result.texture.height;
                                    TextureController.UserTexture.SelectTextureName = product_id;
                                    // Downloaded products are always marked "public". The
                                    // irregular window therefore opens when irregular paving and
                                    // create mode are both active.
                                    LoadProduct.LoadProductObject.ProductType = "public";
                                    TextureController.UserTexture.SetSelectTexture(ImageTool.ApplyTextureByTexture(Result.textureNonReadable), w, h);
                                    // In irregular create mode the irregular window opens. In
                                    // every other case the user is told to click a surface to
                                    // pave.
                                    if (TextureController.UserTexture.PavingType == PavingMethod.Irregular && TextureController.UserTexture.PM == ProductModel.Creat)
                                    {
                                        if (LoadProduct.LoadProductObject.ProductType == "public")
                                        {
                                            Irregular_Show();
                                        }
                                    }
                                    else
                                    {
                                        UguiNoticeBox.Show("产品加载完毕，您可以直接点击铺贴位置进行铺贴！");
                                    }
                                }
                                else
                                {
                                    UguiMessageBox.Show("提示", "产品加载失败");
                                }
                            });
                        }
                        else
                        {
                            UguiMessageBox.Show("提示", "下载失败，文件可能不存在");
                        }
                    });
                }
                else
                {
                    // The local thumbnail is loaded inside a using block, so the WWW is disposed
                    // after its texture has been applied.
                    using (WWW LoadTexture = new WWW(ImagePath))
                    {
                        yield return LoadTexture;
                        UguiWaitingBox.Close();

                        if (string.IsNullOrEmpty(LoadTexture.error))
                        {
                            int w = LoadTexture.texture.width;
                            int h = LoadTexture.texture.height;

                            TextureController.UserTexture.SelectTextureName = product_id;
                            // Only products from the local catalogue are reported through
                            // SendProductMessage, not downloaded ones.
                            SendMessageToServer.SendProductMessage(product_id);
                            TextureController.UserTexture.SetSelectTexture(ImageTool.ApplyTextureByTexture(LoadTexture.textureNonReadable), w, h);
                            if (TextureController.UserTexture.PavingType == PavingMethod.Irregular && TextureController.UserTexture.PM == ProductModel.Creat)
                            {
                                if (LoadProduct.LoadProductObject.ProductType == "public")
                                {
                                    Irregular_Show();
                                }
                            }
                            else
                            {
                                UguiMessageBox.Show("提示", "产品加载完毕，您可以直接点击铺贴位置进行铺贴！", UguiMessageButtonStyle.Ok);
                            }
                        }
                        else
                        {
                            UguiMessageBox.Show("提示", "产品加载失败");
                        }
                    }
                }
            }
            else
            {
                Application.OpenURL(ResultText);
            }
        }
    }

    /// <summary>
    /// 取消切割参数
    /// </summary>
    public void CutCanel()
    {
        // Slides the cut window away, turns the cut toggle off (which also disables cutting in
        // BottomButtonValueChange), and calls DisMemory on the cut controller.
        CutWindows.DOAnchorPos(new Vector2(0, 700), AnimSpeed).OnComplete(() =>
        {
            CutWindows.gameObject.SetActive(false);
        });

        Cut.GetComponent<Toggle>().isOn = false;
        CutController.UserCut.DisMemory();
    }

    /// <summary>
    /// 切割应用并保存值
    /// </summary>
    public void CutApply()
    {
        // SetFoorTex is called before closing, then the same close path as cancel runs.
        CutController.UserCut.SetFoorTex();
        CutCanel();
    }

    /// <summary>
    /// Turning the toggle off runs the "SaveVRButton" off case in BottomButtonValueChange, which
    /// slides the VR panel away.
    /// </summary>
    public void CloseVRWindow(Toggle Tog)
    {
        Tog.isOn = false;
    }

    #region 常规贴图

    /// <summary>
    /// 创建常规贴图列表
    /// </summary>
    void CreatConventionList()
    {
        StartCoroutine(GetConvention());
    }

    /// <summary>
    /// 得到常规贴图
    /// </summary>
    IEnumerator GetConvention()
    {
        // The list is filled only while it is empty. DIYModeShow clears it before calling this
        // again.
        yield return null;

        if (ConventionList.childCount == 0)
        {
            // Falls back to the first jpg files in the image folder when the user has no saved
            // regular modes or the third permission character is "0". Otherwise it loads exactly
            // the images named by the user's saved mode rows.
            if (UserDataHelper.GetModeSumByType("Convention") == 0 || UserDataHelper.Permissions.Substring(2, 1) == "0")
            {
                DirectoryInfo Dir = new DirectoryInfo(GlobalClass.GetConventionImage_Path());
                FileInfo[] Files = Dir.GetFiles("*.jpg");

                for (int i = 0; i < Files.Length; i++)
                {
                    // The loop stops once i passes 10, so at most 11 files (indices 0 to 10) are
                    // listed.
                    if (i > 10)
                    {
                        break;
                    }

                    WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(Files[i].FullName));
                    yield return LoadTexture;
                    if (string.IsNullOrEmpty(LoadTexture.error))
                    {
                        GameObject go = Instantiate(Resources.Load("Convention/ConventionUIBase")) as GameObject;
                        // The item is named after the file name without its extension.
                        // Convention_Click passes that name to SetConvention.
                        go.name = Files[i].Name.Replace(Files[i].Extension, string.Empty);
                        go.transform.SetParent(ConventionList, false);
                        go.transform.localScale = new Vector3(1, 1, 1);
                        go.transform.FindChild("ConventionImage").GetComponent<RawImage>().texture = ImageTool.ApplyTextureByTexture(LoadTexture.texture);
                        go.GetComponent<Toggle>().group = ConventionList.GetComponent<ToggleGroup>();
                        go.GetComponent<ToggleValueChange>().ValueChange += Convention_Click;
                        // The first item to arrive is selected, which applies it through
                        // Convention_Click. Later items stay unselected.
                        if (ConventionList.childCount == 1)
                        {
                            ConventionList.GetChild(0).GetComponent<Toggle>().isOn = true;
                        }
                    }
                }
            }
            else
            {
                // Rows whose image file fails to load are skipped, so the list can hold fewer
                // items than the table.
                DataTable Table = UserDataHelper.SelectModeByType("Convention");
                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    string FileName = GlobalClass.GetConventionImage_Path() + "/" + Table.Rows[i]["mode_name"].ToString() + ".jpg";

                    WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(FileName));

                    yield return LoadTexture;

                    if (string.IsNullOrEmpty(LoadTexture.error))
                    {
                        GameObject go = Instantiate(Resources.Load("Convention/ConventionUIBase")) as GameObject;
                        go.name = Table.Rows[i]["mode_name"].ToString();
                        go.transform.SetParent(ConventionList, false);
                        go.transform.localScale = new Vector3(1, 1, 1);
                        go.transform.FindChild("ConventionImage").GetComponent<RawImage>().texture = ImageTool.ApplyTextureByTexture(LoadTexture.texture);
                        go.GetComponent<Toggle>().group = ConventionList.GetComponent<ToggleGroup>();
                        go.GetComponent<ToggleValueChange>().ValueChange += Convention_Click;
                        if (ConventionList.childCount == 1)
                        {
                            ConventionList.GetChild(0).GetComponent<Toggle>().isOn = true;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 点击常规物体列表
    /// </summary>
    /// <param name="Tog"></param>
    void Convention_Click(Toggle Tog)
    {
        // Only selection events are acted on. The deselect fired for the previous item is ignored.
        if (Tog.isOn)
        {
            ConventionController.UserConvention.SetConvention(Tog.name);
        }
    }
    #endregion

    #region 自由造型UI事件

    /// <summary>
    /// 创建自由造型列表
    /// </summary>
    void CreatIrregularList()
    {
        StartCoroutine(GetIrregular());
    }

    /// <summary>
    /// 得到自由造型
    /// </summary>
    IEnumerator GetIrregular()
    {
        // Loads every bundle in the Irregular folder not already cached under its file name.
        // Failed loads are skipped, and ClearAssets unloads the rest when leaving the scene.
        DirectoryInfo TextureDir = new DirectoryInfo(GlobalClass.GetAssetBunlde_Path() + "/Irregular");
        FileInfo[] Textures = TextureDir.GetFiles();

        foreach (FileInfo temp in Textures)
        {
            if (!TextureAssetBundles.ContainsKey(temp.Name))
            {
                WWW LoadAsset = new WWW("file://" + GlobalClass.EscapeURL(temp.FullName));
                yield return LoadAsset;
                if (string.IsNullOrEmpty(LoadAsset.error))
                {
                    TextureAssetBundles.Add(temp.Name, LoadAsset.assetBundle);
                }
            }
        }

        yield return null;
        // As with the regular list, up to 11 folder images or the user's saved modes are listed,
        // but nothing is selected automatically.
        if (IrregularList.childCount == 0)
        {
            if (UserDataHelper.GetModeSumByType("Irregular") == 0 || UserDataHelper.Permissions.Substring(2, 1) == "0")
            {
                DirectoryInfo Dir = new DirectoryInfo(GlobalClass.GetIrregularImage_Path());
                FileInfo[] Files = Dir.GetFiles("*.jpg");
                for (int i = 0; i < Files.Length; i++)
                {
                    if (i > 10)
                    {
                        break;
                    }

                    WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(Files[i].FullName));
                    yield return LoadTexture;
                    if (string.IsNullOrEmpty(LoadTexture.error))
                    {
                        GameObject go = Instantiate(Resources.Load("Irregular/IrregularUIBase")) as GameObject;
                        go.name = Files[i].Name.Replace(Files[i].Extension, string.Empty);
                        go.transform.SetParent(IrregularList, false);
                        go.transform.localScale = new Vector3(1, 1, 1);
                        go.transform.FindChild("IrregularImage").GetComponent<RawImage>().texture = ImageTool.ApplyTextureByTexture(LoadTexture.texture);
                        go.GetComponent<Toggle>().group = IrregularList.GetComponent<ToggleGroup>();
                        go.GetComponent<ToggleValueChange>().ValueChange += Irregular_Click;
                    }
                }
            }
            else
            {
                DataTable Table = UserDataHelper.SelectModeByType("Irregular");
                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    string FileName = GlobalClass.GetIrregularImage_Path() + "/" + Table.Rows[i]["mode_name"].ToString() + ".jpg";

                    WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(FileName));
                    yield return LoadTexture;
                    if (string.IsNullOrEmpty(LoadTexture.error))
                    {
                        GameObject go = Instantiate(Resources.Load("Irregular/IrregularUIBase")) as GameObject;
                        go.name = Table.Rows[i]["mode_name"].ToString();
                        go.transform.SetParent(IrregularList, false);
                        go.transform.localScale = new Vector3(1, 1, 1);
                        go.transform.FindChild("IrregularImage").GetComponent<RawImage>().texture = ImageTool.ApplyTextureByTexture(LoadTexture.texture);
                        go.GetComponent<Toggle>().group = IrregularList.GetComponent<ToggleGroup>();
                        go.GetComponent<ToggleValueChange>().ValueChange += Irregular_Click;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 点击自由造型列表
    /// </summary>
    /// <param name="Tog"></param>
    void Irregular_Click(Toggle Tog)
    {
        if (Tog.isOn)
        {
            TextureController.UserTexture.PavingType = PavingMethod.Irregular;

            // A y above 650 means the window is parked out of view. It is then shown with its
            // camera, and the mode is created only after it has slid in.
            if (IrregularWindows.anchoredPosition.y > 650)
            {
                ShowWindows = IrregularWindows;
                IrregularWindows.gameObject.SetActive(true);
                PublicModeClass.UserMode.IrregularCamera.gameObject.SetActive(true);
                IrregularWindows.DOAnchorPos(new Vector2(0, GetPanelPosY()), AnimSpeed).OnComplete(() =>
                {
                    IrregularController.UserIrregular.CreatMode(Tog.name);
                });
            }
            else
            {
                // The window is already down, so the selected shape is built at once.
                IrregularController.UserIrregular.CreatMode(Tog.name);
            }
        }
    }

    /// <summary>
    /// Opens the irregular window without building a shape. ParsingURL calls it after a scanned
    /// product loads in irregular create mode.
    /// </summary>
    public void Irregular_Show()
    {
        if (IrregularWindows.anchoredPosition.y > 650)
        {
            ShowWindows = IrregularWindows;
            IrregularWindows.gameObject.SetActive(true);
            PublicModeClass.UserMode.IrregularCamera.gameObject.SetActive(true);
            IrregularWindows.DOAnchorPos(new Vector2(0, GetPanelPosY()), AnimSpeed);
        }
    }

    /// <summary>
    /// 取消当前操作
    /// </summary>
    public void Irregular_Canel()
    {
        // Cancelling clears the irregular work, returns paving to regular, turns off the irregular
        // toggle, and hides the window and its camera.
        IrregularPanel.gameObject.SetActive(false);
        Irregular.GetComponent<Toggle>().isOn = false;
        TextureController.UserTexture.PavingType = PavingMethod.Convention;
        IrregularController.UserIrregular.ClearIrregular();

        IrregularWindows.DOAnchorPos(new Vector2(0, 700), AnimSpeed).OnComplete(() =>
        {
            IrregularWindows.gameObject.SetActive(false);
            PublicModeClass.UserMode.IrregularCamera.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// 应用操作
    /// </summary>
    public void Irregular_Apply()
    {
        // Applying reads the result through GetIrregularTexture and keeps irregular paving, then
        // hides the window and camera like cancel.
        IrregularController.UserIrregular.GetIrregularTexture();
        TextureController.UserTexture.PavingType = PavingMethod.Irregular;
        IrregularWindows.DOAnchorPos(new Vector2(0, 700), AnimSpeed).OnComplete(() =>
        {
            IrregularWindows.gameObject.SetActive(false);
            PublicModeClass.UserMode.IrregularCamera.gameObject.SetActive(false);
        });
    }

    #endregion

    #region 拼花UI

    /// <summary>
    /// 创建拼花列表
    /// </summary>
    public void CreatCombinationList()
    {
        // Rebuilds the list for whichever combination type is current, without selecting an item
        // (IsClick false).
        switch (CombinationClass.CmbObject.Type)
        {
            case CombinationType.huapian:
                StartCoroutine(GetCombination("huapian", false));
                break;
            case CombinationType.zjbdx:
                StartCoroutine(GetCombination("zjbdx", false));
                break;
        }
    }

    /// <summary>
    /// 改变季拼花的类型
    /// </summary>
    /// <param name="Tog"></param>
    public void ChangeCombinationType(Toggle Tog)
    {
        // The chosen type toggle is locked and its name ("huapian" or "zjbdx") picks the list to
        // build. The list's first item is selected because IsClick is true.
        if (Tog.isOn)
        {
            Tog.interactable = false;
            StartCoroutine(GetCombination(Tog.name, true));
        }
        else
        {
            Tog.interactable = true;
        }
    }

    /// <summary>
    /// 得到花片组合
    /// </summary>
    IEnumerator GetCombination(string type, bool IsClick)
    {
        // Shares the bundle cache with GetPinhua: both load the Combination folder, and files
        // already cached are skipped.
        DirectoryInfo TextureDir = new DirectoryInfo(GlobalClass.GetAssetBunlde_Path() + "/Combination");
        FileInfo[] Textures = TextureDir.GetFiles();

        foreach (FileInfo temp in Textures)
        {
            if (!TextureAssetBundles.ContainsKey(temp.Name))
            {
                WWW LoadAsset = new WWW("file://" + GlobalClass.EscapeURL(temp.FullName));
                yield return LoadAsset;
                if (string.IsNullOrEmpty(LoadAsset.error))
                {
                    TextureAssetBundles.Add(temp.Name, LoadAsset.assetBundle);
                }
            }
        }

        FileInfo[] Files = null;
        WWW LoadTexture = null;

        switch (type)
        {
            case "huapian":
                CombinationClass.CmbObject.Type = CombinationType.huapian;
                // Switching type sets CmbObject.Type first, then clears the list and resets its
                // cell size and scroll position.
                ClearList(CombinationUIList);
                CombinationUIList.GetComponent<GridLayoutGroup>().cellSize = new Vector2(40, 40);
                CombinationUIList.anchoredPosition = new Vector2(0, 0);
                // Waits a frame before filling the list.
                yield return null;

                if (UserDataHelper.GetModeSumByType("Combination-huapian") == 0 || UserDataHelper.Permissions.Substring(2, 1) == "0")
                {
                    DirectoryInfo Dir1 = new DirectoryInfo(GlobalClass.GetHuapianImage_Path());

                    Files = Dir1.GetFiles("*.jpg");
                    for (int i = 0; i < Files.Length; i++)
                    {
                        if (i > 10)
                        {
                            break;
                        }

                        LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(Files[i].FullName));
                        yield return LoadTexture;
                        if (string.IsNullOrEmpty(LoadTexture.error))
                        {
                            // Type is checked again after each load. If the user switched type
                            // meanwhile, this older run stops adding items to the rebuilt list.
                            if (CombinationClass.CmbObject.Type == CombinationType.huapian)
                            {
                                GameObject go = Instantiate(Resources.Load("Huapian/CombinationUIBase")) as GameObject;
                                go.name = Files[i].Name.Replace(Files[i].Extension, string.Empty);
                                go.GetComponent<RectTransform>().FindChild("CombinationImage").GetComponent<RawImage>()
                                    .texture = ImageTool.ApplyTextureByTexture(LoadTexture.texture);
                                go.GetComponent<RectTransform>().SetParent(CombinationUIList, false);
                                go.GetComponent<Toggle>().group = CombinationUIList.GetComponent<ToggleGroup>();
                                go.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                                go.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
                                go.GetComponent<ToggleValueChange>().ValueChange += Huapian_Click;
                                // Only the first item is selected, and only when IsClick is true.
                                // Each later item is forced off.
                                if (CombinationUIList.childCount == 1)
                                {
                                    if (IsClick)
                                    {
                                        go.GetComponent<Toggle>().isOn = true;
                                    }
                                }
                                else
                                {
                                    go.GetComponent<Toggle>().isOn = false;
                                }
                                // Yields after each item, so a long list is built over several
                                // frames.
                                yield return null;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    DataTable Table = UserDataHelper.SelectModeByType("Combination-huapian");
                    for (int i = 0; i < Table.Rows.Count; i++)
                    {
                        string FileName = GlobalClass.GetHuapianImage_Path() + "/" + Table.Rows[i]["mode_name"].ToString() + ".jpg";

                        LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(FileName));
                        yield return LoadTexture;
                        if (string.IsNullOrEmpty(LoadTexture.error))
                        {
                            if (CombinationClass.CmbObject.Type == CombinationType.huapian)
                            {
                                GameObject go = Instantiate(Resources.Load("Huapian/CombinationUIBase")) as GameObject;
                                go.name = Table.Rows[i]["mode_name"].ToString();
                                go.GetComponent<RectTransform>().FindChild("CombinationImage").GetComponent<RawImage>()
                                    .texture = ImageTool.ApplyTextureByTexture(LoadTexture.texture);
                                go.GetComponent<RectTransform>().SetParent(CombinationUIList, false);
                                go.GetComponent<Toggle>().group = CombinationUIList.GetComponent<ToggleGroup>();
                                go.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                                go.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
                                go.GetComponent<ToggleValueChange>().ValueChange += Huapian_Click;
                                if (CombinationUIList.childCount == 1)
                                {
                                    if (IsClick)
                                    {
                                        go.GetComponent<Toggle>().isOn = true;
                                    }
                                }
                                else
                                {
                                    go.GetComponent<Toggle>().isOn = false;
                                }
                                yield return null;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
                break;
            case "zjbdx":
                CombinationClass.CmbObject.Type = CombinationType.zjbdx;
                ClearList(CombinationUIList);
                CombinationUIList.anchoredPosition = new Vector2(0, 0);
                // Items of this type use wider 200 by 40 cells, compared with 40 by 40 for
                // huapian.
                CombinationUIList.GetComponent<GridLayoutGroup>().cellSize = new Vector2(200, 40);
                yield return null;

                if (UserDataHelper.GetModeSumByType("Combination-zjbdx") == 0 || UserDataHelper.Permissions.Substring(2, 1) == "0")
                {
                    DirectoryInfo Dir2 = new DirectoryInfo(GlobalClass.GetZjbdxImage_Path());

                    Files = Dir2.GetFiles("*.jpg");
                    for (int i = 0; i < Files.Length; i++)
                    {
                        if (i > 10)
                        {
                            break;
                        }

                        LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(Files[i].FullName));
                        yield return LoadTexture;
                        if (string.IsNullOrEmpty(LoadTexture.error))
                        {
                            if (CombinationClass.CmbObject.Type == CombinationType.zjbdx)
                            {
                                GameObject go = Instantiate(Resources.Load("ZjBdx/CombinationUIBase")) as GameObject;
                                go.name = Files[i].Name.Replace(Files[i].Extension, string.Empty);
                                go.GetComponent<RectTransform>().FindChild("CombinationImage").GetComponent<RawImage>()
                                    .texture = ImageTool.ApplyTextureByTexture(LoadTexture.texture);
                                go.GetComponent<RectTransform>().SetParent(CombinationUIList, false);
                                go.GetComponent<Toggle>().group = CombinationUIList.GetComponent<ToggleGroup>();
                                go.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                                go.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
                                go.GetComponent<ToggleValueChange>().ValueChange += ZjBdx_Click;
                                if (CombinationUIList.childCount == 1)
                                {
                                    if (IsClick)
                                    {
                                        go.GetComponent<Toggle>().isOn = true;
                                    }
                                }
                                else
                                {
                                    go.GetComponent<Toggle>().isOn = false;
                                }
                                yield return null;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    DataTable Table = UserDataHelper.SelectModeByType("Combination-zjbdx");
                    for (int i = 0; i < Table.Rows.Count; i++)
                    {
                        string FileName = GlobalClass.GetZjbdxImage_Path() + "/" + Table.Rows[i]["mode_name"].ToString() + ".jpg";

                        LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(FileName));
                        yield return LoadTexture;
                        if (string.IsNullOrEmpty(LoadTexture.error))
                        {
                            if (CombinationClass.CmbObject.Type == CombinationType.zjbdx)
                            {
                                GameObject go = Instantiate(Resources.Load("ZjBdx/CombinationUIBase")) as GameObject;
                                go.name = Table.Rows[i]["mode_name"].ToString();
                                go.GetComponent<RectTransform>().FindChild("CombinationImage").GetComponent<RawImage>()
                                    .texture = ImageTool.ApplyTextureByTexture(LoadTexture.texture);
                                go.GetComponent<RectTransform>().SetParent(CombinationUIList, false);
                                go.GetComponent<Toggle>().group = CombinationUIList.GetComponent<ToggleGroup>();
                                go.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                                go.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
                                go.GetComponent<ToggleValueChange>().ValueChange += ZjBdx_Click;
                                if (CombinationUIList.childCount == 1)
                                {
                                    if (IsClick)
                                    {
                                        go.GetComponent<Toggle>().isOn = true;
                                    }
                                }
                                else
                                {
                                    go.GetComponent<Toggle>().isOn = false;
                                }
                                yield return null;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
                break;
        }
        // Frees assets no longer referenced, such as those of the items removed by ClearList at
        // the start.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// 花片的点击物体
    /// </summary>
    /// <param name="Tog"></param>
    void Huapian_Click(Toggle Tog)
    {
        if (Tog.isOn)
        {
            // The combination camera is turned on before the window slides in. The pattern is
            // built once the window has arrived or right away if it is already down.
            PublicModeClass.UserMode.CombinationCamera.gameObject.SetActive(true);

            if (CombinationWindows.anchoredPosition.y > 650)
            {
                ShowWindows = CombinationWindows;
                CombinationWindows.gameObject.SetActive(true);
                CombinationWindows.DOAnchorPos(new Vector2(0, GetPanelPosY()), AnimSpeed).OnComplete(() =>
                {
                    CombinationClass.CmbObject.CreatCombinationMode(Tog.name);
                });
            }
            else
            {
                CombinationClass.CmbObject.CreatCombinationMode(Tog.name);
            }
        }
    }

    /// <summary>
    /// 指交倍打线的点击物体
    /// </summary>
    /// <param name="Tog"></param>
    void ZjBdx_Click(Toggle Tog)
    {
        if (Tog.isOn)
        {
            // This type turns on two preview cameras. Combination_Canel turns off all three
            // cameras when the window closes.
            PublicModeClass.UserMode.ZhuanjiaoCamera.gameObject.SetActive(true);
            PublicModeClass.UserMode.BodaxianCamera.gameObject.SetActive(true);

            if (CombinationWindows.anchoredPosition.y > 650)
            {
                ShowWindows = CombinationWindows;
                CombinationWindows.gameObject.SetActive(true);
                CombinationWindows.DOAnchorPos(new Vector2(0, GetPanelPosY()), AnimSpeed).OnComplete(() =>
                {
                    CombinationClass.CmbObject.CreatCombinationMode(Tog.name);
                });
            }
            else
            {
                CombinationClass.CmbObject.CreatCombinationMode(Tog.name);
            }
        }
    }

    /// <summary>
    /// 取消拼花操作
    /// </summary>
    public void Combination_Canel()
    {
        // Cancelling clears the pattern, stops texture changes and turns off the combination
        // toggle before sliding the window away.
        CombinationClass.CmbObject.ClearCombination();
        CombinationClass.CmbObject.IsChangeTexture = false;
        Combination.GetComponent<Toggle>().isOn = false;

        CombinationWindows.DOAnchorPos(new Vector2(0, 700), AnimSpeed).OnComplete(() =>
        {
            CombinationWindows.gameObject.SetActive(false);
            PublicModeClass.UserMode.ZhuanjiaoCamera.gameObject.SetActive(false);
            PublicModeClass.UserMode.BodaxianCamera.gameObject.SetActive(false);
            PublicModeClass.UserMode.CombinationCamera.gameObject.SetActive(false);
        });
    }

    #endregion

    #region 通用函数

    /// <summary>
    /// Destroy only takes effect at the end of the frame, so indexing by i still finds every child.
    /// DetachChildren then drops childCount to 0 right away, so the emptiness checks elsewhere see
    /// an empty list in the same frame.
    /// </summary>
    void ClearList(RectTransform List)
    {
        for (int i = 0; i < List.childCount; i++)
        {
            Destroy(List.GetChild(i).gameObject);
        }
        List.DetachChildren();
        Resources.UnloadUnusedAssets();
    }

    #endregion

    #region 次拼花UI界面事件

    /// <summary>
    /// Slides the given sub-panel out to x 260 and the button panel back to x 0. It also closes the
    /// pinhua window and its camera and stops texture changes.
    /// </summary>
    public void PinhuaBackButton(RectTransform BackPanel)
    {
        BackPanel.DOAnchorPosX(260, AnimSpeed);
        PinhuaButtonPanel.DOAnchorPosX(0, AnimSpeed);
        PinhuaWindows.DOAnchorPos(new Vector2(0, 700), AnimSpeed).OnComplete(() =>
        {
            PinhuaWindows.gameObject.SetActive(false);
            PublicModeClass.UserMode.PinhuaCamera.gameObject.SetActive(false);
        });
        PinhuaController.UserController.IsChangeTexture = false;
    }

    /// <summary>
    /// 创建拼花
    /// </summary>
    public void CreatPinhua()
    {
        // The button panel slides out to x -260 and the create panel in. The pattern list is
        // loaded only if it is still empty when the slide ends.
        PinhuaButtonPanel.DOAnchorPosX(-260, AnimSpeed);
        PinhuaCreatPanel.DOAnchorPosX(0, AnimSpeed).OnComplete(() =>
        {
            if (PinhuaUIList.childCount == 0)
            {
                StartCoroutine(GetPinhua());
            }
        });
    }

    /// <summary>
    /// 得到花片组合
    /// </summary>
    IEnumerator GetPinhua()
    {
        // Uses the same Combination bundle folder and cache as GetCombination.
        DirectoryInfo TextureDir = new DirectoryInfo(GlobalClass.GetAssetBunlde_Path() + "/Combination");
        FileInfo[] Textures = TextureDir.GetFiles();

        foreach (FileInfo temp in Textures)
        {
            if (!TextureAssetBundles.ContainsKey(temp.Name))
            {
                WWW LoadAsset = new WWW("file://" + GlobalClass.EscapeURL(temp.FullName));
                yield return LoadAsset;
                if (string.IsNullOrEmpty(LoadAsset.error))
                {
                    TextureAssetBundles.Add(temp.Name, LoadAsset.assetBundle);
                }
            }
        }

        // Same rule as the other lists: up to 11 folder images when there are no saved modes or
        // the third permission character is "0", otherwise the user's saved modes.
        if (UserDataHelper.GetModeSumByType("Pinhua") == 0 || UserDataHelper.Permissions.Substring(2, 1) == "0")
        {
            DirectoryInfo Dir = new DirectoryInfo(GlobalClass.GetPinhuaImage_Path());

            FileInfo[] Files = Dir.GetFiles("*.jpg");
            for (int i = 0; i < Files.Length; i++)
            {
                if (i > 10)
                {
                    break;
                }

                WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(Files[i].FullName));
                yield return LoadTexture;
                if (string.IsNullOrEmpty(LoadTexture.error))
                {
                    GameObject go = Instantiate(Resources.Load("Pinhua/PinhuaUIBase")) as GameObject;
                    go.name = Files[i].Name.Replace(Files[i].Extension, string.Empty);
                    go.GetComponent<RectTransform>().FindChild("PinhuaImage").GetComponent<RawImage>()
                        .texture = ImageTool.ApplyTextureByTexture(LoadTexture.texture);
                    go.GetComponent<RectTransform>().SetParent(PinhuaUIList, false);
                    go.GetComponent<Toggle>().group = PinhuaUIList.GetComponent<ToggleGroup>();
                    go.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                    go.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
                    go.GetComponent<ToggleValueChange>().ValueChange += Pinhua_Click;
                    // Each new item is forced off, so none is selected until the user clicks.
                    go.GetComponent<Toggle>().isOn = false;
                    yield return null;
                }
            }
            Files = null;
        }
        else
        {
            DataTable Table = UserDataHelper.SelectModeByType("Pinhua");
            for (int i = 0; i < Table.Rows.Count; i++)
            {
                string FileName = GlobalClass.GetPinhuaImage_Path() + "/" + Table.Rows[i]["mode_name"].ToString() + ".jpg";

                WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(FileName));
                yield return LoadTexture;
                if (string.IsNullOrEmpty(LoadTexture.error))
                {
                    GameObject go = Instantiate(Resources.Load("Pinhua/PinhuaUIBase")) as GameObject;
                    go.name = Table.Rows[i]["mode_name"].ToString();
                    go.GetComponent<RectTransform>().FindChild("PinhuaImage").GetComponent<RawImage>()
                        .texture = ImageTool.ApplyTextureByTexture(LoadTexture.texture);
                    go.GetComponent<RectTransform>().SetParent(PinhuaUIList, false);
                    go.GetComponent<Toggle>().group = PinhuaUIList.GetComponent<ToggleGroup>();
                    go.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                    go.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
                    go.GetComponent<ToggleValueChange>().ValueChange += Pinhua_Click;
                    go.GetComponent<Toggle>().isOn = false;
                    yield return null;
                }
            }
        }
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// 打开管理拼花界面
    /// </summary>
    public void ManagePinhua()
    {
        PinhuaButtonPanel.DOAnchorPosX(-260, AnimSpeed);
        PinhuaManagePanel.DOAnchorPosX(0, AnimSpeed).OnComplete(() =>
           {
               LoadManageUIList();
           });
    }

    /// <summary>
    /// 创建管理列表
    /// </summary>
    void LoadManageUIList()
    {
        // Rebuilt from scratch on every call, one item per PinhuaList entry. Each item is named
        // after its object and uses its stored image.
        ClearList(PinhuaManageUIList);
        for (int i = 0; i < PinhuaController.UserController.PinhuaList.Count; i++)
        {
            GameObject go = Instantiate(Resources.Load("Pinhua/PinhuaUIBase")) as GameObject;
            go.name = PinhuaController.UserController.PinhuaList[i].PinhuaObject.name;
            go.GetComponent<RectTransform>().FindChild("PinhuaImage")
                .GetComponent<RawImage>().texture = PinhuaController.UserController.PinhuaList[i].Image;
            go.GetComponent<RectTransform>().SetParent(PinhuaManageUIList, false);
            go.GetComponent<Toggle>().group = PinhuaManageUIList.GetComponent<ToggleGroup>();
            go.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
            go.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
            go.GetComponent<ToggleValueChange>().ValueChange += ManagePinhua_Click;
            go.GetComponent<Toggle>().isOn = false;
        }
    }

    /// <summary>
    /// 刷新缩略图
    /// </summary>
    /// <param name="Tex"></param>
    public void UpdateManagePinhuaImage(string Name, Texture2D Tex)
    {
        // Replaces the thumbnail of the first item whose name matches. Nothing happens if none
        // matches.
        for (int i = 0; i < PinhuaManageUIList.childCount; i++)
        {
            if (PinhuaManageUIList.GetChild(i).name == Name)
            {
                PinhuaManageUIList.GetChild(i).Find("PinhuaImage").GetComponent<RawImage>().texture = Tex;
                break;
            }
        }
    }

    /// <summary>
    /// 从预览列表中删除拼花物件
    /// </summary>
    public void DeletePinhua(string Name)
    {
        // Removes only the first item with that name. The item disappears at the end of the frame.
        for (int i = 0; i < PinhuaManageUIList.childCount; i++)
        {
            if (PinhuaManageUIList.GetChild(i).name == Name)
            {
                Destroy(PinhuaManageUIList.GetChild(i).gameObject);
                break;
            }
        }
    }

    /// <summary>
    /// 点击拼花物体列表
    /// </summary>
    /// <param name="Tog"></param>
    void Pinhua_Click(Toggle Tog)
    {
        // Any selection enables pinhua texture changes. The window and camera come in first if the
        // window is parked above y 650.
        if (Tog.isOn)
        {
            PinhuaController.UserController.IsChangeTexture = true;

            if (PinhuaWindows.anchoredPosition.y > 650)
            {
                ShowWindows = PinhuaWindows;
                PinhuaWindows.gameObject.SetActive(true);
                PublicModeClass.UserMode.PinhuaCamera.gameObject.SetActive(true);
                PinhuaWindows.DOAnchorPos(new Vector2(0, GetPanelPosY()), AnimSpeed).OnComplete(() =>
                {
                    PinhuaController.UserController.CreatPinHua(Tog.name);
                });
            }
            else
            {
                PinhuaController.UserController.CreatPinHua(Tog.name);
            }
        }
    }

    /// <summary>
    /// 点击预览拼花物体列表
    /// </summary>
    /// <param name="Tog"></param>
    void ManagePinhua_Click(Toggle Tog)
    {
        // Same as Pinhua_Click, except the selected saved pattern is handed to ManagePinhuaUI
        // instead of creating a new one.
        if (Tog.isOn)
        {
            PinhuaController.UserController.IsChangeTexture = true;

            if (PinhuaWindows.anchoredPosition.y > 650)
            {
                ShowWindows = PinhuaWindows;
                PinhuaWindows.gameObject.SetActive(true);
                PublicModeClass.UserMode.PinhuaCamera.gameObject.SetActive(true);
                PinhuaWindows.DOAnchorPos(new Vector2(0, GetPanelPosY()), AnimSpeed).OnComplete(() =>
                {
                    PinhuaController.UserController.ManagePinhuaUI(Tog.name);
                });
            }
            else
            {
                PinhuaController.UserController.ManagePinhuaUI(Tog.name);
            }
        }
    }

    /// <summary>
    /// 显示拼花窗口
    /// </summary>
    public void ShowPinhuaWidows(string Name)
    {
        // Opens the pinhua panel directly in manage view. The button panel and create panel are
        // placed off to either side without animation. The list is rebuilt, and the item with the
        // given name is selected, which runs ManagePinhua_Click.
        Pinhua.GetComponent<Toggle>().isOn = true;
        PinhuaCreatPanel.anchoredPosition = new Vector2(260, 0);
        PinhuaButtonPanel.anchoredPosition = new Vector2(-260, 0);
        PinhuaManagePanel.anchoredPosition = Vector2.zero;
        LoadManageUIList();
        for (int i = 0; i < PinhuaManageUIList.childCount; i++)
        {
            if (PinhuaManageUIList.GetChild(i).name == Name)
            {
                PinhuaManageUIList.GetChild(i).GetComponent<Toggle>().isOn = true;
                break;
            }
        }
    }

    /// <summary>
    /// 取消拼花定位
    /// </summary>
    public void Pinhua_Canel()
    {
        Pinhua.GetComponent<Toggle>().isOn = false;
        PinhuaWindows.DOAnchorPos(new Vector2(0, 700), AnimSpeed).OnComplete(() =>
        {
            PinhuaWindows.gameObject.SetActive(false);
            PublicModeClass.UserMode.PinhuaCamera.gameObject.SetActive(false);
        });
        PinhuaController.UserController.IsChangeTexture = false;
    }

    /// <summary>
    /// 创建拼花并保存
    /// </summary>
    public void Pinhua_Apply()
    {
        // Closes the window before saving, through the same path as cancel.
        Pinhua_Canel();
        PinhuaController.UserController.SavePinhua();
    }

    /// <summary>
    /// 删除拼花
    /// </summary>
    public void Pinhua_Delete()
    {
        // After closing, destroys the preview object and clears the reference, then has the
        // controller delete the pattern.
        Pinhua_Canel();
        Destroy(PinhuaController.UserController.UIPinhua);
        PinhuaController.UserController.UIPinhua = null;
        PinhuaController.UserController.DeletePinhua();
        Resources.UnloadUnusedAssets();
    }
    #endregion

    /// <summary>
    /// 铺法面板右侧按钮
    /// </summary>
    /// <param name="Tog"></param>
    public void RightButton_Click(Toggle Tog)
    {
        // Works like a radio group: selecting a tool turns the previous one off and panorama off.
        // Each tool sets only its own flag.
        if (Tog.isOn)
        {
            if (IsSelect != null && IsSelect != Tog)
            {
                IsSelect.isOn = false;
            }

            IsSelect = Tog;

            QuanjingBtn.isOn = false;

            Tog.transform.FindChild("Checkmark").gameObject.SetActive(true);
            Tog.transform.FindChild("Background").gameObject.SetActive(false);

            switch (Tog.name)
            {
                case "RotateButton":
                    TextureController.UserTexture.IsRotate = true;
                    break;
                case "MoveButton":
                    TextureController.UserTexture.IsMove = true;
                    break;
            }
        }
        else
        {
            // Clears IsSelect only if it still points at this toggle. When another tool already
            // took over, that newer selection is kept.
            if (IsSelect != null && IsSelect == Tog)
            {
                IsSelect = null;
            }

            Tog.transform.FindChild("Background").gameObject.SetActive(true);
            Tog.transform.FindChild("Checkmark").gameObject.SetActive(false);

            switch (Tog.name)
            {
                case "RotateButton":
                    TextureController.UserTexture.IsRotate = false;
                    break;
                case "MoveButton":
                    TextureController.UserTexture.IsMove = false;
                    break;
            }
        }
    }

    /// <summary>
    /// 返回场景库
    /// </summary>
    public void BackSceneKu()
    {
        // Unloads the cached bundles first. If the hidden scene is loaded, it becomes active
        // again, the current scene is unloaded, and all of its root objects are shown.
        ClearAssets();
        Scene HideScene = SceneManager.GetSceneByName(GlobalClass.HideSceneName);

        if (HideScene.IsValid())
        {
            Scene PeiZhuan = SceneManager.GetActiveScene();
            SceneManager.SetActiveScene(HideScene);
            // The active scene is switched to the hidden one before the current scene is unloaded.
            SceneManager.UnloadScene(PeiZhuan);
            GameObject[] RootObjects = HideScene.GetRootGameObjects();
            for (int i = 0; i < RootObjects.Length; i++)
            {
                RootObjects[i].SetActive(true);
            }
            FloatingController.Show();
            Resources.UnloadUnusedAssets();
        }
        else
        {
            // Without a valid hidden scene, the "PeiZhuan" scene is loaded in its place.
            SceneManager.LoadScene("PeiZhuan");
        }
    }

    /// <summary>
    /// 清除场景并调整环境
    /// </summary>
    void ClearAssets()
    {
        // Each cached bundle is unloaded with Unload(false), so objects already loaded from it are
        // kept.
        foreach (KeyValuePair<string, AssetBundle> temp in TextureAssetBundles)
        {
            temp.Value.Unload(false);
        }
    }

    /// <summary>
    /// 撤销否 
    /// </summary>
    public void CheXiao()
    {
        // Undo and redo hold one step: undo enables only redo, and redo enables only undo.
        TextureController.UserTexture.UndoModePaving();

        ChexiaoBtn.interactable = false;
        HuanyuanBtn.interactable = true;
    }

    /// <summary>
    /// 还原到否
    /// </summary>
    public void Huanyuan()
    {
        TextureController.UserTexture.ReductionModePaving();

        ChexiaoBtn.interactable = true;
        HuanyuanBtn.interactable = false;
    }

    public void ShowProductImage()
    {
        string Product_Num = string.Empty;
        // Builds the caption from the catalogue entry whose cid equals the selected texture name,
        // using title and size. It stays empty when there is no match.
        foreach (XmlNode node in GlobalClass.ProductNodes)
        {
            if (node.Attributes["cid"].Value == TextureController.UserTexture.SelectTextureName)
            {
                string Product_Title = node.Attributes["title"].Value;
                string Product_size = node.Attributes["size"].Value;

                if (!string.IsNullOrEmpty(Product_Title))
                {
                    Product_Num = "产品编号：" + Product_Title + "        ";
                }
                if (!string.IsNullOrEmpty(Product_size))
                {
                    Product_Num += "产品尺寸：" + Product_size;
                }

                break;
            }
        }

        // The preview opens only when a texture is selected, using the whole texture as the
        // sprite.
        if (TextureController.UserTexture.SelectTexture != null)
        {
            uguiShowProduct.Show(Sprite.Create(TextureController.UserTexture.SelectTexture, new Rect(0, 0, TextureController.UserTexture.SelectTexture.width, TextureController.UserTexture.SelectTexture.height), new Vector2(0, 0)), Product_Num);
        }
    }

    public void ShowJSQ()
    {
        JSQView.Show();
    }

    /// <summary>
    /// 常规
    /// 自由造型
    /// 拼花
    /// 中的上传UI
    /// </summary>
    public void DIYModeShow(GameObject go)
    {
        // Uploading needs the third permission character to be other than "0". Otherwise the
        // upgrade prompt appears.
        if (UserDataHelper.Permissions.Substring(2, 1) == "0")
        {
            UguiMessageBox.Show("提示", "您的账号没有该功能权限，是否获取权限？", UguiMessageButtonStyle.OkAndCanel, new UguiMessageBox.MessageBoxButtonEventArgs(Ubtn =>
            {
                if (Ubtn == UguiMessageButton.Ok)
                {
                    Application.OpenURL(GlobalClass.UpdateUrl);
                }
            })
            );
        }
        else
        {
            DIYModeView.Show(() =>
            {
                // After the upload view completes, all four lists are cleared. Only the list named
                // by the clicked object is reloaded; the others reload the next time their panels
                // open.
                GlobalClass.ClearList(ConventionList);
                GlobalClass.ClearList(IrregularList);
                GlobalClass.ClearList(CombinationUIList);
                GlobalClass.ClearList(PinhuaUIList);

                switch (go.name)
                {
                    case "Convention":
                        StartCoroutine(GetConvention());
                        break;
                    case "Irregular":
                        StartCoroutine(GetIrregular());
                        break;
                    case "Combination":
                        switch (CombinationClass.CmbObject.Type)
                        {
                            case CombinationType.huapian:
                                StartCoroutine(GetCombination("huapian", false));
                                break;
                            case CombinationType.zjbdx:
                                StartCoroutine(GetCombination("zjbdx", false));
                                break;
                        }
                        break;
                    case "Pinhua":
                        StartCoroutine(GetPinhua());
                        break;
                }
            });
        }
    }

    /// <summary>
    /// The bodaxian view opens only after a product texture has been chosen.
    /// </summary>
    public void Bodaxian()
    {
        if (TextureController.UserTexture.SelectTexture != null)
        {
            BodaxianController.Init.Show();
        }
        else
        {
            UguiMessageBox.Show("提示", "请先选择一款产品");
        }
    }
}
