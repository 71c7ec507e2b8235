namespace Library.Worker
{
    /// <summary>
    /// Reply of the web api: the error text when the call failed, and the call's time in ms.
    /// </summary>
    public class ApiResult
    {
        public string error;
        public int timeSpan;

        public ApiResult() { }

        public ApiResult(string error)
        {
            this.error = error;
        }
    }

    public class BoolResult : ApiResult
    {
        public BoolResult() { }
        public BoolResult(string error) : base(error) { }
    }

    public class StringResult : ApiResult
    {
        public StringResult() { }
        public StringResult(string error) : base(error) { }
    }

    public class IntResult : ApiResult
    {
        public IntResult() { }
        public IntResult(string error) : base(error) { }
    }
}
