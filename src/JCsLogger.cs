/// <summary>
/// Per-class logger writing lines like "[INFO] MainConfig: message" to the engine console; debug
/// lines are written in debug builds only. The engine's Debug class is named in full here, since
/// the method Debug hides it inside this class.
/// </summary>
public class JCsLogger
{
    private string typeName;

    public JCsLogger(System.Type type)
    {
        typeName = type.Name;
    }

    public void Debug(object message)
    {
        if (UnityEngine.Debug.isDebugBuild)
        {
            UnityEngine.Debug.Log(Line("DEBUG", message));
        }
    }

    public void DebugFormat(string format, params object[] args)
    {
        // Checked before formatting, so release builds do not pay for the string.
        if (UnityEngine.Debug.isDebugBuild)
        {
            UnityEngine.Debug.Log(Line("DEBUG", string.Format(format, args)));
        }
    }

    public void Info(object message)
    {
        UnityEngine.Debug.Log(Line("INFO", message));
    }

    public void InfoFormat(string format, params object[] args)
    {
        UnityEngine.Debug.Log(Line("INFO", string.Format(format, args)));
    }

    public void Warn(object message)
    {
        UnityEngine.Debug.LogWarning(Line("WARN", message));
    }

    public void WarnFormat(string format, params object[] args)
    {
        UnityEngine.Debug.LogWarning(Line("WARN", string.Format(format, args)));
    }

    public void Error(object message)
    {
        UnityEngine.Debug.LogError(Line("ERROR", message));
    }

    public void ErrorFormat(string format, params object[] args)
    {
        UnityEngine.Debug.LogError(Line("ERROR", string.Format(format, args)));
    }

    /// <summary>
    /// Level and owning type's name in front of the message.
    /// </summary>
    private string Line(string level, object message)
    {
        return string.Format("[{0}] {1}: {2}", level, typeName, message);
    }
}
