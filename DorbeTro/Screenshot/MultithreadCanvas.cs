/*
 * Draws a rubber-band selection rectangle on a worker thread. The UI side calls EnDrawCanvasQueue
 * with the two drag points, and each call is normalised into a DrawCanvasEventLog whose Start is
 * the top-left and End the bottom-right corner. After DrawThreadStart, DrawCanvasThreadMain wakes
 * every CanvasThreadSleepTime milliseconds, drops older queued logs up to CanvasReduceTimes, and
 * draws only the newest. In the default mode DrawCanvas_MultiVersion fills the area on CanvasGra
 * and draws the outline on OpaqueCanvasGra. It repaints incrementally against the previous log
 * kept in _beforeDrawCanvasEventLog, filling new area and erasing dropped strips with the
 * dishcloth brush. CanvasGra and OpaqueCanvasGra must be set before logs arrive, and
 * DrawThreadClose stops the loop and waits for the thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace DorbeTro.Screenshot
{
    //--------------------------------------------------
    // 外觀繪製的自訂義事件處理常式委派
    //--------------------------------------------------

    /// <summary>
    /// 多管理模式用的內容繪製模組的自訂義事件處理常式。
    /// </summary>
    /// <param name="sender">事件來源。</param>
    /// <param name="e">事件資料。</param>
    public delegate void DrawCanvasHandler(Object sender, DrawCanvasEventArgs e);

    // 畫布繪製事件的紀錄類別。
    public class DrawCanvasEventLog
    {
        /// <summary>
        /// Corner points RT and LB are derived once here; changing Start or End later does not
        /// update them.
        /// </summary>
        public DrawCanvasEventLog(Point start, Point end, bool isFinish, bool isReverse)
        {
            Start = start;
            End = end;
            IsFinish = isFinish;
            IsReverse = isReverse;
            ComputeRTLB();
        }

        /// <summary>
        /// 矩形啟始座標。
        /// </summary>
        public Point Start   {    set;    get;    }

        /// <summary>
        /// 矩形終止座標。
        /// </summary>
        public Point End   {    set;    get; }

        /// <summary>
        /// 多執行緒繪製流程是否結束。
        /// </summary>
        public bool IsFinish   {    set;    get;    }

        /// <summary>
        /// 右上的座標。
        /// </summary>
        public Point RT   {    set;    get;    }

        /// <summary>
        /// 左下的座標。
        /// </summary>
        public Point LB   {    set;    get;    }

        /// <summary>
        /// 知道繪製座標倒置的情形。
        /// </summary>
        public bool IsReverse {    set;    get;    }


        /// <summary>
        /// 計算繪製的座標資訊。
        /// </summary>
        private void ComputeRTLB()
        {
            // For Start (10,20) and End (90,60), RT is (90,20) and LB is (10,60). For reversed
            // logs these two corners are exactly the drag's original two points, which
            // DrawBrushByReverse compares instead of Start and End.
            RT = new Point(End.X, Start.Y);
            LB = new Point(Start.X, End.Y);
        }

    }

    /// <summary>
    /// 多執行緒畫布處理的類別。
    /// </summary>
    public class MultithreadCanvas
    {
        /// <summary>
        /// 執行緒物件。
        /// </summary>
        private readonly Thread _drawCanvasThread;
        /// <summary>
        /// 畫布的原始筆刷。
        /// </summary>
        private readonly Pen _pen;
        /// <summary>
        /// 抹布的原始筆刷。
        /// </summary>
        private readonly Pen _dishclothPen;
        /// <summary>
        /// 原始的畫筆。
        /// </summary>
        private readonly SolidBrush _brush;
        /// <summary>
        /// 擦拭顏料的擦子。
        /// </summary>
        private readonly SolidBrush _dishclothBrush;
        /// <summary>
        /// 畫布的繪出事件緩存佇列。
        /// </summary>
        private readonly Queue<DrawCanvasEventLog> _drawCanvasQueue;
        /// <summary>
        /// 管理執行緒何時該結束執行任務。
        /// </summary>
        private bool _drawCanvasThreadIsRunning;
        /// <summary>
        /// 鎖定實體。
        /// </summary>
        private readonly Object _lockObject;
        /// <summary>
        /// 繪製執行緒是否已關閉。
        /// </summary>
        private bool _isDrawThreadClosed;
        /// <summary>
        /// 上一次繪製的資訊。
        /// </summary>
        private DrawCanvasEventLog _beforeDrawCanvasEventLog;
        //--------------------------------------------------
        // 事件
        //--------------------------------------------------
        
        /// <summary>
        /// 改變模式。
        /// </summary>
        public bool OtherMode { set; get; }

        /// <summary>
        /// 負責畫圖的後台。
        /// </summary>
        public Graphics CanvasGra   {   set;    get;    }

        /// <summary>
        /// 透明畫布的繪圖後台。
        /// </summary>
        public Graphics OpaqueCanvasGra {   set;    get;    }

        /// <summary>
        /// 稍後會被執行的多執行緒繪製外觀。
        /// </summary>
        public event DrawCanvasHandler AfterDrawOver;

        /// <summary>
        /// 稍後會被執行的修改繪製外觀。
        /// </summary>
        public event DrawCanvasHandler OtherModeDrawCanvas;
        //--------------------------------------------------
        // 可供修改的設定。
        //--------------------------------------------------

        /// <summary>
        /// 抹布的顏色(當透明畫布的筆刷顏色)。
        /// </summary>
        public Color DishclothBrushColor   {   get { return _dishclothBrush.Color; }   set { _dishclothBrush.Color = value; }   }
        /// <summary>
        /// 畫布的顏色。
        /// </summary>
        public Color CanvasBrushColor   {   get { return _brush.Color; }  set { _brush.Color = value; }   }
        /// <summary>
        /// 抹布的筆刷顏色(當透明畫布的外框顏色)。
        /// </summary>
        public Color DishclothPenColor   {   get { return _dishclothPen.Color; } set { _dishclothPen.Color = value; }   }
        /// <summary>
        /// 畫布的外框顏色。
        /// </summary>
        public Color CanvasPenColor   {   get { return _pen.Color; } set { _pen.Color = value; }   }

        /// <summary>
        /// 外框的粗細。
        /// </summary>
        public float CanvasPenThickness   {   get { return _pen.Width; } set { _pen.Width = value; _dishclothPen.Width = value; }   }

        /// <summary>
        /// 執行緒休眠的時間。
        /// </summary>
        public int CanvasThreadSleepTime { set; get; }

        /// <summary>
        /// 現今設定控制 DrawCanvas 方法在減少繪製的次數，來達到畫面刷新率與FPS快慢無關。
        /// </summary>
        public int CanvasReduceTimes { set; get; }
        /// <summary>
        /// 初始化 MultithreadCanvas 類別的新執行個體。
        /// </summary>
        public MultithreadCanvas()
        {
            // Outline pen and fill brush start in the same colour so the outline blends with the
            // filled area.
            _pen = new Pen(Color.FromArgb(255, 183, 147), 1);      //畫布的顏色外框。
            _brush = new SolidBrush(Color.FromArgb(255, 183, 147));      //畫布的顏色。
            // Erasing paints with these colours, and the dishcloth pen also erases the previous
            // outline; both start white.
            _dishclothPen = new Pen(Color.White);  //反選擋色的擦子外框。
            _dishclothBrush = new SolidBrush(Color.White); //反選擋色的擦子。
            _isDrawThreadClosed = false;//繪製執行緒尚未關閉。
            _lockObject = new Object(); //鎖物件。
            // The thread is created but not started, and as a foreground thread it keeps the
            // process alive until DrawThreadClose ends its loop.
            _drawCanvasThread = new Thread(DrawCanvasThreadMain);   // 初始化執行序。
            _drawCanvasQueue = new Queue<DrawCanvasEventLog>();      // 初始化記錄緩衝。
            // The loop condition; set to false only by DrawThreadClose.
            _drawCanvasThreadIsRunning = true;      // 初始化記錄控制變數。
            CanvasThreadSleepTime = 33;             //眠時間，刷新率33毫秒約30FPS(一秒30次)，同時也是繪製一次的所花的小時間，33毫秒必定會把一次dequeue的東西繪製完畢。
            // Upper bound on how many queued logs one tick consumes; see DrawCanvasThreadMain for
            // how the queue is thinned.
            CanvasReduceTimes = 100;
        }

        //--------------------------------------------------
        // 執行緒管理與佇列控制
        //-------------------------------------------------- 

        /// <summary>
        /// 啟動背景執行序。
        /// </summary>
        public void DrawThreadStart()
        {
            // A Thread can be started once only, and after DrawThreadClose the loop flag stays
            // false, so a closed canvas cannot be restarted.
            _drawCanvasThread.Start();
        }
        /// <summary>
        /// 關閉背景執行緒。
        /// </summary>
        public void DrawThreadClose()
        {
            // This lock only serialises close calls; the drawing loop never takes _lockObject.
            lock (_lockObject)
            {
                if (!_isDrawThreadClosed)    //避免重複關閉(只為了安全性)。
                {
                    _isDrawThreadClosed = true;
                    // Clearing the flag ends the while loop, and it also makes the SpinUntil wait
                    // in the loop return early instead of sleeping the full interval.
                    _drawCanvasThreadIsRunning = false; //關閉繪製緒。
                    // If DrawThreadStart was never called, the thread is not alive and no join
                    // happens.
                    if (_drawCanvasThread != null && _drawCanvasThread.IsAlive) //系統防呆。
                    {
                        // Blocks the caller until the current tick's drawing finishes and the loop
                        // exits.
                        _drawCanvasThread.Join(); //等待緒退出。
                    }
                }
            }
        }
        /// <summary>
        /// 進入繪製佇列中。
        /// </summary>
        /// <param name="p1">起始座標點。</param>
        /// <param name="p2">終止座標點。</param>
        public void EnDrawCanvasQueue(Point p1, Point p2, bool endFlag)
        {
            // The queue itself is the lock shared with DrawCanvasQueueClear and the drawing loop.
            lock (_drawCanvasQueue) //加鎖。
            {
                // Builds a key from which way the drag runs, for example p1 (100,50) and p2
                // (40,80) gives "(0,0)". All four keys are handled, so each call enqueues exactly
                // one log, always with Start at the smaller X and Y and End at the larger.
                string xyPositive = $"({Convert.ToInt32(p1.X < p2.X)},{Convert.ToInt32(p1.Y > p2.Y)})"; // x與y的相大小。
                switch(xyPositive)
                {
                    // p1 is the top-left and p2 the bottom-right point (equal Y included), so they
                    // are stored as they are.
                    case "(1,0)":           //第二象限
                        _drawCanvasQueue.Enqueue(new DrawCanvasEventLog(p1, p2, endFlag, false));
                        break;
                    // p1 is bottom-left and p2 top-right; the corners are swapped into top-left
                    // and bottom-right and marked reversed.
                    case "(1,1)":			//第一象限
                        _drawCanvasQueue.Enqueue(new DrawCanvasEventLog(new Point(p1.X, p2.Y), new Point(p2.X, p1.Y), endFlag, true));
                        break;
                    // p1 is bottom-right and p2 top-left, so the two points trade places.
                    case "(0,1)":			//第四象限
                        _drawCanvasQueue.Enqueue(new DrawCanvasEventLog(p2, p1, endFlag, false));
                        break;
                    // p1 is top-right and p2 bottom-left; for (100,50) and (40,80) this stores
                    // Start (40,50) and End (100,80), marked reversed.
                    case "(0,0)":			//第三象限
                        _drawCanvasQueue.Enqueue(new DrawCanvasEventLog(new Point(p2.X, p1.Y), new Point(p1.X, p2.Y), endFlag, true));
                        break;
                }
            }
        }

        //--------------------------------------------------
        // 繪製與清洗相關
        //--------------------------------------------------
        /// <summary>
        /// 清除佇列上的消息。
        /// </summary>
        public void DrawCanvasQueueClear()
        {
            lock (_drawCanvasQueue)
            {
                // Drops pending logs only; _beforeDrawCanvasEventLog is not reset, so the next log
                // still repaints against the last drawn one.
                _drawCanvasQueue.Clear();
            }
        }
        /// <summary>
        /// 清除兩個座標保證範圍內的畫的方法。
        /// </summary>
        /// <param name="targetGra">目標圖層。</param>
        /// <param name="whichBrush">清除利刷。</param>
        /// <param name="endPoint">起始座標點。</param>
        /// <param name="startPoint">終止座標點。</param>
        private void DrawBrushByPointToPoint(Graphics targetGra, Brush whichBrush, Point startPoint, Point endPoint)
        {
            // Locks on the Graphics instance so any other code locking on the same object does not
            // draw on it at the same time.
            lock (targetGra)
            {
                // Fills from startPoint with a size of endPoint minus startPoint; for (10,10) and
                // (100,30) that is a 90 by 20 strip.
                targetGra.FillRectangle(whichBrush, new Rectangle(startPoint, (Size)(endPoint - (Size)startPoint)));
            }
        }
        /// <summary>
        /// 清除兩個座標保證範圍內的畫的方法。
        /// </summary>
        /// <param name="targetGra">目標圖層。</param>
        /// <param name="whichBrush">清除利刷。</param>
        /// <param name="endPoint">起始座標點。</param>
        /// <param name="startPoint">終止座標點。</param>
        /// <param name="clearFlag">是否要清除整張圖層。</param>
        private void DrawBrushByPointToPoint(Graphics targetGra, Brush whichBrush, Point startPoint, Point endPoint, bool clearFlag)
        {
            lock (targetGra)
            {
                if (clearFlag)
                {
                    // The whole layer is reset to the dishcloth brush colour before the new area
                    // is filled.
                    targetGra.Clear(_dishclothBrush.Color);
                }
                targetGra.FillRectangle(whichBrush, new Rectangle(startPoint, (Size)(endPoint - (Size)startPoint)));
            }
        }
        /// <summary>
        /// 按照正向順序處理繪製完畢的方法。
        /// </summary>
        /// <param name="targetGra">畫布。</param>
        /// <param name="newLog">最新繪製的資訊。</param>
        /// <param name="oldLog">先前繪製的資訊。</param>
        private void DrawBrushByPositive(Graphics targetGra, DrawCanvasEventLog newLog, DrawCanvasEventLog oldLog)
        {
            // Change in rectangle size from the old log to the new one; old (10,10)-(100,100) and
            // new (20,30)-(100,100) give (80,70)-(90,90) = (-10,-20).
            Size offSetSize = (Size)(newLog.End - (Size)newLog.Start) - (Size)(oldLog.End - (Size)oldLog.Start);
            // Key of which corners moved: first digit for Start, second for End.
            string startEnd = $"({Convert.ToInt32(oldLog.Start != newLog.Start)},{Convert.ToInt32(oldLog.End != newLog.End)})";
            switch (startEnd)
            {
                case "(1,1)": // 起終點皆不同。
                    // When both corners moved there is no shared edge to keep, so the layer is
                    // cleared and the new area refilled.
                    DrawBrushByPointToPoint(targetGra, _brush, newLog.Start, newLog.End, true); // 重繪。
                    break;

                case "(1,0)": // 只有起始座標不同。
                    // Start moved and End stayed: the sign of the size change tells which strips
                    // along the top and left were given up.
                    string xyPositive = $"({Convert.ToInt32(offSetSize.Width >= 0)},{Convert.ToInt32(offSetSize.Height >= 0)})"; // x與y的相大小。
                    switch (xyPositive)
                    {
                        // Grew in both directions: filling the new area covers the old one, and
                        // nothing needs erasing.
                        case "(1,1)"://第一象限
                            DrawBrushByPointToPoint(targetGra, _brush, newLog.Start, newLog.End);  // 標記新範圍。
                            break;
                        case "(1,0)"://第二象限
                            DrawBrushByPointToPoint(targetGra, _brush, newLog.Start, newLog.End);   // 標記新範圍。
                            // Width grew but height shrank: the strip from the old Start to the
                            // new top-right corner, above the new rectangle, is erased.
                            DrawBrushByPointToPoint(targetGra, _dishclothBrush, oldLog.Start, newLog.RT);  // 用抹布刷掉右上。
                            break;
                        case "(0,1)"://第四象限
                            DrawBrushByPointToPoint(targetGra, _brush, newLog.Start, newLog.End);   // 標記新範圍。
                            // Height grew but width shrank: the strip from the old Start to the
                            // new bottom-left corner, left of the new rectangle, is erased.
                            DrawBrushByPointToPoint(targetGra, _dishclothBrush, oldLog.Start, newLog.LB);  // 用抹布刷掉左下。
                            break;
                        case "(0,0)"://第三象限
                            // Shrank both ways: the kept area is already filled, so only strips
                            // are erased. For old (10,10)-(100,100) and new (20,30)-(100,100) this
                            // erases (10,10)-(100,30) on top and (10,10)-(20,100) on the left.
                            DrawBrushByPointToPoint(targetGra, _dishclothBrush, oldLog.Start, newLog.RT);  // 用抹布刷掉右上。
                            DrawBrushByPointToPoint(targetGra, _dishclothBrush, oldLog.Start, newLog.LB);  // 用抹布刷掉左下。
                            break;
                    }
                    break;
                   
                case "(0,1)": // 只有終點座標不同。
                    // End moved and Start stayed: the strips to erase lie along the right and
                    // bottom, ending at the old End.
                    string xyPositive2 = $"({Convert.ToInt32(offSetSize.Width >= 0)},{Convert.ToInt32(offSetSize.Height >= 0)})"; // x與y的相大小。
                    switch (xyPositive2)
                    {
                        case "(1,1)"://第一象限
                            DrawBrushByPointToPoint(targetGra, _brush, newLog.Start, newLog.End);  // 標記新範圍。
                            break;
                        case "(1,0)"://第二象限
                            DrawBrushByPointToPoint(targetGra, _brush, newLog.Start, newLog.End);   // 標記新範圍。
                            // Height shrank: the band from the new bottom-left corner to the old
                            // End, below the new rectangle, is erased.
                            DrawBrushByPointToPoint(targetGra, _dishclothBrush, newLog.LB, oldLog.End); // 用抹布刷掉左下。
                            break;
                        case "(0,1)"://第四象限
                            DrawBrushByPointToPoint(targetGra, _brush, newLog.Start, newLog.End);   // 標記新範圍。
                            // Width shrank: the band from the new top-right corner to the old End,
                            // right of the new rectangle, is erased.
                            DrawBrushByPointToPoint(targetGra, _dishclothBrush, newLog.RT, oldLog.End); // 用抹布刷掉右上。
                            break;
                        case "(0,0)"://第三象限
                            // For old (10,10)-(100,100) and new (10,10)-(80,70) this erases
                            // (80,10)-(100,100) on the right and (10,70)-(100,100) along the
                            // bottom.
                            DrawBrushByPointToPoint(targetGra, _dishclothBrush, newLog.RT, oldLog.End); // 用抹布刷掉右上。
                            DrawBrushByPointToPoint(targetGra, _dishclothBrush, newLog.LB, oldLog.End); // 用抹布刷掉左下。
                            break;
                    }
                    break;
                case "(0,0)": // 起終點都相同。
                    // Same rectangle as before: it is simply filled again.
                    DrawBrushByPointToPoint(targetGra, _brush, newLog.Start, newLog.End);  // 標記新範圍。
                    break;
            }
        }

        /// <summary>
        /// 按照反向順序處理繪製完畢的方法。
        /// </summary>
        /// <param name="targetGra">畫布。</param>
        /// <param name="newLog">最新繪製的資訊。</param>
        /// <param name="oldLog">先前繪製的資訊。</param>
        private void DrawBrushByReverse(Graphics targetGra, DrawCanvasEventLog newLog, DrawCanvasEventLog oldLog)
        {
            // Same size difference as in the forward case, used the same way to pick which strips
            // to erase.
            Size offSetSize = (Size)(newLog.End - (Size)newLog.Start) - (Size)(oldLog.End - (Size)oldLog.Start);
            // Reversed drags are anchored on an RT/LB diagonal, so the key compares those corners:
            // first digit RT, second LB.
            string startEnd = $"({Convert.ToInt32(oldLog.RT != newLog.RT)},{Convert.ToInt32(oldLog.LB != newLog.LB)})";
            switch (startEnd)
            {
                case "(1,1)": // 起終點皆不同。
                    DrawBrushByPointToPoint(targetGra, _brush, newLog.Start, newLog.End, true); // 重繪。
                    break;

                // RT moved while the anchor LB stayed; edges can be lost at the top and on the
                // right.
                case "(1,0)": // 只有右上不同。
                    string xyPositive = $"({Convert.ToInt32(offSetSize.Width >= 0)},{Convert.ToInt32(offSetSize.Height >= 0)})"; // x與y的相大小。
                    switch (xyPositive)
                    {
                        case "(1,1)":// 第一象限
                            DrawBrushByPointToPoint(targetGra, _brush, newLog.Start, newLog.End);    // 標記新範圍。
                            break;
                        case "(1,0)"://第二象限
                            DrawBrushByPointToPoint(targetGra, _brush, newLog.Start, newLog.End);     // 標記新範圍。
                            // Height shrank: the strip from the old Start to the new top-right
                            // corner, above the new rectangle, is erased.
                            DrawBrushByPointToPoint(targetGra, _dishclothBrush, oldLog.Start, newLog.RT);  // 用抹布刷掉右上。
                            break;
                        case "(0,1)"://第四象限
                            DrawBrushByPointToPoint(targetGra, _brush, newLog.Start, newLog.End);     // 標記新範圍。
                            // Width shrank: the band from the new top-right corner down to the old
                            // End, right of the new rectangle, is erased.
                            DrawBrushByPointToPoint(targetGra, _dishclothBrush, newLog.RT, oldLog.End); // 用抹布刷掉右上。
                            break;
                        case "(0,0)"://第三象限
                            // With LB fixed at (10,100), old (10,10)-(100,100) and new RT (80,30)
                            // give new (10,30)-(80,100); this erases the top band (10,10)-(100,30)
                            // and the next call erases the right band (80,30)-(100,100).
                            DrawBrushByPointToPoint(targetGra, _dishclothBrush, oldLog.Start, new Point(oldLog.End.X, newLog.Start.Y));  // 用抹布刷掉右上。
                            DrawBrushByPointToPoint(targetGra, _dishclothBrush, newLog.RT, oldLog.End);  // 用抹布刷掉左下。
                            break;
                    }
                    break;

                // LB moved while the anchor RT stayed; edges can be lost at the bottom and on the
                // left.
                case "(0,1)": // 只有左下不同。
                    string xyPositive2 = $"({Convert.ToInt32(offSetSize.Width >= 0)},{Convert.ToInt32(offSetSize.Height >= 0)})"; // x與y的相大小。
                    switch (xyPositive2)
                    {
                        case "(1,1)"://第一象限
                            DrawBrushByPointToPoint(targetGra, _brush, newLog.Start, newLog.End);    // 標記新範圍。
                            break;
                        case "(1,0)"://第二象限
                            DrawBrushByPointToPoint(targetGra, _brush, newLog.Start, newLog.End);     // 標記新範圍。
                            // Height shrank: the band from the new bottom-left corner to the old
                            // End, below the new rectangle, is erased.
                            DrawBrushByPointToPoint(targetGra, _dishclothBrush, newLog.LB, oldLog.End);  // 用抹布刷掉左下。
                            break;
                        case "(0,1)"://第四象限
                            DrawBrushByPointToPoint(targetGra, _brush, newLog.Start, newLog.End);     // 標記新範圍。
                            // Width shrank: the strip from the old Start to the new bottom-left
                            // corner, left of the new rectangle, is erased.
                            DrawBrushByPointToPoint(targetGra, _dishclothBrush, oldLog.Start, newLog.LB);  // 用抹布刷掉左下。
                            break;
                        case "(0,0)"://第三象限
                            // Erases the bottom band from the old left edge at the new bottom line
                            // to the old End.
                            DrawBrushByPointToPoint(targetGra, _dishclothBrush, new Point(oldLog.Start.X, newLog.End.Y), oldLog.End);
                            DrawBrushByPointToPoint(targetGra, _dishclothBrush, oldLog.Start, newLog.LB);  // 用抹布刷掉左下。
                            break;
                    }
                    break;
                case "(0,0)": // 起終點都相同。
                    // Same rectangle as before: it is simply filled again.
                    DrawBrushByPointToPoint(targetGra, _brush, newLog.Start, newLog.End);  // 標記新範圍。
                    break;
            }
        }

        /// <summary>
        /// 多執行緒期間要求統一進入這個方法繪製。
        /// </summary>
        /// <param name="oneEvent">繪製資訊。</param>
        /// <param name="e">事件資料。</param>
        private void DrawCanvas_MultiVersion(DrawCanvasEventLog oneEvent, DrawCanvasEventArgs e) 
        {
            try
            {
                // 清除部屬。
                bool isFinish = oneEvent.IsFinish;
                // No previous log means this is the first log drawn since the canvas was created
                // or since a finished log: both layers are reset rather than repainted
                // incrementally.
                if (_beforeDrawCanvasEventLog == null)
                {
                    DrawBrushByPointToPoint(e.CanvasGra, _brush, oneEvent.Start, oneEvent.End, true);   // 描繪外框。
                    lock (e.OpaqueCanvasGra)
                    {
                        e.OpaqueCanvasGra.Clear(_dishclothPen.Color);
                    }
                }
                else
                {
                    lock (e.OpaqueCanvasGra)
                    {
                        // The previous outline is erased by drawing it again with the dishcloth
                        // pen; this only covers it fully because CanvasPenThickness sets both pens
                        // to the same width.
                        e.OpaqueCanvasGra.DrawRectangle(_dishclothPen, new Rectangle(_beforeDrawCanvasEventLog.Start,
                            (Size)_beforeDrawCanvasEventLog.End - (Size) _beforeDrawCanvasEventLog.Start)); //取消上次繪製外框線。
                    }
                    // The flag set by EnDrawCanvasQueue picks which corner pair the incremental
                    // update compares.
                    if (oneEvent.IsReverse)
                    {
                        DrawBrushByReverse(e.CanvasGra, oneEvent, _beforeDrawCanvasEventLog);   // 刷掉不要的範圍。
                    }
                    else
                    {
                        DrawBrushByPositive(e.CanvasGra, oneEvent, _beforeDrawCanvasEventLog);  // 刷掉不要的範圍。
                    }
                }

                // 描繪外框線。
                lock (e.OpaqueCanvasGra)
                {
                    // The outline is drawn last so the erase step above cannot overwrite it.
                    e.OpaqueCanvasGra.DrawRectangle(_pen, new Rectangle(oneEvent.Start, (Size)oneEvent.End - (Size) oneEvent.Start));   // 描繪新外框。
                }

                // 如果流程結束則解鎖。
                if (isFinish)
                {
                    // Clearing the previous log makes the next drag start with a full reset;
                    // AfterDrawOver is raised on the worker thread with the final log as sender.
                    _beforeDrawCanvasEventLog = null;
                    AfterDrawOver?.Invoke(oneEvent, e);// 描繪結束的自訂事件。
                }
                else
                {
                    // Kept so the next log can be drawn as a change against this one.
                    _beforeDrawCanvasEventLog = oneEvent;
                }
            }
            catch (Exception ex)
            {
                // Errors are written to standard error and swallowed, so one failed draw does not
                // end the drawing thread.
                Console.Error.WriteLine(ex.ToString());
            }
            
        }

        /// <summary>
        /// 多執行緒的畫圖方法，該方法採取均速輸出畫面。
        /// </summary>
        private void DrawCanvasThreadMain()
        {
            // oneEvent keeps its last value between loops and is only replaced when the queue has
            // entries.
            DrawCanvasEventLog oneEvent = null;
            // True only for a tick that took a log out of the queue; a tick with an empty queue
            // draws nothing.
            bool isqueueConsumed = false;
            while (_drawCanvasThreadIsRunning)
            {
                lock (_drawCanvasQueue) //佇列加鎖。
                {
                    if (_drawCanvasQueue.Count != 0)//有資料則取出。
                    {
                        // With CanvasReduceTimes 100 and 5 queued logs, the first 4 are dropped
                        // and the 5th, the newest, is drawn.
                        if (_drawCanvasQueue.Count <= CanvasReduceTimes)
                        {
                            int skipCount = _drawCanvasQueue.Count - 1;
                            for (int i = 0; i < skipCount; i++)
                            {
                                _drawCanvasQueue.Dequeue();
                            }
                            oneEvent = _drawCanvasQueue.Dequeue();
                        }
                        else
                        {
                            // With CanvasReduceTimes 100 and 250 queued logs, 99 are dropped, the
                            // 100th is drawn and 150 remain for later ticks. A value of 1 or less
                            // drops nothing and draws the oldest log each tick.
                            for (int i = 0; i < CanvasReduceTimes - 1; i++)
                            {
                                _drawCanvasQueue.Dequeue();
                            }
                            oneEvent = _drawCanvasQueue.Dequeue();
                        }
                        isqueueConsumed = true;
                    }
                    else
                    {
                        isqueueConsumed = false;
                    }
                }

                //繪圖以及釋出全域kye。
                if (isqueueConsumed)
                {
                    if (oneEvent != null)
                    {
                        // OtherMode is read on every tick, so switching it takes effect on the
                        // next log; in the other mode the handler gets the log as sender and none
                        // of the built-in drawing runs.
                        if (!OtherMode)
                        {
                            DrawCanvas_MultiVersion(oneEvent, new DrawCanvasEventArgs(CanvasGra, OpaqueCanvasGra));
                        }
                        else
                        {
                            OtherModeDrawCanvas?.Invoke(oneEvent, new DrawCanvasEventArgs(CanvasGra, OpaqueCanvasGra));
                        }
                    }
                    isqueueConsumed = false;
                }
                // Waits up to CanvasThreadSleepTime milliseconds, but returns at once when
                // DrawThreadClose clears the loop flag.
                SpinWait.SpinUntil(() => !_drawCanvasThreadIsRunning, CanvasThreadSleepTime);    //畫面刷新率33毫秒約30FPS(一秒30次)，同時也是繪製一次的所花的小時間，33毫秒必定會把一次dequeue的東西繪製完畢
            }
        }
        
    }
}
