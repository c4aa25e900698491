namespace Simple.Net
{
    /// <summary>
    /// HttpClient 下载事件的处理方法。
    /// </summary>
    public delegate void HttpClientEventHandler(object sender, HttpClientEventArgs e);
}
