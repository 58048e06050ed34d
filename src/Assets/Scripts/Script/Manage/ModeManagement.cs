/*
 * Chooses which paving template images to show from three pieces of state: the category in type,
 * all-or-saved in IsAll, and for Combination the sub-kind in IsZjbdx. Together they pick an image
 * folder and a folder label. In "all" mode it lists the folder's .jpg files not yet saved in
 * UserDataHelper; in "saved" mode it lists the stored names for that label whose image still
 * exists, deleting records whose file is gone. The list goes to the SquarePage on SquareObject, or
 * on RectangleObject for the zjbdx combination. Each toggle handler updates one piece of state and
 * rebuilds through GetModeList, and Start builds once with the defaults.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Data;
using System.IO;
using DG.Tweening;

public class ModeManagement : MonoBehaviour
{
    public GameObject BottomObject;

    public GameObject SquareObject;

    public GameObject RectangleObject;

    ///订单组合菜单
    public GameObject CombinationMenuObject;

    /// <summary>
    /// Set from the toggle's GameObject name; only Combination, Convention, Irregular and Pinhua
    /// are handled, and any other name leaves Path empty.
    /// </summary>
    string type = "Convention";

    /// <summary>
    /// True lists templates not yet saved; false lists the saved ones.
    /// </summary>
    bool IsAll = true;

    /// <summary>
    /// Read only when type is Combination; it then picks the rectangle page and the zjbdx folder.
    /// </summary>
    bool IsZjbdx = false;

    void Start()
    {
        GetModeList();
    }

    /// <summary>
    /// While a toggle is on it is made non-interactive so clicking it again cannot switch it off;
    /// it is unlocked when another toggle turns it off. The list is rebuilt only on the on event.
    /// </summary>
    public void ChangeModeType(Toggle Tog)
    {

        if (Tog.isOn)
        {
            Tog.interactable = false;
            type = Tog.name;
            GetModeList();
        }
        else
        {
            Tog.interactable = true;
        }
    }

    /// <summary>
    /// Only the names "All" and "IsSelect" change IsAll; any other name still rebuilds with the old
    /// value.
    /// </summary>
    public void ChangeSet(Toggle Tog)
    {
        if (Tog.isOn)
        {
            Tog.interactable = false;
            switch (Tog.name)
            {
                case "All":
                    IsAll = true;
                    break;
                case "IsSelect":
                    IsAll = false;
                    break;
            }
            GetModeList();
        }
        else
        {
            Tog.interactable = true;
        }
    }

    public void CombinationType(Toggle Tog)
    {
        if (Tog.isOn)
        {
            Tog.interactable = false;
            switch (Tog.name)
            {
                case "huapian":
                    IsZjbdx = false;
                    break;
                case "zjbdx":
                    IsZjbdx = true;
                    break;
            }
            GetModeList();
        }
        else
        {
            Tog.interactable = true;
        }
    }

    public void GetModeList()
    {
        string Path = string.Empty;
        string FolderName = string.Empty;
        // An unknown type skips every case, so panel visibility stays as it was and Path stays
        // empty.
        switch (type)
        {
            case "Combination":
                CombinationMenuObject.SetActive(true);
                if (IsZjbdx)
                {
                    SquareObject.SetActive(false);
                    RectangleObject.SetActive(true);
                    Path = GlobalClass.GetZjbdxImage_Path();
                    FolderName = "Combination-zjbdx";
                }
                else
                {
                    SquareObject.SetActive(true);
                    RectangleObject.SetActive(false);
                    Path = GlobalClass.GetHuapianImage_Path();
                    FolderName = "Combination-huapian";
                }
                break;
            case "Convention":
                Path = GlobalClass.GetConventionImage_Path();
                CombinationMenuObject.SetActive(false);
                SquareObject.SetActive(true);
                RectangleObject.SetActive(false);
                FolderName = "Convention";
                break;
            case "Irregular":
                Path = GlobalClass.GetIrregularImage_Path();
                CombinationMenuObject.SetActive(false);
                SquareObject.SetActive(true);
                RectangleObject.SetActive(false);
                FolderName = "Irregular";
                break;
            case "Pinhua":
                Path = GlobalClass.GetPinhuaImage_Path();
                CombinationMenuObject.SetActive(false);
                SquareObject.SetActive(true);
                RectangleObject.SetActive(false);
                FolderName = "Pinhua";
                break;
        }
        if (IsAll)
        {
            DirectoryInfo dir = new DirectoryInfo(Path);
            FileInfo[] files = dir.GetFiles("*.jpg");
            ArrayList templates = new ArrayList();

            foreach (FileInfo fi in files)
            {
                // Takes the file name without its extension, e.g. "A12.jpg" becomes "A12", which
                // is the name stored in the saved-mode records.
                string name = fi.Name.Replace(fi.Extension, string.Empty);
                // Templates already saved are left out, so adding one makes it disappear from the
                // "all" list.
                if (!UserDataHelper.ExistsModeByName(name))
                {
                    templates.Add(new PavingTemplateData(name, fi.FullName, FolderName));
                }
            }
            if (type == "Combination" && IsZjbdx)
            {
                RectangleObject.GetComponent<SquarePage>().IsAll = true;
                RectangleObject.GetComponent<SquarePage>().SetItems(templates);
            }
            else
            {
                SquareObject.GetComponent<SquarePage>().IsAll = true;
                SquareObject.GetComponent<SquarePage>().SetItems(templates);
            }

        }
        else
        {
            // Saved records are looked up by the folder label, e.g. "Combination-huapian", so the
            // two combination kinds are counted separately.
            DataTable dt = UserDataHelper.SelectModeByType(FolderName);
            ArrayList templates = new ArrayList();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string name = dt.Rows[i]["mode_name"].ToString();
                // A saved name whose image file is missing is deleted from the store during
                // listing, so later lists and counts no longer include it.
                if (File.Exists(Path + "/" + name + ".jpg"))
                {
                    templates.Add(new PavingTemplateData(name, Path + "/" + name + ".jpg", FolderName));
                }
                else
                {
                    UserDataHelper.DeleteModeByName(name);
                }
            }
            if (type == "Combination" && IsZjbdx)
            {
                RectangleObject.GetComponent<SquarePage>().IsAll = false;
                RectangleObject.GetComponent<SquarePage>().SetItems(templates);
            }
            else
            {
                SquareObject.GetComponent<SquarePage>().IsAll = false;
                SquareObject.GetComponent<SquarePage>().SetItems(templates);
            }
        }
    }
}
