/*
 * Declares optional header and footer text, each with its own presence flag, plus a ShowMore event
 * handler.
 */
namespace Conductor.Adapters.SearchAdapters
{
    using System;

    public interface ISearchAdapter
    {
        String Footer { get; set; }

        Boolean HasFooter { get; set; }

        Boolean HasHeader { get; set; }

        String Header { get; set; }

        EventHandler ShowMore { get; set; }
    }
}
