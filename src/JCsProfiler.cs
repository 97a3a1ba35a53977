/// <summary>
/// Hands out stop watches that time single method calls; created lazily on first access to
/// Instance.
/// </summary>
public class JCsProfiler
{
    private static readonly JCsLogger log = new JCsLogger(typeof(JCsProfiler));

    private static JCsProfiler instance;

    public static JCsProfiler Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new JCsProfiler();
            }
            return instance;
        }
    }

    /// <summary>
    /// The watch is running when returned; the caller ends it with CallIsFinished.
    /// </summary>
    public JCsProfilerMethod StartCallStopWatch(string className, string objectName, string methodName)
    {
        return new JCsProfilerMethod(className, objectName, methodName);
    }
}
