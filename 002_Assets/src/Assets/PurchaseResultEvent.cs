public delegate void PurchaseResultEvent(string productId, bool completed, bool realCurrency);
