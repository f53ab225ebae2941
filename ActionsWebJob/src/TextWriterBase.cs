using System.IO;

/// <summary>
/// Holds the text writer used by derived writers
/// </summary>
internal abstract class TextWriterBase
{
    /// <summary>
    /// Derived writers reach this only through GetWriter and SetWriter.
    /// </summary>
    private TextWriter _writer;

    protected TextWriterBase(TextWriter writer)
    {
        SetWriter(writer);
    }

    protected TextWriter GetWriter()
    {
        return _writer;
    }

    protected void SetWriter(TextWriter writer)
    {
        _writer = writer;
    }
}
