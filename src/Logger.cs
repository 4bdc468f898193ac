/*
 * Writes timestamped messages to the Unity console at info, warning or error level. The Info, Warn
 * and Error overloads format their arguments and forward to Print. They are Conditional on
 * USE_LOGS, so calls to them vanish from code compiled without that symbol, argument evaluation
 * included. Print itself is always compiled; it turns null objects into "[NULL]" before choosing
 * the console method by level.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class Logger
{
    public enum Type
    {
        Info, Warn, Error
    }

    public static void Print(object message, Type type)
    {
        // The recursion ends at the string overload, since both arguments there are strings.
        if (message == null)
        {
            Print("[NULL]", type);
        }
        else
        {
            Print(message.ToString(), type);
        }
    }

    public static void Print(object message, Type type, Color color)
    {
        if (message == null)
            Print("[NULL]", type, color);
        else
            Print(message.ToString(), type, color);
    }

    public static void Print(string message, Type type, Color color)
    {
        // The message is never spliced into the format. "{0}" is inserted as text and the message
        // is passed as the argument, so braces inside a message print as-is. The prefix is
        // wall-clock HH:mm:ss.ff plus Time.time to two decimals; for example, a game time of
        // 12.346 shows as (12.35).
        var format = string.Format("[{0:HH:mm:ss.ff} ({1:F2})] <color={2}>{3}</color>",
            DateTime.Now, Time.time, color.ToHex(), "{0}");
        switch (type)
        {
            case Type.Info:
                Debug.LogFormat(format, message);
                break;
            case Type.Warn:
                Debug.LogWarningFormat(format, message);
                break;
            case Type.Error:
                Debug.LogErrorFormat(format, message);
                break;
            // Reached only by a Type value outside the three defined ones; it logs as info.
            default:
                Debug.LogFormat(format, message);
                break;
        }
    }

    public static void Print(string message, Type type)
    {
        // Same layout as the colored overload, without the color tag.
        var format = string.Format("[{0:HH:mm:ss.ff} ({1:F2})] {2}", DateTime.Now, Time.time, "{0}");
        switch (type)
        {
            case Type.Info:
                Debug.LogFormat(format, message);
                break;
            case Type.Warn:
                Debug.LogWarningFormat(format, message);
                break;
            case Type.Error:
                Debug.LogErrorFormat(format, message);
                break;
            default:
                Debug.LogFormat(format, message);
                break;
        }
    }

    [Conditional("USE_LOGS")]
    public static void Info(string message)
    {
        Print(message, Type.Info);
    }

    [Conditional("USE_LOGS")]
    public static void Info(string message, Color color)
    {
        Print(message, Type.Info, color);
    }

    [Conditional("USE_LOGS")]
    public static void Info(object message)
    {
        Print(message, Type.Info);
    }

    [Conditional("USE_LOGS")]
    public static void Info(string format, params object[] objs)
    {
        // string.Format runs only where USE_LOGS keeps the call. A placeholder index beyond objs
        // throws FormatException here.
        Print(string.Format(format, objs), Type.Info);
    }

    [Conditional("USE_LOGS")]
    public static void Info(string format, Color color, params object[] objs)
    {
        Print(string.Format(format, objs), Type.Info, color);
    }

    [Conditional("USE_LOGS")]
    public static void Warn(string message)
    {
        Print(message, Type.Warn);
    }

    [Conditional("USE_LOGS")]
    public static void Warn(string message, Color color)
    {
        Print(message, Type.Warn, color);
    }

    [Conditional("USE_LOGS")]
    public static void Warn(object message)
    {
        Print(message, Type.Warn);
    }

    [Conditional("USE_LOGS")]
    public static void Warn(string format, params object[] objs)
    {
        Print(string.Format(format, objs), Type.Warn);
    }

    [Conditional("USE_LOGS")]
    public static void Warn(string format, Color color, params object[] objs)
    {
        Print(string.Format(format, objs), Type.Warn, color);
    }

    [Conditional("USE_LOGS")]
    public static void Error(string message)
    {
        Print(message, Type.Error);
    }

    [Conditional("USE_LOGS")]
    public static void Error(string message, Color color)
    {
        Print(message, Type.Error, color);
    }

    [Conditional("USE_LOGS")]
    public static void Error(object message)
    {
        Print(message, Type.Error);
    }

    [Conditional("USE_LOGS")]
    public static void Error(string format, params object[] objs)
    {
        Print(string.Format(format, objs), Type.Error);
    }

    [Conditional("USE_LOGS")]
    public static void Error(string format, Color color, params object[] objs)
    {
        Print(string.Format(format, objs), Type.Error, color);
    }

    public static string LogStackTrace()
    {
        string stackTrace;
        // Skip count 1 drops this method's own frame; true requests file and line info where
        // symbols exist.
        var st = new StackTrace(1, true);
        stackTrace = st.ToString();

        // Info is itself conditional, so the trace is still returned even when this log line is
        // compiled out.
        Info("[TRACE] " + stackTrace);
        return stackTrace;
    }
}
