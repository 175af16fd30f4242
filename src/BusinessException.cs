namespace GarsaNex.Util;

/// <summary>
/// A failure made of one or more entries, the first cause first, and of the exception it wraps.
/// </summary>
public class BusinessException : Exception
{
	private readonly List<string> entries = new();

	private BusinessException(Exception? innerException) : base(null, innerException)
	{
	}

	public override string Message => string.Join("; ", InnerException is null ? entries : entries.Append(InnerException.Message));

	public static BusinessException Get(ExceptionInfoType type, string message, object data)
	{
		return new BusinessException(null).Add(type, message, data);
	}

	/// <summary>
	/// Gives back the same exception when it already is a BusinessException, else one that wraps it.
	/// </summary>
	public static BusinessException Get(Exception exception)
	{
		return exception as BusinessException ?? new(exception);
	}

	public BusinessException Add(ExceptionInfoType type, string message, object? data = null)
	{
		entries.Add($"{type}: {message} {data}".TrimEnd());
		return this;
	}
}
