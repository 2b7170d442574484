/*
 * Each read of BitmapOfIcCoordinateN returns a new blank 32 × 32 bitmap, which the caller then
 * owns.
 */
using System.Drawing;

namespace DorbeTro
{
    ///<summary>
    /// 程式使用的圖示資源(未附美術圖檔，以空白點陣圖佔位)
    ///</summary>
    internal static class Icons
    {
        /// <summary>
        /// 座標游標圖示(繪圖與像素化工具的游標，空白佔位圖)
        /// </summary>
        public static Bitmap BitmapOfIcCoordinateN
        {
            get { return new Bitmap(32, 32); }
        }
    }
}
