/*
 * Reanalysis message naming songs by id and queued files, with a TagOnly flag.
 */
using System;
using System.Collections.Generic;
using IxleLia.Domain;

namespace IxleLia.UI.ViewModels
{
	class ReanalyseSongsMessage
	{
		public IList<Guid> SongIds { get; set; }
		public bool TagOnly { get; set; }
		public IList<QueuedFile> Files { get; set; }
	}
}
