/*
 * Shows the rankings of one past week in a panel that opens over the history list. OpenLeaderboard
 * activates the panel, starts the HostingServer download and hides old rows. OnRankingsResult then
 * shows an error, empty or no message and fills rows through CreateRankingEntries, which reuses
 * row objects across openings. Row styling, trophies and the local-player highlight come from
 * LeaderboardUI.UpdateRankingEntry.
 */
using System.Collections.Generic;
using DG.Tweening;
using Ralradex.Snake.WebClient;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardTable : MonoBehaviour
{
    public TextMeshProUGUI RegionLabel;
    public TextMeshProUGUI WeekLabel;
    public TextMeshProUGUI RegionText;
    public TextMeshProUGUI DatesText;
    public TextMeshProUGUI RankText;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI ScoreText;
    public TextMeshProUGUI MessageText;
    public LeaderboardEntry RankingEntryPrefab;
    public Transform EntriesContainer;
    public Button CloseButton;

    List<LeaderboardRanking> rankingList;
    List<LeaderboardEntry> rankingEntries;

    public void OpenLeaderboard(long weekId, string region, string dates)
    {
        // The panel must be active before StartCoroutine, because Unity does not start coroutines
        // on an inactive object.
        gameObject.SetActive(true);
        RegionText.text = region;
        DatesText.text = dates;
        StartCoroutine(HostingServer.DownloadPastLeaderboard(weekId, region, OnRankingsResult));
        ShowMessageText(true, LocaleManager.instance.GetString(StringKeys.LOADING), MessageType.Loading);

        // Old rows are hidden while the new week loads; CreateRankingEntries reactivates only as
        // many as there are rankings.
        if (rankingEntries != null)
        {
            foreach (var rankingEntry in rankingEntries)
            {
                rankingEntry.gameObject.SetActive(false);
            }
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
    
    void Start()
    {
        LocaleManager.OnChangeLanguage += OnChangeLanguage;
        OnChangeLanguage(null);
        // Close only deactivates the panel; rows are kept for reuse on the next open.
        CloseButton.onClick.AddListener(Close);
    }

    void OnDestroy()
    {
        LocaleManager.OnChangeLanguage -= OnChangeLanguage;
    }
    
    #region // --- locale
    void OnChangeLanguage(string language)
    {
        RegionLabel.text = LocaleManager.instance.GetString(StringKeys.REGION);
        WeekLabel.text = LocaleManager.instance.GetString(StringKeys.WEEK);
        RankText.text = LocaleManager.instance.GetString(StringKeys.RANK);
        NameText.text = LocaleManager.instance.GetString(StringKeys.NAME);
        ScoreText.text = LocaleManager.instance.GetString(StringKeys.SCORE);
    }
    #endregion // --- locale

    
    void OnRankingsResult(List<LeaderboardRanking> rankingList)
    {
        this.rankingList = rankingList;
        // A null list means the download failed; the rows hidden by OpenLeaderboard stay hidden.
        if (this.rankingList == null)
        {
            ShowMessageText(true, LocaleManager.instance.GetString(StringKeys.NETWORK_ERROR), MessageType.Error);
            return;
        }

        if (this.rankingList.Count == 0)
        {
            ShowMessageText(true, LocaleManager.instance.GetString(StringKeys.NO_RANKINGS), MessageType.None);
        }
        else
        {
            ShowMessageText(false, null, MessageType.None);
        }

        // Also runs for an empty list, where the trim below destroys every existing row.
        CreateRankingEntries(rankingList);
    }

    void ShowMessageText(bool show, string text, MessageType type)
    {
        MessageText.gameObject.SetActive(show);
        if(!show) { return; }

        MessageText.text = text;
        // Kills the loading fade before restyling; the colour set below restores full alpha.
        DOTween.Kill(MessageText);

        switch (type)
        {
            case MessageType.Loading:
                MessageText.color = Color.white;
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

    /// <summary>
    /// Keeps exactly rankings.Count rows: extras are destroyed from the end and missing ones are
    /// created under EntriesContainer. With 2 rows and 10 rankings, 8 rows are added and all 10 are
    /// refilled in order.
    /// </summary>
    void CreateRankingEntries(List<LeaderboardRanking> rankings)
    {
        if (rankingEntries == null)
        {
            rankingEntries = new List<LeaderboardEntry>();
        }
        else if (rankingEntries.Count > rankings.Count)
        {
            RemoveRankingEntries(rankingEntries.Count - rankings.Count);
        }

        for (int i = 0; i < rankings.Count; ++i)
        {
            LeaderboardEntry entry;
            if (i >= rankingEntries.Count)
            {
                var go = Instantiate(RankingEntryPrefab.gameObject);
                entry = go.GetComponent<LeaderboardEntry>();
                entry.transform.SetParent(EntriesContainer, false);
                rankingEntries.Add(entry);
            }
            else
            {
                entry = rankingEntries[i];
            }

            var ranking = rankings[i];
            entry.gameObject.SetActive(true);
            entry.Name.text = ranking.Name;
            entry.Rank.text = ranking.Ranking.ToString();
            entry.Score.text = ranking.Score.ToString();
            // Highlights the row whose user id matches the signed-in client's id.
            LeaderboardUI.UpdateRankingEntry(entry, ranking.Ranking, ranking.UserId == SnakeWebClient.instance.userId);
        }
    }

    /// <summary>
    /// Takes the last row each time, so the remaining rows keep their indices.
    /// </summary>
    void RemoveRankingEntries(int count)
    {
        for (int i = 0; i < count; ++i)
        {
            var entry = rankingEntries[rankingEntries.Count-1];
            rankingEntries.RemoveAt(rankingEntries.Count - 1);
            Destroy(entry.gameObject);
        }
    }
    
    enum MessageType
    {
        Loading,
        Error,
        None
    }
}
