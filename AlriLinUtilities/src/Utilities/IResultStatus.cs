/*
 * Pairs a ResultStatus.Status query with an untyped Owner reference.
 */
namespace AlriLin.Utilities
{
    public interface IResultStatus
    {
        ResultStatus.Status GetStatus();
        object Owner { get; }
    }
}
