/*
 * Slide-in stats panel with one row per GameStatsEntries value; each row is found by casting the
 * enum to its list index. Initialize must run first, because the rows, the RectTransform and the
 * language handler run from Start all depend on it. Each Set* method formats one value into its
 * row, and the localized row names are rewritten on every language change. ScrollIn, ScrollOut and
 * OnToggleScroll move the panel horizontally with DOTween and disable the toggle button while a
 * slide plays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GameStatsUI : MonoBehaviour {
	/// <summary>
	/// These are anchored X positions: 16 is on-screen and 449 is off-screen.
	/// </summary>
	const float StatsPanelXIn = 16;
	const float StatsPanelXOut = 449;

	public GameObject StatsEntryPrefab;
	public RectTransform Container;
	public Button ToggleButton;
	public TMPro.TextMeshProUGUI TitleText;
	
	private List<GameStatsEntry> statsEntries;
	private RectTransform rectTransf;
	
	public void Initialize() {
		// Already instantiated container
		if (rectTransf != null)
			return;

		rectTransf = GetComponent<RectTransform>();

		statsEntries = new List<GameStatsEntry>();
		for (int i = 0; i < (int)GameStatsEntries.Count; i++) {
			GameObject entry = Instantiate(StatsEntryPrefab);
			GameStatsEntry component = entry.GetComponent<GameStatsEntry>();
			component.transform.SetParent(Container, false);
			statsEntries.Add(component);
		}
	}
	
	public void ScrollIn() {
		// Any running slide or pending delayed scroll-out is killed first. The panel is then
		// snapped off-screen, so the slide always starts from the same place.
		rectTransf.DOKill();
		rectTransf.anchoredPosition = new Vector2(StatsPanelXOut, rectTransf.anchoredPosition.y);
		rectTransf.DOAnchorPosX(StatsPanelXIn, 0.5f)
			.SetEase(Ease.OutQuad)
			.OnStart(delegate {
				ToggleButton.interactable = false;
			})
			.OnComplete(() => ToggleButton.interactable = true);
	}

	public void ScrollOut(float delay = 0) {
		// Will call again with no delay, so that animation can be played immediately
		if (delay > 0) {
			// The delay sequence uses rectTransf as its id, so a DOKill on rectTransf, as in
			// ScrollIn, also cancels a scroll-out that is still waiting.
			DOTween.Sequence()
				.SetId(rectTransf)
				.AppendInterval(delay)
				.OnComplete(() => {
					rectTransf.DOKill();
					ScrollOut();
				});
		} else {
			if (delay <= 0)
				rectTransf.DOKill();

			rectTransf.DOAnchorPosX(StatsPanelXOut, 0.5f)
				.SetEase(Ease.InQuad)
				.SetDelay(delay)
				.OnStart(delegate {
					ToggleButton.interactable = false;
				})
				.OnComplete(() => ToggleButton.interactable = true);
		}
	}

	public void OnToggleScroll() {
		// A position at or left of the on-screen X counts as shown and slides out; any other
		// position slides in.
		if (rectTransf.anchoredPosition.x <= StatsPanelXIn)
			ScrollOut();
		else
			ScrollIn();
	}



	public void SetRank(int rank) {
		SetEntryValue(GameStatsEntries.Rank, rank.ToString());
		// A rank of zero or below hides the rank row.
		statsEntries[(int)GameStatsEntries.Rank].gameObject.SetActive(rank > 0);
	}

	public void SetLength(int length) {
		SetEntryValue(GameStatsEntries.Length, length.ToString());
	}

	public void SetTotalFood(int count) {
		SetEntryValue(GameStatsEntries.TotalFood, count.ToString());
	}

	public void SetTotalCoins(int count) {
		SetEntryValue(GameStatsEntries.TotalCoins, count.ToString());
	}

	public void SetPlayDuration(float seconds) {
		TimeSpan timeSpan = TimeSpan.FromSeconds(seconds);
		// TotalMinutes is truncated and does not wrap at an hour: 125 s shows 2 and 5, and 3700 s
		// shows 61 and 40.
		SetEntryValue(GameStatsEntries.PlayDuration,
			string.Format(LocaleManager.instance.GetString(StringKeys.MINS_SECS), (int)timeSpan.TotalMinutes, timeSpan.Seconds));
	}

	public void SetTurboDuration(float seconds) {
		TimeSpan timeSpan = TimeSpan.FromSeconds(seconds);
		SetEntryValue(GameStatsEntries.TurboDuration, 
			string.Format(LocaleManager.instance.GetString(StringKeys.MINS_SECS), (int)timeSpan.TotalMinutes, timeSpan.Seconds));
	}

	public void SetKillList(List<PlayerStats> killList) {
		// A null list hides the row. An empty list shows the row with an empty value.
		statsEntries[(int)GameStatsEntries.KillList].gameObject.SetActive(killList != null);
		if (killList == null)
			return;

		// Sort from high to low
		killList.Sort(delegate(PlayerStats a, PlayerStats b) {
			return b.Length - a.Length;
		});

		// Build a message of the top names of killed snakes
		System.Text.StringBuilder msg = new System.Text.StringBuilder();
		// More than four kills lists three names plus an "others" line; four or fewer lists every
		// name. For example, 6 kills gives 3 names and a count of 3, while 4 kills gives 4 names
		// and no count.
		int top = killList.Count > 4 ? 3 : killList.Count;
		for (int i = 0; i < killList.Count && i < top; i++) {
			if (msg.Length > 0)
				msg.Append("\n");
			// An empty name is replaced by the localized no-name string.
			msg.Append(killList[i].Name.Length > 0 ? killList[i].Name : LocaleManager.instance.GetString(StringKeys.NO_NAME));
		}
		if (killList.Count > top) {
			msg.Append("\n");
			msg.Append(string.Format(LocaleManager.instance.GetString(StringKeys.AND_OTHERS), killList.Count - top));
		}
			
		SetEntryValue(GameStatsEntries.KillList, msg.ToString());
	}



	void Start() {
		LocaleManager.OnChangeLanguage += OnChangeLanguage;
		// Runs the handler once with null to label the rows in the current language. The handler
		// indexes statsEntries, so Initialize must already have been called.
		OnChangeLanguage(null);
	}

	void OnDestroy() {
		LocaleManager.OnChangeLanguage -= OnChangeLanguage;
	}

	void OnChangeLanguage(string language) {
		TitleText.text = LocaleManager.instance.GetString(StringKeys.STATS);
		SetEntryName(GameStatsEntries.Rank, LocaleManager.instance.GetString(StringKeys.RANK));
		SetEntryName(GameStatsEntries.Length, LocaleManager.instance.GetString(StringKeys.LENGTH));
		SetEntryName(GameStatsEntries.TotalFood, LocaleManager.instance.GetString(StringKeys.FOOD_EATEN));
		SetEntryName(GameStatsEntries.TotalCoins, LocaleManager.instance.GetString(StringKeys.COINS_PICKUP));
		SetEntryName(GameStatsEntries.PlayDuration, LocaleManager.instance.GetString(StringKeys.SURVIVAL_TIME));
		SetEntryName(GameStatsEntries.TurboDuration, LocaleManager.instance.GetString(StringKeys.TURBO_DURATION));
		SetEntryName(GameStatsEntries.KillList, LocaleManager.instance.GetString(StringKeys.SNAKES_KILLED));
	}



	private void SetEntryName(GameStatsEntries type, string name) {
		statsEntries[(int)type].Name.text = name;
	}

	private void SetEntryValue(GameStatsEntries type, string value) {
		statsEntries[(int)type].Value.text = value;
	}
}
