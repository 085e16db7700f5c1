/*
 * Describes a gallery item by its path and name; the derived type adds the original name and the
 * file extension.
 */
namespace TorreLor.Model
{
    public class GalleryItemModel
    {
        public string Path { get; set; }
        public string Name { get; set; }
    }

    public class GalleryWithExtensionItemModel : GalleryItemModel 
    {
        public string OriginalName { get; set; }
        public string Extension { get; set; }
    }
}
