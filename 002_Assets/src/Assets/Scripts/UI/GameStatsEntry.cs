/*
 * One name/value text pair, shown as a row in the stats panel.
 */
using UnityEngine;

public class GameStatsEntry : MonoBehaviour {
	public TMPro.TextMeshProUGUI Name;
	public TMPro.TextMeshProUGUI Value;
}
