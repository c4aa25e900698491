namespace Simple.Forms
{
    /// <summary>
    /// 描述滚动条信息.
    /// 不可继承.
    /// </summary>
    public struct ILScrollInfo
    {
        /// <summary>
        /// ILScrollbar takes ContentHeight − ViewHeight as its maximum scroll, e.g. 400 − 100 =
        /// 300. When the content is not taller than the view, the maximum is zero or negative and
        /// no thumb is drawn.
        /// </summary>
        int viewHeight;
        int contHeight;

        /// <summary>
        /// 获取或设置可视区域的高度 
        /// (该高度在滚动过程中保持不变).
        /// 调用者有继承权限.
        /// </summary>
        /// <value>
        /// 高度.
        /// </value>
        public int ViewHeight
        {
            get { return viewHeight; }
            set { viewHeight = value; }
        }

        /// <summary>
        /// 获取或设置内容高度.
        /// </summary>
        /// <value>
        /// 高度.
        /// </value>
        public int ContentHeight
        {
            get { return contHeight; }
            set { contHeight = value; }
        }

        private ILScrollInfo(int height)
        {
            viewHeight = height;
            contHeight = height;
        }

        /// <summary>
        /// 初始化结构的新实例.
        /// </summary>
        /// <param name="view">
        /// 可视区域的高度.
        /// </param>
        /// <param name="cont">
        /// 内容高度.
        /// </param>
        public ILScrollInfo(int view, int cont)
        {
            viewHeight = view;
            contHeight = cont;
        }
    }
}
