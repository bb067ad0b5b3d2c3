/*
 * On enable, sizes grid cells to 130 wide and half of the height minus spacing; height 300 with
 * spacing 20 gives cells 140 tall.
 */
using UnityEngine;
using UnityEngine.UI;

public class CellSizeChanger : MonoBehaviour
{
    private void OnEnable()
    {
        GridLayoutGroup grid = gameObject.GetComponent<GridLayoutGroup>();
        float height = gameObject.GetComponent<RectTransform>().rect.height;
        int cellHeight = (int)((height - grid.spacing.y) / 2);
        grid.cellSize = new Vector2(130, cellHeight);
    }
}
