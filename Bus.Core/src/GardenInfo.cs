namespace Bus.Core
{
    /// <summary>
    /// 当前幼儿园（由登录应答填写，见 UserInfo.InitLoginInfo）
    /// </summary>
    public class GardenInfo
    {
        /// <summary>
        /// 当前登录教师所在的幼儿园
        /// </summary>
        public static GardenInfo Current { get; internal set; }
        /// <summary>
        /// 幼儿园ID
        /// </summary>
        public int ID { get; private set; }

        internal GardenInfo(int id)
        {
            ID = id;
        }
    }
}
