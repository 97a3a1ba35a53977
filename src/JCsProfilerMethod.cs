/// <summary>
/// One timed call, started by JCsProfiler.StartCallStopWatch; CallIsFinished stops the watch and
/// logs the elapsed time at debug level.
/// </summary>
public class JCsProfilerMethod
{
    private static readonly JCsLogger log = new JCsLogger(typeof(JCsProfilerMethod));

    private string className;
    private string objectName;
    private string methodName;
    private System.Diagnostics.Stopwatch stopWatch;

    public JCsProfilerMethod(string className, string objectName, string methodName)
    {
        this.className = className;
        this.objectName = objectName;
        this.methodName = methodName;
        stopWatch = System.Diagnostics.Stopwatch.StartNew();
    }

    public void CallIsFinished()
    {
        stopWatch.Stop();
        log.DebugFormat("{0}.{1} on {2} took {3} ms", className, methodName, objectName, stopWatch.Elapsed.TotalMilliseconds.ToString("0.000"));
    }
}
