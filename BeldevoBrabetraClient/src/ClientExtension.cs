/*
 * Extension methods that send a ClientRequest to the server and cast the ServerReturn to the type
 * the caller expects. Requests go either through a given IElecrocClient or through the client from
 * ClientSession. A reply of another type makes the cast throw InvalidCastException.
 */
namespace Beldevo.Brabetra.Client
{
    using Beldevo.Brabetra.Client.Contract;
    
    /// <summary>
    /// 客户端扩展接口定义。
    /// </summary>
    public static class ClientExtension
    {       
        /// <summary>
        /// 实例对ElecrocClientClient 进行扩展，使其拥有泛型Request 方法。
        /// 以此增加扩展<see cref="ClientRequest"/>的灵活性，如传入其子类
        /// 型的request 对象。
        /// </summary>
        /// <typeparam name="TRet">指定的返回值类型。必须为<see cref="ServerReturn"/>的派生类型</typeparam>
        /// <param name="obj">实现<see cref="IElecrocClient"/>接口的对象</param>
        /// <param name="req">向服务器发送的请求。该该类型是<see cref="ClientRequest"/>或其派生类</param>
        /// <returns>TRet类型的对象</returns>
        public static TRet Request<TRet>(this IElecrocClient obj, ClientRequest req) where TRet:ServerReturn
        {
            // The cast is checked at run time; a null reply passes through as null.
            return (TRet)obj.Request(req);
        }

        /// <summary>
        /// 请求泛化方法。
        /// </summary>
        /// <typeparam name="TReq">泛化的请求类型。必须为ClientRequest的派生类型。</typeparam>
        /// <typeparam name="TRet">泛化的返回类型。必须为ServerReturn的派生类型。</typeparam>
        /// <param name="obj">实现<see cref="IElecrocClient"/>接口的对象</param>
        /// <param name="req">泛化的请求对象。该类型须为ClientRequest的派生类型。</param>
        /// <returns>泛化的返回值，该类型须为<see cref="ServerReturn"/>或其派生类。</returns>
        public static TRet Request<TReq, TRet>(this IElecrocClient obj, TReq req) where TReq:ClientRequest where TRet:ServerReturn
        {
            // TReq only fixes the static request type; the call itself is the same as in the
            // overload above.
            return (TRet)obj.Request(req);
        }

        /// <summary>
        /// Creates a new client directly instead of obtaining one through ClientSession.
        /// </summary>
        public static ElecrocClientClient NewClient()
        {
            return new ElecrocClientClient();
        }

        public static ServerReturn Request(this ClientRequest req)
        {
            var client = ClientSession.Client();
            return client.Request(req);
        }

        public static TRet Request<TRet>(this ClientRequest req) where TRet : ServerReturn
        {
            return (TRet)Request(req);
        }

        /// <summary>
        /// No reply is handed back to the caller.
        /// </summary>
        public static void PostRequest(ClientRequest req)
        {
            var client = ClientSession.Client();
            client.PostRequest(req);
        }
    }
}
