/*
 * Plain data types for recording edits on a screenshot: button and action enums, an event log
 * entry, a bounding box, a start/end pair for redrawing a shape, and drag state. All are structs,
 * so assignments copy their fields. Yet the log's Keys list and the drag's Index list are
 * references, and every copy shares the same list. The log's DrawType and SetData are typed
 * Object, so readers must cast them to whatever was stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DorbeTro.Screenshot
{
    //--------------------------------------------------
    //  列舉
    //--------------------------------------------------

    /// <summary>
    /// 截圖區域的畫畫的記錄事件類型。
    /// </summary>
    public enum ScreenshotEditButtonType
    {
        /// <summary>
        /// Values number from 0 in declaration order, Revert being 0 and DrawFree 6.
        /// </summary>
        Revert,
        CancelRevert,
        Target,
        Pixelate,
        DrawSuit,
        DrawText,
        DrawFree
    }
    /// <summary>
    /// 截圖區域的畫畫的記錄事件行為類型。
    /// </summary>
    public enum ScreenshotEditActionType
    {
        /// <summary>
        /// Values number from 0 in declaration order.
        /// </summary>
        Add,
        Del,
        Mov,
        Edit
    }
    //--------------------------------------------------
    //  結構
    //--------------------------------------------------
    /// <summary>
    /// 截圖區域的畫畫的記錄事件。
    /// </summary>
    public struct ScreenshotEditEventLog
    {
        /// <summary>
        /// Stores the keys list reference as given; adding to it through any copy of this log is
        /// seen by every other copy.
        /// </summary>
        public ScreenshotEditEventLog(Point index, List<int> keys, ScreenshotEditActionType actionType,
            ScreenshotEditButtonType buttonMode, Object drawType, Object setData)
        {
            Index = index;
            Keys = keys;
            ActionType = actionType;
            ButtonMode = buttonMode;
            DrawType = drawType;
            SetData = setData;
        }

        /// <summary>
        /// 正在操作的物件的編號。
        /// </summary>
        public Point Index { get; set; }

        /// <summary>
        /// 對該物件的過往操作。
        /// </summary>
        public List<int> Keys { set; get; }

        /// <summary>
        /// 該紀錄行為類型。
        /// </summary>
        public ScreenshotEditActionType ActionType { set; get; }

        /// <summary>
        /// 行為的屬性。
        /// </summary>
        public ScreenshotEditButtonType ButtonMode { set; get; }

        /// <summary>
        /// 正在操作的物件的屬性。
        /// </summary>
        public Object DrawType { get; set; }

        /// <summary>
        /// 純數字的表示物件大小。
        /// </summary>
        public Object SetData { get; set; }
    }

    /// <summary>
    /// 最小外接矩形的範圍。
    /// </summary>
    public struct MinRectangle
    {
        /// <summary>
        /// Stores the four bounds as given; nothing checks that a minimum is not larger than its
        /// maximum.
        /// </summary>
        public MinRectangle(int minX, int maxX, int minY, int maxY)
        {
            MinX = minX;
            MaxX = maxX;
            MinY = minY;
            MaxY = maxY;
        }

        /// <summary>
        /// x最小。
        /// </summary>
        public int MinX { get; set; }

        /// <summary>
        /// x最大。
        /// </summary>
        public int MaxX { get; set; }

        /// <summary>
        /// y最小。
        /// </summary>
        public int MinY { get; set; }

        /// <summary>
        /// y最大。
        /// </summary>
        public int MaxY { get; set; }
    }

    /// <summary>
    /// 所要重畫的圖案資料。
    /// </summary>
    public struct DrawShape
    {
        /// <summary>
        /// Holds the two points as given, without ordering them into top-left and bottom-right.
        /// </summary>
        public DrawShape(Point start, Point end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// 起始座標。
        /// </summary>
        public Point Start { get; set; }

        /// <summary>
        /// 終止座標。
        /// </summary>
        public Point End { get; set; }
    }
    /// <summary>
    /// 拖曳移動的資訊。
    /// </summary>
    public struct ControlDragMove
    {
        /// <summary>
        /// The index list is shared by reference, so copies of this drag state see the same list of
        /// objects to move.
        /// </summary>
        public ControlDragMove(Point mousePointStart, Point mousePointEnd, List<Point> index, bool isDrag)
        {
            MousePointStart = mousePointStart;
            MousePointEnd = mousePointEnd;
            Index = index;
            IsDrag = isDrag;
        }

        /// <summary>
        /// 滑鼠起始座標。
        /// </summary>
        public Point MousePointStart { get; set; }

        /// <summary>
        /// 滑鼠終止座標。
        /// </summary>
        public Point MousePointEnd { get; set; }

        /// <summary>
        /// 欲以連續方式一起移動的物件。
        /// </summary>
        public List<Point> Index { get; set; }

        /// <summary>
        /// 拖曳動作是否完成。
        /// </summary>
        public bool IsDrag { get; set; }
    }
}
