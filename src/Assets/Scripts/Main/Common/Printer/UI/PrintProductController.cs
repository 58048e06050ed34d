/*
 * Collects a price for one product, then has CreatProduct render the product image. The image is
 * either sent straight to the Bluetooth print view or added to the saved print queue. Show creates
 * the canvas, and setInformation stores the product details plus an optional callback that
 * receives the rendered, unscaled texture.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
public class PrintProductController : MonoBehaviour {

    public InputField PriceInput;

    private UnityEngine.Events.UnityAction<Texture2D> CallBack;
    private string Number;
    private string Brand;
    private string Size;
    private string Url;

    /// <summary>
    /// Keeps the price to at most two decimals, with no leading zero or point: "12.345" becomes
    /// "12.34", "05" becomes "5", and ".5" becomes "5".
    /// </summary>
    public void PriceEdit()
    {
        if (PriceInput.text.Contains(".") && PriceInput.text.IndexOf(".") < PriceInput.text.Length - 2)
        {
            PriceInput.text = PriceInput.text.Substring(0, PriceInput.text.IndexOf(".") + 3);
        }

        if (PriceInput.text.Length > 1 && PriceInput.text.Substring(0, 1) == "0" && PriceInput.text.Substring(1, 1) != ".")
        {
            PriceInput.text = PriceInput.text.Remove(0, 1);
        }

        if (PriceInput.text.Length > 0 && PriceInput.text.Substring(0, 1) == ".")
        {
            PriceInput.text = PriceInput.text.Remove(0, 1);
        }
    }

    public static void Show(string url, string number, string brand, string size, UnityEngine.Events.UnityAction<Texture2D> _callback)
    {
        GameObject go = Instantiate(Resources.Load("PrintProductCanvas")) as GameObject;
        go.name = "PrientProductCanvas";
        go.GetComponent<PrintProductController>().setInformation(url, number, brand, size, _callback);
    }

    public void setInformation(string url, string number, string brand, string size, UnityEngine.Events.UnityAction<Texture2D> _callback)
    {
        Url = url;
        Number = number;
        Brand = brand;
        Size = size;
        CallBack = _callback;
    }

    public void Print()
    {
        CreatPrint.CreatProduct(Url, Number, Brand, Size, PriceInput.text, (Texture2D Tex) =>
        {
            // Both paths scale the image to 384×384. That width is divisible by 8, so convertToBMW
            // drops no pixels.
            BlueToothPrintController.Show(ImageTool.ZoomTextureByTexture(Tex, 384, 384, false, false));
            if (CallBack != null) CallBack(Tex);
            Close();
        });

    }

    public void AddPrintList()
    {
        CreatPrint.CreatProduct(Url, Number, Brand, Size, PriceInput.text, (Texture2D Tex) =>
        {
            // The callback runs and the canvas closes only if the queue entry was saved; otherwise
            // the canvas stays open.
            if (PrintListController.AddPrintItem(ImageTool.ZoomTextureByTexture(Tex, 384, 384, false, false), Number, PriceInput.text))
            {
                UguiNoticeBox.Show("已添加到打印列表");
                if (CallBack != null) CallBack(Tex);
                Close();
            }
        });
    }

    public void Close()
    {
        Destroy(gameObject);
    }

}
