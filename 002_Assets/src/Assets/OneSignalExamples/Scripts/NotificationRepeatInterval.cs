public enum NotificationRepeatInterval
{
	None,
	Daily,
	Weekly
}
