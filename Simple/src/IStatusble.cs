namespace Simple
{
    /// <summary>
    /// 以位标志保存状态的对象。各状态位通过“Expansion.GetStatus/SetStatus”读写。
    /// </summary>
    public interface IStatusble
    {
        /// <summary>
        /// 获取或设置状态位组合的数值。
        /// </summary>
        int StatusNumber { get; set; }
    }
}
