/*
 * Runs a screenshot editor as a borderless main form that shows the image, plus five borderless
 * top-most sub forms of the same size and place stacked over it. One is a nearly invisible input
 * layer that holds the edit controls as hit targets. One is a canvas layer that repaints the
 * background with all edits. One is a text layer for the input box and shape previews. Two are
 * helper layers the multithreaded canvas draws on. Each edit becomes a control keyed by its hash
 * code and an entry on the undo stack; undo moves entries to the redo stack, a new edit empties
 * it, and painting replays the undo stack to decide what is drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DorbeTro.Screenshot;

namespace DorbeTro
{
    ///<summary>
    /// 截圖編輯表單
    ///</summary>
    public class EditorForm : Form
    {
        /// <summary>
        /// 編輯按鈕發生改變時需要更新工具列的事件使用的代理事件
        /// </summary>
        public delegate void EditToolbarNeedRefreshHandler(object sender, EventArgs e);

        #region 常數

        //顏色//
        /// <summary>
        /// 座標選取邊框顏色設定
        /// </summary>
        private static readonly Color TargetModeControlBorderColor = Color.FromArgb(201, 201, 201);

        /// <summary>
        /// 座標選取繪圖範圍框顏色設定
        /// </summary>
        private static readonly Color TargetModeSelectDrawBorderColor = Color.FromArgb(255, 183, 147);

        //性質//
        /// <summary>
        /// 自由繪圖二次貝氏曲線的最少的點位數量
        /// </summary>
        private const int MIN_CURVE_POINTS_FOR_FREE_MODE = 5;

        /// <summary>
        /// 自由繪圖佇列的點位數量上限
        /// </summary>
        private const int POINT_QUEUE_MAX_LENGTH = 20; //=> 自由繪圖筆刷頭尾相接的持續距離最多為19<POINT_QUEUE_MAX_LENGTH>，超過這個範圍別的點位會被彈出佇列

        /// <summary>
        /// 文字框呼叫物件使用的字體大小
        /// </summary>
        private const int DRAW_WORD_TEXTBOX_SMALL_FONT_SIZE = 20;
        /// <summary>
        /// GetFont builds pixel-sized fonts from these three sizes, and GetPenThicknessDegree maps
        /// a label's Font.Size back by exact equality with them, so a font of any other size comes
        /// back as Small; changing a value changes both directions together.
        /// </summary>
        private const int DRAW_WORD_TEXTBOX_MEDIUM_FONT_SIZE = 40;
        private const int DRAW_WORD_TEXTBOX_LARGE_FONT_SIZE = 60;

        /// <summary>
        /// 像素化工具使用的最下採樣範圍
        /// </summary>
        private const int SAMPLE_MIN_RANGE = 5;

        /// <summary>
        /// 座標工具位置參考框的寬度
        /// </summary>
        private const int TARGET_MODE_CONTROL_BORDER_SIZE = 3;

        /// <summary>
        /// 座標工具的移動敏感區間
        /// </summary>
        private const int TARGET_MODE_CONTROL_MOVE_SENSITIVITY = 1;

        /// <summary>
        /// 座標工具繪圖範圍邊框寬度
        /// </summary>
        private const int TARGET_MODE_DRAW_FRAME_BORDER_SIZE = 1;

        /// <summary>
        /// 受像素化工具影響的粒子區塊方格邊長長度
        /// </summary>
        private const int PIXELATED_IMAGE_CELL_SIZE = 10;

        /// <summary>
        /// 讓文字Label收放且不影響Layout的設定值
        /// </summary>
        private const TextFormatFlags LIKE_TEXTBOX_SETTING = TextFormatFlags.NoClipping | TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding;

        //表單//
        /// <summary>
        /// 這個enum用來指示當下不同編輯子表單的型態
        /// </summary>
        private enum SubEditFormType
        {
            /// <summary>
            /// FormOnLoad writes each sub form's number here into its Name, and SubFormOnLoad
            /// parses the Name back to this enum to choose how to build that layer, so the numbers
            /// must stay distinct.
            /// </summary>
            DrawForm=0, //繪圖表單[透明度:0.01、無邊框、控制]
            TextForm=1, //文字表單[透明度:1、無邊框]
            CanvasForm=2, //畫布表單[透明度:1、無邊框]
            TSAForm=3, //編輯工具助手表單[透明度:0.2、無邊框、不存正式行列]
            TSAOForm=4, //編輯工具助手不透明表單[透明度:1、無邊框]
        }

        #endregion

        #region 變數
        /// <summary>
        /// 此截圖使用者接口的尺寸
        /// </summary>
        private Size _initSize;

        /// <summary>
        /// 此截圖使用者接口的位置
        /// </summary>
        private Point _initLocation;

        /// <summary>
        /// 此截圖使用者接口所need編輯的圖片
        /// </summary>
        private Bitmap _image;

        /// <summary>
        /// 文字框描繪時要基於固定的圖片尺寸
        /// </summary>
        private Size _fixedDrawWordTextBoxSize;

        /// <summary>
        /// TextRendererBox描繪時要基於固定的圖片尺寸
        /// </summary>
        private Point _fixedTextRendererBoxSize;

        /// <summary>
        /// 螢幕截圖游標圖形復刻
        /// </summary>
        private readonly Cursor _screenshotCursor;

        /// <summary>
        /// 編輯行為堆疊區塊
        /// </summary>
        private readonly SpecialStack<ScreenshotEditEventLog> _baseStack;

        /// <summary>
        /// 編輯行為復原記錄檔堆疊區塊
        /// </summary>
        private readonly SpecialStack<ScreenshotEditEventLog> _preStack;

        /// <summary>
        /// 是否正在繪圖中
        /// </summary>
        private bool _isDraw;

        /// <summary>
        /// 用來描繪站存畫布的畫筆組件
        /// </summary>
        private Graphics _gra;

        /// <summary>
        /// 用在二次貝氏曲線描繪方案重疊出較滑順的弧線設定的佇列
        /// </summary>
        private readonly Queue<Point> _pointQueue;

        /// <summary>
        /// 自由工具最小矩形區設定值
        /// </summary>
        private MinRectangle? _freeModeMinRectangle;

        /// <summary>
        /// 編輯畫布的點陣圖記錄
        /// </summary>
        private Bitmap _canvasBitmap;

        /// <summary>
        /// 編輯畫布的圖形處理請求
        /// </summary>
        private Graphics _canvas;

        /// <summary>
        /// 文字編輯時跟隨其游標位置的提示範圍
        /// </summary>
        private Size _textBoxMaxSize;

        /// <summary>
        /// 編輯中繪圖類字符的宣告內容
        /// </summary>
        private DrawShape _suitModeDrawShape;

        /// <summary>
        /// 專門繪製自由工具、範圍類工具、像素化需要的繪圖區域
        /// </summary>
        private Graphics _suitGra;

        /// <summary>
        /// 環境模式存放當下選到的物件清單
        /// </summary>
        private readonly List<Control> _selectedControls;

        /// <summary>
        /// 偵測是否按下鍵盤的LctrlFlagdown
        /// </summary>
        private bool _hotkeyLCtrlFlag;
        
        /// <summary>
        /// 座標處理工佐所需的拖移物件類
        /// </summary>
        private ControlDragMove _targetModeCDM;

        /// <summary>
        /// 經過像素化之後的點陣圖
        /// </summary>
        private Bitmap _pixelatedImage;

        /// <summary>
        /// 繪圖緩慢吞吐的多緒控制器
        /// </summary>
        private readonly MultithreadCanvas _multithreadCanvas;

        /// <summary>
        /// 像素化多緒製作中介
        /// </summary>
        private Thread _pixelatedImageMakerThread;

        /// <summary>
        /// 繪圖子表單
        /// </summary>
        private readonly Form _drawForm;

        /// <summary>
        /// 畫布子表單
        /// </summary>
        private readonly Form _canvasForm;

        /// <summary>
        /// 文字子表單
        /// </summary>
        private readonly Form _textForm;

        /// <summary>
        /// 編輯工具助手子表單
        /// </summary>
        private readonly Form _TSAForm;

        /// <summary>
        /// 編輯工具助手不透明子表單
        /// </summary>
        private readonly Form _TSAOForm;

        /// <summary>
        /// 背景圖片
        /// </summary>
        private readonly PictureBox _backgroundPictureBox;

        /// <summary>
        /// 編輯物件清單(以HashCode為索引)
        /// </summary>
        private readonly Dictionary<int, Control> _lensControlBoxs;

        /// <summary>
        /// 編輯文字用輸入框
        /// </summary>
        private readonly TranparentTextBox _drawTextBox;

        /// <summary>
        /// 正在編輯中的文字Label
        /// </summary>
        private Label _drawTextModeEditLabel;

        /// <summary>
        /// 範圍類工具繪圖緩衝圖片
        /// </summary>
        private PictureBox _suitCanvasPictureBox;

        /// <summary>
        /// 編輯按鈕發生改變時需要更新工具列的事件
        /// </summary>
        public EditToolbarNeedRefreshHandler EditToolbarNeedRefreshEvent;

        /// <summary>
        /// 表單元件容器
        /// </summary>
        private System.ComponentModel.IContainer components;
        #endregion

        #region 建構子
        /// <summary>
        /// 截圖編輯表單建構子
        /// </summary>
        /// <param name="editFormLocation">表單位置</param>
        /// <param name="editFormSize">表單尺寸</param>
        public EditorForm(Point editFormLocation, Size editFormSize)
        {
            // Every Push and Pop on the undo stack raises afterLengthChange while
            // IsLengthChangeDoAction is true; ReSynthesisCanvas turns it off while it replays the
            // stack, so its temporary pops and pushes raise nothing.
            this._baseStack = new SpecialStack<ScreenshotEditEventLog>() { IsLengthChangeDoAction = true };
            // prePushAction is raised only by Push(item, true), which every new edit uses. It runs
            // before the item lands, so redo history is emptied, and its added controls disposed,
            // before the new entry is on the stack. CancelRevert pushes back with the plain
            // overload, so redoing one step keeps the rest of the redo history.
            this._baseStack.prePushAction += (object sender, EventArgs e) =>
            {
                this.PreStackClear();
            };
            this._baseStack.afterLengthChange += (object sender, EventArgs e) =>
            {
                // The event carries no data and a fresh object as sender; CanRevert exposes
                // whether anything is left to undo.
                this.BaseStackChangeEvent?.Invoke(new object(), new EventArgs());
            };
            // The redo stack gets no prePushAction handler; its only change events feed
            // PreStackChangeEvent, paired with CanCancelRevert.
            this._preStack = new SpecialStack<ScreenshotEditEventLog>() { IsLengthChangeDoAction = true };
            this._preStack.afterLengthChange += (object sender, EventArgs e) =>
            {
                this.PreStackChangeEvent?.Invoke(new object(), new EventArgs());
            };
            this._isDraw = false;
            this._pointQueue = new Queue<Point>();
            this._lensControlBoxs = new Dictionary<int, Control>();
            this._suitModeDrawShape = new DrawShape(new Point(0, 0), new Point(0, 0));
            this._selectedControls = new List<Control>();
            this._hotkeyLCtrlFlag = false;
            // The drag helper starts with an empty Index list; in target mode Index is kept
            // parallel to _selectedControls, holding each selected control's location from before
            // the current drag.
            this._targetModeCDM = new ControlDragMove(new Point(0, 0), new Point(0, 0), new List<Point>(), false);
            this._multithreadCanvas = new MultithreadCanvas();
            // Padding added to measured text sizes: 2 pixels of width and 6 of height, so a
            // measured 100x20 text gives a 102x26 box. TextBoxReSize uses the same pair.
            this._fixedDrawWordTextBoxSize = new Size(2, 6);
            // Labels are drawn onto the canvas inset by this offset: the text rectangle starts 2
            // pixels right of and below the label and is 2 pixels smaller each way.
            this._fixedTextRendererBoxSize = new Point(2, 2);
            // The cursor for the shape and pixelate tools is built from an icon handle made from
            // the bitmap; Dispose releases the cursor.
            this._screenshotCursor = new Cursor(Icons.BitmapOfIcCoordinateN.GetHicon());
            // The five layers are top-most and kept off the taskbar; their borders, size, place
            // and content are set in SubFormOnLoad when each is first shown.
            this._drawForm = new Form { TopMost = true, ShowInTaskbar = false };
            this._textForm = new Form { TopMost = true, ShowInTaskbar = false };
            this._canvasForm = new Form { TopMost = true, ShowInTaskbar = false };
            this._TSAForm = new Form { TopMost = true, ShowInTaskbar = false };
            this._TSAOForm = new Form { TopMost = true, ShowInTaskbar = false };
            this._backgroundPictureBox = new PictureBox();
            // The input box is the visible half of a pair: it sits on the text layer while its
            // twin textBoxControl sits on the input layer, and the wrapper keeps their size, place
            // and font equal.
            this._drawTextBox = new TranparentTextBox();
            this._drawTextBox.KeyDown += (object sender, KeyEventArgs e) =>
            {
                // Escape hides and clears the box without committing, and leaves a label being
                // edited as it was. The next TextModeNewActionSave then finds empty text and no
                // edit label, and changes nothing.
                if (e.KeyCode == Keys.Escape)
                {
                    this._drawTextModeEditLabel = null;
                    this._drawTextBox.Hide();
                    this._drawTextBox.Clear();
                    this._drawForm.Focus();
                }
            };
            this._initSize = editFormSize;
            this._initLocation = editFormLocation;
            // Revert is the starting mode. No case in ChangeMode, the input layer's mouse and key
            // handlers or the canvas paint handler handles it, so no tool reacts and the canvas
            // layer paints nothing until EditbuttonMode changes.
            this.EditbuttonMode = ScreenshotEditButtonType.Revert;
            // Shape, text and free drawing all start with the Small size and the first wheel
            // colour.
            this.DrawSuitValue = new ScreenshotEditSuitType(new ScreenshotEditPenType(ScreenshotEditButtonTwoLvTwoType.Small, ScreenshotEditColorWheelType.Color1), ScreenshotEditButtonTwoLvOneType.Rectangle);
            this.DrawTextValue = new ScreenshotEditPenType(ScreenshotEditButtonTwoLvTwoType.Small, ScreenshotEditColorWheelType.Color1);
            this.DrawFreeValue = new ScreenshotEditPenType(ScreenshotEditButtonTwoLvTwoType.Small, ScreenshotEditColorWheelType.Color1);
            // The colour table has to exist before anything calls GetColor, which looks colours up
            // in it by wheel number.
            this.InitDicColorWheel();
            // This overriding Hide also hides the five layers, which have not been shown yet.
            this.Hide();
            // Load fires on the first Show; FormOnLoad then sets the bounds and wires the layers'
            // Load handlers, which is why Show shows this form before the layers.
            this.Load += this.FormOnLoad;
            // InitializeComponent sets a client size of 800x450, which FormOnLoad replaces with
            // the size passed to the constructor.
            this.InitializeComponent();
        }

        /// <summary>
        /// 表單元件初始化
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Text = "EditorForm";
        }
        #endregion

        #region 基礎實作參數
        /// <summary>
        /// 當下用戶在使用的編輯控制板鈕類型
        /// </summary>
        public ScreenshotEditButtonType EditbuttonMode { get; set; }

        /// <summary>
        /// 編輯控制板上，畫筆模式的畫筆規格(筆色與筆刷類型)
        /// </summary>
        public ScreenshotEditSuitType DrawSuitValue { get; set; }

        /// <summary>
        /// 編輯控制板上，畫文字模式的規格(文字筆色與文字大小)
        /// </summary>
        private ScreenshotEditPenType _drawTextValue;
        /// <summary>
        /// A new text style takes effect at once only while the input box is visible. The box is
        /// refitted to its text in the new font, never smaller than the fixed sample string, and
        /// the colour change and refocus are posted to the UI thread. Either way, the next text
        /// placement reads the stored value.
        /// </summary>
        public ScreenshotEditPenType DrawTextValue
        {
            get { return this._drawTextValue; }
            set
            {
                this._drawTextValue = value;
                if (this._drawTextBox != null && this._drawTextBox.Visible)
                {
                    this._drawTextBox.Font = this.GetFont(this._drawTextValue.PenThicknessDegree);
                    // The fixed sample string sets the minimum box size for the current font, so
                    // an empty or short text still gets a clickable box.
                    Size initSize = TextRenderer.MeasureText("預設文字框寬度", this._drawTextBox.Font);
                    Size needSize = TextRenderer.MeasureText(this._drawTextBox.Text, this._drawTextBox.Font);
                    needSize.Width = Math.Max(needSize.Width, initSize.Width);
                    needSize.Height = Math.Max(needSize.Height, initSize.Height);
                    // Example: text measuring 150x24 against a sample of 120x24 keeps 150x24, and
                    // the 2x6 padding makes it 152x30.
                    this._drawTextBox.Size = needSize + this._fixedDrawWordTextBoxSize;
                    try
                    {
                        // BeginInvoke throws when the form has no window handle yet; the empty
                        // catch lets the setter finish anyway, losing only the deferred colour and
                        // focus.
                        this.BeginInvoke((MethodInvoker)(() => {
                            this._drawTextBox.ForeColor = this.GetColor(this._drawTextValue.PenColor);
                            this._drawTextBox.Refresh();
                            this._drawTextBox.Focus();
                        }));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 編輯控制板上，畫筆模式的規格(筆色與筆刷類型)
        /// </summary>
        public ScreenshotEditPenType DrawFreeValue { get; set; }

        /// <summary>
        /// 可用色輪號碼轉換類物件
        /// </summary>
        public Dictionary<int, Color> DicColorWheel { get; set; }
        #endregion

        #region 衍生物件為訪問特定狀態使用的物件與其代理

        /// <summary>
        /// 可否進行退動作檢驗值回應
        /// </summary>
        public bool CanRevert
        {
            get
            {
                // True while at least one edit can be undone.
                return this._baseStack.Count > 0;
            }
        }

        /// <summary>
        /// 可否進行復動作檢驗值回應
        /// </summary>
        public bool CanCancelRevert
        {
            get
            {
                // True while at least one undone edit can be redone.
                return this._preStack.Count > 0;
            }
        }

        /// <summary>
        /// 控制圖片尺寸會自動的吻合使用者介面尺寸改動
        /// </summary>
        public new Size Size
        {
            // These hiding properties keep the background picture box as large as the form, but
            // only for assignments made through an EditorForm reference; setting Size through a
            // Form or Control reference leaves the picture box as it was.
            get { return base.Size; }
            set
            {
                base.Size = value;
                this._backgroundPictureBox.Size = value;
            }
        }
        /// <summary>
        /// 控制圖片尺寸會自動的吻合使用者介面尺寸改動
        /// </summary>
        public new int Width
        {
            get { return base.Width; }
            set
            {
                base.Width = value;
                this._backgroundPictureBox.Width = value;
            }
        }
        /// <summary>
        /// 控制圖片尺寸會自動的吻合使用者介面尺寸改動
        /// </summary>
        public new int Height
        {
            get { return base.Height; }
            set
            {
                base.Height = value;
                this._backgroundPictureBox.Height = value;
            }
        }


        /// <summary>
        /// 於目標上螢幕截圖編輯表單最上層
        /// </summary>
        public new bool TopMost
        {
            // Setting TopMost through an EditorForm reference carries the value to all five layers
            // and then raises TopMostSettingEvent with the boxed bool as sender.
            get { return base.TopMost; }
            set
            {
                base.TopMost = value;

                this._canvasForm.TopMost = value;
                this._TSAOForm.TopMost = value;
                this._TSAForm.TopMost = value;
                this._textForm.TopMost = value;
                this._drawForm.TopMost = value;
                this.TopMostSettingEvent?.Invoke(value, new EventArgs());
            }
        }

        /// <summary>
        /// 防止背景圖在取得時能依畫面為標準修改
        /// </summary>
        public Bitmap MyBackgroundImage
        {
            // Each read builds a new bitmap of the background with all committed edits, which the
            // caller owns.
            get
            {
                return this.FinishEditRedrawVersion();
            }
            // The setter keeps its own clone of the given bitmap, so later changes to the caller's
            // bitmap do not reach the editor; a null value throws on Clone.
            set
            {
                this._image = (Bitmap)value.Clone();
                if (this._backgroundPictureBox != null)
                {
                    // The background picture box shows the clone, and ReSynthesisCanvas also draws
                    // that same Image under every repaint of the canvas layer, so it has to be set
                    // before the layers first paint.
                    this._backgroundPictureBox.Image = this._image;
                    this._backgroundPictureBox.Refresh();

                    // The pixelated copy of the whole image is made off the UI thread, from yet
                    // another copy of the image, taken here so that the thread never touches the
                    // bitmap that the UI thread paints. Until it is ready, _pixelatedImage is null
                    // and SynthesisPixelatedCanvas pixelates pieces on demand.
                    Bitmap temp = new Bitmap(this._image);
                    // Close joins the latest of these threads before the layers close.
                    this._pixelatedImageMakerThread = new Thread(() =>
                    {
                        this._pixelatedImage = this.CreatePixelatedImage(temp, EditorForm.PIXELATED_IMAGE_CELL_SIZE);
                        // Once the whole-image version exists, repainting the canvas layer lets
                        // pixelated regions be cut from it, no longer pixelated piece by piece.
                        AfterCreatePixelatedImage ac = () => { this._canvasForm.Refresh(); };
                        try
                        {
                            // BeginInvoke posts the refresh to the UI thread without waiting for
                            // it, so Close can join this thread. It throws if the form has already
                            // closed.
                            this.BeginInvoke(ac);
                        }
                        catch (Exception)
                        {
                            //畫面關閉後呼叫目標已不存在會拋出例外，故忽略
                        }
                    });
                    this._pixelatedImageMakerThread.Start();
                }
            }
        }

        #endregion

        #region 表單實作產生區結構
        /// <summary>
        /// 編輯表單支援行為類方法<隱藏表單>
        /// </summary>
        public new void Hide()
        {
            // Each layer hides with the main form, so the stack of windows disappears as one when
            // hidden through an EditorForm reference.
            base.Hide();
            this._drawForm.Hide();
            this._canvasForm.Hide();
            this._textForm.Hide();
            this._TSAForm.Hide();
            this._TSAOForm.Hide();
        }

        /// <summary>
        /// 編輯表單支援行為類方法<顯示表單>
        /// </summary>
        public new void Show()
        {
            // The main form is shown first so that FormOnLoad wires each layer's Load handler
            // before the layer's first Show raises it. The layers then load in this order, so the
            // opaque helper layer is set up last.
            base.Show();
            this._drawForm.Show();
            this._canvasForm.Show();
            this._textForm.Show();
            this._TSAForm.Show();
            this._TSAOForm.Show();
        }

        /// <summary>
        /// 編輯表單支援行為類方法<把焦點移置該表單>
        /// </summary>
        public new void Focus()
        {
            // Focus goes to the input layer, which owns the key handlers and the twin text box,
            // and not to this form.
            this._drawForm.Focus();
        }

        /// <summary>
        /// 編輯表單支援行為類方法<關閉表單>
        /// </summary>
        public new void Close()
        {
            // DrawThreadClose is called first, while the layers it was given Graphics for are
            // still open.
            this._multithreadCanvas.DrawThreadClose();
            // The pixelation thread is joined before the sub forms close, so that it posts its
            // refresh while they are open.
            if(this._pixelatedImageMakerThread != null && this._pixelatedImageMakerThread.IsAlive) { this._pixelatedImageMakerThread.Join(); }
            // The layers close after both background threads are dealt with, and this form closes
            // last.
            this._drawForm.Close();
            this._canvasForm.Close();
            this._textForm.Close();
            this._TSAForm.Close();
            this._TSAOForm.Close();
            base.Close();
        }

        /// <summary>
        /// 編輯表單支援行為類方法<移除所有表單相關資源>
        /// </summary>
        public new void Dispose()
        {
            // Dispose through an EditorForm reference also disposes the layers, the background
            // picture box and the shared cursor before the form itself.
            this._drawForm.Dispose();
            this._canvasForm.Dispose();
            this._textForm.Dispose();
            this._TSAForm.Dispose();
            this._TSAOForm.Dispose();
            this._backgroundPictureBox.Dispose();
            this._screenshotCursor.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// 釋放資源
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The usual designer override: it disposes the component container made in
            // InitializeComponent, then the form.
            if (disposing && (components != null)) { components.Dispose(); }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 編輯表單普通行為類方法<切換模式>
        /// </summary>
        public void ChangeMode()
        {
            // Any pending text is committed first, so switching tools never drops typed text; this
            // may push an edit and so empty the redo history. Then the input box hides and any
            // target selection clears.
            this.TextModeNewActionSave();
            this._drawTextBox.Hide();
            this.TargetModeClear();
            // Visibility on the input layer decides which edit controls can be clicked, since that
            // layer is nearly invisible and the visible picture comes from the canvas layer. The
            // shape, free and pixelate tools hide them all, the text tool shows only labels for
            // re-editing, and the target tool shows every control for selecting and moving.
            switch (this.EditbuttonMode)
            {
                case ScreenshotEditButtonType.DrawSuit:
                    foreach (int key in this._lensControlBoxs.Keys)
                    {
                        this._lensControlBoxs[key].Hide();
                    }
                    this._drawForm.Cursor = this._screenshotCursor;
                    break;
                case ScreenshotEditButtonType.DrawText:
                    foreach (int key in this._lensControlBoxs.Keys)
                    {
                        // The type test is by exact class name, so only plain Label controls count
                        // as text; drawing and pixelate regions are PictureBox controls and stay
                        // hidden.
                        if (this._lensControlBoxs[key].GetType().Name.ToLower() == "label")
                        {
                            this._lensControlBoxs[key].Show();
                            this._lensControlBoxs[key].Cursor = Cursors.IBeam;
                        }
                        else
                        {
                            this._lensControlBoxs[key].Hide();
                        }
                    }
                    this._drawForm.Cursor = Cursors.IBeam;
                    break;
                case ScreenshotEditButtonType.DrawFree:
                    foreach (int key in this._lensControlBoxs.Keys)
                    {
                        this._lensControlBoxs[key].Hide();
                    }
                    this._drawForm.Cursor = Cursors.Arrow;
                    break;
                // Target mode shows picture regions too, with the border NewActionSave gave them,
                // and gives labels a hand cursor in place of the text cursor from text mode.
                case ScreenshotEditButtonType.Target:
                    foreach (int key in this._lensControlBoxs.Keys)
                    {
                        this._lensControlBoxs[key].Show();
                        if (this._lensControlBoxs[key].GetType().Name.ToLower() == "label")
                        {
                            this._lensControlBoxs[key].Cursor = Cursors.Hand;
                        }
                    }
                    this._drawForm.Cursor = Cursors.Arrow;
                    break;
                case ScreenshotEditButtonType.Pixelate:
                    foreach (int key in this._lensControlBoxs.Keys)
                    {
                        this._lensControlBoxs[key].Hide();
                    }
                    this._drawForm.Cursor = this._screenshotCursor;
                    break;
            }
        }

        /// <summary>
        /// 編輯表單普通行為類方法<還原編輯動作>
        /// </summary>
        public void Revert()
        {
            //找出需要還原的動作
            this.ChangeMode();
            // ChangeMode, called just before, may itself commit typed text as a new entry, so an
            // undo while text is pending removes that text first. An empty stack then does
            // nothing.
            if (this._baseStack.Count == 0)
            {
                return;
            }
            // The popped entry is changed in place so it holds what a redo needs, then moves to
            // the redo stack.
            ScreenshotEditEventLog sel = this._baseStack.Pop();
            Control tControl;
            switch (sel.ActionType)
            {
                // Undoing an add takes the controls off the input layer but keeps them in
                // _lensControlBoxs; the canvas stops drawing them because ReSynthesisCanvas no
                // longer finds the entry on the undo stack. Their child indexes are saved in
                // SetData so CancelRevert can put them back at the same depth.
                case ScreenshotEditActionType.Add:
                    List<int> childIndexes = new List<int>();
                    foreach (var key in sel.Keys)
                    {
                        tControl = this._lensControlBoxs[key];
                        childIndexes.Add(this._drawForm.Controls.GetChildIndex(tControl));
                        this._drawForm.Controls.Remove(tControl);
                    }
                    sel.SetData = childIndexes;
                    break;
                case ScreenshotEditActionType.Del:
                    switch (sel.ButtonMode)
                    {
                        // A target-mode delete saved one child index per key, in key order, when
                        // NewActionSave removed the controls; each control is put back at its
                        // saved index. Example: keys [a, b] with indexes [3, 5] put a at 3, then b
                        // at 5.
                        case ScreenshotEditButtonType.Target:
                            int stepRemove = 0;
                            foreach (var key in sel.Keys)
                            {
                                tControl = this._lensControlBoxs[key];
                                this._drawForm.Controls.Add(tControl);
                                this._drawForm.Controls.SetChildIndex(tControl, ((List<int>)sel.SetData)[stepRemove]); //還原原本的疊放順序
                                stepRemove++;
                            }
                            break;
                        // A text delete, made by emptying a label, has a single key and a single
                        // int index in SetData.
                        case ScreenshotEditButtonType.DrawText:
                            tControl = this._lensControlBoxs[sel.Keys[0]];
                            this._drawForm.Controls.Add(tControl);
                            this._drawForm.Controls.SetChildIndex(tControl, (int)sel.SetData); //還原原本的疊放順序
                            break;
                    }
                    break;
                // Edit entries store the other text: the label gets the stored text and the entry
                // keeps the text it replaced. Example: label "B" with stored "A" becomes "A", and
                // the entry then holds "B", ready for redo.
                case ScreenshotEditActionType.Edit:
                    tControl = this._lensControlBoxs[sel.Keys[0]];
                    string preText = tControl.Text;
                    tControl.Text = (string)sel.SetData;
                    sel.SetData = preText;
                    break;
                // Move entries hold one location per key, in key order; each control goes back
                // there, and its current location is kept for redo. The selection and Index were
                // already cleared by ChangeMode.
                case ScreenshotEditActionType.Mov:
                    List<Point> ps = (List<Point>)sel.SetData;
                    List<Point> preStackPs = new List<Point>();
                    int stepLocation = 0;
                    foreach (var key in sel.Keys)
                    {
                        tControl = this._lensControlBoxs[key];
                        preStackPs.Add(tControl.Location);
                        tControl.Location = ps[stepLocation];
                        stepLocation++;
                    }
                    sel.SetData = preStackPs;
                    break;
            }
            // The plain Push raises PreStackChangeEvent but not prePushAction.
            this._preStack.Push(sel);
            // Both the input layer and the canvas repaint; what the canvas draws follows the
            // stack, not whether a control is on the layer.
            this._drawForm.Refresh();
            this.CanvasRefresh();
        }

        /// <summary>
        /// 編輯表單普通行為類方法<動作編輯重作>
        /// </summary>
        public void CancelRevert()
        {
            //取得需要重新做的動作
            this.ChangeMode();
            // As in Revert, ChangeMode may have just committed pending text; that push emptied the
            // redo stack through prePushAction, so in that case this check finds nothing to redo.
            if(this._preStack.Count == 0)
            {
                return;
            }
            ScreenshotEditEventLog sel = this._preStack.Pop();
            Control tControl;
            switch (sel.ActionType)
            {
                // Redoing an add puts the controls back at the child indexes Revert saved in
                // SetData; SetData is left as it is.
                case ScreenshotEditActionType.Add:
                    List<int>  childIndexes = (List<int>)sel.SetData;
                    int stepRemove = 0;
                    foreach(var key in sel.Keys) {
                        tControl = this._lensControlBoxs[key];
                        this._drawForm.Controls.Add(tControl);
                        this._drawForm.Controls.SetChildIndex(tControl, childIndexes[stepRemove]); //還原原本的疊放順序
                        stepRemove++;
                    }
                    break;
                // Redoing a delete only removes the controls from the layer; SetData keeps the
                // child indexes from the first delete, so a later Revert can restore them.
                case ScreenshotEditActionType.Del:
                    foreach (var key in sel.Keys)
                    {
                        tControl = this._lensControlBoxs[key];
                        //在refresh時會做清除當前畫面上的eventcontrol清單，只要從form中unload掉，之後更新畫面就不會出現
                        this._drawForm.Controls.Remove(tControl);
                    }
                    break;
                // Edit and move redo swap values exactly as in Revert, so each undo and redo flips
                // what the entry stores.
                case ScreenshotEditActionType.Edit:
                    tControl = this._lensControlBoxs[sel.Keys[0]];
                    string preText = tControl.Text;
                    tControl.Text = (string)sel.SetData;
                    sel.SetData = preText;
                    break;
                case ScreenshotEditActionType.Mov:
                    List<Point> ps = (List<Point>)sel.SetData;
                    List<Point> preStackPs = new List<Point>();
                    int stepLocation = 0;
                    foreach (var key in sel.Keys)
                    {
                        tControl = this._lensControlBoxs[key];
                        preStackPs.Add(tControl.Location);
                        tControl.Location = ps[stepLocation];
                        stepLocation++;
                    }
                    sel.SetData = preStackPs;
                    break;
            }
            // The plain Push skips prePushAction, so the rest of the redo stack survives this
            // redo.
            this._baseStack.Push(sel);
            this._drawForm.Refresh();
            this.CanvasRefresh();
        }

        /// <summary>
        /// 編輯表單普通行為類方法<編輯類行為檢查，監控更動>
        /// </summary>
        public new event MouseEventHandler MouseUp;

        /// <summary>
        /// 編輯表單普通行為類方法<編輯類行為檢查，監控更動>
        /// </summary>
        public new event KeyPressEventHandler KeyPress;

        /// <summary>
        /// 編輯表單普通行為類方法<編輯類行為檢查，監控更動>
        /// </summary>
        public new event MouseEventHandler MouseDown;

        /// <summary>
        /// 編輯表單普通行為類方法<編輯類行為檢查，監控更動>
        /// </summary>
        public event EventHandler BaseStackChangeEvent;

        /// <summary>
        /// 編輯表單普通行為類方法<編輯類行為檢查，監控更動>
        /// </summary>
        public event EventHandler PreStackChangeEvent;

        /// <summary>
        /// 編輯表單普通行為類方法<Topmost Setting檢查，監控更動>
        /// </summary>
        public event EventHandler TopMostSettingEvent;

        /// <summary>
        /// 初始化編輯子表單，用來創造出最上面的視覺段差
        /// </summary>
        private void FormOnLoad(object sender, EventArgs e)
        {
            // The bounds come from the constructor arguments; the hiding Size property also sizes
            // the background picture box to match.
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.Location = this._initLocation;
            this.Size = this._initSize;

            //可逐筆修改加入的控制項需求設定//
            this.Controls.Add(this._backgroundPictureBox);

            // set background property
            this._backgroundPictureBox.Location = new Point(0, 0);
            // The background picture box paints its image at the origin.
            this._backgroundPictureBox.Paint += this.BackgroundOnPaint;
            this._backgroundPictureBox.CreateGraphics();


            /// 繪圖表單名稱規劃
            this._drawForm.Load += this.SubFormOnLoad;
            // The enum number in the Name tells SubFormOnLoad which layer it is handling.
            this._drawForm.Name = Convert.ToInt32(SubEditFormType.DrawForm).ToString();

            /// 畫布表單名稱規劃
            this._canvasForm.Load += this.SubFormOnLoad;
            this._canvasForm.Name = Convert.ToInt32(SubEditFormType.CanvasForm).ToString();
            
            /// 文字表單名稱規劃
            this._textForm.Load += this.SubFormOnLoad;
            this._textForm.Name = Convert.ToInt32(SubEditFormType.TextForm).ToString();

            /// 編輯工具輔助表單名稱規劃
            this._TSAForm.Load += this.SubFormOnLoad;
            this._TSAForm.Name = Convert.ToInt32(SubEditFormType.TSAForm).ToString();

            /// 編輯工具輔助不透明表單名稱規劃
            this._TSAOForm.Load += this.SubFormOnLoad;
            this._TSAOForm.Name = Convert.ToInt32(SubEditFormType.TSAOForm).ToString();


            /// 初始化繪圖緩慢吞吐的多緒控制器
            this._multithreadCanvas.CanvasThreadSleepTime = 16; //約60幀
            this._multithreadCanvas.CanvasReduceTimes = 100;
            // After each drawing pass both helper surfaces are wiped to BackColor, which every
            // transparency-keyed layer uses as its key, so wiped areas turn see-through.
            this._multithreadCanvas.AfterDrawOver += delegate(object obj, DrawCanvasEventArgs ee)
            {
                ee.CanvasGra.Clear(this.BackColor);
                ee.OpaqueCanvasGra.Clear(this.BackColor);
            };
            // Both erasing colours match BackColor, the key colour of the layers.
            this._multithreadCanvas.DishclothBrushColor = this.BackColor;
            this._multithreadCanvas.DishclothPenColor = this.BackColor;
            // The helper thread starts here on load and is stopped by Close.
            this._multithreadCanvas.DrawThreadStart();
        }

        /// <summary>
        /// 子表單執行清單
        /// </summary>
        private void SubFormOnLoad(object sender, EventArgs e)
        {
            // Each layer is hidden while it is set up, then given the main form's size and place
            // so all layers coincide pixel for pixel, and shown again at the end. This needs the
            // main form's bounds, which FormOnLoad set before the layers were shown.
            Form tempForm = (Form)sender;
            tempForm.Hide();
            tempForm.FormBorderStyle = FormBorderStyle.None;
            tempForm.ShowInTaskbar = false;
            tempForm.Size = this.Size;
            tempForm.Location = this.Location;
            
            SubEditFormType type = (SubEditFormType)Convert.ToInt32(tempForm.Name);
            switch (type)
            {
                // The canvas layer shows the composite picture. _gra draws straight to its picture
                // box for live free strokes, while _canvasBitmap, of the same size, collects the
                // same strokes offscreen so NewActionSave can clone them into a region.
                case SubEditFormType.CanvasForm:
                    tempForm.TransparencyKey = this.BackColor;

                    PictureBox pictureBoxCanvas = new PictureBox();
                    tempForm.Controls.Add(pictureBoxCanvas);
                    pictureBoxCanvas.Location = new Point(0,0);
                    pictureBoxCanvas.Size = tempForm.Size;

                    pictureBoxCanvas.Paint += this.CanvasOnPaint;

                    this._gra = pictureBoxCanvas.CreateGraphics();
                    this._canvasBitmap = new Bitmap(pictureBoxCanvas.Size.Width,pictureBoxCanvas.Size.Height);
                    this._canvas = Graphics.FromImage(this._canvasBitmap);
                    break;
                // The input layer is at 1% opacity, so the layers below show through it. The mouse
                // and key handlers of every tool are wired to it, and the twin text box and all
                // edit controls live on it as hit targets.
                case SubEditFormType.DrawForm:
                    tempForm.Opacity = 0.01;
                    tempForm.TopMost = true;
                    
                    tempForm.Controls.Add(this._drawTextBox.textBoxControl);
                    this._drawTextBox.textBoxControl.Click += this.TextBoxOnClick;
                    this._drawTextBox.textBoxControl.MouseDown += this.TextBoxOnMousedown;
                    this._drawTextBox.textBoxControl.MouseMove += this.TextBoxOnMousemove;
                    this._drawTextBox.textBoxControl.MouseUp += this.TextBoxOnMouseup;

                    tempForm.MouseDown += this.DrawFormOnMousedown;
                    tempForm.MouseMove += this.DrawFormOnMousemove;
                    tempForm.MouseUp += this.DrawFormOnMouseup;
                    // Handlers already subscribed to this form's public KeyPress when this layer
                    // loads are attached to the input layer here.
                    tempForm.KeyPress += this.KeyPress;
                    tempForm.KeyDown += this.DrawFormOnKeydown;
                    tempForm.KeyUp += this.DrawFormOnKeyup;
                    break;
                // The text layer's key colour is also the input box's back colour, so only the
                // box's border and text show.
                case SubEditFormType.TextForm:
                    tempForm.TransparencyKey = this.BackColor;
                    tempForm.Controls.Add(this._drawTextBox);
                    this._drawTextBox.BorderStyle = BorderStyle.FixedSingle;
                    this._drawTextBox.BackColor = tempForm.TransparencyKey;
                    this._drawTextBox.Multiline = true;
                    this._drawTextBox.WordWrap = true;
                    this._drawTextBox.ScrollBars = ScrollBars.None;
                    this._drawTextBox.Hide();
                    this._drawTextBox.TextChanged += this.DrawTextBoxOnChange;

                    // The preview picture box spans the text layer; shape and pixelate previews
                    // are drawn on it through _suitGra, and target-mode selection borders in its
                    // Paint handler.
                    this._suitCanvasPictureBox = new PictureBox();
                    tempForm.Controls.Add(this._suitCanvasPictureBox);
                    this._suitCanvasPictureBox.Location = new Point(0,0);
                    this._suitCanvasPictureBox.Size = tempForm.Size;

                    this._suitCanvasPictureBox.Paint += this.SuitCanvasOnPaint;
                    
                    this._suitGra = this._suitCanvasPictureBox.CreateGraphics();
                    // This assignment is temporary: the opaque helper layer loads later in Show's
                    // order and replaces OpaqueCanvasGra with its own surface.
                    this._multithreadCanvas.OpaqueCanvasGra = this._suitGra;
                    break;
                // The helper layer at 20% opacity gives the multithreaded canvas a translucent
                // surface; target mode queues its drag box there.
                case SubEditFormType.TSAForm:
                    tempForm.TransparencyKey = this.BackColor;
                    tempForm.Opacity = 0.2;

                    PictureBox pictureBoxTSA = new PictureBox();
                    tempForm.Controls.Add(pictureBoxTSA);
                    pictureBoxTSA.Location = new Point(0, 0);
                    pictureBoxTSA.Size = tempForm.Size;

                    this._multithreadCanvas.CanvasGra = pictureBoxTSA.CreateGraphics();
                    break;
                // The opaque helper layer gives the multithreaded canvas its opaque surface.
                case SubEditFormType.TSAOForm:
                    tempForm.TransparencyKey = this.BackColor;

                    PictureBox pictureBoxTSAO = new PictureBox();
                    tempForm.Controls.Add(pictureBoxTSAO);
                    pictureBoxTSAO.Location = new Point(0, 0);
                    pictureBoxTSAO.Size = tempForm.Size;

                    this._multithreadCanvas.OpaqueCanvasGra = pictureBoxTSAO.CreateGraphics();
                    break;
            }
            // The layer was hidden at the start of its setup and is shown again here.
            tempForm.Show();
        }

        /// <summary>
        /// 繪圖表單<滑鼠左鍵按下>
        /// </summary>
        private void DrawFormOnMousedown(object sender, MouseEventArgs e)
        {
            // Only the left button starts a tool; the right button is handled on release.
            switch (e.Button)
            {
                case MouseButtons.Left:
                    // The public MouseDown event is raised with no null check, so a handler has to
                    // be subscribed before the first left click.
                    this.MouseDown(sender, e);
                    switch (this.EditbuttonMode)
                    {
                        case ScreenshotEditButtonType.DrawSuit:
                            // The shape, target and pixelate tools record the anchor corner;
                            // _isDraw lets the move handler follow the drag until release.
                            this._suitModeDrawShape.Start = e.Location;
                            this._isDraw = true;
                            break;
                        case ScreenshotEditButtonType.DrawText:
                            this.TextFormModeOnMousedown(sender,e);
                            break;
                        case ScreenshotEditButtonType.DrawFree:
                            // A free stroke starts with a fresh bounding rectangle, which the move
                            // handler starts from the stroke's first point.
                            this._freeModeMinRectangle = new MinRectangle();
                            this._isDraw = true;
                            break;
                        case ScreenshotEditButtonType.Target:
                            // A new drag in target mode drops the old selection first.
                            this.TargetModeClear();
                            this._suitModeDrawShape.Start = e.Location;
                            this._isDraw = true;
                            break;
                        case ScreenshotEditButtonType.Pixelate:
                            this._suitModeDrawShape.Start = e.Location;
                            this._isDraw = true;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// 繪圖表單<滑鼠左鍵按下，畫文字模式>
        /// </summary>
        private void TextFormModeOnMousedown(object sender, MouseEventArgs e)
        {
            // Clicking somewhere new commits the box's current text, or the edit of a label,
            // before the box moves to the click point, so each click starts a fresh piece of text.
            this.TextModeNewActionSave();
            this._drawTextBox.Location = e.Location;
            // From this corner the box may grow only as far as the form's right and bottom edges.
            this.TextBoxMaxSizeCompute(e.Location);
            // The box takes font and colour from the current text style and starts at the sample
            // string's size plus padding, as in the DrawTextValue setter.
            this._drawTextBox.Font = this.GetFont(this._drawTextValue.PenThicknessDegree);
            Size initSize = TextRenderer.MeasureText("預設文字框寬度", this._drawTextBox.Font);
            Size needSize = TextRenderer.MeasureText(this._drawTextBox.Text, this._drawTextBox.Font);
            needSize.Width = Math.Max(needSize.Width, initSize.Width);
            needSize.Height = Math.Max(needSize.Height, initSize.Height);
            this._drawTextBox.Size = needSize + this._fixedDrawWordTextBoxSize;
            this._drawTextBox.ForeColor = this.GetColor(this._drawTextValue.PenColor);
            this._drawTextBox.Show();
        }

        /// <summary>
        /// 繪圖文字輔助框<滑鼠左鍵按下>
        /// </summary>
        private void TextBoxOnMousedown(object sender, MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Left:
                    // The flag marks a left-button drag inside the twin box, so that mouse moves
                    // mirror its selection.
                    this._drawTextBox.selectedFlag = true;
                    break;
            }
        }

        /// <summary>
        /// 座標編輯臨時修正用檢查控制
        /// </summary>
        private void ControlOnMousedown(object sender, MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Left:
                    switch (this.EditbuttonMode)
                    {
                        // Only a press on an already selected control starts a drag, recording the
                        // cursor in screen coordinates so the later difference does not depend on
                        // which control raises the events. A press on an unselected control is
                        // resolved as a click on release.
                        case ScreenshotEditButtonType.Target:
                            Control picTemp = (Control)sender;
                            if (this._selectedControls.Contains(picTemp))
                            {
                                this._targetModeCDM.IsDrag = true;
                                this._targetModeCDM.MousePointStart = Control.MousePosition;
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// 繪圖表單<滑鼠左鍵按下時拖拉移動中>
        /// </summary>
        private void DrawFormOnMousemove(object sender, MouseEventArgs e)
        {
            // Nothing happens until a left press has set _isDraw.
            if (this._isDraw)
            {
                switch (this.EditbuttonMode)
                {
                    case ScreenshotEditButtonType.DrawText:
                        // Behavier Not Here
                        break;
                    // The free tool keeps the bounding box of every point in the stroke; it is
                    // later used to cut the stroke out of the offscreen bitmap.
                    case ScreenshotEditButtonType.DrawFree:
                        ScreenshotEditPenType drawFree = this.DrawFreeValue;
                        // The size enum's number is used directly as the pen width in pixels.
                        int penSize = Convert.ToInt32(drawFree.PenThicknessDegree);
                        MinRectangle mR = this._freeModeMinRectangle.Value;
                        // The queue is empty only at the first move of a stroke, so the box starts
                        // as that single point.
                        if (this._pointQueue.Count == 0)
                        {
                            mR.MaxX = mR.MinX = e.Location.X;
                            mR.MaxY = mR.MinY = e.Location.Y;
                        }
                        else
                        {
                            if (mR.MinX > e.Location.X)
                            {
                                mR.MinX = e.Location.X;
                            }
                            else if (mR.MaxX < e.Location.X)
                            {
                                mR.MaxX = e.Location.X;
                            }

                            if (mR.MinY > e.Location.Y)
                            {
                                mR.MinY = e.Location.Y;
                            }
                            else if (mR.MaxY < e.Location.Y)
                            {
                                mR.MaxY = e.Location.Y;
                            }
                        }
                        this._freeModeMinRectangle = mR;

                        // Only the latest 20 points are kept, and each move redraws a curve
                        // through all of them, so segments overlap and the line looks smooth.
                        // Example: at the 21st point the first is dropped and the curve runs
                        // through points 2 to 21.
                        if (this._pointQueue.Count >= EditorForm.POINT_QUEUE_MAX_LENGTH)
                        {
                            this._pointQueue.Dequeue();
                        }
                        this._pointQueue.Enqueue(e.Location);
                        // No curve is drawn until more than 5 points are queued, so the first five
                        // moves of a stroke draw nothing yet.
                        if (this._pointQueue.Count > EditorForm.MIN_CURVE_POINTS_FOR_FREE_MODE)
                        {
                            // DrawCurve draws a cardinal spline through the points; the same curve
                            // goes on screen through _gra and into _canvasBitmap through _canvas.
                            using (Pen pen = new Pen(this.GetColor(drawFree), penSize))
                            {
                                this._gra.DrawCurve(pen, this._pointQueue.ToArray());
                                this._canvas.DrawCurve(pen, this._pointQueue.ToArray());
                            }
                        }
                        break;
                    // The shape preview is erased by drawing the previous shape again in
                    // BackColor, the text layer's key colour, and is then drawn to the new end
                    // point.
                    case ScreenshotEditButtonType.DrawSuit:
                        this.DrawSuitCanvas(this._suitGra, this._suitModeDrawShape.End, this.BackColor);
                        
                        this.DrawSuitCanvas(this._suitGra, e.Location);
                        
                        this._suitModeDrawShape.End = e.Location;
                        break;
                    // The pixelate preview is always a 1-pixel rectangle in the frame colour,
                    // erased the same way.
                    case ScreenshotEditButtonType.Pixelate:
                        this.DrawSuitCanvas(this._suitGra, this._suitModeDrawShape.End, this.BackColor, ScreenshotEditButtonTwoLvOneType.Rectangle, EditorForm.TARGET_MODE_DRAW_FRAME_BORDER_SIZE);

                        this._suitModeDrawShape.End = e.Location;
                        this.DrawSuitCanvas(this._suitGra, e.Location, EditorForm.TargetModeSelectDrawBorderColor, ScreenshotEditButtonTwoLvOneType.Rectangle, EditorForm.TARGET_MODE_DRAW_FRAME_BORDER_SIZE);
                        break;
                    // On each move, target mode reselects every visible control whose top-left
                    // corner lies in the dragged box, and queues the box for the helper canvas.
                    case ScreenshotEditButtonType.Target:
                        this._suitModeDrawShape.End = e.Location;
                        this.TargetModeCheckSelectedRange();
                        this._multithreadCanvas.EnDrawCanvasQueue(this._suitModeDrawShape.Start, this._suitModeDrawShape.End, false);
                        break;
                }
            }
        }

        /// <summary>
        /// 繪圖文字輔助框<滑鼠左鍵按下時拖拉移動中>
        /// </summary>
        private void TextBoxOnMousemove(object sender, MouseEventArgs e)
        {
            // While the left button is held in the twin box, its selection is copied to the
            // visible box and focus goes there.
            if (this._drawTextBox.selectedFlag)
            {
                this._drawTextBox.Select(this._drawTextBox.textBoxControl.SelectionStart, this._drawTextBox.textBoxControl.SelectionLength);
                this._drawTextBox.Focus();
            }
        }

        /// <summary>
        /// Control時拖拉移動中
        /// </summary>
        private void ControlOnMousemove(object sender, MouseEventArgs e)
        {
            // Each selected control is placed at its pre-drag location plus the total cursor
            // movement, not moved by a step, so the result depends only on the start and current
            // cursor. Example: the cursor going from (100,100) to (110,95) gives (10,-5), so a
            // control that started at (20,30) goes to (30,25).
            if (this._targetModeCDM.IsDrag)
            {
                this._targetModeCDM.MousePointEnd = Control.MousePosition;
                Size comSize = (Size)this._targetModeCDM.MousePointEnd - (Size)this._targetModeCDM.MousePointStart;
                // Movement of less than 1 pixel on both axes changes nothing.
                if (Math.Abs(comSize.Width) >= EditorForm.TARGET_MODE_CONTROL_MOVE_SENSITIVITY || Math.Abs(comSize.Height) >= EditorForm.TARGET_MODE_CONTROL_MOVE_SENSITIVITY)
                {
                    int step = 0;
                    foreach (Control control in this._selectedControls)
                    {
                        control.Location = this._targetModeCDM.Index[step] + comSize;
                        step++;
                    }
                    this.CanvasRefresh();
                }
            }
        }

        /// <summary>
        /// 繪圖表單<滑鼠左鍵放開>
        /// </summary>
        private void DrawFormOnMouseup(object sender, MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Left:
                    switch (this.EditbuttonMode)
                    {
                        case ScreenshotEditButtonType.DrawFree:
                            // A stroke of 5 or fewer points is not saved. When it is saved,
                            // NewActionSave clones the stroke from _canvasBitmap before the canvas
                            // repaint, because CanvasOnPaint replaces that bitmap with an empty
                            // one in free mode.
                            if (this._pointQueue.Count > EditorForm.MIN_CURVE_POINTS_FOR_FREE_MODE)
                            {
                                this.NewActionSave(ScreenshotEditActionType.Add);
                                this._canvasForm.Refresh();
                            }
                            this._isDraw = false;
                            this._pointQueue.Clear();
                            break;
                        case ScreenshotEditButtonType.DrawSuit:
                            // The finished shape goes into the offscreen bitmap first so
                            // NewActionSave can clone it into a picture region; only then does the
                            // repaint reset the bitmap.
                            this._suitModeDrawShape.End = e.Location;
                            
                            this.DrawSuitCanvas(this._canvas);

                            this.NewActionSave(ScreenshotEditActionType.Add);
                            this._canvasForm.Refresh();
                            this._isDraw = false;
                            break;
                        case ScreenshotEditButtonType.Pixelate:
                            // A pixelate region stores no image; the repaint draws it pixelated
                            // from the background.
                            this._suitModeDrawShape.End = e.Location;
                            
                            this.NewActionSave(ScreenshotEditActionType.Add);
                            this.CanvasRefresh();
                            this._isDraw = false;
                            break;
                        case ScreenshotEditButtonType.Target:
                            // Releasing ends the box drag: the preview box repaints the selection
                            // borders, and the final box is queued with true.
                            this._isDraw = false;
                            this._suitCanvasPictureBox.Refresh();
                            this._multithreadCanvas.EnDrawCanvasQueue(this._suitModeDrawShape.Start, this._suitModeDrawShape.End, true);
                            break;
                        case ScreenshotEditButtonType.DrawText:
                            // Focus goes back to the input box after this mouse event has
                            // finished.
                            this.BeginInvoke((MethodInvoker)(() => {
                                this._drawTextBox.Focus();
                            }));
                            break;
                    }
                    break;
                // The right button goes to the public MouseUp event, also raised with no null
                // check, so a handler must be subscribed.
                case MouseButtons.Right:
                    //這裡會有狀態模式搶定義權限的狀況(故請外部參考程式負責定義)
                    this.MouseUp(sender,e);
                    break;
            }
            // TopMostSettingEvent is raised with true after every release of any button.
            this.TopMostSettingEvent?.Invoke(true, new EventArgs());
        }

        /// <summary>
        /// 繪圖文字輔助框<滑鼠左鍵放開>
        /// </summary>
        private void TextBoxOnMouseup(object sender, MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Left:
                    // Releasing the left button ends the selection mirroring.
                    this._drawTextBox.selectedFlag = false;
                    break;
            }
        }

        /// <summary>
        /// 座標移動操作資訊記錄，與暫時圖形操作行為監視<滑鼠左鍵放開>
        /// </summary>
        private void ControlOnMouseup(object sender, MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Left:
                    switch (this.EditbuttonMode)
                    {
                        case ScreenshotEditButtonType.Target:
                            // A release counts as a move only after a drag that began on a
                            // selected control and covered at least 1 pixel.
                            this._targetModeCDM.MousePointEnd = Control.MousePosition;
                            if (this._targetModeCDM.IsDrag && this.TargetModeMoveCheck())
                            {
                                //帶監視
                                this.NewActionSave(ScreenshotEditActionType.Mov);

                                //重整紀錄點
                                this._targetModeCDM.Index.Clear();
                                // After the move is logged with the pre-drag locations, Index is
                                // reset to the new locations, so the next drag and the next move
                                // entry start from here.
                                foreach(Control control in this._selectedControls)
                                {
                                    this._targetModeCDM.Index.Add(control.Location);
                                }
                            }
                            else
                            {
                                //在Control上點擊出現集合相關處理方式
                                Control control = (Control)sender;
                                // A click on an unselected control selects it; holding Ctrl adds
                                // it to the current selection and keeps the rest selected.
                                if (!this._selectedControls.Contains(control))
                                {
                                    if (!this._hotkeyLCtrlFlag)
                                    {
                                        this.TargetModeClear();
                                    }
                                    this._selectedControls.Add(control);
                                    this._targetModeCDM.Index.Add(control.Location);
                                    this._suitCanvasPictureBox.Refresh();
                                }
                                else
                                {
                                    //此時該繪圖範圍已包含於現選擇清單中`1`=> 按下LctrlFlag => 解除選取該繪圖
                                    if (this._hotkeyLCtrlFlag)
                                    {
                                        this._selectedControls.Remove(control);
                                        this._targetModeCDM.Index.Remove(control.Location);
                                        this._suitCanvasPictureBox.Refresh();
                                    }
                                    //此時該繪圖範圍已包含於現選擇清單中`2`=> 
                                    //<1>被選範圍只有一個Control => set nothing
                                    //<2>被選範圍有多個Control  => set this control only
                                    else
                                    {
                                        if (this._selectedControls.Count > 1)
                                        {
                                            this.TargetModeClear();
                                            this._selectedControls.Add(control);
                                            this._targetModeCDM.Index.Add(control.Location);
                                            this._suitCanvasPictureBox.Refresh();
                                        }
                                    }
                                }
                            }
                            // The drag ends in every case.
                            this._targetModeCDM.IsDrag = false;

                            // Focus returns to the input layer after this event, so Ctrl, Delete
                            // and Ctrl+A reach its key handlers.
                            this.BeginInvoke((MethodInvoker)(() => {
                                this._drawForm.Focus();
                            }));
                            break;
                    }
                    break;
            }
            this.TopMostSettingEvent?.Invoke(true, new EventArgs());
        }

        /// <summary>
        /// 繪圖文字輔助框<游標輔助refresh點擊>
        /// </summary>
        private void TextBoxOnClick(object sender, EventArgs e)
        {
            // A plain click in the twin box with nothing selected copies the caret position to the
            // visible box.
            if (this._drawTextBox.textBoxControl.SelectionLength == 0)
            {
                this._drawTextBox.SelectionStart = this._drawTextBox.textBoxControl.SelectionStart;
                this._drawTextBox.Focus();
            }
        }

        /// <summary>
        /// 繪圖文字輔助框<滑鼠左鍵雙擊>
        /// </summary>
        private void DrawTextLabelOnClick(object sender, EventArgs e)
        {
            // Only the text tool re-edits a label on click; in target mode the same label is
            // selected and moved through the mouse handlers.
            switch (this.EditbuttonMode)
            {
                case ScreenshotEditButtonType.DrawText:
                    // Pending text is committed before the box switches to this label.
                    this.TextModeNewActionSave();
                    this._drawTextModeEditLabel = (Label)sender;
                    // With _drawTextModeEditLabel set, the repaint skips this label, so its old
                    // text is not drawn under the box.
                    this._canvasForm.Refresh();
                    this._drawTextBox.Location = this._drawTextModeEditLabel.Location;
                    this.TextBoxMaxSizeCompute(this._drawTextBox.Location);
                    // The box takes the label's size, font, colour and text, so the edit starts
                    // from what is shown.
                    this._drawTextBox.Size = this._drawTextModeEditLabel.Size;
                    this._drawTextBox.Font = this._drawTextModeEditLabel.Font;
                    this._drawTextBox.ForeColor = this._drawTextModeEditLabel.ForeColor;
                    this._drawTextBox.Text = this._drawTextModeEditLabel.Text;
                    this._drawTextBox.Refresh(); //繪圖板塊Refresh() 會殘留遺毒 => 强力刷新一下
                    this._drawTextBox.Show();

                    // Color Sync To Tollbar
                    this._drawTextValue.PenColor = this.GetScreenshotEditColorWheelType(this._drawTextModeEditLabel.ForeColor);
                    // The style is written to the field, not the DrawTextValue property, so the
                    // setter's refit of the box is skipped. A colour outside the wheel comes back
                    // as the first wheel colour, and an unknown font size as Small. The toolbar is
                    // then told to refresh.
                    this._drawTextValue.PenThicknessDegree = this.GetPenThicknessDegree(this._drawTextModeEditLabel.Font);
                    this.EditToolbarNeedRefreshEvent?.Invoke(this,new EventArgs());

                    this.BeginInvoke((MethodInvoker)(() => {
                        this._drawTextBox.Focus();
                    }));
                    break;
            }
        }

        /// <summary>
        /// 文字區塊全選
        /// </summary>
        private void TextBoxOnDoubleclick(object sender, EventArgs e)
        {
            this._drawTextBox.SelectAll();
            this._drawTextBox.Focus();
        }

        /// <summary>
        /// text改變動態變動表單大小
        /// </summary>
        private void DrawTextBoxOnChange(object sender, EventArgs e)
        {
            // The visible box's text is copied to the twin so both wrap alike. An empty text keeps
            // the current size, since TextBoxReSize divides by the count of lines and an empty
            // text has none.
            TranparentTextBox thisTextBox = (TranparentTextBox)sender;
            thisTextBox.textBoxControl.Text = thisTextBox.Text;
            if (thisTextBox.Text != "")
            {
                thisTextBox.TextBoxReSize(this._textBoxMaxSize, this._fixedDrawWordTextBoxSize);
            }
        }

        /// <summary>
        /// 背景圖繪製<關閉所有編輯項目時該點陣圖常駐>
        /// </summary>
        private void BackgroundOnPaint(object sender, PaintEventArgs e)
        {
            // Draws the picture box's Image at the origin, so MyBackgroundImage has to be set
            // first.
            e.Graphics.DrawImage(((PictureBox)sender).Image, new Point(0, 0));
        }
        
        /// <summary>
        /// 畫布繪製<繪製控制台中常駐的編輯物件>
        /// </summary>
        private void CanvasOnPaint(object sender, PaintEventArgs e)
        {
            // The canvas layer is rebuilt from the stack on every paint. In shape and free modes
            // the offscreen bitmap is also replaced with an empty one the size of the picture box,
            // so in those modes it holds only strokes drawn since the last repaint, and
            // NewActionSave cuts regions from that.
            switch (this.EditbuttonMode)
            {
                case ScreenshotEditButtonType.DrawSuit:
                case ScreenshotEditButtonType.DrawFree:
                    this._canvas?.Dispose();
                    this._canvas = null;
                    this._canvasBitmap.Dispose();
                    GC.Collect();

                    PictureBox pictureBox = (PictureBox)sender;
                    this._canvasBitmap = new Bitmap(pictureBox.Size.Width, pictureBox.Size.Height);
                    this._canvas = Graphics.FromImage(this._canvasBitmap);
                    // The new bitmap is cleared to this form's TransparencyKey.
                    this._canvas.Clear(this.TransparencyKey);

                    // 自由工具、範圍類工具清除(畫布較大區域清除)
                    this.ReSynthesisCanvas(e.Graphics);
                    break;
                case ScreenshotEditButtonType.Target:
                case ScreenshotEditButtonType.Pixelate:
                case ScreenshotEditButtonType.DrawText:
                    this.ReSynthesisCanvas(e.Graphics);
                    break;
            }
        }

        /// <summary>
        /// 不透明工具繪圖<寫範圍類繪圖時的緩衝>
        /// </summary>
        private void SuitCanvasOnPaint(object sender, PaintEventArgs e)
        {
            // Only target mode draws here: a 3-pixel border around each selected control, on the
            // text layer.
            switch (this.EditbuttonMode)
            {
                case ScreenshotEditButtonType.Target:
                    Pen controlBorderPen = new Pen(EditorForm.TargetModeControlBorderColor, EditorForm.TARGET_MODE_CONTROL_BORDER_SIZE);
                    foreach(Control control in this._selectedControls)
                    {
                        e.Graphics.DrawRectangle(controlBorderPen, new Rectangle(control.Location, control.Size));
                    }
                    break;
            }
        }

        /// <summary>
        /// 單一控制轉存畫布的繪圖動作
        /// </summary>
        private void LensPictureBoxOnPaint(object sender, PaintEventArgs e)
        {
            // A drawing region paints its own cloned image from its top-left corner.
            PictureBox picTemp = (PictureBox)sender;
            e.Graphics.DrawImage(picTemp.Image, 0, 0);
        }
        
        /// <summary>
        /// solo-on-keydown for target mode
        /// </summary>
        private void DrawFormOnKeydown(object sender, KeyEventArgs e)
        {
            // Keys matter only in target mode. Ctrl is tracked as a flag for multi-select clicks
            // and cleared again on key up.
            switch (this.EditbuttonMode)
            {
                case ScreenshotEditButtonType.Target:
                    if (e.KeyCode == Keys.ControlKey)
                    {
                        this._hotkeyLCtrlFlag = true;
                    }
                    // Delete logs a delete of the whole selection, which also takes the controls
                    // off the input layer, then clears the selection and repaints both layers
                    // once.
                    if(e.KeyCode == Keys.Delete)
                    {
                        if(this._selectedControls.Count != 0)
                        {
                            this.NewActionSave(ScreenshotEditActionType.Del);
                            this.TargetModeClear(false);
                            this.CanvasRefresh();
                        }
                    }
                    // Ctrl+A selects every visible control on the input layer, recording each
                    // one's location in Index in the same order.
                    if(e.Control && e.KeyCode == Keys.A)
                    {
                        this.TargetModeClear(false);
                        foreach(Control control in this._drawForm.Controls)
                        {
                            if (control.Visible)
                            {
                                this._selectedControls.Add(control);
                                this._targetModeCDM.Index.Add(control.Location);
                            }
                        }
                        this.CanvasRefresh();
                    }
                    break;
            }
        }

        /// <summary>
        /// solo-on-keyup for target mode
        /// </summary>
        private void DrawFormOnKeyup(object sender, KeyEventArgs e)
        {
            switch (this.EditbuttonMode)
            {
                case ScreenshotEditButtonType.Target:
                    if (e.KeyCode == Keys.ControlKey)
                    {
                        this._hotkeyLCtrlFlag = false;
                    }
                    break;
            }
        }
        #endregion

        #region 表單功能區塊原方向設計
        /// <summary>
        /// 操作備份用的新增物件(畫筆功能群組使用)
        /// </summary>
        private void NewActionSave(ScreenshotEditActionType actionType)
        {
            // Builds a log entry for a new edit and pushes it with prePushAction, so each call
            // empties the redo history first.
            MinRectangle? idtPs;
            List<int> keys = new List<int>();
            switch (actionType)
            {
                // An add turns the bounding box of the finished shape, stroke or pixelate drag
                // into a padded region and a PictureBox on the input layer. Other tools have no
                // region and log nothing here.
                case ScreenshotEditActionType.Add:
                    switch (this.EditbuttonMode)
                    {
                        case ScreenshotEditButtonType.DrawFree:
                            idtPs = this._freeModeMinRectangle.Value;
                            break;
                        case ScreenshotEditButtonType.DrawSuit:
                            idtPs = ConvertDrawShapeToMinRectangle(this._suitModeDrawShape).Value;
                            break;
                        case ScreenshotEditButtonType.Pixelate:
                            idtPs = ConvertDrawShapeToMinRectangle(this._suitModeDrawShape).Value;
                            break;
                        default:
                            idtPs = null;
                            break;
                    }
                    if (idtPs != null)
                    {
                        MinRectangle idtP = idtPs.Value;
                        // Padding adds up to 5 pixels each way and keeps the box inside the form.
                        ReFixedSampling(ref idtP);
                        PictureBox pictureBox = TransferPicBox(idtP);
                        // The control's hash code is its key in _lensControlBoxs and in every log
                        // entry about it.
                        int hashCode = pictureBox.GetHashCode();
                        this._lensControlBoxs.Add(hashCode, pictureBox);
                        keys.Add(hashCode);
                        Point index = new Point(idtP.MinX, idtP.MinY);
                        // The entry's Index is the region's top-left corner; SetData starts as
                        // null, and Revert fills it with child indexes.
                        this._baseStack.Push(new ScreenshotEditEventLog(index, keys, actionType, this.EditbuttonMode, null, null), true);
                        this._drawForm.Controls.Add(pictureBox);
                        // Child index 1 puts the region second from the front of the input layer's
                        // z-order.
                        this._drawForm.Controls.SetChildIndex(pictureBox, 1);
                        pictureBox.Location = index;
                        pictureBox.MouseDown += this.ControlOnMousedown;//移動追加監聽
                        pictureBox.MouseMove += this.ControlOnMousemove;
                        pictureBox.MouseUp += this.ControlOnMouseup;
                        pictureBox.BorderStyle = BorderStyle.FixedSingle;
                        // The region starts hidden; ChangeMode shows it in target mode.
                        pictureBox.Hide();
                    }
                    break;
                // A move logs the selected keys and a copy of Index, which at this point still
                // holds the pre-drag locations in the same order as the keys.
                case ScreenshotEditActionType.Mov:
                    foreach (Control subject in this._selectedControls)
                    {
                        keys.Add(subject.GetHashCode());
                    }
                    this._baseStack.Push(new ScreenshotEditEventLog(new Point(0, 0), keys, actionType, this.EditbuttonMode, null, this._targetModeCDM.Index.ToList()), true);
                    break;
                // A delete logs the selected keys with each control's child index, reading each
                // index just before that control is removed from the input layer.
                case ScreenshotEditActionType.Del:
                    List<int> childIndexes = new List<int>();
                    foreach (Control control in this._selectedControls)
                    {
                        keys.Add(control.GetHashCode());
                        childIndexes.Add(this._drawForm.Controls.GetChildIndex(control));
                        this._drawForm.Controls.Remove(control);
                    }
                    this._baseStack.Push(new ScreenshotEditEventLog(new Point(0, 0), keys, actionType, this.EditbuttonMode, null, childIndexes), true);
                    break;
            }
        }

        /// <summary>
        /// 操作備份用的新增物件(文字功能群組使用)
        /// </summary>
        private void TextModeNewActionSave()
        {
            // Commits whatever the input box holds. A label being edited gets the box's text,
            // size, font and colour as an Edit entry. A label edited down to empty text is removed
            // as a Del entry holding its child index. With no label, non-empty text becomes a new
            // Label as an Add entry. Empty text with no label changes nothing but the canvas
            // repaint.
            if (this._drawTextModeEditLabel != null)
            {
                if (this._drawTextBox.Text.Length != 0)
                {
                    // The Edit entry is pushed even when the text is unchanged; it stores the old
                    // text for Revert to swap back.
                    string preText = this._drawTextModeEditLabel.Text;

                    this._drawTextModeEditLabel.Size = this._drawTextBox.Size;
                    this._drawTextModeEditLabel.Font = this._drawTextBox.Font;
                    this._drawTextModeEditLabel.ForeColor = this._drawTextBox.ForeColor;
                    this._drawTextModeEditLabel.Text = this._drawTextBox.Text;
                    this._drawTextModeEditLabel.Refresh();
                    this._baseStack.Push(new ScreenshotEditEventLog(this._drawTextBox.Location, new List<int> { this._drawTextModeEditLabel.GetHashCode() }, ScreenshotEditActionType.Edit, ScreenshotEditButtonType.DrawText, null, preText), true);
                }
                else
                {
                    // The child index is read before removal so Revert can put the label back at
                    // the same index.
                    int childIndex = this._drawForm.Controls.GetChildIndex(this._drawTextModeEditLabel);
                    this._drawForm.Controls.Remove(this._drawTextModeEditLabel);
                    this._drawForm.Refresh();
                    this._baseStack.Push(new ScreenshotEditEventLog(this._drawTextBox.Location, new List<int> { this._drawTextModeEditLabel.GetHashCode() }, ScreenshotEditActionType.Del, ScreenshotEditButtonType.DrawText, null, childIndex), true);
                }
                // Both label cases end editing and empty the box.
                this._drawTextModeEditLabel = null;
                this._drawTextBox.Clear();
            }
            else if (this._drawTextBox.Text.Length > 0)
            {
                // The new label copies the box's place, size, font, colour and text; the text
                // layer and the input layer share coordinates, so the label lies where the box
                // was.
                Label drawTextLabel = new Label
                {
                    Size = this._drawTextBox.Size,
                    Font = this._drawTextBox.Font,
                    ForeColor = this._drawTextBox.ForeColor,
                    Text = this._drawTextBox.Text,
                    Location = this._drawTextBox.Location,
                    BorderStyle = BorderStyle.FixedSingle
                };
                // Click lets the text tool re-edit the label; the other three handlers let target
                // mode select and move it.
                drawTextLabel.Click += this.DrawTextLabelOnClick;
                drawTextLabel.MouseDown += this.ControlOnMousedown;//移動追加監聽
                drawTextLabel.MouseMove += this.ControlOnMousemove;
                drawTextLabel.MouseUp += this.ControlOnMouseup;
                int hashCode = drawTextLabel.GetHashCode();
                this._lensControlBoxs.Add(hashCode, drawTextLabel);
                // Unlike picture regions, an Add entry for text stores the current text style.
                this._baseStack.Push(new ScreenshotEditEventLog(this._drawTextBox.Location, new List<int>{ hashCode }, ScreenshotEditActionType.Add, ScreenshotEditButtonType.DrawText, this.DrawTextValue, null), true);
                this._drawForm.Controls.Add(drawTextLabel);
                this._drawForm.Controls.SetChildIndex(drawTextLabel, 1);
                drawTextLabel.Refresh(); //繪圖板塊Refresh() 會殘留遺毒 => 强力刷新一下
                drawTextLabel.Show();
                this._drawTextBox.Clear();
            }
            // The canvas always repaints, drawing committed text through ReSynthesisCanvas.
            this._canvasForm.Refresh();
        }
        #endregion
        
        #region 表單內部工佐方法
        /// <summary>
        /// 依最小矩形區產生編輯物件的圖片框
        /// </summary>
        /// <param name="mR">最小矩形區</param>
        private PictureBox TransferPicBox(MinRectangle mR)
        {
            PictureBox pictureBox = null;
            // Shape and free regions take a clone of the offscreen bitmap over the region;
            // pixelate regions get no image, which is how ReSynthesisCanvas tells them apart.
            // Example: corners (10,20) and (60,50) give a 50x30 box cut from (10,20). Other modes
            // return null.
            switch (this.EditbuttonMode)
            {
                case ScreenshotEditButtonType.DrawSuit:
                case ScreenshotEditButtonType.DrawFree:
                    pictureBox = new PictureBox
                    {
                        Size = new Size(mR.MaxX - mR.MinX, mR.MaxY - mR.MinY),
                        Cursor = Cursors.Hand
                    };
                    pictureBox.Image = this._canvasBitmap.Clone(new Rectangle(new Point(mR.MinX, mR.MinY), pictureBox.Size), System.Drawing.Imaging.PixelFormat.Undefined);
                    pictureBox.Paint += this.LensPictureBoxOnPaint;
                    break;
                case ScreenshotEditButtonType.Pixelate:
                    pictureBox = new PictureBox
                    {
                        Size = new Size(mR.MaxX - mR.MinX, mR.MaxY - mR.MinY),
                        Cursor = Cursors.Hand
                    };
                    break;
            }
            return pictureBox;
        }

        /// <summary>
        /// 初始化色輪號碼與顏色對照
        /// </summary>
        private void InitDicColorWheel()
        {
            // Keys are the wheel enum's numbers; a wheel value missing from this table makes
            // GetColor throw KeyNotFoundException.
            this.DicColorWheel = new Dictionary<int, Color>
            {
                { Convert.ToInt32(ScreenshotEditColorWheelType.Color1), Color.Red },
                { Convert.ToInt32(ScreenshotEditColorWheelType.Color2), Color.Orange },
                { Convert.ToInt32(ScreenshotEditColorWheelType.Color3), Color.Yellow },
                { Convert.ToInt32(ScreenshotEditColorWheelType.Color4), Color.RoyalBlue },
                { Convert.ToInt32(ScreenshotEditColorWheelType.Color5), Color.OrangeRed },
                { Convert.ToInt32(ScreenshotEditColorWheelType.Color6), Color.Black },
                { Convert.ToInt32(ScreenshotEditColorWheelType.Color7), Color.White },
                { Convert.ToInt32(ScreenshotEditColorWheelType.Color8), Color.Green },
                { Convert.ToInt32(ScreenshotEditColorWheelType.Color9), Color.Blue },
                { Convert.ToInt32(ScreenshotEditColorWheelType.Color10), Color.Purple }
            };
        }

        /// <summary>
        /// 取得畫筆規格的顏色
        /// </summary>
        private Color GetColor(ScreenshotEditSuitType target)
        {
            return this.GetColor(target.PenType.PenColor);
        }

        /// <summary>
        /// 取得畫筆的顏色
        /// </summary>
        private Color GetColor(ScreenshotEditPenType target)
        {
            return this.GetColor(target.PenColor);
        }

        /// <summary>
        /// 色輪號碼轉換顏色
        /// </summary>
        private Color GetColor(ScreenshotEditColorWheelType target)
        {
            return this.DicColorWheel[Convert.ToInt32(target)];
        }

        /// <summary>
        /// 依文字大小類型取得字型
        /// </summary>
        private Font GetFont(ScreenshotEditButtonTwoLvTwoType penThicknessDegree)
        {
            // Fonts use the current box's family name with pixel sizes of 20, 40 or 60; any size
            // value not listed gets the small size.
            switch (penThicknessDegree)
            {
                case ScreenshotEditButtonTwoLvTwoType.Middle:
                    return new Font(new FontFamily(this._drawTextBox.Font.Name), EditorForm.DRAW_WORD_TEXTBOX_MEDIUM_FONT_SIZE, GraphicsUnit.Pixel);
                case ScreenshotEditButtonTwoLvTwoType.Big:
                    return new Font(new FontFamily(this._drawTextBox.Font.Name), EditorForm.DRAW_WORD_TEXTBOX_LARGE_FONT_SIZE, GraphicsUnit.Pixel);
                case ScreenshotEditButtonTwoLvTwoType.Small:
                default:
                    return new Font(new FontFamily(this._drawTextBox.Font.Name), EditorForm.DRAW_WORD_TEXTBOX_SMALL_FONT_SIZE, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// 依字型大小取得文字大小類型
        /// </summary>
        private ScreenshotEditButtonTwoLvTwoType GetPenThicknessDegree(Font font)
        {
            // Font.Size is in the font's own unit, which is pixels for fonts from GetFont, so
            // equality with the constants holds for those fonts.
            if (font.Size == EditorForm.DRAW_WORD_TEXTBOX_MEDIUM_FONT_SIZE)
            {
                return ScreenshotEditButtonTwoLvTwoType.Middle;
            }
            if (font.Size == EditorForm.DRAW_WORD_TEXTBOX_LARGE_FONT_SIZE)
            {
                return ScreenshotEditButtonTwoLvTwoType.Big;
            }
            return ScreenshotEditButtonTwoLvTwoType.Small;
        }

        /// <summary>
        /// 顏色轉換色輪號碼
        /// </summary>
        private ScreenshotEditColorWheelType GetScreenshotEditColorWheelType(Color target)
        {
            // System.Drawing colour equality also compares whether a colour is named, so a colour
            // equal in ARGB but made another way does not match; colours set through GetColor do.
            // With no match the result is the first wheel colour.
            foreach (int key in this.DicColorWheel.Keys)
            {
                if (this.DicColorWheel[key] == target)
                {
                    return (ScreenshotEditColorWheelType)key;
                }
            }
            return ScreenshotEditColorWheelType.Color1;
        }

        /// <summary>
        /// 將最小矩形區進行Sampling使利於點擊
        /// </summary>
        /// <param name="target">最小矩形區</param>
        private void ReFixedSampling(ref MinRectangle target)
        {
            //取樣
            target.MaxX = target.MaxX + (this.Size.Width < target.MaxX ? this.Size.Width - target.MaxX - 1 : (this.Size.Width - 1) > (target.MaxX + EditorForm.SAMPLE_MIN_RANGE) ? EditorForm.SAMPLE_MIN_RANGE : 0);
            // Each far edge moves out 5 pixels when that stays inside the form, is pulled back to
            // the last pixel when beyond it, and is otherwise kept; each near edge moves in 5 when
            // that stays above zero, is set to 0 when negative, and is otherwise kept. Example on
            // an 800-wide form: MaxX 100 becomes 105, 797 stays, 850 becomes 799; MinX 20 becomes
            // 15, 3 stays, -4 becomes 0.
            target.MinX = target.MinX - (target.MinX < 0 ? target.MinX : 0 < (target.MinX - EditorForm.SAMPLE_MIN_RANGE) ? EditorForm.SAMPLE_MIN_RANGE : 0);
            target.MaxY = target.MaxY + (this.Size.Height < target.MaxY ? this.Size.Height - target.MaxY - 1 : (this.Size.Height - 1) > (target.MaxY + EditorForm.SAMPLE_MIN_RANGE) ? EditorForm.SAMPLE_MIN_RANGE : 0);
            target.MinY = target.MinY - (target.MinY < 0 ? target.MinY : 0 < (target.MinY - EditorForm.SAMPLE_MIN_RANGE) ? EditorForm.SAMPLE_MIN_RANGE : 0);
            // The padded box is also stored as the free tool's bounding box.
            this._freeModeMinRectangle = target;
        }

        /// <summary>
        /// 文字編輯框允許最大範圍
        /// </summary>
        /// <param name="index">輸入框左上角位置</param>
        private void TextBoxMaxSizeCompute(Point index)
        {
            // Example: a box at (600,400) on an 800x600 form may grow to 200x200.
            this._textBoxMaxSize = new Size(this.Width - index.X, this.Height - index.Y);
        }

        /// <summary>
        /// 將操作記錄歸還(更新因應控制項的bitmap，並syn到製圖區上)
        /// </summary>
        /// <param name="gra">製圖表面</param>
        private void ReSynthesisCanvas(Graphics gra)
        {
            // Rebuilds the composite onto gra by replaying the undo stack from oldest to newest. A
            // key's presence flips on each Add or Del entry that names it, so a control counts as
            // shown when it has been added and not deleted; Edit and Mov entries change nothing
            // here. Example: Add k followed by Del k leaves k out.
            Stack<ScreenshotEditEventLog> needRebuildStack = new Stack<ScreenshotEditEventLog>();
            List<int> existingKeys = new List<int>();

            //製造編輯區內需要的物件暫時存放區
            // 設定不做prepushAction
            this._baseStack.IsLengthChangeDoAction = false;

            // Popping everything into a second stack and popping that back restores the original
            // order while visiting entries oldest first.
            while (this._baseStack.Count > 0)
            {
                needRebuildStack.Push(this._baseStack.Pop());
            }
            ScreenshotEditEventLog sel;
            while (needRebuildStack.Count > 0)
            {
                sel = needRebuildStack.Pop();
                if (sel.ActionType == ScreenshotEditActionType.Add || sel.ActionType == ScreenshotEditActionType.Del)
                {
                    foreach (var key in sel.Keys)
                    {
                        if (existingKeys.Contains(key))
                        {
                            existingKeys.Remove(key);
                        }
                        else
                        {
                            existingKeys.Add(key);
                        }
                    }
                }
                this._baseStack.Push(sel);
            }

            // 設定做prepushAction
            this._baseStack.IsLengthChangeDoAction = true;

            /// 資料分流區清單
            List<int> pictureBoxNullImages = new List<int>();
            // Pixelate regions, the picture boxes without an image, are moved ahead of all other
            // controls, each group keeping stack order, so pixelation is painted first and never
            // covers drawings or text.
            List<int> restTypes = new List<int>();

            Control controlTemp;
            // 對exitKeysBeDeleted為目標的繪圖先排序，這些為畫布繪圖部分
            while (existingKeys.Count > 0)
            {
                controlTemp = this._lensControlBoxs[existingKeys.First()];
                // 自由類
                if (controlTemp.GetType().Name.Equals("picturebox", StringComparison.CurrentCultureIgnoreCase))
                {
                    // 自由類--繪圖類像素化部分繪圖
                    if (((PictureBox)controlTemp).Image == null)
                    {
                        pictureBoxNullImages.Add(existingKeys.First());
                    }
                    // 自由類--繪圖類轉存部分繪圖
                    else
                    {
                        restTypes.Add(existingKeys.First());
                    }
                }
                // 已敘述型類
                else
                {
                    restTypes.Add(existingKeys.First());
                }
                existingKeys.Remove(existingKeys.First());
            }
            existingKeys.AddRange(pictureBoxNullImages.Concat(restTypes));

            // 先對exitKeysBeDeleted為目標的繪圖做畫布重描
            gra.DrawImage(this._backgroundPictureBox.Image, new PointF(0.0f, 0.0f));
            // Drawing runs over the background in that order: pixelated regions, then picture
            // regions and labels in the order they were added.
            foreach (var key in existingKeys)
            {
                controlTemp = this._lensControlBoxs[key];
                switch (controlTemp.GetType().Name.ToLower())
                {
                    case "picturebox":
                        // 自由類--繪圖類像素化部分繪圖
                        if (((PictureBox)controlTemp).Image == null)
                        {
                            this.SynthesisPixelatedCanvas(gra, controlTemp);
                        }
                        // 自由類--繪圖類轉存部分繪圖
                        else
                        {
                            // The region's own clone is drawn at the control's current location,
                            // so moves in target mode show up here.
                            gra.DrawImage(((PictureBox)controlTemp).Image, controlTemp.Location);
                        }
                        break;
                    case "label"://已敘述型類
                        // The label under edit is skipped, since the input box shows its text.
                        // Other labels are drawn with wrapping inside their rectangle, inset by
                        // the fixed offset.
                        if (controlTemp != this._drawTextModeEditLabel)
                        {
                            TextRenderer.DrawText(gra, controlTemp.Text, controlTemp.Font, new Rectangle(controlTemp.Location+(Size)this._fixedTextRendererBoxSize, controlTemp.Size-(Size)this._fixedTextRendererBoxSize), controlTemp.ForeColor,Color.Transparent, EditorForm.LIKE_TEXTBOX_SETTING);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// 將繪圖緩衝物件還原
        /// </summary>
        private void DrawSuitCanvas(Graphics graphic)
        {
            // These overloads fill in defaults: the end point from the current drag, colour and
            // shape type from DrawSuitValue, and a width equal to the size enum's number plus one.
            this.DrawSuitCanvas(graphic, this._suitModeDrawShape.End);
        }

        /// <summary>
        /// 將繪圖緩衝物件還原
        /// </summary>
        private void DrawSuitCanvas(Graphics graphic, Point end)
        {
            this.DrawSuitCanvas(graphic, end, this.GetColor(this.DrawSuitValue));
        }

        /// <summary>
        /// 將繪圖緩衝物件還原
        /// </summary>
        private void DrawSuitCanvas(Graphics graphic, Point end, Color penColor)
        {
            this.DrawSuitCanvas(graphic, end, penColor, this.DrawSuitValue.ShapeType);
        }

        /// <summary>
        /// 將繪圖緩衝物件還原
        /// </summary>
        private void DrawSuitCanvas(Graphics graphic, Point end, Color penColor, ScreenshotEditButtonTwoLvOneType shapeType)
        {
            this.DrawSuitCanvas(graphic, end, penColor, shapeType, Convert.ToInt32(this.DrawSuitValue.PenType.PenThicknessDegree) + 1);
        }

        /// <summary>
        /// 將繪圖緩衝物件還原
        /// </summary>
        private void DrawSuitCanvas(Graphics graphic, Point end, Color penColor, ScreenshotEditButtonTwoLvOneType shapeType, int penThicknessDegree)
        {
            // Rectangles and ellipses use the drag normalized to top-left and bottom-right; lines
            // use the raw start and end, so their direction stays.
            Rectangle? replaceRectangle = ConvertDrawShapeToRectangle(RefineDrawShape(this._suitModeDrawShape.Start, end));
            if (replaceRectangle != null)
            {
                Rectangle replaceRectangle2  = replaceRectangle.Value;
                switch (shapeType)
                {
                    case ScreenshotEditButtonTwoLvOneType.Circle:
                        graphic.DrawEllipse(new Pen(penColor, penThicknessDegree), replaceRectangle2);
                        break;
                    case ScreenshotEditButtonTwoLvOneType.Rectangle:
                        graphic.DrawRectangle(new Pen(penColor, penThicknessDegree), replaceRectangle2);
                        break;
                    case ScreenshotEditButtonTwoLvOneType.Line:
                        graphic.DrawLine(new Pen(penColor, penThicknessDegree), this._suitModeDrawShape.Start, end);
                        break;
                }
            }
        }

        /// <summary>
        /// 特別型別轉換(最小矩形區)
        /// </summary>
        private static MinRectangle? ConvertDrawShapeToMinRectangle(DrawShape target)
        {
            // The two comparisons become a key such as "(1,0)" that selects the corner order, and
            // the arguments go as smaller X, larger X, smaller Y, larger Y. Example: start (50,80)
            // and end (10,20) give "(0,0)", so X runs from 10 to 50 and Y from 20 to 80.
            switch (String.Format("({0},{1})", Convert.ToInt32(target.End.X >= target.Start.X), Convert.ToInt32(target.End.Y >= target.Start.Y)))
            {
                case "(1,1)":
                    //X => left to right
                    //Y => up to down
                    return new MinRectangle(target.Start.X, target.End.X, target.Start.Y, target.End.Y);
                case "(1,0)":
                    //X => left to right
                    //Y => down to up
                    return new MinRectangle(target.Start.X, target.End.X, target.End.Y, target.Start.Y);
                case "(0,1)":
                    //X => right to left
                    //Y => up to down
                    return new MinRectangle(target.End.X, target.Start.X, target.Start.Y, target.End.Y);
                case "(0,0)":
                    //X => right to left
                    //Y => down to up
                    return new MinRectangle(target.End.X, target.Start.X, target.End.Y, target.Start.Y);
                default:
                    return null;
            }
        }

        /// <summary>
        /// 特別型別轉換(矩形區)
        /// </summary>
        private static Rectangle? ConvertDrawShapeToRectangle(DrawShape? target)
        {
            if (target != null) {
                DrawShape needDrawShape = target.Value;
                // Size is End minus Start, which is non-negative when the shape came through
                // RefineDrawShape.
                return new Rectangle(needDrawShape.Start, (Size)needDrawShape.End - (Size)needDrawShape.Start);
            }
            return null;
        }

        /// <summary>
        /// 繪圖區塊歸納
        /// </summary>
        private static DrawShape? RefineDrawShape(Point p1, Point p2)
        {
            // Example: (50,10) and (20,40) give "(0,1)", and the shape becomes (20,10) to (50,40).
            switch (String.Format("({0},{1})", Convert.ToInt32(p2.X >= p1.X), Convert.ToInt32(p2.Y >= p1.Y)))
            {
                case "(1,1)":
                    //X => left to right
                    //Y => up to down
                    return new DrawShape(p1, p2);
                case "(1,0)":
                    //X => left to right
                    //Y => down to up
                    return new DrawShape(new Point(p1.X, p2.Y), new Point(p2.X, p1.Y));
                case "(0,1)":
                    //X => right to left
                    //Y => up to down
                    return new DrawShape(new Point(p2.X, p1.Y), new Point(p1.X, p2.Y));
                case "(0,0)":
                    //X => right to left
                    //Y => down to up
                    return new DrawShape(p2, p1);
                default:
                    return null;
            }
        }

        /// <summary>
        /// 產生最終<伴隨編輯結果>編輯畫面
        /// </summary>
        private Bitmap FinishEditRedrawVersion()
        {
            // The result is a new 32-bit ARGB bitmap the size of the form. It holds committed
            // edits only, since the input box's text is not drawn and a label under edit is
            // skipped.
            Bitmap returnBitmap = new Bitmap(this.Size.Width, this.Size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics returnGraphics = Graphics.FromImage(returnBitmap))
            {
                this.ReSynthesisCanvas(returnGraphics);
            }
            return returnBitmap;
        }

        /// <summary>
        /// 在經過座標編輯模式清理已被選對象
        /// </summary>
        private void TargetModeClear()
        {
            this.TargetModeClear(true);
        }
        
        /// <summary>
        /// 在經過座標編輯模式清理已被選對象
        /// </summary>
        private void TargetModeClear(bool refreshFlag)
        {
            // Clears the selection and Index together, keeping them parallel. With the flag set,
            // the preview box repaints so old borders vanish, which needs the text layer to have
            // loaded.
            if(this._selectedControls.Count != 0)
            {
                this._selectedControls.Clear();
                this._targetModeCDM.Index.Clear();
            }
            if (refreshFlag)
            {
                this._suitCanvasPictureBox.Refresh();
            }
        }

        /// <summary>
        /// target mode clear4return button
        /// 假若位移量小於使用者設定量 => 回傳false
        /// 反之回傳true
        /// </summary>
        private bool TargetModeMoveCheck()
        {
            // Mouse points are in screen coordinates; a change of at least 1 pixel on either axis
            // counts as a move.
            Point nowLocation = this._targetModeCDM.MousePointEnd;
            Point subLocationSize = nowLocation - (Size)this._targetModeCDM.MousePointStart;
            if (Math.Abs(subLocationSize.X) >= EditorForm.TARGET_MODE_CONTROL_MOVE_SENSITIVITY || Math.Abs(subLocationSize.Y) >= EditorForm.TARGET_MODE_CONTROL_MOVE_SENSITIVITY)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// target mode check
        /// </summary>
        private void TargetModeCheckSelectedRange()
        {
            // The selection is rebuilt from scratch on each call. A control is picked when its
            // top-left corner lies inside the normalized box, since the distances from that corner
            // to the box's two corners sum to exactly width plus height only inside or on the
            // edge. Example: box (0,0) to (100,50) gives 150; a control at (30,20) sums
            // 30+20+70+30 = 150 and is picked, while one at (120,20) sums 190 and is not.
            DrawShape? needCompute = RefineDrawShape(this._suitModeDrawShape.Start, this._suitModeDrawShape.End);
            if(needCompute != null)
            {
                this.TargetModeClear(false);
                DrawShape idtNeedCompute = (DrawShape)needCompute;
                Size idtNeedComputeSize = (Size)idtNeedCompute.End - (Size)idtNeedCompute.Start;
                int maxMoveSize = idtNeedComputeSize.Width + idtNeedComputeSize.Height;
                foreach (Control tControl in this._drawForm.Controls)
                {
                    Size startSubTControlIndex = (Size)idtNeedCompute.Start - (Size)tControl.Location;
                    Size endSubTControlIndex = (Size)idtNeedCompute.End - (Size)tControl.Location;
                    if (maxMoveSize >= Math.Abs(startSubTControlIndex.Width) + Math.Abs(startSubTControlIndex.Height) + Math.Abs(endSubTControlIndex.Width) + Math.Abs(endSubTControlIndex.Height) && tControl.Visible)
                    {
                        this._selectedControls.Add(tControl);
                        this._targetModeCDM.Index.Add(tControl.Location);
                    }
                }
                this._suitCanvasPictureBox.Refresh();
            }
        }


        /// <summary>
        /// baseStack.prePushAction
        /// </summary>
        private void PreStackClear()
        {
            // Empties the redo stack for a new edit. Controls of redoable Add entries can never
            // come back, so each is taken off the input layer if it is still there, removed from
            // _lensControlBoxs and disposed; other entries are just dropped.
            while (this._preStack.Count > 0)
            {
                ScreenshotEditEventLog sel = this._preStack.Pop();
                Control tControl;
                switch (sel.ActionType)
                {
                    case ScreenshotEditActionType.Add:
                        foreach (var key in sel.Keys)
                        {
                            tControl = this._lensControlBoxs[key];
                            //在規劃上Add的重做不會先做Remove動作<只存在於Revert留下的遺毒> => 故此時仍在表單上的項目要清除，否則會造成後來的Add紐刷新時影響受損
                            if (this._drawForm.Controls.Contains(tControl))
                            {
                                this._drawForm.Controls.Remove(tControl);
                            }
                            this._lensControlBoxs.Remove(key);
                            tControl.Dispose();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Canvaw Refresh for each function
        /// </summary>
        private void CanvasRefresh()
        {
            // Repaints the preview box, where target borders live, then the canvas layer.
            this._suitCanvasPictureBox.Refresh();
            this._canvasForm.Refresh();
        }

        /// <summary>
        /// Create PixelatedImage
        /// </summary>
        private Bitmap CreatePixelatedImage(Bitmap target, int latticeSize)
        {
            // Pixelates by averaging the RGB of each latticeSize square and filling that square
            // with the average, dropping alpha. Squares at the right and bottom edges average only
            // the pixels inside the image. Example with 10: a 25-pixel-wide image has squares
            // starting at 0, 10 and 20, and the last averages 5 columns. latticeSize has to be
            // positive for the loops to advance.
            Bitmap returnBitmap = new Bitmap(target.Width,target.Height);
            Graphics graphics = Graphics.FromImage(returnBitmap);
            Point startPoint = new Point(0, 0);
            Rectangle rectangle = new Rectangle(new Point(0,0), new Size(latticeSize, latticeSize));
            for(startPoint.Y = 0; startPoint.Y < target.Height;)
            {
                for (startPoint.X = 0; startPoint.X < target.Width;)
                {
                    int summarValueR=0, summarValueG = 0, summarValueB = 0, summarValueTimes = 0;
                    for (int x = startPoint.X; x < startPoint.X + latticeSize && x < target.Width; x++)
                    {
                        for(int y = startPoint.Y; y < startPoint.Y + latticeSize && y < target.Height; y++)
                        {
                            Color tempColor = target.GetPixel(x, y);
                            summarValueR += tempColor.R;
                            summarValueG += tempColor.G;
                            summarValueB += tempColor.B;
                            summarValueTimes++;
                        }
                    }
                    // Each square holds at least one pixel, since its start lies inside the image,
                    // so the divisor is never zero.
                    summarValueR /= summarValueTimes;
                    summarValueG /= summarValueTimes;
                    summarValueB /= summarValueTimes;

                    Color refineColor = Color.FromArgb(summarValueR,summarValueG,summarValueB);

                    rectangle.Location =  startPoint;
                    graphics.FillRectangle(new SolidBrush(refineColor), rectangle);
                    startPoint.X+=latticeSize;
                }
                startPoint.Y+=latticeSize;
            }
            return returnBitmap;
        }

        /// <summary>
        /// computeSuitableTargetPartToSynthesisPixelatedCanvas
        /// </summary>
        private void SynthesisPixelatedCanvas(Graphics targetGra, Control target)
        {
            Point index;
            Size imageSize;
            // Clips the region to the input layer's bounds, then draws that part pixelated at the
            // clipped corner. The key records whether each coordinate is non-negative.
            Size editorFormSize = this._drawForm.Size;
            // use target mouse index
            switch (String.Format("({0},{1})",Convert.ToInt32(target.Location.X >= 0), Convert.ToInt32(target.Location.Y >= 0)))
            {
                // Example on an 800x600 layer: a 100x40 region at (750,580) is clipped to 50x20.
                case "(1,1)":
                    //index is same
                    index = target.Location;
                    //if greater then
                    //{1}[Width]{2}[Height]{3}[Width]{4}[Height]
                    imageSize = new Size(index.X + target.Width > editorFormSize.Width ? editorFormSize.Width - index.X : target.Width, index.Y + target.Height > editorFormSize.Height ? editorFormSize.Height - index.Y : target.Height);
                    break;
                // With Y negative, the piece starts at the top edge and its height shrinks by the
                // overhang, never below zero. Example: Y -15 and height 40 give a height of 25.
                case "(1,0)":
                    //if minus then
                    //{1}[Width,0]{2}[Width+minus' abs,0]{3}[Width,Height+minus' abs]{4}[Width+minus' abs,Height+minus' abs]
                    //else if greater then
                    //{1}[Width,0]{2}[Width,0]{3}[Width,0]{4}[Width,0]
                    index = new Point(target.Location.X, 0);
                    imageSize = new Size(index.X + target.Width > editorFormSize.Width ? editorFormSize.Width - index.X : target.Width, target.Height + target.Location.Y < 0 ? 0 : target.Height + target.Location.Y);
                    break;
                case "(0,1)":
                    //if minus then
                    //{1}[0,Height]{2}[Width+minus' abs,Height]{3}[0,Height+minus' abs]{4}[Width+minus' abs,Height+minus' abs]
                    //else if greater then
                    //{1}[0,Height]{2}[0,Height]{3}[0,Height]{4}[0,Height]
                    index = new Point(0, target.Location.Y);
                    imageSize = new Size(target.Width + target.Location.X < 0 ? 0 : target.Width + target.Location.X, index.Y + target.Height > editorFormSize.Height ? editorFormSize.Height - index.Y : target.Height);
                    break;
                // With both coordinates negative, both overhangs are cut from the size, each
                // clamped at zero.
                case "(0,0)":
                    //if minus then
                    //{1}[0,0]{2}[Width+minus' abs,0]{3}[0,Height+minus' abs]{4}[Width+minus' abs,Height+minus' abs]
                    //else if greater then
                    //{1}[0,0]{2}[0,0]{3}[0,0]{4}[0,0]
                    index = new Point(0, 0);
                    imageSize = target.Size + (Size)target.Location;
                    imageSize.Width = imageSize.Width < 0 ? 0 : imageSize.Width;
                    imageSize.Height = imageSize.Height < 0 ? 0 : imageSize.Height;
                    break;
                default:
                    index = new Point(0, 0);
                    imageSize = new Size();
                    break;
            }
            // A fully clipped region draws nothing.
            if(imageSize.Width > 0 && imageSize.Height > 0) {
                if (this._pixelatedImage != null)
                {
                    // When the whole-image version is ready, the piece is cut from it, so its
                    // cells line up with the image's grid.
                    using (Bitmap piece = this._pixelatedImage.Clone(new Rectangle(index, imageSize), System.Drawing.Imaging.PixelFormat.Undefined))
                    {
                        targetGra.DrawImage(piece, index);
                    }
                }
                else
                {
                    // Otherwise the piece is cut from the original and pixelated on its own, with
                    // cells laid from the piece's corner, so the grid can differ from the one
                    // drawn once the whole image is ready.
                    using (Bitmap piece = this._image.Clone(new Rectangle(index, imageSize), System.Drawing.Imaging.PixelFormat.Undefined))
                    using (Bitmap pixelatedPiece = this.CreatePixelatedImage(piece, EditorForm.PIXELATED_IMAGE_CELL_SIZE))
                    {
                        targetGra.DrawImage(pixelatedPiece, index);
                    }
                }
            }
        }
        #endregion

        #region 方塊類原件開發包
        /// <summary>
        /// 編輯文字用物件
        /// </summary>
        private class TranparentTextBox : TextBox
        {
            /// <summary>
            /// A TextBox that keeps a second TextBox, textBoxControl, in step: the hiding members
            /// copy size, place, font, line settings, visibility, scrolling and refresh to it, but
            /// only through a TranparentTextBox reference. The text is copied by the form's
            /// TextChanged handler.
            /// </summary>
            public TranparentTextBox() : base()
            {
                this.textBoxControl = new TextBox();
                this.selectedFlag = false;
            }

            public TextBox textBoxControl { get; set; }

            /// <summary>
            /// Set while the left button is held down in the twin, so that mouse moves mirror its
            /// selection.
            /// </summary>
            public bool selectedFlag { get; set; }

            public new Size Size
            {
                get { return base.Size; }
                set {
                    base.Size = value;
                    this.textBoxControl.Size = value;
                }
            }

            public new int Width
            {
                get { return base.Width; }
                set {
                    base.Width = value;
                    this.textBoxControl.Width = value;
                }
            }

            public new int Height
            {
                get { return base.Height; }
                set {
                    base.Height = value;
                    this.textBoxControl.Height = value;
                }
            }

            public new Point Location
            {
                get { return base.Location; }
                set {
                    base.Location = value;
                    this.textBoxControl.Location = value;
                }
            }

            public new Font Font
            {
                get { return base.Font; }
                set {
                    base.Font = value;
                    this.textBoxControl.Font = value;
                }
            }

            public new bool Multiline
            {
                get { return base.Multiline; }
                set {
                    base.Multiline = value;
                    this.textBoxControl.Multiline = value;
                }
            }

            public new bool WordWrap
            {
                get { return base.WordWrap; }
                set {
                    base.WordWrap = value;
                    this.textBoxControl.WordWrap = value;
                }
            }

            public new ScrollBars ScrollBars
            {
                get { return base.ScrollBars; }
                set {
                    base.ScrollBars = value;
                    this.textBoxControl.ScrollBars = value;
                }
            }

            /// <summary>
            /// Show and Hide act on the twin first, then on this box.
            /// </summary>
            public new void Show()
            {
                this.textBoxControl.Show();
                base.Show();
            }

            public new void Hide()
            {
                this.textBoxControl.Hide();
                base.Hide();
            }

            public new void ScrollToCaret()
            {
                base.ScrollToCaret();
                this.textBoxControl.ScrollToCaret();
            }

            public new void Refresh()
            {
                base.Refresh();
                this.textBoxControl.Refresh();
            }

            /// <summary>
            /// 當文字異動時調整畫面顯示
            /// </summary>
            public void TextBoxReSize(Size maxSize, Size fixedTextBoxSize)
            {
                // Width is the measured text plus padding, capped at maxSize's width and never
                // below the sample string's width. Setting Size first lets the box wrap at that
                // width, so its display lines can be counted.
                Size initSize = TextRenderer.MeasureText("預設文字框寬度", this.Font);
                Size needSize = TextRenderer.MeasureText(this.Text, this.Font) + new Size(fixedTextBoxSize.Width, 0);
                needSize.Width = Math.Max(needSize.Width < maxSize.Width ? needSize.Width : maxSize.Width, initSize.Width);
                this.Size = needSize;
                int numberOfTextLines = this.GetLineFromCharIndex(this.Text.Length) + 1;
                int numberOfFormatLines = this.Lines.Length;
                // When wrapping makes more display lines than the text has hard lines, the height
                // grows in proportion. Example: measured height 40 for 2 hard lines and 3 display
                // lines gives 40/2*3 = 60, plus 6 padding, so 66. Otherwise the measured height
                // plus padding is used.
                if (numberOfTextLines > numberOfFormatLines)
                {
                    int height2 = needSize.Height / numberOfFormatLines * numberOfTextLines;
                    this.Size = new Size(needSize.Width, height2 + fixedTextBoxSize.Height);
                }
                else
                {
                    needSize.Height += fixedTextBoxSize.Height;
                    this.Size = needSize;
                }
                this.Refresh();
            }
        }
        
        /// <summary>
        /// 非standard可選回應引動method方式的Stack
        /// </summary>
        private class SpecialStack<T> : Stack<T> {
            /// <summary>
            /// Events stay off until IsLengthChangeDoAction is set.
            /// </summary>
            public SpecialStack()
            {
                this.IsLengthChangeDoAction = false;
            }
            /// <summary>
            /// prePushAction runs before the item is pushed, whatever IsLengthChangeDoAction says,
            /// so the listener sees the stack without the new item.
            /// </summary>
            public void Push(T item,bool doAction)
            {
                if(doAction && prePushAction != null)
                {
                    prePushAction(new object(), new EventArgs());
                }
                this.Push(item);
            }
            /// <summary>
            /// These hide the Stack&lt;T&gt; members, so only calls through a SpecialStack
            /// reference raise afterLengthChange.
            /// </summary>
            public new void Push(T item)
            {
                base.Push(item);
                if (this.afterLengthChange != null && this.IsLengthChangeDoAction)
                {
                    this.afterLengthChange(new object(), new EventArgs());
                }
            }
            public new T Pop()
            {
                T returnItem = base.Pop();
                if (this.afterLengthChange != null && this.IsLengthChangeDoAction)
                {
                    this.afterLengthChange(new object(), new EventArgs());
                }
                return returnItem;
            }
            public event EventHandler prePushAction;
            public event EventHandler afterLengthChange;
            public bool IsLengthChangeDoAction { get; set; }
        }


        /// <summary>
        /// 像素化圖片產生完成後的回呼
        /// </summary>
        private delegate void AfterCreatePixelatedImage();
        #endregion
    }
}
