namespace Lanteno.Utils.SimpleFiles
{
    /// <summary>
    /// Thumbnail extractor held by <see cref="FileTypeService"/>; the service reads thumbnails
    /// through the shell itself, so nothing is asked of this object.
    /// </summary>
    public class GetThumbNailsForFiles
    {
    }
}
