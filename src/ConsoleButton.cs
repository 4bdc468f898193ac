using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the log console; a tap shows or hides the entry's stack trace.
/// </summary>
public class ConsoleButton : MonoBehaviour
{
    public Text LogText;
    public Text StackTrace;
    public Image Icon;
    public Text CollapseCount;

    [UsedImplicitly]
    public void OnClick()
    {
        StackTrace.gameObject.SetActive(!StackTrace.gameObject.activeSelf);
    }
}
