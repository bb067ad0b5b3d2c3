using UnityEngine;

public interface ISnakeSegment
{
	void InitializeSegment(SnakeSegment segment, SnakeSegment prevSegment);
	void UpdateSegmentModel(SnakeSegment segment, SnakeSegment headSegment, SnakeSegment prevSegment, SnakeSegment nextSegment = null);
	void OnTurned(SnakeSegment segment);
	bool OwnsGameObject(GameObject gameObject);
	void OnEatFood();
	Vector3 Scale { get; set; }
	void OnDie(SnakeSegment segment);
}
