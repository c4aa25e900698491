namespace Bus.Core
{
    /// <summary>
    /// 当前班级（由登录应答填写，见 UserInfo.InitLoginInfo）
    /// </summary>
    public class ClassInfo
    {
        /// <summary>
        /// 当前登录教师的班级
        /// </summary>
        public static ClassInfo Current { get; internal set; }
        /// <summary>
        /// 班级ID
        /// </summary>
        public int ID { get; private set; }
        /// <summary>
        /// 当前学期
        /// </summary>
        public ClassTerm CurrentTerm { get; private set; }

        internal ClassInfo(int id, ClassTerm term)
        {
            ID = id;
            CurrentTerm = term;
        }
    }
}
