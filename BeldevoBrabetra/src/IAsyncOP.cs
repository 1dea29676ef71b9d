using System;

namespace Beldevo.Brabetra
{
    /// <summary>
    /// Provides methods for asynchronous interaction with objects.
    /// </summary>
    public interface IAsyncOP
    {
        /// <summary>
        /// 设置在Worker委托中调用
        /// </summary>
        /// <param name="val"></param>
        void SetProgress(float val);

        /// <summary>
        /// 设置在Worker委托中调用
        /// </summary>
        /// <param name="result"></param>
        void Complete(object result);

        /// <summary>
        /// 设置在Worker委托中调用
        /// </summary>
        /// <param name="result"></param>
        void Canceled(object result);

        /// <summary>
        /// 设置在Controller委托中调用
        /// </summary>
        /// <param name="worker"></param>
        void Start(Action<IAsyncOP> worker);

        /// <summary>
        /// Controller中使用
        /// </summary>
        Action<float> OnProgress { set; }

        /// <summary>
        /// Controller中使用
        /// </summary>
        Action<object> OnComplete { set; }

        /// <summary>
        /// Controller中使用
        /// </summary>
        Action<object> OnCanceled { set; }

        /// <summary>
        /// Controller中使用
        /// </summary>
        void Cancel();

        /// <summary>
        /// 获取是否操作
        /// </summary>
        bool IsCanceling { get; }

        /// <summary>
        /// 获取操作是否被取消
        /// </summary>
        bool IsCanceled { get; }

        /// <summary>
        /// 获取结果
        /// </summary>
        bool IsComplete { get; }

        /// <summary>
        /// 获取结果
        /// </summary>
        object Result { get; }

        /// <summary>
        /// 获取发生的异常
        /// </summary>
        Exception Error { get; }

        /// <summary>
        /// 获取进度值
        /// </summary>
        float Progress { get; }
    }
}
