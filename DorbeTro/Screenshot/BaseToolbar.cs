/*
 * A user control that, when it loads, fills an inner bordered panel with one child control per
 * value of the enum type behind ButtonType, then lays the children out with the ButtonsArrangement
 * handler or in a single row. In base mode every child copies the size, cursor and back colour of
 * ControlSample. In customize mode each enum value looks up its own sample in ControlSampleList,
 * and a value with no sample gets no child. Each child is named with its enum value's integer, and
 * that name is how ButtonMouseEnter maps a hovered child back to CurrentButtonMouseHover and how
 * ButtonPaint handlers tell children apart. The toolbar's mouse, click and paint events are wired
 * to the panel and children by adding each event's current delegate at load time, so subscribers
 * must attach before the control loads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DorbeTro.Screenshot
{
    //--------------------------------------------------
    // 外觀繪製的自訂義事件處理常式委派
    //--------------------------------------------------

    /// <summary>
    /// 自訂義增減子控制項的事件判別與執行的自訂事件處理常式。
    /// </summary>
    /// <param name="enumTheOne">列舉陣列中目標物件索引。</param>
    /// <param name="ans">執行該事件後的回傳值。</param>
    public delegate void SubControlsConstructionEventHandler(Object enumTheOne, List<bool> ans);

    /// <summary>
    /// 自訂義增減子控制項的佈置的自訂事件處理常式。
    /// </summary>
    /// <param name="subControls">含有所有子控制項的集合物件。</param>
    /// <param name="e">事件引數。</param>
    public delegate void SubControlsArrangementEventHandler(Object subControls, ArrangementEventArgs e);
    #region 事件夾帶的資訊物件
    /// <summary>
    /// 多管理模式用的內容繪製模組排版模式的自訂義事件的事件資料類別。
    /// </summary>
    public class ArrangementEventArgs : EventArgs
    {
        /// <summary>
        /// 初始化 ArrangementEventArgs 類別的新執行個體。
        /// </summary>
        /// <param name="mainControl">主面板。</param>
        public ArrangementEventArgs(Control mainControl)
        {
            // Set by the constructor only; the toolbar passes its inner panel here so an
            // arrangement handler can size or place children against it.
            MainControl = mainControl;
        }
        /// <summary>
        /// 主面板。
        /// </summary>
        public Control MainControl   {   set;    get;    }
    }

    /// <summary>
    /// 多管理模式用的內容繪製模組的自訂義事件的事件資料類別。
    /// </summary>
    public class DrawCanvasEventArgs : EventArgs
    {
        /// <summary>
        /// 初始化 DrawCanvasEventArgs 類別的新執行個體。
        /// </summary>
        /// <param name="canvasGra">一般畫布畫圖物件。</param>
        /// <param name="opaqueCanvasGra">透明畫布畫圖物件。</param>
        public DrawCanvasEventArgs(Graphics canvasGra, Graphics opaqueCanvasGra)
        {
            CanvasGra = canvasGra;
            OpaqueCanvasGra = opaqueCanvasGra;
        }

        /// <summary>
        /// 一般畫布畫圖物件。
        /// </summary>
        public Graphics CanvasGra   {   set; get; }

        /// <summary>
        /// 透明畫布畫圖物件。
        /// </summary>
        public Graphics OpaqueCanvasGra {   set;    get;    }

    }
    #endregion
    //--------------------------------------------------
    // 工具列物件
    //--------------------------------------------------

    /// <summary>
    /// 工具列模式。
    /// </summary>
    internal enum BaseToolbarMode     // 控制項模式
    {
        /// <summary>
        /// Default value (0), so a toolbar built with the single-sample constructor stays in this
        /// mode.
        /// </summary>
        Base,       // 基本模式。
        Customize   // 自訂義模式。
    }

    /// <summary>
    /// 工具列物件。
    /// </summary>
    public class BaseToolbar : UserControl
    {
        /// <summary>
        /// Top offset given to every child in the automatic layout.
        /// </summary>
        internal const int TOOLBAR_VIEW_AND_BUTTON_RANGE = 8;           // 視覺物與工具按鈕的距離。
        /// <summary>
        /// Horizontal gap placed before each child in the automatic layout.
        /// </summary>
        internal const int BUTTON_AND_BUTTON_RANGE = 10;              // 工具按鈕與工具按鈕之間的距離。
        private readonly Panel _toolbarPanel;                   // 工具列外觀物件。
        /// <summary>
        /// The single-sample constructor never assigns this, so it keeps its default, Base; only
        /// the list constructor sets Customize.
        /// </summary>
        private readonly BaseToolbarMode _mode;                    // 控制項的模式。
        /// <summary>
        /// Base-mode constructor: every generated child copies ControlSample, and buttonType only
        /// supplies the enum type whose values are iterated.
        /// </summary>
        public BaseToolbar(Size initSize, Control controlSample, Enum buttonType)
        {
            // Nothing is hovered until ButtonMouseEnter sets this.
            CurrentButtonMouseHover = null;
            // The panel must exist before Size is assigned below, because the Size setter resizes
            // it too.
            _toolbarPanel = new Panel();            // 初始化工具列外觀物件。
            // Children are built on Load rather than here, so ButtonType, the samples and every
            // event can still be set after construction as long as it happens before the control
            // loads.
            Load += ToolbarOnLoad;
            Size = initSize;
            ControlSample = controlSample;  // 初始化按鈕圖樣外觀。
            ButtonType = buttonType;    // 初始化按鈕類型資訊。
        }
        /// <summary>
        /// Customize-mode constructor: each tuple pairs a list of enum values with the sample
        /// control those values should copy.
        /// </summary>
        public BaseToolbar(Size initSize, List<Tuple<List<Enum>, Control>> controlSampleList, Enum buttonType)
        {
            _mode = BaseToolbarMode.Customize;    // 設置控制項模式。
            CurrentButtonMouseHover = null;
            _toolbarPanel = new Panel();            // 初始化工具列外觀物件。
            _toolbarPanel.Paint += Paint;
            Load += ToolbarOnLoad;
            Size = initSize;
            ControlSampleList = controlSampleList;  // 初始化按鈕圖樣外觀。
            ButtonType = buttonType;    // 初始化按鈕類型資訊。
        }

        /// <summary>
        /// 滑鼠碰觸過的按鈕。
        /// </summary>
        public Enum CurrentButtonMouseHover { set;  get;    }

        /// <summary>
        /// 控制項模式。
        /// </summary>
        public Enum ControlMode { get { return _mode; } }

        /// <summary>
        /// 按鈕類型資訊。
        /// </summary>
        public Enum ButtonType  {   set;    get;    }

        /// <summary>
        /// 控制項的大小。
        /// </summary>
        public new Size Size   {
            // Because Size is hidden with new rather than overridden, only an assignment through a
            // BaseToolbar-typed reference also resizes the inner panel.
            set
            {
                base.Size = value;
                _toolbarPanel.Size = value;
            }
            get { return base.Size; }
        }

        /// <summary>
        /// 當啟用基本模式時，紀錄按鈕外觀。
        /// </summary>
        public Control ControlSample   {   set;    get;    }

        /// <summary>
        /// 當啟動自訂義模式時，紀錄按鈕的不同按鈕的外觀。
        /// </summary>
        public List<Tuple<List<Enum>, Control>> ControlSampleList  {   set;    get;    }


        //--------------------------------------------------
        // 滑鼠事件等等有關按鈕的事件
        //--------------------------------------------------

        /// <summary>
        /// 滑鼠左鍵被按下的事件。
        /// </summary>
        public new event MouseEventHandler MouseDown;

        /// <summary>
        /// 滑鼠左鍵被鬆開的事件。
        /// </summary>
        public new event MouseEventHandler MouseUp;

        /// <summary>
        ///  指示工具列上的按鈕被「擊發」。
        /// </summary>
        public new event EventHandler Click;


        //--------------------------------------------------
        // 自訂義事件引動的自訂義修改
        //--------------------------------------------------
        /// <summary>
        /// 描繪背景圖示時，順便描繪自身需要繪製的東西。
        /// </summary>
        public new event PaintEventHandler Paint;


        //--------------------------------------------------
        // 描繪圖示的事件
        //--------------------------------------------------
        /// <summary>
        /// 指定在工具列的按鈕被重繪時執行的事件，屬性為(子的控制項的) Name 為事件路由辨識的索引值。
        /// </summary>
        public event PaintEventHandler ButtonPaint;


        //--------------------------------------------------
        // 按鈕動畫
        //--------------------------------------------------
        /// <summary>
        /// 按鈕選單圖示進入動畫。
        /// </summary>
        public event EventHandler ButtonMouseEnterAfter;

        /// <summary>
        /// 放開按鈕選單圖示進入動畫。
        /// </summary>
        public event EventHandler ButtonMouseLeaveAfter;


        //--------------------------------------------------
        // 對子控制項的操作
        //--------------------------------------------------
        /// <summary>
        /// 自訂義子控制項的佈置方式。
        /// </summary>
        public event SubControlsArrangementEventHandler ButtonsArrangement;

        /// <summary>
        /// 自訂義新增的子控制項時的『過濾器』。
        /// </summary>
        public event SubControlsConstructionEventHandler ConstructionFilter;

        /// <summary>
        /// 釋放 System.ComponentModel.Component 所使用的所有資源。
        /// </summary>
        public new void Dispose()
        {
            // This Dispose hides the inherited one, so it runs only when called through a
            // BaseToolbar-typed reference. Base mode disposes the sample control itself, while
            // customize mode only empties the list and leaves the sample controls undisposed.
            if (_mode == BaseToolbarMode.Base)// 按照模式釋出按鈕外觀物件。
            {
                ControlSample.Dispose();
            }
            else
            {
                ControlSampleList.Clear();
            }

            // 釋出工具按鈕資訊。
            foreach (Control item in _toolbarPanel.Controls.Cast<Control>().ToList())
            {
                // The loop works on a copied list because disposing a child removes it from the
                // panel's Controls collection, which would otherwise change the collection while
                // it is being enumerated.
                item.Dispose();
            }
            _toolbarPanel.Controls.Clear();

            // 釋出工具列外觀物件。
            _toolbarPanel.Dispose();

            //釋出父類別。
            Controls.Clear();
            // Component.Dispose then runs the control's own Dispose(bool) cleanup.
            base.Dispose();
        }

        /// <summary>
        /// 在初始化工具列時，動態地加入按鈕及自訂義佈置方式。
        /// </summary>
        private void ToolbarOnLoad(Object sender, EventArgs e)
        {
            // Runs once on Load: adds the panel, wires events, generates one child per enum value
            // that passes the filter and has a sample, then lays the children out.
            Controls.Add(_toolbarPanel);    // 加入外觀視覺物件。
            _toolbarPanel.Location = new Point(0, 0);  // 設置外觀位置。
            _toolbarPanel.BackColor = MyDefaultBackColor;  // 設置按鈕列的背景顏色。
            _toolbarPanel.BorderStyle = BorderStyle.FixedSingle;  // 設置外觀邊界型態。
            // The += adds the event's delegate as it is at this moment; handlers attached to the
            // toolbar's MouseDown after Load never reach the panel. A null event adds nothing.
            _toolbarPanel.MouseDown += MouseDown;  // 攔截外觀控制項滑鼠下壓事件。
            _toolbarPanel.MouseUp += MouseUp;  // 攔截外觀控制項滑鼠鬆開事件。
            _toolbarPanel.Paint += Paint; // 攔截外觀控制項重繪事件。


            // 新增按鈕。
            foreach (Enum thisEnum in Enum.GetValues(ButtonType.GetType()))
            {
                // Skips values the ConstructionFilter handler rejects; with no handler every value
                // passes.
                if (EnumListCheck(thisEnum))
                {
                    // Base mode uses the one shared sample; customize mode searches the list and
                    // gets null for values that no tuple lists.
                    Control thisSample = _mode == BaseToolbarMode.Base ? ControlSample :
                        SearchWhichOne(thisEnum);
                    if (null != thisSample)
                    {
                        // The child's type is chosen by the sample's exact lowercase type name, so
                        // a sample whose class derives from Button but has another name falls to
                        // the default and becomes a Label.
                        switch (thisSample.GetType().Name.ToLower())
                        {
                            case "button":
                                _toolbarPanel.Controls.Add(new Button());
                                break;
                            case "picturebox":
                                _toolbarPanel.Controls.Add(new PictureBox());
                                break;
                            case "label":
                                _toolbarPanel.Controls.Add(new Label());
                                break;
                            default:
                                _toolbarPanel.Controls.Add(new Label());
                                break;
                        }
                        // Each of the following lines configures the control just added, which is
                        // the last entry in the panel's collection.
                        _toolbarPanel.Controls[_toolbarPanel.Controls.Count - 1].MouseDown += MouseDown;  // 攔截外觀控制項滑鼠下壓事件。
                        _toolbarPanel.Controls[_toolbarPanel.Controls.Count - 1].Click += Click;  // 攔截外觀控制項點擊事件。
                        _toolbarPanel.Controls[_toolbarPanel.Controls.Count - 1].MouseUp += MouseUp;  // 攔截外觀控制項滑鼠鬆開事件。
                        _toolbarPanel.Controls[_toolbarPanel.Controls.Count - 1].Size = thisSample.Size; //設置大小。
                        _toolbarPanel.Controls[_toolbarPanel.Controls.Count - 1].Cursor = thisSample.Cursor; // 設置游標。
                        _toolbarPanel.Controls[_toolbarPanel.Controls.Count - 1].BackColor = thisSample.BackColor; // 設置背景顏色。
                        // The name is the enum value's integer as text, for example "11" for a
                        // value of 11; ButtonMouseEnter and ButtonPaint handlers rely on this to
                        // identify the child.
                        _toolbarPanel.Controls[_toolbarPanel.Controls.Count - 1].Name = Convert.ToInt32(thisEnum).ToString();    // 讓外觀物件依照自訂義的索引值命名。
                        // Like the other wirings, this adds ButtonPaint's handlers as they stand
                        // at Load; the handler's sender is the child, whose Name identifies the
                        // button.
                        _toolbarPanel.Controls[_toolbarPanel.Controls.Count - 1].Paint += ButtonPaint;     // 攔截外觀控制項重繪事件(繪製事件)。
                        _toolbarPanel.Controls[_toolbarPanel.Controls.Count - 1].MouseEnter += ButtonMouseEnter;
                        _toolbarPanel.Controls[_toolbarPanel.Controls.Count - 1].MouseLeave += ButtonMouseLeave;
                        // Repaints the new child so its ButtonPaint handlers run with the copied
                        // size and colour.
                        _toolbarPanel.Controls[_toolbarPanel.Controls.Count - 1].Refresh();     // 刷新畫面。
                    }
                }
            }

            // A custom arrangement handler replaces the built-in layout entirely and receives the
            // panel's child collection as its sender.
            if (ButtonsArrangement != null)  // 確保有自訂義方法。
            {
                ButtonsArrangement(_toolbarPanel.Controls, new ArrangementEventArgs(_toolbarPanel));  // 佈置按鈕位置。
            }
            else  // 自動佈置按鈕大小及位置。
            {
                // Row layout with count starting at 1: with 30-pixel-wide children, lefts are 10,
                // 2*10+30=50 and 3*10+60=90. Each position uses the current child's own width, so
                // the spacing is even only when all children have the same width.
                int count = 1;
                foreach (Control item in _toolbarPanel.Controls)
                {
                    item.Top = TOOLBAR_VIEW_AND_BUTTON_RANGE;
                    item.Left = BUTTON_AND_BUTTON_RANGE * count + item.Width * (count - 1);
                    count++;
                }
            }
            
        }

        /// <summary>
        /// 滑鼠經過帶有按鈕效果的工具按鈕。
        /// </summary>
        private void ButtonMouseEnter(Object sender, EventArgs e)
        {
            // Maps the hovered child back to its enum value by comparing each value's integer text
            // with the child's Name; with duplicate numbers the first match wins, and Find returns
            // null when none matches.
            Enum thisEnum = Enum.GetValues(ButtonType.GetType()).OfType<Enum>().ToList().Find(o => Convert.ToInt32(o).ToString() == ((Control) sender).Name);
            if (null != thisEnum)
            {
                // When no value matches, the previous hover value is left in place.
                CurrentButtonMouseHover = thisEnum;
            }
            // The hook runs after CurrentButtonMouseHover is updated, so it can already read the
            // new value.
            ButtonMouseEnterAfter?.Invoke(sender, e);
            // Repaints the toolbar so paint handlers can draw the hover state from
            // CurrentButtonMouseHover.
            Refresh();
        }

        /// <summary>
        /// 滑鼠離開帶有按鈕效果的工具按鈕。
        /// </summary>
        private void ButtonMouseLeave(Object sender, EventArgs e)
        {
            // Cleared before the hook and the repaint so both see that nothing is hovered.
            CurrentButtonMouseHover = null;
            ButtonMouseLeaveAfter?.Invoke(sender, e);
            Refresh();
        }


        /// <summary>
        /// 判斷當下列舉資訊是否符合目前環境的所需。
        /// </summary>
        /// <param name="enumOne">當下列舉資訊。</param>
        private bool EnumListCheck(Enum enumOne)
        {
            // The filter handler answers by adding to this list. An empty list (no handler, or a
            // handler that adds nothing) accepts the value; otherwise only the first entry counts,
            // so adding false then true still rejects it.
            List<bool> ans = new List<bool>();
            ConstructionFilter?.Invoke(enumOne, ans);
            return ans.Count == 0 || ans[0];
        }

        /// <summary>
        /// 在按鈕模板資訊搜尋指定列舉的外觀資訊。
        /// </summary>
        /// <param name="targetOne">者欲搜尋的列舉資訊。</param>
        private Control SearchWhichOne(Enum targetOne)
        {
            // Returns the sample of the first tuple whose value list contains the target; boxed
            // enum values compare by type and value. The result is null when no tuple lists the
            // target.
            return ControlSampleList.Find(o => o.Item1.Contains(targetOne))?.Item2;
        }
        // 預設的穿透色。
        private static readonly Color MyDefaultBackColor = Color.White;
    }
}
