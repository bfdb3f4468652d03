/*
 * A Success or Failure status tied to the object it was made for, with a generic subclass that
 * also carries a result value, such as the parsed int from StringExtends.ToInt.
 */
namespace AlriLin.Utilities
{
    public class ResultStatus : IResultStatus
    {
        public enum Status
        {
            Success,
            Failure,
        }

        private readonly Status _status;

        public ResultStatus(Status status, object owner)
        {
            _status = status;
            Owner = owner;
        }

        public object Owner { get; }

        public Status GetStatus() => _status;
    }

    public class ResultStatus<T> : ResultStatus
    {
        public ResultStatus(Status status, object owner, T result) : base(status, owner) => Result = result;

        public T Result { get; }
    }
}
