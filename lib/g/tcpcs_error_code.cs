using Json;

namespace g
{
    /// <summary>
    /// Each code fits in one byte; the Title attribute supplies its readable text.
    /// </summary>
    public enum tcpcs_error_code
    {
        /// <summary>
        ///     执行成功。
        /// </summary>
        [Title("执行成功。")]
        success = 0x00,

        /// <summary>
        ///     一般错误。
        /// </summary>
        [Title("一般错误。")]
        general = 0x01,
        /// <summary>
        ///     客户端错误。
        /// </summary>
        [Title("客户端错误。")]
        client = 0x02,
        /// <summary>
        ///     服务器错误。
        /// </summary>
        [Title("服务器错误。")]
        server = 0x03,

        /// <summary>
        ///     协议错误。无法识别的版本。
        /// </summary>
        [Title("协议错误。无法识别的版本。")]
        invalid_version = 0x04,
        /// <summary>
        ///     协议错误。无法识别的方法。
        /// </summary>
        [Title("协议错误。无法识别的方法。")]
        invalid_method = 0x05,
        /// <summary>
        ///     协议错误。无效标志位。
        /// </summary>
        [Title("协议错误。无效标志位。")]
        invalid_flag = 0x06,

        /// <summary>
        ///     使用了暂未实现的功能。
        /// </summary>
        [Title("使用了暂未实现的功能。")]
        not_support = 0x07,
        /// <summary>
        ///     无效命令。
        /// </summary>
        [Title("无效命令。")]
        unknown_command = 0x08,
    }
}
