/*
 * In panoramic scenes, places one clickable marker per move entry in the open scene's layout data
 * by projecting each entry's world position through the orbit camera into MovingFocusPanel. A
 * coroutine repeats that projection at the end of every frame. Each marker is named after its
 * target scene number, which the per-frame lookup and the click handler both use. A click reads a
 * packed scene file and loads the asset bundle inside it from memory. It then records the old and
 * new scene names and starts an additive scene load.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class MoveFocus : MonoBehaviour
{
    public Canvas UICanvas;
    public RectTransform MovingFocusPanel;

    private LayoutMoveData Data;
    // Use this for initialization
    void Start()
    {
        if (ModeStaticClass.ModeClass.IsPanoramic)
        {
            // Runs before LoadMoveFocus, which searches GlobalClass.LayoutMoves for the open
            // scene.
            GlobalClass.GetLayoutMove();
            LoadMoveFocus();
        }
    }
    void LoadMoveFocus()
    {       
        Data = SearchTool.SearchData<LayoutMoveData>(GlobalClass.LayoutMoves, GlobalClass.OpenSceneName);

        // An empty Id is treated as no layout for this scene, and no markers are made.
        if (!string.IsNullOrEmpty(Data.Id))
        {
            
            Object prefab = Resources.Load("Prefabs/MoveFocus");
            for (int i = 0; i < Data.MoveList.Count; i++)
            {
                LMoveData lmd = Data.MoveList[i];
                GameObject go = Instantiate(prefab) as GameObject;
                // Markers are found by this name, so two entries with one SceneNumber share a
                // single Find result.
                go.name = lmd.SceneNumber;
                go.transform.Find("TextBG/Label").GetComponent<Text>().text = lmd.Title;
                // Passing false keeps the prefab's local values under the panel instead of its
                // world position.
                go.transform.SetParent(MovingFocusPanel, false);
                go.GetComponent<ButtonClick>().ButtonOnClick += Focus_Click;
                Vector2 anchorPos;
                Vector3 Screen = ModeStaticClass.ModeClass.CameraOrbitController.GetComponent<Camera>().WorldToScreenPoint(lmd.Position);
                // A negative z means the point is behind the camera, so the marker is hidden.
                if (Screen.z < 0)
                {
                    go.SetActive(false);
                }
                else
                {
                    // If the conversion fails, the marker keeps its current active state and
                    // position.
                    if (RectTransformUtility.ScreenPointToLocalPointInRectangle(MovingFocusPanel, Screen, UICanvas.worldCamera,out anchorPos))
                    {
                        
                        go.SetActive(true);
                        go.GetComponent<RectTransform>().anchoredPosition = anchorPos;
                    }
                }
            }
			if(Data.MoveList.Count>0)
			{
				// Started by name and only when entries exist; it loops until the object is
				// disabled or destroyed.
				StartCoroutine("IUpdateFocusPosition");
			}
        }
    }
    IEnumerator IUpdateFocusPosition()
    {
        // Waiting for the end of the frame lets the markers follow camera moves made earlier in
        // that frame.
        while (true) { yield return new WaitForEndOfFrame(); UpdateFocusPosition(); }
    }

    void UpdateFocusPosition()
    {
        for (int i = 0; i < Data.MoveList.Count; i++)
        {
            LMoveData lmd =Data.MoveList[i];
            // Markers missing from the panel are skipped.
            Transform focus = MovingFocusPanel.Find(lmd.SceneNumber);
            if (focus)
            {
                Vector2 anchorPos;
                Vector3 Screen = ModeStaticClass.ModeClass.CameraOrbitController.GetComponent<Camera>().WorldToScreenPoint(lmd.Position);
                if (Screen.z < 0)
                {
                    focus.gameObject.SetActive(false);
                }
                else
                {
                    if (RectTransformUtility.ScreenPointToLocalPointInRectangle(MovingFocusPanel, Screen, UICanvas.worldCamera, out anchorPos))
                    {
                    focus.gameObject.SetActive(true);
                    focus.GetComponent<RectTransform>().anchoredPosition = anchorPos;
                    }
                }
            }
            
        }
    }

    void Focus_Click(Button Btn)
    {
        string SceneNumber = Btn.name;
        StartCoroutine("ILoadScene", SceneNumber);
    }
    
    IEnumerator ILoadScene(string SceneNumber)
    {

        UguiWaitingBox.Show("加载中...");

        // Choosing the open scene only closes the waiting box.
        if (SceneNumber != GlobalClass.OpenSceneName)
        {
            string FilePath = GlobalClass.GetScene_Path() + "/" + SceneNumber + ".unity3d";
            if (File.Exists(FilePath))
            {
                WWW LoadScene = new WWW("file://" + GlobalClass.EscapeURL(FilePath));
                yield return LoadScene;
                if (string.IsNullOrEmpty(LoadScene.error))
                {
                    // ByteToStruct unpacks the file into a MySceneFile whose AbByte holds the
                    // bundle bytes.
                    MySceneFile msf = PressData.ByteToStruct(LoadScene.bytes);
                    AssetBundleCreateRequest abcr = AssetBundle.LoadFromMemoryAsync(msf.AbByte);
                    yield return abcr;
                    PeiZhuanController.SceneTemp = abcr.assetBundle;
                    // The outgoing name is saved before OpenSceneName changes; the additive load
                    // keeps the current scene loaded meanwhile, and the waiting box stays open on
                    // this path.
                    GlobalClass.UnLoadSceneName = GlobalClass.OpenSceneName;
                    GlobalClass.OpenSceneName = SceneNumber;
                    UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(SceneNumber, UnityEngine.SceneManagement.LoadSceneMode.Additive);
                }
                else
                {
                    UguiWaitingBox.Close();
                    UguiMessageBox.Show("提示", "文件加载失败");
                }
                // The request is disposed after success or error.
                LoadScene.Dispose();
            }
            else
            {
                UguiWaitingBox.Close();
                UguiMessageBox.Show("提示", "场景文件不存在");
            }
        }
        else
            UguiWaitingBox.Close();
    }
}
