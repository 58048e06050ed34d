/*
 * Opens a favorites canvas for a list of items. Show sets Items right after instantiating, before
 * Start runs. One frame later the window slides to y 0 and hands Items to the page. Close slides
 * the window out to y 700 and destroys the canvas when the slide ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

public class ProductFavorites : MonoBehaviour
{

    public ProductFavoritesPage PFPage;
    public RectTransform Windows;

    public ArrayList Items;

    public static void Show(ArrayList items)
    {
        GameObject go = Instantiate(Resources.Load("FavoritesCanvas")) as GameObject;
        go.transform.localScale = new Vector3(1, 1, 1);
        go.GetComponent<ProductFavorites>().Items = items;
    }


    void Start()
    {
        StartCoroutine(IStart());
    }
    IEnumerator IStart()
    {
        yield return null;
        Windows.DOAnchorPosY(0, 0.3f).OnComplete(() =>
        {
            PFPage.SetItems(Items);
        });
    }

    public void Close()
    {
        Windows.DOAnchorPosY(700, 0.3f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }
}
