namespace Jalmevik.Uschedule {
    /// <summary>
    /// 数据包类型枚举
    /// </summary>
    public enum packetaction {

        /// <summary>
        /// Unlike the other values, this one is negative.
        /// </summary>
        none = -1, // 空包
        text = 0,  // 字符串包
        command = 1, // 服务命令包
        /// <summary>
        /// This is 255, set apart from the 0 and 1 content kinds.
        /// </summary>
        reply = 255, // 通讯回应

    };
    /// <summary>
    /// 事件枚举
    /// </summary>
    public enum svcevent {

        /// <summary>
        /// None is zero, so it is the default value of the enum.
        /// </summary>
        None = 0,   // 无事件
        Ready = 1,  // 准备事件
        Error = 2,  // 出错事件  

    }
}
