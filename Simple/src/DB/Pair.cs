namespace Simple.DB
{
    /// <summary>
    /// 一对相关联的值。
    /// </summary>
    /// <typeparam name="T1">第一个值的类型。</typeparam>
    /// <typeparam name="T2">第二个值的类型。</typeparam>
    public class Pair<T1, T2>
    {
        /// <summary>
        /// 以指定的两个值初始化“Pair”类的新实例。
        /// </summary>
        /// <param name="a">第一个值。</param>
        /// <param name="b">第二个值。</param>
        public Pair(T1 a, T2 b)
        {
            Parm = a;
            Val = b;
        }

        /// <summary>
        /// 获取第一个值。
        /// </summary>
        public T1 Parm { get; private set; }

        /// <summary>
        /// 获取第二个值。
        /// </summary>
        public T2 Val { get; private set; }
    }
}
