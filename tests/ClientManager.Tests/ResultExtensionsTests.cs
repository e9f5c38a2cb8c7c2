/*
 * Pins down how the OnSuccess, OnFailure and OnBoth extensions chain on Result. Steps run only
 * while the chain succeeds, the first error is carried to the end, and OnBoth sees every result.
 */
using System.Collections.Generic;
using Xunit;

namespace valvivex.drCloud.ClientManager.Tests
{
  public class ResultExtensionsTests
  {
    [Fact]
    public void ChainOfSuccessesRunsEveryStepAndGivesTheLastResult()
    {
      var steps = new List<string>();

      // The 2 from the typed step reaches the next OnSuccess, and the last step's failure becomes
      // the result of the chain.
      var result = Result.Success()
        .OnSuccess(() => steps.Add("action"))
        .OnSuccess(() => Result.Success(2))
        .OnSuccess(value => steps.Add("value " + value))
        .OnSuccess(() => Result.Fail("last"));

      Assert.Equal(new[] { "action", "value 2" }, steps);
      Assert.Equal("last", result.Error);
    }

    [Fact]
    public void FailureSkipsLaterStepsAndKeepsTheFirstError()
    {
      var ran = false;

      // Even after the untyped failure, the value step still gives a Result<int>, and that result
      // keeps the first error.
      Result<int> typed = Result.Fail("first")
        .OnSuccess(() => Result.Fail("second"))
        .OnSuccess(() => 1);
      var result = typed
        .OnSuccess(value => { ran = true; })
        .OnSuccess(() => { ran = true; });

      Assert.False(ran);
      Assert.True(typed.Failure);
      Assert.Equal("first", result.Error);
    }

    [Fact]
    public void OnFailureRunsOnFailureOnlyAndOnBothRunsAlways()
    {
      var failures = 0;
      var seen = new List<Result>();
      var success = Result.Success();
      var failure = Result.Fail("error");

      success.OnFailure(() => failures++);
      failure.OnFailure(() => failures++);

      Assert.Equal(1, failures);
      // OnBoth with an action returns the same instance, while OnBoth with a function returns what
      // the function gives.
      Assert.Same(success, success.OnBoth(seen.Add));
      Assert.Same(failure, failure.OnBoth(seen.Add));
      Assert.Equal(new[] { success, failure }, seen);
      Assert.Equal("error", failure.OnBoth(r => r.Error));
    }
  }
}
