/*
 * Chains steps on a Result. Each OnSuccess runs its delegate only when the incoming result
 * succeeded; otherwise it passes the failure on, returning it directly or re-wrapping it as
 * Result<T> with the same Error, so the first failing step decides the outcome of the whole chain.
 * OnFailure runs an action only on failure, and OnBoth always runs.
 */
using System;
using System.Diagnostics;

namespace valvivex.drCloud.ClientManager
{
  [DebuggerStepThrough]
  public static class ResultExtensions
  {
    public static Result OnSuccess(this Result result, Func<Result> func)
    {
      if (result.Failure)
      {
        return result;
      }

      // The delegate's Result is returned as-is, so a failure it produces ends the chain.
      return func();
    }

    public static Result OnSuccess(this Result result, Action action)
    {
      if (result.Failure)
      {
        return result;
      }

      // Action overloads always yield a new success; an exception thrown by the action propagates
      // to the caller.
      action();
      return Result.Success();
    }

    public static Result OnSuccess<T>(this Result<T> result, Action<T> action)
    {
      if (result.Failure)
      {
        return result;
      }

      action(result.Value);
      return Result.Success();
    }

    public static Result<T> OnSuccess<T>(this Result result, Func<T> func)
    {
      if (result.Failure)
      {
        // The failure changes type but keeps its Error text.
        return Result.Fail<T>(result.Error);
      }

      return Result.Success(func());
    }

    public static Result<T> OnSuccess<T>(this Result result, Func<Result<T>> func)
    {
      if (result.Failure)
      {
        return Result.Fail<T>(result.Error);
      }

      return func();
    }

    public static Result OnSuccess<T>(this Result<T> result, Func<T, Result> func)
    {
      if (result.Failure)
      {
        return result;
      }

      return func(result.Value);
    }

    public static Result OnFailure(this Result result, Action action)
    {
      if (result.Failure)
      {
        action();
      }

      return result;
    }

    public static Result OnBoth(this Result result, Action<Result> action)
    {
      action(result);
      return result;
    }

    public static T OnBoth<T>(this Result result, Func<Result, T> func)
    {
      // Returns whatever func produces, letting a chain end in any type.
      return func(result);
    }
  }
}
