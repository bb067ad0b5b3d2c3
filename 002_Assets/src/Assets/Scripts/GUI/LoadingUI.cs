/*
 * Drives one loading screen. Show opens it with a target step count and raises OnOpen, callers
 * report finished steps through AddProgress, and OnCompleted is raised once the running total
 * reaches the target. Close sets both counters back to -1, the idle state that Show requires
 * before it will open again. The connecting text and the title animation are rebuilt from the
 * locale manager at start and on each language change.
 */
using System;
using UnityEngine;
using TMPro;

public class LoadingUI : MonoBehaviour
{
	private static LoadingUI _instance;
	public static LoadingUI instance
	{
		get { return _instance; }
	}

	public static event Action OnOpen;
	public static event Action OnCompleted;

    public Transform TitleAnimation;
	public TextMeshProUGUI ConnectingText;

	private int _progress = -1;
	private int targetProgress = -1;
	public int currentProgress
	{
		get { return _progress; }
	}

	public bool isOpen
	{
		get { return gameObject.activeInHierarchy; }
	}

	/// <summary>
	/// Raises OnCompleted on every call whose new total is at or above the target: after Show(3),
	/// three calls of AddProgress(1) give 1, 2 and 3, and it fires on the third.
	/// </summary>
	public void AddProgress(int progress) {
		_progress += progress;
		if (_progress >= targetProgress && OnCompleted != null) {
			OnCompleted();
		}
	}

	public void Show(int _targetProgress)
	{
		// Any counter other than -1 means a load is running, so a second Show is refused until
		// Close runs.
		if (_progress != -1 || targetProgress != -1) {
			Debug.LogError("Loading is in progress");
			return;
		}
		targetProgress = _targetProgress;
		_progress = 0;
		gameObject.SetActive(true);
		if (OnOpen != null) {
			OnOpen();
		}
	}

	public void Close()
	{
		_progress = -1;
		targetProgress = -1;
		gameObject.SetActive(false);
	}

	private void Awake()
	{
		if (_instance == null) {
			_instance = this;
		} else {
			Debug.LogError("Multiple instances of " + typeof(LoadingUI));
		}
	}

	private void Start()
	{
		LocaleManager.OnChangeLanguage += OnChangeLanguage;
		OnChangeLanguage(null);
	}

	private void OnDestroy()
	{
		LocaleManager.OnChangeLanguage -= OnChangeLanguage;
	}

	void OnChangeLanguage(string language) {
		ConnectingText.text = LocaleManager.instance.GetString(StringKeys.CONNECTING);
        Transform parent = TitleAnimation.parent;
        // The old title is destroyed and the localized prefab is parented in its place; passing
        // false to SetParent keeps the prefab's local layout.
        Destroy(TitleAnimation.gameObject);
        var titlePrefab = LocaleManager.instance.GetPrefab(StringKeys.MAIN_MENU_TITLE);
        TitleAnimation = Instantiate(titlePrefab).transform;
        TitleAnimation.SetParent(parent, false);
        PlayAnimation();
	}

    void PlayAnimation() {
        Animation a = TitleAnimation.GetComponent<Animation>();
        if (a != null) {
            AnimationClip clip = a.GetClip("connectinggui");
            // The clip is switched and restarted only when it differs, so a call on an already
            // playing title leaves it running.
            if (a.clip != clip) {
                a.enabled = false;
                a.clip = clip;
                a.Play("connectinggui");
                a.enabled = true;
            }
        }
    }
}
