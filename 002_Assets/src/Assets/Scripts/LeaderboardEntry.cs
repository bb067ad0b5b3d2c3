/*
 * A leaderboard row view. It can copy another row's texts and crown, and it picks its background
 * colour from its rank or from the local-player flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntry : MonoBehaviour {
	public static readonly Color SelfRowColor = new Color32(255, 172, 71, 255);
	public static readonly Color RowColor1 = Color.white;
	public static readonly Color RowColor2 = new Color32(238, 238, 238, 255);

	public TMPro.TextMeshProUGUI Name;
	public TMPro.TextMeshProUGUI Rank;
	public TMPro.TextMeshProUGUI Score;
	public Image Crown;
	public Image BackgroundImage;

	public void CopyFrom(LeaderboardEntry source) {
		Name.text = source.Name.text;
		Rank.text = source.Rank.text;
		Score.text = source.Score.text;
		Crown.sprite = source.Crown.sprite;
		Crown.enabled = source.Crown.enabled;
	}

	/// <summary>
	/// The local-player colour overrides the striping. Otherwise odd ranks get white and even ranks
	/// grey: rank 1 gives (0 % 2 == 0), so white, and rank 2 gives grey.
	/// </summary>
	public void UpdateBackgroundColor(int rank, bool localRanking) {
		if (localRanking)
			BackgroundImage.color = SelfRowColor;
		else
			BackgroundImage.color = (rank - 1) % 2 == 0 ? RowColor1 : RowColor2;
	}
}
