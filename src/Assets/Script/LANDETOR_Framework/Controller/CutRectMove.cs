/*
 * Keeps CutRect inside this object's rectangle after it moves, while CutController's product has a
 * texture.
 */
using UnityEngine;
using UnityEngine.UI;

public class CutRectMove : MonoBehaviour {

	public RectTransform CutRect;
	private Vector2 Size;
	private float x, y;

	public void ChangeValue(){

		if(CutController.UserCut.Product.GetComponent<RawImage>().texture!=null){
			Size=GetComponent<RectTransform>().sizeDelta;
			x=CutRect.anchoredPosition.x;
			y=CutRect.anchoredPosition.y;
			// The centre may move half the size difference each way: a 300-wide container and a
			// 150-wide rect limit x to -75..75.
			if(CutRect.anchoredPosition.x > (Size.x-CutRect.sizeDelta.x)/2){x=(Size.x-CutRect.sizeDelta.x)/2;}
			if(CutRect.anchoredPosition.x < -(Size.x-CutRect.sizeDelta.x)/2){x=-(Size.x-CutRect.sizeDelta.x)/2;}
			if(CutRect.anchoredPosition.y > (Size.y-CutRect.sizeDelta.y)/2){y=(Size.y-CutRect.sizeDelta.y)/2;}
			if(CutRect.anchoredPosition.y < -(Size.y-CutRect.sizeDelta.y)/2){y=-(Size.y-CutRect.sizeDelta.y)/2;}
			
			CutRect.anchoredPosition=new Vector2(x,y);
		}
	}
}
