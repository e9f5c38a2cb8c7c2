/*
 * Carries an operation's outcome: a success flag, an error message on failure and, in Result<T>, a
 * value. Outside the assembly, the static factories are the only way to create one.
 */
namespace valvivex.drCloud.ClientManager
{
  public class Result
  {
    protected Result(bool isSuccess, string error)
    {
      IsSuccess = isSuccess;
      Error = error;
    }

    public bool IsSuccess { get; }

    public bool Failure
    {
      get { return !IsSuccess; }
    }

    public string Error { get; }

    public static Result Success()
    {
      // Error stays null on success.
      return new Result(true, null);
    }

    public static Result<T> Success<T>(T value)
    {
      return new Result<T>(value, true, null);
    }

    public static Result Fail(string message)
    {
      return new Result(false, message);
    }

    public static Result<T> Fail<T>(string message)
    {
      // A failed Result<T> holds default(T), so its Value is 0 or null and has no meaning.
      return new Result<T>(default(T), false, message);
    }
  }

  public class Result<T> : Result
  {
    internal Result(T value, bool isSuccess, string error)
      : base(isSuccess, error)
    {
      Value = value;
    }

    public T Value { get; }
  }
}
