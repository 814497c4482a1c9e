namespace gservice.Properties
{
    /// <summary>
    /// 状态图标 app, app_yellow, app_red, app_gray (Resources.resx), ServiceStatusBox 按类型名 Resources 查找
    /// </summary>
    internal class Resources
    {
    }
}
