namespace Brateria.Common.Crosscutting.ResultPattern;

/// <summary>
/// The outcome of an operation: a success, or a failure carrying the <see cref="ResultPattern.Error"/>
/// that caused it.
/// </summary>
public class Result
{
    protected Result(bool isSuccess, Error error)
    {
        IsSuccess = isSuccess;
        Error = error;
    }

    public bool IsSuccess { get; }

    /// <summary>
    /// The failure's error; a success carries an error with an empty code and description.
    /// </summary>
    public Error Error { get; }

    public static Result Success() => new(true, Error.None);

    public static Result Failure(Error error) => new(false, error);
}

/// <summary>
/// The outcome of an operation that gives a value when it succeeds.
/// </summary>
public class Result<TValue> : Result
{
    private readonly TValue? _value;

    private Result(TValue? value, bool isSuccess, Error error)
        : base(isSuccess, error)
    {
        _value = value;
    }

    /// <summary>
    /// The value of a success; reading it from a failure throws, as a failure has no value.
    /// </summary>
    public TValue Value => IsSuccess
        ? _value!
        : throw new InvalidOperationException($"A failed result has no value ({Error.Code}: {Error.Description}).");

    public static Result<TValue> Success(TValue value) => new(value, true, Error.None);

    public static new Result<TValue> Failure(Error error) => new(default, false, error);
}
