/*
 * Lists past leaderboard weeks for the player's region and opens the rankings of a chosen week.
 * UpdateTable starts a HostingServer download, and its callback OnLeaderboardWeekList shows a
 * loading, error or empty message before filling week rows. The row objects in weekEntries are
 * reused across refreshes. A click on any row raises the static LeaderboardWeekUI.OnSelectWeek
 * event, which OnSelectWeekEntry passes on to PastRankingsTable together with the region code
 * stored by the last request. Start subscribes to both static events and OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class LeaderboardHistoryUI : MonoBehaviour
{
    public LeaderboardWeekUI WeekEntryPrefab;
    public LeaderboardTable PastRankingsTable;
    public TextMeshProUGUI RegionLabel;
    public TextMeshProUGUI WeekLabel;
    public TextMeshProUGUI RegionText;
    public TextMeshProUGUI MessageText;
    public TextMeshProUGUI TournamentDateText;
    public TextMeshProUGUI WinnerText;
    public Transform EntriesContainer;

    List<LeaderboardWeek> weekList;
    List<LeaderboardWeekUI> weekEntries;
    /// <summary>
    /// Region code from the most recent request; the region label and OnSelectWeekEntry both read
    /// it, so they follow the last UpdateTable call.
    /// </summary>
    string regionCode;
    
    void Start()
    {
        LocaleManager.OnChangeLanguage += OnChangeLanguage;
        LeaderboardWeekUI.OnSelectWeek += OnSelectWeekEntry;
        // Fills the labels right away, because the event only fires on later language changes.
        OnChangeLanguage(null);
        // Keeps the past-rankings panel closed at start; OnDisable does the same whenever this
        // list is hidden, so switching tabs never leaves an old week open.
        PastRankingsTable.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        LocaleManager.OnChangeLanguage -= OnChangeLanguage;
        LeaderboardWeekUI.OnSelectWeek -= OnSelectWeekEntry;
    }

    void OnDisable()
    {
        PastRankingsTable.gameObject.SetActive(false);
    }

    public void UpdateTable()
    {
        GetLeaderboardWeekList();
    }

    #region // --- locale
    void OnChangeLanguage(string language)
    {
        UpdateRegionLabel();
        RegionLabel.text = LocaleManager.instance.GetString(StringKeys.REGION);
        WeekLabel.text = LocaleManager.instance.GetString(StringKeys.WEEK);
        TournamentDateText.text = LocaleManager.instance.GetString(StringKeys.TOURNAMENT_DATE);
        WinnerText.text = LocaleManager.instance.GetString(StringKeys.WINNER);
    }
    #endregion // --- locale
    
    void ShowMessageText(bool show, string text, MessageType type)
    {
        MessageText.gameObject.SetActive(show);
        if(!show) { return; }

        MessageText.text = text;
        // Stops any running fade first; otherwise a Loading yoyo would keep changing alpha under a
        // later Error or None message, whose colour assignment restores full alpha.
        DOTween.Kill(MessageText);

        switch (type)
        {
            case MessageType.Loading:
                MessageText.color = Color.white;
                // Fades alpha to 0 over one second and back, looping without end (-1) until the
                // next Kill.
                MessageText.DOFade(0.0f, 1.0f).SetLoops(-1, LoopType.Yoyo);
                break;
            case MessageType.Error:
                MessageText.color = Color.red;
                break;
            case MessageType.None:
                MessageText.color = Color.white;
                break;
        }
    }

    void GetLeaderboardWeekList()
    {
        regionCode = HostingServer.GetRegion();

        // With no region no request is sent, and the rows from an earlier load stay as they were.
        if (string.IsNullOrEmpty(regionCode))
        {
            ShowMessageText(true, LocaleManager.instance.GetString(StringKeys.NO_RANKINGS), MessageType.None);
            return;
        }
        
        UpdateRegionLabel();
        ShowMessageText(true, LocaleManager.instance.GetString(StringKeys.LOADING), MessageType.Loading);

        // Hides old rows while loading; UpdateWeekEntries reactivates one row per returned week.
        if (weekEntries != null)
        {
            foreach (var weekEntry in weekEntries)
            {
                weekEntry.gameObject.SetActive(false);
            }
        }
        StartCoroutine(HostingServer.DownloadLeaderboardWeekList(OnLeaderboardWeekList));
    }

    void UpdateRegionLabel()
    {
        // The localized name is looked up by the raw code; if none comes back the code is shown
        // upper-cased, so "eu" becomes "EU".
        var lblRegion = LocaleManager.instance.GetStringLiteralKey(regionCode);
        if (regionCode != null)
            RegionText.text = string.IsNullOrEmpty(lblRegion) ? regionCode.ToUpper() : lblRegion;
        else
            RegionText.text = string.Empty;
    }

    void OnLeaderboardWeekList(List<LeaderboardWeek> weekList)
    {
        this.weekList = weekList;
        // A null list means the download failed; rows stay hidden and the error stays on screen.
        if (this.weekList == null)
        {
            ShowMessageText(true, LocaleManager.instance.GetString(StringKeys.NETWORK_ERROR), MessageType.Error);
        }
        else
        {
            if(weekList.Count > 0)
                ShowMessageText(false, null, MessageType.Loading);
            else
                ShowMessageText(true, LocaleManager.instance.GetString(StringKeys.NO_RANKINGS), MessageType.None);

            UpdateWeekEntries(this.weekList);
        }
    }

    /// <summary>
    /// Keeps exactly weekList.Count rows: extras are destroyed from the end, missing ones are
    /// created under EntriesContainer, and row i gets week i. With 5 rows and 3 weeks, 2 rows are
    /// destroyed and rows 0 to 2 are refilled.
    /// </summary>
    void UpdateWeekEntries(List<LeaderboardWeek> weekList)
    {
        if (weekEntries == null)
        {
            weekEntries = new List<LeaderboardWeekUI>();
        }
        else if (weekEntries.Count > weekList.Count)
        {
            RemoveWeekEntries(weekEntries.Count - weekList.Count);
        }

        for (int i = 0; i < weekList.Count; ++i)
        {
            LeaderboardWeekUI entry;
            if (i >= weekEntries.Count)
            {
                var go = Instantiate(WeekEntryPrefab.gameObject);
                entry = go.GetComponent<LeaderboardWeekUI>();
                entry.transform.SetParent(EntriesContainer, false);
                weekEntries.Add(entry);
            }
            else
            {
                entry = weekEntries[i];
            }

            var week = weekList[i];
            entry.gameObject.SetActive(true);
            entry.LeaderboardWeekData = week;
            entry.DatesText.text = week.GetDatesString();
            entry.WinnerNameText.text = week.Winner;
            // The row index picks the alternating background colour.
            entry.UpdateBackground(i);
        }
    }

    /// <summary>
    /// Removes from the end, so the indices of the rows that are kept stay valid.
    /// </summary>
    void RemoveWeekEntries(int count)
    {
        for (int i = 0; i < count; ++i)
        {
            var weekEntry = weekEntries[weekEntries.Count - 1];
            Destroy(weekEntry.gameObject);
            weekEntries.RemoveAt(weekEntries.Count - 1);
        }
    }
    
    /// <summary>
    /// The week's dates string becomes the header of the opened table.
    /// </summary>
    void OnSelectWeekEntry(LeaderboardWeekUI weekEntry)
    {
        PastRankingsTable.OpenLeaderboard(weekEntry.LeaderboardWeekData.WeeklyId, regionCode, weekEntry.LeaderboardWeekData.GetDatesString());
    }

    enum MessageType
    {
        Loading,
        Error,
        None
    }
}
