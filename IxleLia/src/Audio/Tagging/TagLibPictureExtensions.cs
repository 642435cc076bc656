using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using IxleLia.Domain;
using IxleLia.Helpers;
using TagLib;

namespace IxleLia.Audio.Tagging
{
    public static class TagLibPictureExtensions
    {
        internal static byte[] ToPictureBytes(this IEnumerable<IPicture> list)
        {
            if (list == null)
            {
                return null;
            }

            try
            {
                var filteredList = list as IPicture[] ?? list.ToArray();

                foreach (var picture in filteredList)
                {
                    if (picture.Type == PictureType.FrontCover || picture.Type == PictureType.Media || picture.Type == PictureType.PublisherLogo || filteredList.Count() == 1)
                    {
                        return picture.Data.Data.GetCompressedBytes(200, 200);
                    }
                }
            }
            catch
            {
                return null;
            }

            return null;
        }
    }
}
