/*
 * Runs the main leaderboard screen: the current week's top scores, loaded page by page while
 * scrolling, a pinned copy of the player's own row, a countdown to the tournament end, and tabs
 * that switch to the history list. Show requests the first page through SnakeWebClient unless a
 * download is running. OnLeaderboardResult merges each page into leaderboardEntries and keeps the
 * local player's row at its rank. OnScrollLeaderboard requests the next page near the bottom and
 * pins AnchoredEntry to the top or bottom edge when the player's row scrolls out of view. The
 * static instance is used by Show and by UpdateRankingEntry, which LeaderboardTable also calls.
 */
using System;
using DG.Tweening;
using Ralradex.Snake.WebClient;
using TMPro;
using System.Collections.Generic;
using System.Collections;
using Ralradex.Snake.Client;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardUI : MonoBehaviour
{
    /// <summary>
    /// Second URL element that makes DelayedOpenUrl select the History tab.
    /// </summary>
    public const string HistoryUrl = "history";
    
    #region // --- prefabs
    public GameObject LeaderboardEntryPrefab;
    #endregion // --- prefabs

    #region // --- trophies
    [Header("Trophies")]
    public Sprite GoldTrophy;
    public Sprite SilverTrophy;
    public Sprite BronzeTrophy;
    #endregion // --- trophies
    
    #region // --- text
    [Header("Text")]
    public TextMeshProUGUI RegionName;
    public TextMeshProUGUI TournamentEndTime;
    public TextMeshProUGUI LeaderboardMessage;
    public TextMeshProUGUI LeaderboardLabel;
    public TextMeshProUGUI RegionLabel;
    public TextMeshProUGUI EndTimeLabel;
    public TextMeshProUGUI RankLabel;
    public TextMeshProUGUI NameLabel;
    public TextMeshProUGUI ScoreLabel;
    public TextMeshProUGUI TopScoreLabel;
    public TextMeshProUGUI HistoryLabel;
    #endregion // --- text

    #region // --- toggles
    [Header("Toggles")]
    public Toggle TopScoresToggle;
    public Toggle HistoryToggle;
    #endregion // --- toggles
    
    #region // --- tables
    [Header("Tables")]
    public Transform TopScoresTable;
    public LeaderboardHistoryUI WeekListTable;
    public LeaderboardTable PastRankingsTable;
    #endregion // --- tables
    
    #region // --- miscellaneous
    [Header("Miscellaneous")]
    public Transform LeaderboardContainer;
    /// <summary>
    /// Copy of the local player's row, pinned at the viewport edge by UpdateAnchoredEntry.
    /// </summary>
    public LeaderboardEntry AnchoredEntry;
    #endregion // --- miscellaneous

    public enum TableMessageShowType {
        FadeLoop,
        FadingOut,
        Static
    }
    
    /// <summary>
    /// Only the first component to be enabled is registered; later ones do not replace it.
    /// </summary>
    private static LeaderboardUI _instance;

    public static LeaderboardUI instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Rows roughly in rank order as pages arrive; the player's row is moved to index selfRanking -
    /// 1 when the list is long enough.
    /// </summary>
    List<LeaderboardEntry> leaderboardEntries = new List<LeaderboardEntry>();
    private LeaderboardEntry localEntry;
    /// <summary>
    /// -1 when the player has no score this week, otherwise the player's 1-based rank.
    /// </summary>
    private int selfRanking = -1;
    private Sprite[] TrophySprites;
    /// <summary>
    /// Set when a request is sent and cleared in the result callback; while set, Show and scrolling
    /// send no further request.
    /// </summary>
    private bool isDownloading;
    private Bounds viewportBounds = new Bounds();
    private ScrollRect leaderboardScrollRect;
    private int anchoredEntryPosition;
    private string region;
    
    /// <summary>
    /// MinValue means no end time is known, which blanks the countdown and skips the notification.
    /// </summary>
    DateTime tournamentEndTime = DateTime.MinValue;
    
    // Show and Close methods
    public static void Show() {
        // OnDisable clears all rows, so each Show after a close reloads from rank 1.
        if (!instance.isDownloading) {
            instance.GetRankingList (1);
        }
        instance.gameObject.SetActive(true);
    }
    
    public void Close() {
        gameObject.SetActive(false);
    }
    
    // This is the same method used in LeaderboardTable
    public static void UpdateRankingEntry(LeaderboardEntry entry, int rank, bool localPlayer) {
        entry.UpdateBackgroundColor (rank, localPlayer);
        
        // Set trophy icons to first 3 entries
        entry.Crown.enabled = (rank <= instance.TrophySprites.Length);
        if (entry.Crown.enabled) {
            entry.Crown.sprite = instance.TrophySprites[rank - 1];
        }
    }

    public void OpenUrl(string[] urlElements)
    {
        Show();
        StartCoroutine(DelayedOpenUrl(urlElements));
    }

    /// <summary>
    /// Waits until the end of the frame after Show, then sets isOn, which fires onValueChanged and
    /// so OnHistoryToggle.
    /// </summary>
    IEnumerator DelayedOpenUrl(string[] urlElements)
    {
        yield return new WaitForEndOfFrame();
        if (urlElements.Length > 1 && urlElements[1] == HistoryUrl)
        {
            HistoryToggle.isOn = true;
        }
    }
    
    void Awake()
    {
        // Registers the static instance here as well; the null check in OnEnable keeps the first
        // registration.
        OnEnable();
        // Order matches ranks 1, 2, 3 for the rank - 1 index in UpdateRankingEntry.
        TrophySprites = new Sprite[] {GoldTrophy, SilverTrophy, BronzeTrophy};
    }

    void Start()
    {
        LocaleManager.OnChangeLanguage += OnChangeLanguage;
        OnChangeLanguage(null);
        
        TopScoresToggle.isOn = true;
        TopScoresToggle.onValueChanged.AddListener(OnTopScoreToggle);
        HistoryToggle.isOn = false;
        HistoryToggle.onValueChanged.AddListener(OnHistoryToggle);
        
        TopScoresTable.gameObject.SetActive(true);
        WeekListTable.gameObject.SetActive(false);
        PastRankingsTable.gameObject.SetActive(false);
        // The scroll rect is found among the container's parents, and its scroll events drive both
        // paging and the pinned row.
        leaderboardScrollRect = LeaderboardContainer.GetComponentInParent<ScrollRect> ();
        leaderboardScrollRect.onValueChanged.AddListener (OnScrollLeaderboard);
    }

    void OnDestroy()
    {
        LocaleManager.OnChangeLanguage -= OnChangeLanguage;
    }

    #region // --- locale
    void OnChangeLanguage(string language)
    {
        LeaderboardLabel.text = LocaleManager.instance.GetString(StringKeys.LEADERBOARD);
        RegionLabel.text = LocaleManager.instance.GetString(StringKeys.REGION);
        EndTimeLabel.text = LocaleManager.instance.GetString(StringKeys.TOURNAMENT_ENDS);
        RankLabel.text = LocaleManager.instance.GetString(StringKeys.RANK);
        NameLabel.text = LocaleManager.instance.GetString(StringKeys.NAME);
        ScoreLabel.text = LocaleManager.instance.GetString(StringKeys.SCORE);
        TopScoreLabel.text = LocaleManager.instance.GetString(StringKeys.TOP_SCORE);
        HistoryLabel.text = LocaleManager.instance.GetString(StringKeys.HISTORY);
        
        RegionName.text = string.IsNullOrEmpty(region) ? string.Empty : LocaleManager.instance.GetStringLiteralKey(region);

        // Re-formats the countdown with the new language's pattern when an end time is known.
        if (tournamentEndTime == DateTime.MinValue)
            TournamentEndTime.text = string.Empty;
        else
            SetTournamentEndTime(tournamentEndTime);
    }
    #endregion // --- locale

    void OnEnable()
    {
        if (_instance == null)
        {
            _instance = this;
        }
    }

    void OnDisable()
    {
        // Destroys every row and resets the player state, so the next Show starts with an empty
        // table.
        if (leaderboardEntries.Count > 0) {
            RemoveUnusedLeaderboardEntries(leaderboardEntries.Count);
            selfRanking = -1;
            localEntry = null;
            AnchoredEntry.gameObject.SetActive(false);
        }
    }
    
    void GetRankingList(int startRank)
    {
        string region;
        // The cloud target uses the last server's region code; any other target uses a fixed code.
        if (SnakeClient.TargetServer == ServerLocation.Cloud)
        {
            region = NetworkManager.Client.GetLastServerRegionCode();
            if (string.IsNullOrEmpty(region))
            {
                ShowLeaderboardMessage(LocaleManager.instance.GetString(StringKeys.NO_RANKINGS), false, TableMessageShowType.Static);
                return;
            }
        }
        else
        {
            region = "cn";
        }

        // Set before the request so that scrolling cannot send a second one.
        isDownloading = true;
        SnakeWebClient.instance.GetWeeklyLeaderboard(startRank, region, OnLeaderboardResult);
        ShowLeaderboardMessage(LocaleManager.instance.GetString(StringKeys.LOADING), false, TableMessageShowType.FadeLoop);
    }

    void ShowLeaderboardMessage(string message, bool error, TableMessageShowType showType) {
        LeaderboardMessage.text = message;
        // Resets the scale and moves the message to the last sibling so it draws above the rows;
        // HideTableMessage moves it back to index 0.
        LeaderboardMessage.transform.localScale = Vector3.one;
        LeaderboardMessage.transform.SetAsLastSibling();
        // Grey for normal messages, red for errors.
        LeaderboardMessage.color = error ? Color.red : (Color)new Color32 (199, 199, 199, 255);
        LeaderboardMessage.gameObject.SetActive(true);
        DOTween.Kill(LeaderboardMessage);

        switch (showType) {
            case TableMessageShowType.FadeLoop:
                LeaderboardMessage.DOFade(0.2f, 0.5f).SetLoops(-1, LoopType.Yoyo);
                break;
            case TableMessageShowType.FadingOut:
                // Waits 1 s, fades to 0 over 0.5 s, then hides the message.
                LeaderboardMessage.DOFade(0f, 0.5f).SetDelay(1f).OnComplete(()=>HideTableMessage());
                break;
        }
    }

    void HideTableMessage() {
        if (LeaderboardMessage.gameObject.activeSelf) {
            DOTween.Kill(LeaderboardMessage);
            LeaderboardMessage.gameObject.SetActive(false);
            LeaderboardMessage.transform.SetSiblingIndex(0);
        }
    }

    void OnLeaderboardResult(int status, int selfScore, int selfRanking, int startRank, List<object> rankings, string region, DateTime endTime)
    {
        isDownloading = false;

        // isDownloading is cleared before this check, so a result that arrives after the screen
        // closed still lets the next Show send a request.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        
        if (status != 1) {
            ShowLeaderboardMessage(LocaleManager.instance.GetString(StringKeys.NETWORK_ERROR), true, TableMessageShowType.Static);
            return;
        }

        HideTableMessage();

        // A zero score means the player is unranked, so the player's row is not created.
        if (selfScore == 0) {
            this.selfRanking = -1;
        } else {
            this.selfRanking = selfRanking;
        }

        if (rankings.Count > 0) {
            // The local row is taken out before trimming and put back afterwards, so its place
            // follows selfRanking and not page order.
            if (localEntry != null) {
                leaderboardEntries.Remove(localEntry);
            }

            // Last rank covered by this page. With startRank 21 and 20 rankings this is 40, so
            // with 45 rows the last 5 are destroyed.
            int maxRankOnScreen = rankings.Count + startRank - 1;
            if(leaderboardEntries.Count > maxRankOnScreen)
                RemoveUnusedLeaderboardEntries(leaderboardEntries.Count - maxRankOnScreen);

            int i;
            for (i=0; i<rankings.Count; i++) {
                Dictionary<string, object> ranking = (Dictionary<string, object>)rankings [i];
                string name = Convert.ToString (ranking ["name"]);
                if (string.IsNullOrEmpty(name))
                {
                    // A missing name falls back to the user id.
                    name = Convert.ToString(ranking["user_id"]);
                }
                int rank = Convert.ToInt32 (ranking ["ranking"]);
                // The server row at the player's own rank is skipped; the local row with
                // GameGUI.nickname stands in its place.
                if (rank != this.selfRanking) {
                    AddLeaderboardEntry (rank, name, Convert.ToInt32 (ranking ["score"]));
                }
            }

            // Add local player entry (has custom name and score)
            if (this.selfRanking >= 1) {
                if (localEntry == null) {
                    localEntry = AddLeaderboardEntry (this.selfRanking, GameGUI.nickname, selfScore);
                }
                else if (this.selfRanking <= leaderboardEntries.Count) {
                    leaderboardEntries.Insert (this.selfRanking - 1, localEntry);
                }
                else {
                    leaderboardEntries.Add (localEntry);
                }
                // Places the row in the layout relative to the first row; with rank 5 and the
                // first row at sibling 0, it goes to sibling 4.
                localEntry.transform.SetSiblingIndex (leaderboardEntries [0].transform.GetSiblingIndex () + (this.selfRanking - 1));
                localEntry.UpdateBackgroundColor (this.selfRanking, true);
            }
        }

        tournamentEndTime = endTime;
        SetTournamentEndTime(endTime);
        
        // Upper-cased before the lookup; the code itself is shown when no localized name comes
        // back.
        this.region = region.ToUpper();
        var regionLabel = LocaleManager.instance.GetStringLiteralKey(this.region);
        RegionName.text = string.IsNullOrEmpty(regionLabel) ? this.region : regionLabel;

        // No rows at all means no rankings. Rows with an empty page means the end was reached, so
        // "up to date" fades out.
        if (leaderboardEntries.Count == 0)
        {
            ShowLeaderboardMessage(LocaleManager.instance.GetString(StringKeys.NO_RANKINGS), false, TableMessageShowType.Static);    
        }
        else if (rankings.Count == 0)
        {
            ShowLeaderboardMessage(LocaleManager.instance.GetString(StringKeys.UP_TO_DATE), false, TableMessageShowType.FadingOut);    
        }
    }

    /// <summary>
    /// Appends to both the list and the container, so callers depend on pages arriving in rank
    /// order.
    /// </summary>
    LeaderboardEntry AddLeaderboardEntry(int rank, string name, int score) {
        GameObject go = Instantiate(LeaderboardEntryPrefab);
        go.transform.SetParent(LeaderboardContainer, false);
        LeaderboardEntry entry = go.GetComponent<LeaderboardEntry>();
        leaderboardEntries.Add(entry);
        entry.Name.text = name;
        entry.Rank.text = rank.ToString();
        entry.Score.text = score.ToString();
        UpdateRankingEntry(entry, rank, (selfRanking == rank));
        return entry;
    }

    void RemoveUnusedLeaderboardEntries(int removeCount) {
        // Destroys the last removeCount rows. With 30 rows and 5 to remove, index is 25 and rows
        // 25 to 29 go.
        int index = leaderboardEntries.Count - removeCount;
        for (int i = index; i < leaderboardEntries.Count; i++) {
            Destroy(leaderboardEntries[i].gameObject);
        }
        leaderboardEntries.RemoveRange(index, removeCount);
    }

    void SetTournamentEndTime(DateTime endTime) {
        if (endTime == DateTime.MinValue)
        {
            TournamentEndTime.text = string.Empty;
            return;
        }
        
        // Uses the largest non-zero unit pair. With 1 day 3 h left it shows days and hours; with
        // 45 min left Days and Hours are 0, so it shows minutes and seconds.
        var remainTime = endTime - DateTime.UtcNow;
        string endTimeText;
        if (remainTime.Days > 0)
        {
            endTimeText = string.Format
            (
                LocaleManager.instance.GetString(StringKeys.DAYS_HOURS), 
                remainTime.Days, 
                remainTime.Hours
                
            );
        }
        else if (remainTime.Hours > 0)
        {
            endTimeText = string.Format
            (
                LocaleManager.instance.GetString(StringKeys.HOURS_MINS),
                remainTime.Hours, 
                remainTime.Minutes 
            );
        }
        else
        {
            endTimeText = string.Format
            (
                LocaleManager.instance.GetString(StringKeys.MINS_SECS),
                remainTime.Minutes, 
                remainTime.Seconds
            );
        }

        TournamentEndTime.text = endTimeText;
    }

    /// <summary>
    /// Builds 20 ranking dictionaries with the same keys as server data: ranks 1 to 20, and scores
    /// offset by the current row count.
    /// </summary>
    static void AddDummyRankings(List<object> rankings)
    {
        for (int i = 0; i < 20; i++)
        {
            var ranking = new Dictionary<string, object>()
            {
                {"name", RandomName()},
                {"score", (long)(i + 1 + LeaderboardUI._instance.leaderboardEntries.Count)},
                {"ranking", i + 1L}
            };
            
            rankings.Add(ranking);
        }
    }

    static string RandomName()
    {
        // The integer Range excludes its upper bound, so names are 3 to 9 letters long.
        int length = UnityEngine.Random.Range(3, 10);
        string name = string.Empty;
        for (int i = 0; i < length; i++)
        {
            name += System.Convert.ToChar(UnityEngine.Random.Range(System.Convert.ToInt16('a'), System.Convert.ToInt16('z')));
        }
        return name;
    }

    void OnScrollLeaderboard(Vector2 scrollValues) {
        // Show and update anchored entry if local player entry is not visible
        if (selfRanking != -1) {
            int anchoredPosition = 0;

            if (leaderboardEntries.Count > 0) {
                Vector3[] corners = new Vector3[4];
                leaderboardScrollRect.viewport.GetWorldCorners (corners);
                SnakeUtil.GetBounds (corners, out viewportBounds);

                RectTransform rt = localEntry.GetComponent <RectTransform> ();
                rt.GetWorldCorners (corners);
                Bounds entryBounds = new Bounds();
                SnakeUtil.GetBounds (corners, out entryBounds);

                // Comparison in world space: a row above the viewport top gives -1, below the
                // bottom gives 1, and fully inside gives 0, which hides the pinned row.
                if (entryBounds.max.y > viewportBounds.max.y) {
                    anchoredPosition = -1;
                }
                else if (entryBounds.min.y < viewportBounds.min.y) {
                    anchoredPosition = 1;
                }
            }

            UpdateAnchoredEntry (localEntry, anchoredPosition);
        }

        // Do not request more rankings while already downloading
        if (isDownloading) {
            return;
        }

        // Content anchoredPosition.y grows as the content scrolls up.
        if (leaderboardScrollRect.content.anchoredPosition.y > 0) { // If scroll view is not the topmost position
            if (leaderboardScrollRect.velocity.y > 0f) { // Scroll up speed
                // Check if the scroll view has reached the layout bottom
                if (leaderboardScrollRect.content.anchoredPosition.y + leaderboardScrollRect.viewport.rect.size.y > leaderboardScrollRect.content.sizeDelta.y + 40f) {
                    // When the player's rank lies beyond the loaded rows, the appended local row
                    // counts in Count, so the next rank is Count itself. For example, 20 server
                    // rows plus the player at rank 57 gives Count 21, and the request starts at
                    // 21.
                    int downloadStartRank = selfRanking > leaderboardEntries.Count ? leaderboardEntries.Count : leaderboardEntries.Count + 1;
                    GetRankingList (downloadStartRank);
                    // BUG WORKAROUND: Force go to bottom when scrolling too much
                    leaderboardScrollRect.verticalNormalizedPosition = 0f;
                    leaderboardScrollRect.StopMovement();
                }
            }
        }
    }

    void UpdateAnchoredEntry(LeaderboardEntry localEntry, int position) {
        // First, update the position of the prefab
        RectTransform rt = AnchoredEntry.GetComponent<RectTransform>();
        // Anchors to the top edge and offsets downward by the row's own height.
        if (position < 0) { // local entry is above viewport, anchor to top
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.anchoredPosition = new Vector2(0f, -rt.sizeDelta.y);
        }
        else if (position > 0) { // local entry is below viewport, anchor to bottom
            rt.anchorMin = new Vector2(0f, 0f);
            rt.anchorMax = new Vector2(1f, 0f);
            rt.anchoredPosition = Vector2.zero;
        }
        if (position != 0) {
            // Refreshes the pinned row's contents from the local row.
            AnchoredEntry.CopyFrom(localEntry);
        }
        AnchoredEntry.gameObject.SetActive(position != 0);
    }

    void OnApplicationFocus(bool focus)
    {
        // Regaining focus deletes the pending notification; losing it schedules one for the
        // seconds left until the tournament ends.
        if (focus) {
            LocalNotificationManager.instance.DeleteLeaderboardNotification();
        }
        else if (tournamentEndTime != DateTime.MinValue && tournamentEndTime > DateTime.UtcNow)
        {
            var secondsToEnd = (float) (tournamentEndTime - DateTime.UtcNow).TotalSeconds;
            LocalNotificationManager.instance.CreateLeaderboardNotification(secondsToEnd);
        }
    }

    private void OnTopScoreToggle(bool value)
    {
        // Hides the history list only when top scores are switched on.
        TopScoresTable.gameObject.SetActive(value);
        if (value)
            WeekListTable.gameObject.SetActive(false);
    }

    private void OnHistoryToggle(bool value)
    {
        // Each time History is selected the week list is shown and downloaded again; its own
        // OnDisable closes any open past week when it is hidden.
        WeekListTable.gameObject.SetActive(value);
        if (value)
        {
            TopScoresTable.gameObject.SetActive(false);
            WeekListTable.UpdateTable();
        }
    }
}
