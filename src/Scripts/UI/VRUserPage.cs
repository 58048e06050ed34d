/*
 * Fills, clears and animates the rows of a paged list of VRUserItem entries by overriding
 * PageListBase hooks. SetItem writes an item's id, name, phone, password and state into a row's
 * child Text objects, ClearItem resets a row for reuse, and the page animations slide the base
 * class's List sideways before calling back.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class VRUserPage : PageListBase
{
    public override void SetItem(GameObject ItemObject, object ItemData)
    {
        // The cast sits outside the try, so data of another type throws to the caller; a failure
        // inside the try, such as a missing child, is swallowed before SetActive(true) is reached.
        VRUserItem Data = (VRUserItem)ItemData;
        try
        {
            ItemObject.name = Data.Id;
            ItemObject.transform.FindChild("NameText").GetComponent<Text>().text = ("姓名：" + Data.Name);
            ItemObject.transform.FindChild("PhoneText").GetComponent<Text>().text = ("手机号码：" + Data.PhoneNumber);
            ItemObject.transform.FindChild("Password").GetComponent<Text>().text = ("邀请码：" + Data.Password);
            ItemObject.transform.FindChild("StateText").GetComponent<Text>().text = Data.State;
            ItemObject.SetActive(true);
        }
        catch
        {
        }
    }

    public override void ClearItem(GameObject Item)
    {
        Item.SetActive(false);
        Item.name = "object";
        Item.transform.FindChild("NameText").GetComponent<Text>().text = string.Empty;
        Item.transform.FindChild("PhoneText").GetComponent<Text>().text = string.Empty;
        Item.transform.FindChild("StateText").GetComponent<Text>().text = string.Empty;
        Item.transform.FindChild("Select").GetComponent<Toggle>().isOn = false;
    }

    //下一页动画
    public override void NextPageAnimation(Transform transform, PageListBase.ChangePageAmimationOnCompleteEvent Complete)
    {
        // Moves List to local x -500 over AnimSpeed seconds and only then calls Complete;
        // ProPageAnimation does the same toward +500.
        List.GetComponent<RectTransform>().DOLocalMoveX(-500, AnimSpeed).OnComplete(() =>
        {
            Complete();
        });
    }

    public override void ProPageAnimation(Transform transform, PageListBase.ChangePageAmimationOnCompleteEvent Complete)
    {
        List.GetComponent<RectTransform>().DOLocalMoveX(500, AnimSpeed).OnComplete(() =>
        {
            Complete();
        });
    }

    public void Select(Toggle Tog)
    {
        // A toggle that is on cannot be clicked off until something else turns it off.
        if (Tog.isOn)
        {
            Tog.interactable = false;
        }
        else
        {
            Tog.interactable = true;
        }
    }
}
