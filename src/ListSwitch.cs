/*
 * Sets a grid list's height so every child fits. The column count is either the fixed count or as
 * many cells as fit in the width after padding.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     列表尺寸: 按子物体个数和网格布局调整列表的高度(列表重建后调用)
/// </summary>
public static class ListSwitch
{
    public static void AdjustSize(RectTransform List)
    {
        GridLayoutGroup Grid = List.GetComponent<GridLayoutGroup>();
        if (Grid == null)
        {
            return;
        }
        int Columns = Grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount ? Grid.constraintCount
            : Mathf.FloorToInt((List.sizeDelta.x - Grid.padding.left - Grid.padding.right + Grid.spacing.x) / (Grid.cellSize.x + Grid.spacing.x));
        // Seven children in 3 columns give 3 rows. A column count of zero or less is treated as 1.
        int Rows = Mathf.CeilToInt(List.childCount / (float)Mathf.Max(1, Columns));
        float Height = Grid.padding.top + Grid.padding.bottom + Rows * Grid.cellSize.y + Mathf.Max(0, Rows - 1) * Grid.spacing.y;
        List.sizeDelta = new Vector2(List.sizeDelta.x, Height);
    }
}
