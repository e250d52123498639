using System.Diagnostics.Metrics;

using Diagnostics.Generator.Core.Annotations;

namespace CMS.Unit.RuntimeValue.Internals;

/// <summary>
/// 记录同一时间内出现的延迟包数量的类。
/// </summary>
[MeterGenerate]
class DelayInfo
{
    /// <summary>
    /// 获取 Meter 对象，用于计算和管理延迟包数量。
    /// </summary>
    public Meter Meter { get; }

    /// <summary>
    /// 获取直方图对象，用于记录延迟包数量。
    /// </summary>
    public Histogram<double> Histogram { get; }

    /// <summary>
    /// 延时分析
    /// </summary>
    /// <param name="meter"></param>
    /// <param name="histogram"></param>
    public DelayInfo(Meter meter, Histogram<double> histogram)
    {
        Meter     = meter;
        Histogram = histogram;
    }

    /// <summary>
    /// 添加延迟包。
    /// </summary>
    /// <param name="value">延迟包数量。</param>
    public void Add(double value)
    {
        // This method only forwards to AddDelay, so both names record into the same histogram.
        AddDelay(value);
    }
    
    /// <summary>
    /// 添加延迟包。
    /// </summary>
    /// <param name="value">延迟包数量。</param>
    public void AddDelay(double value)
    {
        // Every call records one histogram sample, and listeners attached to this Meter receive
        // it.
        Histogram.Record(value);
    }
}
