/*
 * Holds a head prefab's DefaultColorIndex, which SnakeCustomization turns into the preview skin
 * material.
 */
using UnityEngine;

public class SnakeHead : MonoBehaviour {
	
	public int DefaultColorIndex = 0;
}
