using System;

namespace LANRAVAN.Infrastructure.Functional
{
    public static class ResultExtensions
    {
        /// <summary>
        /// Runs the next step only when this one succeeded; a failure passes through.
        /// </summary>
        public static Result OnSuccess(this Result result, Func<Result> func)
        {
            return result.IsFailure ? result : func();
        }

        /// <summary>
        /// Runs the action when this result failed; returns the result unchanged.
        /// </summary>
        public static Result OnFailure(this Result result, Action action)
        {
            if (result.IsFailure)
                action();
            return result;
        }

        /// <summary>
        /// Tries the alternative when this result failed; a success passes through.
        /// </summary>
        public static Result OnFailureTry(this Result result, Func<Result> func)
        {
            return result.IsSuccess ? result : func();
        }
    }
}
