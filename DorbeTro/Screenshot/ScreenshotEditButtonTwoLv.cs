/*
 * Value types describing drawing tool settings: enums for the colour slot, the second-level option
 * (three sizes plus a colour button) and the shape kind, a pen struct pairing a size option with a
 * colour slot, and a suit struct adding a shape to a pen. The size options carry explicit numbers
 * while the other enums number from 0.
 */
using System.Drawing;
using System.Windows.Forms;
namespace DorbeTro.Screenshot
{
    //--------------------------------------------------
    // 帶結構的列舉
    //--------------------------------------------------
    /// <summary>
    /// 截圖區域的畫畫工具的個色彩注記。
    /// </summary>
    public enum ScreenshotEditColorWheelType
    {
        /// <summary>
        /// Values run from 0 for Color1 to 9 for Color10.
        /// </summary>
        Color1,
        Color2,
        Color3,
        Color4,
        Color5,
        Color6,
        Color7,
        Color8,
        Color9,
        Color10
    }

    /// <summary>
    /// 截圖區域的畫畫工具的二級按鈕的屬性列舉。
    /// </summary>
    public  enum ScreenshotEditButtonTwoLvTwoType
    {
        /// <summary>
        /// Explicit values; BaseToolbar names each generated child by the integer of its enum
        /// value, so with this type as ButtonType the children would be named "2", "6", "10" and
        /// "11".
        /// </summary>
        Small       = 2,
        Middle      = 6,
        Big         = 10,
        ColorButton = 11
    }

    /// <summary>
    /// 截圖區域的畫畫工具的二級按鈕的類型列舉。
    /// </summary>
    public enum ScreenshotEditButtonTwoLvOneType
    {
        Rectangle,
        Circle,
        Line
    }

    /// <summary>
    /// 截圖區域的畫畫工具隨手畫的色彩與粗細。
    /// </summary>
    public struct ScreenshotEditPenType
    {
        /// <summary>
        /// As a struct, a copy of this value is independent; changing a copy's properties leaves
        /// the original unchanged.
        /// </summary>
        public ScreenshotEditPenType(ScreenshotEditButtonTwoLvTwoType penThicknessDegree, ScreenshotEditColorWheelType penColor)
        {
            PenThicknessDegree = penThicknessDegree;
            PenColor = penColor;
        }

        /// <summary>
        /// 畫筆粗細度。
        /// </summary>
        public ScreenshotEditButtonTwoLvTwoType PenThicknessDegree { get; set; }

        /// <summary>
        /// 畫筆顏色。
        /// </summary>
        public ScreenshotEditColorWheelType PenColor { get; set; }
    }

    /// <summary>
    /// 截圖區域的畫畫工具圖案的色彩與粗細。
    /// </summary>
    public struct ScreenshotEditSuitType
    {
        /// <summary>
        /// The pen settings are stored by value, so later changes to the passed pen do not affect
        /// this suit.
        /// </summary>
        public ScreenshotEditSuitType(ScreenshotEditPenType penType, ScreenshotEditButtonTwoLvOneType shapeType)
        {
            PenType = penType;
            ShapeType = shapeType;
        }

        /// <summary>
        /// 畫圖案的顏色粗細度屬性。
        /// </summary>
        public ScreenshotEditPenType PenType { get; set; }

        /// <summary>
        /// 畫圖案的形狀屬性。
        /// </summary>
        public ScreenshotEditButtonTwoLvOneType ShapeType { get; set; }
    }
}
