using UnityEngine;
using UnityEngine.UI;

public class TextAssetToLabel : MonoBehaviour {
	// Content
	public TextAsset Content;

	// Label to contain the content
	public Text Container;

	void Start () {
		// Copied once at Start; later changes to Content are not shown.
		Container.text = Content.text;
	}
}
