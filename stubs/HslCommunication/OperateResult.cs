// Stands in for the HslCommunication package, which NuGet does not serve here: only the members that SBoxTool calls.

namespace HslCommunication
{
    /// <summary>
    /// 一次操作的结果：是否成功，失败时的原因
    /// </summary>
    public class OperateResult
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }

        public OperateResult()
        {
        }
    }

    /// <summary>
    /// 带数据的操作结果，失败时 Content 为 null
    /// </summary>
    public class OperateResult<T> : OperateResult
    {
        public T Content { get; set; }

        public OperateResult()
        {
        }
    }
}
