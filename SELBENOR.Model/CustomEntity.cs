/*
 * Declares two plain data holders: Photo keeps one address that starts empty, while Emogi's three
 * strings start null.
 */
namespace SELBENOR.Model
{
    /// <summary>
    /// 简易照片类
    /// </summary>
    public class Photo
    { /// <summary>
      /// 照片地址
      /// </summary>
        public string PhotoSrc { get; set; } = string.Empty;
    }
    //表情类
    public class Emogi
    {
        public string Drawable { get; set; }

        public string Contents { get; set; }

        public string CnName { get; set; }
    }
}
