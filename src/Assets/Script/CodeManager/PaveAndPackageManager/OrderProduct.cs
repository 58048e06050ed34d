/*
 * Holds one order line's quantity, unit price and note, kept in step with three InputFields that
 * Start finds by child name. The edit handlers and buttons normalise the typed text, store the
 * value, and raise PriceChange after a price or quantity change. The input fields stay null until
 * Start has run.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 包包的信息
/// </summary>
public class OrderProduct : MonoBehaviour {

    /*数量*/
    public int Sum = 1;
    /*备注*/
    public string Note = string.Empty;

    private InputField PriceInput;

    private InputField SumInput;

    private InputField NoteInput;

    /*单价*/
    public double Price;
    //单价改变事件
    public delegate void PriceChangeEventHandler();
    public event PriceChangeEventHandler PriceChange;

    void Start() {
        PriceInput = transform.FindChild("PriceInputField").GetComponent<InputField>();
        SumInput = transform.FindChild("SumInputField").GetComponent<InputField>();
        NoteInput = transform.FindChild("NoteInputField").GetComponent<InputField>();
    }

    public void PriceEndEdit() {
        double Value;
        // Text that is not a number is reset to "0", so the Parse that follows reads a valid
        // number.
        if (!double.TryParse(PriceInput.text, out Value)) {
            PriceInput.text = "0";
            Price = 0;
        }
        Price = double.Parse(PriceInput.text);
        if (PriceChange != null) {
            PriceChange();
        }
    }

    /// <summary>
    /// Runs while typing. It keeps at most two decimals, so "12.345" becomes "12.34". It also drops
    /// one leading zero unless a point follows, so "05" becomes "5" while "0.5" stays.
    /// </summary>
    public void PriceEdit() {
        if (PriceInput.text.Contains(".")) {
            if (PriceInput.text.IndexOf(".") < PriceInput.text.Length - 2) {
                PriceInput.text = PriceInput.text.Substring(0, PriceInput.text.IndexOf(".") + 3);
            }
        }
        if (PriceInput.text.Length > 1) {
            if (PriceInput.text.Substring(0, 1) == "0" && PriceInput.text.Substring(1, 1) != ".") {
                PriceInput.text = PriceInput.text.Remove(0, 1);
            }
        }
    }

    public void SumEndEdit() {
        // An empty or zero quantity becomes 1 before parsing.
        if (SumInput.text == string.Empty || SumInput.text == "0") {
            SumInput.text = "1";
            Sum = 1;
        }
        Sum = int.Parse(SumInput.text);
        if (PriceChange != null) {
            PriceChange();
        }
    }
    /// <summary>
    /// Drops one leading zero per call, so "07" becomes "7".
    /// </summary>
    public void SumEdit() {
        if (SumInput.text.Length > 1) {
            if (SumInput.text.Substring(0, 1) == "0") {
                SumInput.text = SumInput.text.Remove(0, 1);
            }
        }
    }
    /*数量点击加减*/
    public void ChangeSum(Button Btn) {
        // Buttons named Add and Minus keep Sum within 1 to 999999; for any button the field text
        // is refreshed and PriceChange is raised.
        switch (Btn.name) {
            case "Add":
                if (Sum<999999) {
                    Sum++;
                }
                break;
            case "Minus":
                if (Sum>1) {
                    Sum--;
                }
                break;
        }
        SumInput.text = Sum.ToString();
        if (PriceChange != null) {
            PriceChange();
        }
    }
    public void NoteEndEdit() {
        // Every '*' and '$' is removed from the note before it is stored.
        NoteInput.text = NoteInput.text.Replace("*", string.Empty).Replace("$", string.Empty);
        Note = NoteInput.text;
    }
}
