using UnityEngine.Purchasing;

public delegate void PurchaseReceiptEvent(Product product, string platformReceipt, string androidSignature);
