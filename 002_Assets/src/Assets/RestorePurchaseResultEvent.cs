public delegate void RestorePurchaseResultEvent(bool restored);
