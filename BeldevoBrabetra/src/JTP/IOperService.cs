using System.Xml;


namespace Beldevo.Brabetra.JTP
{
    /// <summary>
    /// Submit and abort contract; its return codes differ, 0 meaning failure for Submit but success
    /// for AbortProcess.
    /// </summary>
    public interface IOperService
    {
         /// <summary>
        ///JDFService定义的提交接口
        ///用于向调控系统提交作业
        /// </summary>
        /// <param name="jobID">作业编号</param>
        /// <param name="jdf">作业描述</param>
        /// <param name="Priority">作业优先级</param>
        /// <param name="Comment">作业说明</param>
        /// <returns>返回作业编号,返回0表示提交失败</returns>
        int Submit(int jobID, System.Xml.XmlElement jdf, int Priority, string Comment); 

        /// <summary>
        /// 终止指定的作业
        /// </summary>
        /// <param name="ProcID">被指定的作业编号</param>        
        /// <returns>成功返回0,失败返回-1</returns>
        int AbortProcess(int ProcID);
    }
}
