/*
 * Holds a software entry's description, link and image, and looks up the image by key in the
 * running application's resources; a resource that is not an ImageSource leaves ImageSource null.
 */
using System.Windows;
using System.Windows.Media;

namespace IxleLia.Domain;

public class Software
{
    public Software(string description, string imageSourceKey, string url)
    {
        Description = description;
        ImageSource = Application.Current.FindResource(imageSourceKey) as ImageSource;
        Url = url;
    }

    public string Description { get; }
    public ImageSource? ImageSource { get; }
    public string Url { get; }
}
