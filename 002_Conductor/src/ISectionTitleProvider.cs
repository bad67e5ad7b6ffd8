/*
 * Declares a lookup that returns a section title string for a given position.
 */
namespace Conductor
{
	using System;

	interface ISectionTitleProvider
    {
        String getSectionTitle(int position);
    }
}
