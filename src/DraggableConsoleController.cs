/*
 * Mirrors Unity's log stream into an on-screen console. HandleLog receives every message while the
 * component is enabled and stores it in logList. Unless silent mode is on, it also adds a row
 * under ContetPanel through AddLogElementToUI, which raises the per-type counters shown in the
 * three Text fields. In collapse mode, identical entries share one row whose badge shows a repeat
 * count, tracked in collapsedList, and Collapse rebuilds that view by replaying logList.
 * ClearConsole removes the rows and resets the counters, and GetAllLogs turns logList plus device
 * details into a text report that SendAllLogs passes to ServerApi.DebugLog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DraggableConsoleController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; with more than one console, the last one to wake is the one stored here.
    /// </summary>
    public static DraggableConsoleController Instance;
    public GameObject Log;
    public Transform ContetPanel;
    public Button SendAll;
    public Button Clear;
    public Button CollapseBtn;
    public Sprite Info;
    public Sprite Warning;
    public Sprite Error;
    public GameObject AllCheats;
    /// <summary>
    /// These counters grow only when a row is built or recycled, so in collapse mode a repeated
    /// message adds nothing; errors and exceptions are shown as one sum.
    /// </summary>
    private int _logCount;
    private int _warningCount;
    private int _errorCount;
    private int _assertCount;
    private int _exceptionCount;
    public Text LogCountText;
    public Text WarningCountText;
    public Text ErrorCountText;

    /// <summary>
    /// Read once in Awake from AllCheats; when true, messages are stored for the report but get no
    /// row until a collapse rebuilds them.
    /// </summary>
    private bool _silentMode;

    /// <summary>
    /// Equality and hash use only Log, StackTrace and LogType, so List.Contains and IndexOf find an
    /// entry whatever its stackCount or CollapseText. Being a struct, an element read from a list
    /// is a copy and must be written back after a change.
    /// </summary>
    private struct LogElement : IEquatable<LogElement>
    {
        public string Log;
        public string StackTrace;
        public LogType LogType;
        public int stackCount;
        public Text CollapseText;

        public override int GetHashCode()
        {
            return string.Format("{0} {1} {2}", Log, StackTrace, LogType).GetHashCode();
        }

        public bool Equals(LogElement other)
        {
            return this.Log == other.Log && this.StackTrace == other.StackTrace && this.LogType == other.LogType;
        }

        /// <summary>
        /// The badge stays hidden for a count of 1 and appears from the second occurrence on.
        /// </summary>
        public void UpdateText()
        {
            if (CollapseText != null && stackCount > 1)
            {
                CollapseText.text = stackCount.ToString();
                CollapseText.transform.parent.gameObject.SetActive(true);
            }
        }
    }



    List<GameObject> _list = new List<GameObject>();
    /// <summary>
    /// Every received message in arrival order, duplicates included; this is the source for both
    /// Collapse and GetAllLogs.
    /// </summary>
    List<LogElement> logList = new List<LogElement>();
    /// <summary>
    /// One element per distinct message with its repeat count and badge Text; filled only in
    /// collapse mode.
    /// </summary>
    List<LogElement> collapsedList = new List<LogElement>();
    private RectTransform _rect;
    private GameObject[] Logs;
    private ConsoleButton consoleBtn;


    void Awake()
    {
        // Runs before anything is logged, so active children already under ContetPanel are removed
        // and the counter texts start at 0.
        ClearConsole();
        Instance = this;
        _silentMode = !AllCheats.activeSelf;
    }

    /// <summary>
    /// HandleLog is subscribed only while enabled, so messages logged while the object is disabled
    /// reach neither the rows nor the report.
    /// </summary>
    void OnEnable() { Application.logMessageReceived += HandleLog; }
    void OnDisable() { Application.logMessageReceived -= HandleLog; }
    void OnApplicationQuit() { Application.logMessageReceived -= HandleLog; }


    private bool _isCollapse;

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (!Application.isPlaying)
            return;

        LogElement logElement = new LogElement();
        logElement.Log = logString;

        // The stored trace begins with the message itself and is cut to 1000 characters; equality
        // compares this cut text, so two messages that differ only past that point count as the
        // same entry.
        logElement.StackTrace = logString +"\n\n"+ stackTrace;
        if (logElement.StackTrace.Length > 1000)
        {
            logElement.StackTrace = logElement.StackTrace.Substring(0, 1000);
        }

        logElement.LogType = type;
        logElement.stackCount = 1;


        // In collapse mode a repeat only raises the stored entry's count and badge and returns
        // early, leaving the counter texts untouched.
        if (_isCollapse && !_silentMode)
        {
            logList.Add(logElement);
            if (collapsedList.Contains(logElement))
            {
                int index = collapsedList.IndexOf(logElement);
                LogElement temp = collapsedList[index];
                temp.stackCount++;
                collapsedList[index] = temp;
                collapsedList[index].UpdateText();
                return;
            }


            // A new distinct message gets its own row; the copy holding the badge reference is
            // what collapsedList keeps.
            LogElement tempLog = logElement;
            tempLog.CollapseText = AddLogElementToUI(logElement);
            collapsedList.Add(tempLog);
            tempLog.UpdateText();
        }
        else
        {
            if (!_silentMode)
                logElement.CollapseText = AddLogElementToUI(logElement);
            logList.Add(logElement);

            // Past 900 stored entries the console switches to collapsed mode for good, once, and
            // the button is disabled so it cannot be turned back.
            if (logList.Count > 900 && !_isCollapse)
            {
                Collapse();
                CollapseBtn.interactable = false;
            }
        }


        // Counter texts refresh here for every message that was not handled by the early return
        // above.
        LogCountText.text = _logCount.ToString();
        WarningCountText.text = _warningCount.ToString();
        ErrorCountText.text = (_errorCount + _exceptionCount).ToString();

    }


    public void ClearConsole(bool clearList = true)
    {
        // Walks children from last to first because each removed row is detached, which shifts the
        // indexes after it.
        for (int i = ContetPanel.childCount - 1; i >= 0; i--)
        {
            // Only active children are removed, so inactive ones under the panel survive a clear.
            // Destroy is deferred to the end of the frame, so each row is also taken off the panel
            // at once: a collapse right after must neither count nor reuse it.
            if (ContetPanel.transform.GetChild(i).gameObject.activeSelf)
            {
                Destroy(ContetPanel.transform.GetChild(i).gameObject);
                ContetPanel.transform.GetChild(i).SetParent(null);
            }
        }

        _logCount = _warningCount = _errorCount = _assertCount = _exceptionCount = 0;

        LogCountText.text = "0";
        WarningCountText.text = "0";
        ErrorCountText.text = "0";
        // With clearList false the stored messages stay, which Collapse needs in order to rebuild
        // the rows from them.
        if (clearList)
        {
            logList.Clear();
            collapsedList.Clear();
        }
    }

    public void SendAllLogs()
    {
        ServerApi.DebugLog(GetAllLogs(), success =>
        {
        });
    }

    public string GetAllLogs()
    {
        // The report has a header with app version, device name and model, device token, and CPU
        // and memory figures, then one separator block per logList entry giving type, message and
        // stored trace, and a closing EOF line.
        System.Text.StringBuilder report = new System.Text.StringBuilder(500);
        report.AppendLine("Console Log");
        report.AppendFormat("Version: {0}\r\n", Application.version);
        string deviceToken = Game.Storage.ServerData.DeviceToken;
        report.AppendFormat("Device: {0} ({1}), device token: {2}\r\n", SystemInfo.deviceName, SystemInfo.deviceModel, deviceToken);
        report.AppendFormat("CPU: {0}: {1}MHz x {2} cores\r\n", SystemInfo.processorType, SystemInfo.processorFrequency, SystemInfo.processorCount);
        report.AppendFormat("VRAM: {0}Mb, MultiThreaded: {1}, ShaderLevel: {2}, RAM: {3}\r\n", SystemInfo.graphicsMemorySize, SystemInfo.graphicsMultiThreaded, SystemInfo.graphicsShaderLevel, SystemInfo.systemMemorySize);
        // Only logList goes into the report; entries that arrive while collapsed are stored there
        // too.
        for (int i = 0; i < logList.Count; i++)
        {
            report.AppendFormat("---------------------------------------------------------------\r\n[{0}] {1} \r\n {2}\r\n\r\n\r\n", logList[i].LogType, logList[i].Log, logList[i].StackTrace);
        }
        report.AppendLine("EOF");

        return report.ToString();
    }

    /// <summary>
    /// Builds or recycles one row, sets its texts and icon, counts it by type, and returns the
    /// row's badge Text so the caller can later show a repeat count.
    /// </summary>
    private Text AddLogElementToUI(LogElement logElement)
    {
        GameObject go;
        // Above 300 children the row at index 1 is recycled and moved to the end, so the panel
        // stops growing; the child at index 0 is never reused.
        if (ContetPanel.childCount > 300)
        {
            go = ContetPanel.GetChild(1).gameObject;
            go.transform.SetAsLastSibling();
            // The entry whose count this row showed lets it go; a repeat of it gets a new row.
            collapsedList.RemoveAll(e => e.CollapseText != null && e.CollapseText.transform.IsChildOf(go.transform));
        }
        else
        {
            go = Instantiate(Log);
        }
        go.transform.SetParent(ContetPanel);
        go.SetActive(true);
        go.transform.localScale = Vector3.one;
        go.name = logElement.Log;
        // The prefab must have a child named ButtonLog that carries a ConsoleButton; consoleBtn
        // only ever holds the last row built.
        consoleBtn = go.transform.FindChild("ButtonLog").GetComponent<ConsoleButton>();
        // A reused row's badge starts hidden, as a new row's does.
        consoleBtn.CollapseCount.transform.parent.gameObject.SetActive(false);
        consoleBtn.LogText.text = logElement.Log;
        consoleBtn.StackTrace.text = logElement.StackTrace;
        // Assert uses the info icon and its count is not displayed; Exception shares the error
        // icon and is added into the error text.
        switch (logElement.LogType)
        {
            case LogType.Log:
                _logCount++;
                consoleBtn.Icon.sprite = Info;
                break;
            case LogType.Warning:
                _warningCount++;
                consoleBtn.Icon.sprite = Warning;
                break;
            case LogType.Error:
                _errorCount++;
                consoleBtn.Icon.sprite = Error;
                break;
            case LogType.Assert:
                _assertCount++;
                consoleBtn.Icon.sprite = Info;
                break;
            case LogType.Exception:
                _exceptionCount++;
                consoleBtn.Icon.sprite = Error;
                break;
        }

        return consoleBtn.CollapseCount;
    }



    /// <summary>
    /// Switches to collapse mode for good. The button is hidden, and rows and counters are cleared
    /// while logList is kept. logList is then replayed in order, so each first occurrence gets a
    /// row and later equal entries raise its count. Example: messages A, B, A, A give two rows, A
    /// with badge 3 and B with none.
    /// </summary>
    public void Collapse()
    {
        _isCollapse = true;
        ClearConsole(false);
        this.CollapseBtn.gameObject.SetActive(false);
        collapsedList.Clear();
        foreach (var logElement in this.logList)
        {
            if (collapsedList.Contains(logElement))
            {
                int index = collapsedList.IndexOf(logElement);
                LogElement temp = collapsedList[index];
                temp.stackCount++;
                collapsedList[index] = temp;
                collapsedList[index].UpdateText();
            }
            else
            {
                LogElement tempLog = logElement;
                tempLog.CollapseText = AddLogElementToUI(logElement);
                collapsedList.Add(tempLog);
                tempLog.UpdateText();
            }
        }
    }

    /// <summary>
    /// Editor context-menu helper that logs two fixed texts 110 times each to exercise collapsing.
    /// </summary>
    [ContextMenu("Test")]
    public void testconsole()
    {

        for (int i = 0; i < 10; i++)
        {
            print("aaaaaaaaaaaaaaaaaaaa");
            print("bbbbbbbbbbbbbbbbbbbb");
        }

        for (int i = 0; i < 100; i++)
        {
            print("aaaaaaaaaaaaaaaaaaaa");
            print("bbbbbbbbbbbbbbbbbbbb");
        }
    }
}
