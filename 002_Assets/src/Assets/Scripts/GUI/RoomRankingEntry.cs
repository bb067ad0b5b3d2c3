/*
 * One row of the room ranking. Rank 1 shows the crown in place of the number, and rank -1 shows
 * "--". SetDetails stamps Time.time, which lets RoomRankingUI recycle the row updated least
 * recently.
 */
using UnityEngine;
using TMPro;

public class RoomRankingEntry : MonoBehaviour {
	public int actorId { get; private set; }

	public TextMeshProUGUI Rank;
	public TextMeshProUGUI Name;
	public TextMeshProUGUI Score;
	public Transform Crown;

	int _score = 0;

	int _rank = -1;
	public int rank {
		get { return _rank; }
		set
		{
			Rank.text = (value == -1) ? "--" : value.ToString();
			Rank.gameObject.SetActive(value != 1);
			Crown.gameObject.SetActive(value == 1);

			_rank = value;
		}
	}
	public int score {
		get { return _score; }
	}

	float _updateTime = -1;
	public float updateTime {
		get { return _updateTime; }
	}

	public void SetDetails(int id, string name, int score)
	{
		// An empty name falls back to the localized no-name text, and a negative score shows "--".
		Name.text = name.Length > 0 ? name : LocaleManager.instance.GetString(StringKeys.NO_NAME);
		Score.text = (score >= 0) ? score.ToString() : "--";
		actorId = id;
		_score = score;
		_updateTime = Time.time;
	}

	void Awake()
	{
		// Actor id 0 is the placeholder id that blanked rows also use.
		actorId = 0;
	}
}
