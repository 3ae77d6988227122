namespace NASCom.Tests;

/// <summary>
/// Records each progress report as it is made; Progress&lt;T&gt; would post them to the thread pool.
/// </summary>
internal sealed class Reports<T> : List<T>, IProgress<T>
{
    public void Report(T value) => Add(value);
}
