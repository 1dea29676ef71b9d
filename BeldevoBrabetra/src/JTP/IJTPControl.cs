namespace Beldevo.Brabetra.JTP
{
    /// <summary>
    /// 作业票操作接口
    /// </summary>
    public interface IJTPControl
    {
        /// <summary>
        /// 启动作业票        
        /// </summary>
        /// <param name="jtpID">被启动的作业票编号</param>
        /// <returns>成功返回0,失败返回-1</returns>
        int StartJTP(int jtpID);
        /// <summary>
        /// 停止作业票
        /// </summary>
        /// <param name="jtpID">被停止的作业票编号</param>
        /// <returns>成功返回0,失败返回-1</returns>
        int StopJTP(int jtpID);
    }
}
