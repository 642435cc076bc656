/*
 * Message asking for all songs to be reanalysed, with a TagOnly flag.
 */
namespace IxleLia.UI.ViewModels
{
	class ReanalyseAllSongsMessage
	{
		public bool TagOnly {get;set;}
	}
}
