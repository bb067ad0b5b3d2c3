/*
 * Plain holder of a container transform, selection indices and model arrays.
 */
using UnityEngine;
using DG.Tweening;

#region Old

internal class SnakePartSelection
{
	public Transform ContainerTransform;
	public int Selected;
	public int CurrentFocus = -1;
	
	public GameObject[] Models;
	public GameObject[] ModelContainers;
}
#endregion
