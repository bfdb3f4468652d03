using System.Globalization;

namespace AlriLin.Utilities.Extends
{
    public static class StringExtends
    {
        /// <summary>
        /// The whole number the text holds, owned by the text; a Failure with 0 when it holds none.
        /// </summary>
        public static ResultStatus<int> ToInt(this string text) =>
            int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
                ? new ResultStatus<int>(ResultStatus.Status.Success, text, value)
                : new ResultStatus<int>(ResultStatus.Status.Failure, text, 0);
    }
}
