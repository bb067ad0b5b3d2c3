using UnityEngine;
using TMPro;

public class ConfirmDialog : MonoBehaviour
{
    public TextMeshProUGUI MessageText;

    /// <summary>
    /// Confirm Dialog delegate
    /// </summary>
    /// <param name="OK">If set to <c>true</c> ok.</param>
    public delegate void ConfirmDialogResult(bool OK);

    /// <summary>
    /// Occurs when confirm dialog result handler.
    /// </summary>
    public event ConfirmDialogResult ConfirmDialogResultHandler;

    private static ConfirmDialog mInstance;

    /// <summary>
    /// Shows the confirm dialog.
    /// </summary>
    /// <param name="message">Message.</param>
    public static void ShowConfirmDialog(string message, ConfirmDialogResult onResult = null)
    {
        // Needs mInstance, which is set only once the dialog has been enabled.
        mInstance.MessageText.text = message;
        mInstance.gameObject.SetActive(true);
        // Moves the dialog to the front among its siblings.
        mInstance.transform.SetAsLastSibling();
        
        if(onResult != null)
        {
            // Handlers add up across repeated calls before a result, and every one is called.
            mInstance.ConfirmDialogResultHandler += onResult;
        }
    }

    /// <summary>
    /// force to close dialog
    /// </summary>
    public static void ForceClose()
    {
        if (mInstance != null)
        {
            // Drops pending callbacks without calling them.
            mInstance.ConfirmDialogResultHandler = null;
            mInstance.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Raises the enable event.
    /// </summary>
    private void OnEnable()
    {
        // The most recently enabled dialog becomes the target of the static calls.
        mInstance = this;
    }

    /// <summary>
    /// Called when the OK button got clicked.
    /// </summary>
    public void OnOK()
    {
        OnResult(true);
    }

    /// <summary>
    /// Called when the Cancel button got clicked.
    /// </summary>
    public void OnCancel()
    {
        OnResult(false);
    }

    /// <summary>
    /// Raises the result event.
    /// </summary>
    /// <param name="ok">If set to <c>true</c> ok.</param>
    private void OnResult(bool ok)
    {
        if (ConfirmDialogResultHandler != null)
        {
            ConfirmDialogResultHandler(ok);
        }

        // Handlers are cleared so each fires at most once.
        ConfirmDialogResultHandler = null;
        this.gameObject.SetActive(false);
    }
}
