/*
 * Holds the model-code sets IsFiltered uses to drop or restrict replies.
 */
using System.Collections.Generic;

namespace Anyoung
{
	public class SearchOption
	{
		public ISet<string> Excluded { get; set; } = new HashSet<string>();
		public ISet<string> Exclusive { get; set; } = new HashSet<string>();
	}
}
