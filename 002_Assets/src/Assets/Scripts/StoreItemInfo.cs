/*
 * Inspector data for one store item: store IDs, real-money or coin payment, price, type and
 * display text.
 */
using UnityEngine;

public class StoreItemInfo : MonoBehaviour
{
	public string ItemID;
	public string IOSID;
    public string AndroidID;
	public TransactionType TransactionType;
	public string DisplayName;
	public string Description;
	public double Price;
	public StoreItemType Type;
	public ContentType ContentType;
	public string UserData;
}
