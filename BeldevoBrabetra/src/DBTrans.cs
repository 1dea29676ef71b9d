/*
 * Bundles a TransactionScopeOption with TransactionOptions so a caller can pick a transaction mode
 * by name. Every factory except NoTrans uses Required scope, and every factory sets a zero
 * Timeout, which System.Transactions reads as no timeout when given to a TransactionScope.
 * ElecrocDataException wraps another exception under a fixed message.
 */
using System;
using System.Transactions;

namespace Beldevo.Brabetra
{
    public sealed class DBTrans
    {
        public DBTrans(TransactionScopeOption scope, TransactionOptions opt)
        {
            Scope = scope;
            Options = opt;
        }

        public DBTrans()
        {
            // The parameterless constructor is the Serializable preset, so a plain new DBTrans()
            // joins or starts an ambient transaction at the strictest isolation level.
            Scope = TransactionScopeOption.Required;
            Options = new TransactionOptions
            {
                IsolationLevel = IsolationLevel.Serializable,
                Timeout = TimeSpan.Zero
            };
        }

        public TransactionScopeOption Scope { get; private set; }
        public TransactionOptions Options { get; private set; }

        public static DBTrans NoTrans()
        {
            // Suppress means work runs outside any ambient transaction, so the Chaos isolation
            // level set here has no transaction to apply to.
            return new DBTrans(TransactionScopeOption.Suppress,
                new TransactionOptions
                {
                    IsolationLevel = IsolationLevel.Chaos,
                    Timeout = TimeSpan.Zero
                });
        }

        //不支持脏读(TransactionScopeOption.Required, xxx, Timeout=0)
        public static DBTrans Serializable()
        {
            // Same settings as the parameterless constructor: Required scope, Serializable
            // isolation, zero timeout.
            return new DBTrans();
        }

        //不支持脏读(TransactionScopeOption.Required),支持不可重读
        public static DBTrans ReadCommitted()
        {
            var opt = new TransactionOptions
            {
                IsolationLevel = IsolationLevel.ReadCommitted,
                Timeout = TimeSpan.Zero
            };

            return new DBTrans(TransactionScopeOption.Required, opt);
        }

        public static DBTrans RepeatableRead()
        {
            var opt = new TransactionOptions
            {
                IsolationLevel = IsolationLevel.RepeatableRead,
                Timeout = TimeSpan.Zero
            };

            return new DBTrans(TransactionScopeOption.Required, opt);
        }

        public static DBTrans Snapshot()
        {
            var opt = new TransactionOptions
            {
                IsolationLevel = IsolationLevel.Snapshot,
                Timeout = TimeSpan.Zero
            };

            return new DBTrans(TransactionScopeOption.Required, opt);
        }

    }

    public class ElecrocDataException : System.Exception
    {
        public ElecrocDataException(System.Exception inner)
            : base("data integrity violated", inner)
        { }

        public override string ToString()
        {
            // Returns only the wrapped exception's text, so the fixed "data integrity violated"
            // message never shows in ToString output.
            return InnerException.ToString();
        }
    }

}
