namespace IXMETRA
{
/// <summary>
/// For use of generic editors.
/// </summary>
public interface IEditable
{
    /// <summary>
    /// Format is a string whose meaning is set by each implementer.
    /// </summary>
    string Format(string format);

    /// <summary>
    /// Returns null when the text cannot be parsed.
    /// </summary>
    object Parse (string format, string text);
}

}
