namespace Bus.Tools
{
    /// <summary>
    /// 图片资源辅助。
    /// </summary>
    public static class Images
    {
        /// <summary>
        /// 各级缩放图的长边像素，下标越大越小；下标0为最大一级（1920）。
        /// </summary>
        public static readonly double[] ScaleNumber = { 1920, 1280, 960, 640, 480, 320, 160, 80, 40, 20 };

        /// <summary>
        /// 获取资源名对应的资源路径：Res\ + OEM资源路径前缀 + 资源名。
        /// </summary>
        public static string GetResPath(string resName)
        {
            return "Res\\" + OEMConfig.OC.ResDir + resName;
        }
    }
}
