public enum SnakeParts
{
	Head = 0,
	Body = 1,
	Tail = 2,
	Count
}
