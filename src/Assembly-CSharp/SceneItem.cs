/*
 * Drives a scene card from its download state. Setting State updates both the label and the
 * progress bar, and DownLoadProgress fills that bar. EqualsVersion checks whether a local scene
 * file matches a version string stored in a sidecar file next to it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

/// <summary>
///     场景库中的一个场景卡片, 物体名是场景ID
/// </summary>
public class SceneItem : MonoBehaviour
{
    public enum ItemState
    {
        NoDownLoad,
        Waiting,
        DownLoading,
        DownLoaded,
        Update
    }

    public SceneData Data;
    public Text StateText;
    public Image Progress;

    private ItemState ItemStateValue;

    /// <summary>
    ///     下载状态, 显示在卡片上
    /// </summary>
    public ItemState State
    {
        get { return ItemStateValue; }
        set
        {
            ItemStateValue = value;
            // The labels are indexed by the enum's order, so a new ItemState value without a
            // matching label makes the indexer throw.
            string[] Texts = { "下载", "等待中", "下载中", "已下载", "更新" };
            StateText.text = Texts[(int)value];
            // The progress image is visible only while the state is DownLoading and is hidden for
            // every other state.
            Progress.gameObject.SetActive(value == ItemState.DownLoading);
        }
    }

    public float DownLoadProgress
    {
        set { Progress.fillAmount = value; }
    }

    /// <summary>
    ///     本地场景文件是否是这个版本 (版本写在 文件.version 里)
    /// </summary>
    public static bool EqualsVersion(string Version, string FilePath)
    {
        // Both files must exist before the sidecar is read, and the text must match exactly. For
        // example, "1.2" followed by a newline in "x.version" does not equal "1.2".
        return File.Exists(FilePath) && File.Exists(FilePath + ".version") && File.ReadAllText(FilePath + ".version") == Version;
    }
}
