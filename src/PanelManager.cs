/*
 * Keeps a static handle to the one manager and drives every Panel under it. Awake collects the
 * child panels, inactive ones included, calls Init on each, and listens for the wait panel to
 * finish. Static methods close all panels, open one by name, and show or hide the wait panel with
 * a callback.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class PanelManager : MonoBehaviour {

    [SerializeField] private ToggleGroup _toggleGroup;
    [SerializeField] private Panel _wait;

    [SerializeField] private GameObject _initialDialog;

    /// <summary>
    /// Set in Awake; the last manager to wake replaces any earlier one.
    /// </summary>
    private static PanelManager _instance;
    private Panel[] _panels;


    private Action _waitAction;

    private void Awake() {
        _instance = this;
        _panels = GetComponentsInChildren<Panel>(true);
        foreach (var panel in _panels)
        {
            panel.Init();
        }
        // Runs the stored wait callback whenever the wait panel finishes showing or hiding.
        _instance._wait.AnimationFinished += WaitOnAnimationFinished;
    }

    public static bool IsAnyVisible
    {
        get {
            // Panels that are opening or closing count as visible, and so does an active initial
            // dialog.
            for (var i = 0; i < _instance._panels.Length; i++)
                if (_instance._panels[i].IsVisible)
                    return true;
            if (_instance._initialDialog != null && _instance._initialDialog.activeSelf)
                return true;
            return false;
        }
    }

    private void OnDestroy() {
        _instance._wait.AnimationFinished -= WaitOnAnimationFinished;
    }

    [UsedImplicitly, ContextMenu("Close All")]
    public void CloseAllTester() {
        CloseAll();
    }

    public static void CloseAll() {
        // If no manager has woken yet, one is found and its Awake is run by hand.
        if (_instance == null)
            FindObjectOfType<PanelManager>().Awake();

        if (_instance._toggleGroup != null)
            _instance._toggleGroup.SetAllTogglesOff();

        foreach (var panel in _instance._panels)
        {
            // Panels in mid-animation are skipped and keep going.
            if (panel.IsAnimating)
                continue;

            panel.Hide();
        }
    }

    /// <summary>
    /// With closeOther, all panels close first and the named one opens later. Without it, the first
    /// panel whose GameObject name matches is shown.
    /// </summary>
    public static void ShowPanel(string name, bool closeOther = true) {
        if (closeOther) {
            _instance.StartCoroutine(_instance.OpenPanel(name));
            return;
        }

        for (int i = 0; i < _instance._panels.Length; i++)
        {
            if (_instance._panels[i].name != name)
                continue;

            _instance._panels[i].Show();
            break;
        }
    }

    private IEnumerator OpenPanel(string name) {
        CloseAll();
        // This wait is longer than Panel's 0.2 s animation, so the closes finish before the open
        // starts.
        yield return new WaitForSeconds(0.3f);
        ShowPanel(name, false);
    }

    public static void WaitPanel(bool show, Action finished = null)
    {
        if (show)
        {
            // The callback runs when the wait panel finishes opening. Hiding clears it first, so
            // the close does not run it.
            _instance._waitAction = finished;
            _instance._wait.Show();
        }
        else
        {
            _instance._waitAction = null;
            _instance._wait.Hide();
        }
    }

    private static void WaitOnAnimationFinished()
    {
        // The callback runs once and is then cleared.
        if (_instance._waitAction != null)
            _instance._waitAction();
        _instance._waitAction = null;
    }
}
