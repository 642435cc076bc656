/*
 * Songs whose files were found missing, for the missing-files notification.
 */
using System.Collections.Generic;
using IxleLia.Domain;

namespace IxleLia.UI.ViewModels
{
    public class MissingFilesDetectedMessage
    {
        public IList<MissingFile> Files { get; set; }
    }
}
