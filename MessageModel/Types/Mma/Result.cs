namespace Jaldevo.App.Data
{
    /// <summary>The outcome of a request to a service: its value, or why it failed.</summary>
    public class Result<T>
    {
        private Result(bool isSuccess, T value, string error)
        {
            IsSuccess = isSuccess;
            Value = value;
            Error = error;
        }

        public bool IsSuccess { get; }

        public T Value { get; }

        public string Error { get; }

        public static Result<T> Success(T value) => new Result<T>(true, value, null);

        public static Result<T> Failure(string error) => new Result<T>(false, default, error);
    }
}
