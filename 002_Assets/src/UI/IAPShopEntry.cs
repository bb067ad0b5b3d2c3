/*
 * Shop row view that holds the text showing an item's price.
 */
using UnityEngine;
using UnityEngine.UI;

public class IAPShopEntry : MonoBehaviour {
	public TMPro.TextMeshProUGUI PriceText;
}
