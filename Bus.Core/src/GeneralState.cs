namespace Bus.Core
{
    /// <summary>
    /// 通用状态（页面XML的 stus 属性值）
    /// </summary>
    public enum GeneralState
    {
        /// <summary>
        /// 可用
        /// </summary>
        Enable = 1
    }
}
