/*
 * Carries the outcome of an operation as a value: a number (often an ApplicationError), a severity
 * and a message, where severity Error, Severe or Critical means failure. Results are combined with
 * +, which keeps the first failure, and Assert turns a failed result into a thrown ResultException
 * that carries it.
 */
using System;

namespace Welririx.Core
{
    public enum ResultSeverity
    {
        CallTrace = 0,
        Verbose = 1,
        Info = 2,
        Success = 3,
        Warning = 4,
        Error = 5,
        Severe = 6,
        Critical = 7
    }

    public enum ApplicationError
    {
        NONE = 0,
        CONFIG_LOAD_ERROR = 100,
        ARB_NULL_NODE_ERROR = 200,
        CLIENT_MISSING_ARG = 300,
        CLIENT_REQ_FROM_CLIENT = 301,
        CLIENT_KAI_ERROR = 302,
        CLIENT_UNKNOWN_REQ_NODE = 303,
        APPLET_NOT_FOUND = 400,
        LOGIN_FAILED = 500
    }

    /// <summary>
    /// The outcome of an operation: a number, a severity and a message. A result of severity Error or above has failed.
    /// </summary>
    public class Result
    {
        public int Number { get; private set; }
        public ResultSeverity Severity { get; private set; }
        public string Message { get; private set; }
        public Exception Exception { get; private set; }
        public bool IsNoDataFound { get; private set; }

        /// <summary>
        /// Both getters build a new instance on each read, with number 0; NoDataFound counts as
        /// success but lets callers tell an empty load apart.
        /// </summary>
        public static Result Success { get { return new Result(0, ResultSeverity.Success, string.Empty); } }
        public static Result NoDataFound { get { return new Result(0, ResultSeverity.Success, "No data found") { IsNoDataFound = true }; } }

        public Result(int number, ResultSeverity severity, string message)
        {
            Number = number;
            Severity = severity;
            Message = message;
        }

        public Result(ApplicationError error, ResultSeverity severity, string message) : this((int)error, severity, message) { }

        /// <summary>
        /// ex must not be null, because its Message is read to form the result's message.
        /// </summary>
        public Result(int number, ResultSeverity severity, Exception ex) : this(number, severity, ex.Message)
        {
            Exception = ex;
        }

        public Result(ApplicationError error, ResultSeverity severity, Exception ex) : this((int)error, severity, ex) { }

        public bool HasFailed { get { return Severity >= ResultSeverity.Error; } }
        public bool IsSuccess { get { return !HasFailed; } }

        /// <summary>The first failure wins; otherwise the later result.</summary>
        public static Result operator +(Result a, Result b)
        {
            // Example: Warning + Error gives the Error, Error + Success keeps the first Error, and
            // a null operand yields the other one.
            if (a == null) return b;
            if (b == null || a.HasFailed) return a;
            return b;
        }

        public Result Assert()
        {
            if (HasFailed)
                throw new ResultException(this);
            return this;
        }

        public Result Assert(string message)
        {
            // The caller's text is put in front of the message, as "Load user: " followed by the
            // old message; number and severity are kept, and the new result holds no Exception.
            if (HasFailed)
                throw new ResultException(new Result(Number, Severity, message + ": " + Message));
            return this;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1}): {2}", Severity, Number, Message);
        }
    }

    public class ResultException : Exception
    {
        public Result Result { get; private set; }

        /// <summary>
        /// The base message and inner exception are taken from the result, so handlers that catch a
        /// plain Exception still see them.
        /// </summary>
        public ResultException(Result result) : base(result.Message, result.Exception)
        {
            Result = result;
        }
    }
}
