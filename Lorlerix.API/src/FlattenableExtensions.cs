namespace IXMETRA
{
    /// <summary>
    /// value.BytesRequired() for any value, as the message classes call it on bools, strings and lists.
    /// </summary>
    public static class FlattenableExtensions
    {
        public static int BytesRequired<T>(this T t)
        {
            return Flattenable.BytesRequired(t);
        }
    }
}
