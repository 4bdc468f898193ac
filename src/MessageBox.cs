using System;
using UnityEngine;

/// <summary>
/// Opens the scene's message box of a type. The scene holds one MessageBoxView per type under the
/// ReferencesHolder, on a GameObject named "MessageBox" and the type, e.g. "MessageBoxBoss". The
/// view reports the button used to the action: 1 to 3 for its buttons, 0 when it hides by itself.
/// </summary>
public static class MessageBox
{
    public enum ViewType
    {
        Boss,
        Secretary,
        Investor,
        Tutorial,
        DayliReport,
        NewRuller
    }

    /// <summary>
    /// True while any message box is on screen.
    /// </summary>
    public static bool AnyMessageActive
    {
        get { return UnityEngine.Object.FindObjectOfType<MessageBoxView>() != null; }
    }

    /// <summary>
    /// The title, the message and the button labels are terms, or plain text when no such term
    /// exists. closeTitleTerm labels the third button; buttonNoTranslated labels the first one
    /// when button1Term is not given.
    /// </summary>
    public static MessageBoxView Show(ViewType type, string titleTerm, string infoTerm, string button1Term = null,
        string button2Term = null, string closeTitleTerm = null, Action<int> action = null,
        string buttonNoTranslated = null)
    {
        MessageBoxView view = Find(type);
        view.Init(titleTerm, infoTerm, button1Term ?? buttonNoTranslated, button2Term, closeTitleTerm, action);
        return view;
    }

    public static MessageBoxView Show(ViewType type, string titleTerm, string infoTerm, string button1Term,
        Action<int> action)
    {
        return Show(type, titleTerm, infoTerm, button1Term, null, null, action);
    }

    private static MessageBoxView Find(ViewType type)
    {
        string name = "MessageBox" + type;
        MessageBoxView[] views = ReferencesHolder.Instance.GetComponentsInChildren<MessageBoxView>(true);
        for (int i = 0; i < views.Length; i++)
        {
            if (views[i].name == name)
            {
                return views[i];
            }
        }
        return null;
    }
}
