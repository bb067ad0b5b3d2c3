/*
 * A clickable history row holding one week's data; a click raises the static OnSelectWeek event
 * with this row, and UpdateBackground alternates colours between even and odd rows.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardWeekUI : MonoBehaviour
{
    public Image Background;
    public TextMeshProUGUI DatesText;
    public TextMeshProUGUI WinnerNameText;
    public Button Button;
    public LeaderboardWeek LeaderboardWeekData;

    public static event Action<LeaderboardWeekUI> OnSelectWeek;

    public void UpdateBackground(int row)
    {
        Background.color = row % 2 == 0 ? LeaderboardEntry.RowColor1 : LeaderboardEntry.RowColor2;
    }
    
    void Start()
    {
        Button.onClick.AddListener(OnClick);
    }

    void OnClick()
    {
        if (OnSelectWeek != null)
            OnSelectWeek(this);
    }
}
