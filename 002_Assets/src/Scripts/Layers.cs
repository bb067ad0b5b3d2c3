/*
 * Names of Unity layers, passed to LayerMask.NameToLayer when objects are drawn or switched
 * between cameras.
 */
using System.Runtime.CompilerServices;
using UnityEngine;


public class Layers {
	public const string DEFAULT = "Default";
	public const string GUI_3D = "3D GUI";
	public const string FOOD = "Food";
	public const string BUY_SNAKE = "Buy Snake";
	public const string SNAKE_HEAD = "Snake Head";
	public const string SNAKE_BODY = "Snake Body";
	public const string GOLD = "Gold";
	public const string SLOT_MACHINE_SNAKE = "Slot Machine Snake";
}
