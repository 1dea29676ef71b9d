using System;
using System.IO;

namespace Beldevo.Brabetra
{
    /// <summary>
    /// Error numbers of the product's own errors.
    /// </summary>
    public enum ErrorNo
    {
        /// <summary>A node's parameter file could not be loaded.</summary>
        ParamFileLoadError = 2100,
        /// <summary>A JDF file could not be loaded.</summary>
        JdfLoadError = 2101,
        /// <summary>The job room is short of space.</summary>
        Exception_JobRoomAlert = 2102,
    }

    /// <summary>
    /// The product's own error: an error code and a message. Pages answer it with the code on one
    /// line and the message on the next.
    /// </summary>
    [Serializable]
    public class ExceptionBase : Exception
    {
        public int ErrorCode { get; private set; }

        public ExceptionBase(int code, string message)
            : base(message)
        {
            ErrorCode = code;
        }

        public static ExceptionBase Instance(int code, string message)
        {
            return new ExceptionBase(code, message);
        }

        public static void Raise(int code, string message)
        {
            throw Instance(code, message);
        }

        public static void Raise(ErrorNo code, string message)
        {
            Raise((int)code, message);
        }

        public void WriteTo(TextWriter writer)
        {
            writer.WriteLine(ErrorCode);
            writer.WriteLine(Message);
        }
    }

    public static class ErrorNoExtension
    {
        public static void Raise(this ErrorNo code, string message)
        {
            ExceptionBase.Raise(code, message);
        }
    }
}
