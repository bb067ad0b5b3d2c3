using UnityEngine;

// Marks the map decoration a head skin brings into the game
public class MapObjects : MonoBehaviour
{
}
