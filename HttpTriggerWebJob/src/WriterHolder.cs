/*
 * Keeps a text writer that its subclass-facing accessors can swap, and starts HTTP trigger
 * processing for an id on a thread-pool task the caller doesn't await.
 */
using System.IO;
using System.Threading.Tasks;

internal sealed class WriterHolder
{
    private TextWriter _internalWriter;

    internal WriterHolder(TextWriter writer)
    {
        SetWriter(writer);
    }

    protected TextWriter GetWriter()
    {
        return _internalWriter;
    }

    protected void SetWriter(TextWriter writer)
    {
        _internalWriter = writer;
    }

    internal void RunInBackground(int id)
    {
        Task.Run(async () =>
        {
            var processor = new HttpTriggerProcessor();
            await processor.ProcessAsync(id);
        });
    }
}
