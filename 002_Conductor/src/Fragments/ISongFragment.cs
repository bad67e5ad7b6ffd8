/*
 * Declares whether a fragment has songs, plus a handler for its more-button click.
 */
namespace Conductor.Fragments
{
    using System;

    public interface ISongFragment
    {
        Boolean HasSongs { get; }

        void OnMoreButtonClicked(object sender, EventArgs e);
    }
}
