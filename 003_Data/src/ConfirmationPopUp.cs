/*
 * Shows a popup and turns the user's confirm or back choice into an awaitable boolean task.
 */
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// 确认弹窗的具体实现组件。它不包含数据，只负责UI表现和用户交互。
/// </summary>
public class ConfirmationPopUp : MonoBehaviour
{
    public TaskCompletionSource<bool> choiceResult;

    /// <summary>
    /// 显示弹窗。
    /// </summary>
    public void Show()
    {
        // Each Show makes a new source, so callers read choiceResult after Show to await this
        // display's answer.
        this.choiceResult = new TaskCompletionSource<bool>();
        gameObject.SetActive(true);
    }

    /// <summary>
    /// 隐藏弹窗。
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// “确认”按钮的事件响应。
    /// </summary>
    public void ConfirmButtonPressed()
    {
        // Confirm completes the task with true, then hides the popup.
        this.choiceResult.SetResult(true);
        Hide();
    }

    /// <summary>
    /// “返回”按钮的事件响应。
    /// </summary>
    public void BackButtonPressed()
    {
        // Back completes the same task with false.
        this.choiceResult.SetResult(false);
        Hide();
    }
}
