/*
 * Builds a borderless, always-on-top window with up to four toolbar rows that sits at the editor's
 * bottom-right corner and turns button clicks into changes of the editor's mode, shape, pen
 * thickness and pen colour. Every row is a BaseToolbar that CreateToolbar makes from an enum, and
 * each button's Name holds its member's integer value, which the click and paint handlers turn
 * back into the member. A click writes to EditorForm, and AfterButtonClick then repaints every
 * button and gives focus back to the editor. ToolbarRelayout uses the editor's mode and
 * _isColorWheelOpen to pick which rows show. Buttons are painted from the editor's current state,
 * so an editor event that changes that state only needs to call RefreshToolbarButtons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DorbeTro.Screenshot;

namespace DorbeTro
{
    ///<summary>
    /// 截圖編輯工具列表單(位於編輯表單右下角)
    ///</summary>
    public class EditToolbarForm : Form
    {
        #region 常數
        /// <summary>
        /// 工具按鈕的邊長
        /// </summary>
        private const int TOOLBAR_BUTTON_SIZE = 40;

        /// <summary>
        /// 工具列的高度(按鈕上下各留 BaseToolbar 的 8 像素)
        /// </summary>
        private const int TOOLBAR_HEIGHT = TOOLBAR_BUTTON_SIZE + BaseToolbar.TOOLBAR_VIEW_AND_BUTTON_RANGE * 2;

        /// <summary>
        /// 選取中的按鈕外框顏色
        /// </summary>
        private static readonly Color ChosenButtonBorderColor = Color.FromArgb(255, 183, 147);

        /// <summary>
        /// 按鈕上的文字標籤(未附圖示美術)
        /// </summary>
        private static readonly Dictionary<Enum, string> ButtonLabels = new Dictionary<Enum, string>
        {
            { ScreenshotEditButtonType.Revert, "復原" },
            { ScreenshotEditButtonType.CancelRevert, "重做" },
            { ScreenshotEditButtonType.Target, "選取" },
            { ScreenshotEditButtonType.Pixelate, "馬賽克" },
            { ScreenshotEditButtonType.DrawSuit, "圖形" },
            { ScreenshotEditButtonType.DrawText, "文字" },
            { ScreenshotEditButtonType.DrawFree, "畫筆" },
            { ScreenshotEditButtonTwoLvOneType.Rectangle, "矩形" },
            { ScreenshotEditButtonTwoLvOneType.Circle, "圓形" },
            { ScreenshotEditButtonTwoLvOneType.Line, "直線" },
            { ScreenshotEditButtonTwoLvTwoType.Small, "小" },
            { ScreenshotEditButtonTwoLvTwoType.Middle, "中" },
            { ScreenshotEditButtonTwoLvTwoType.Big, "大" }
        };
        #endregion

        #region 變數
        /// <summary>
        /// 所服務的截圖編輯表單
        /// </summary>
        private readonly EditorForm _editorForm;

        /// <summary>
        /// 編輯按鈕工具列
        /// </summary>
        private readonly BaseToolbar _editButtonToolbar;

        /// <summary>
        /// 圖形形狀工具列(畫圖形模式)
        /// </summary>
        private readonly BaseToolbar _shapeToolbar;

        /// <summary>
        /// 粗細與顏色工具列(畫圖形、文字、隨手畫模式)
        /// </summary>
        private readonly BaseToolbar _penToolbar;

        /// <summary>
        /// 色輪工具列
        /// </summary>
        private readonly BaseToolbar _colorWheelToolbar;

        /// <summary>
        /// 色輪工具列是否開啟
        /// </summary>
        private bool _isColorWheelOpen;
        #endregion

        #region 建構子
        /// <summary>
        /// 截圖編輯工具列表單建構子
        /// </summary>
        /// <param name="editorForm">所服務的截圖編輯表單</param>
        public EditToolbarForm(EditorForm editorForm)
        {
            // Every later step reads this editor, so it is stored first; this window never closes
            // it.
            this._editorForm = editorForm;
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            // BaseToolbar copies its Click and ButtonPaint handlers when it loads, so they are added here.
            this._colorWheelToolbar = this.CreateToolbar(ScreenshotEditColorWheelType.Color1, this.ColorWheelButtonOnClick);
            this._shapeToolbar = this.CreateToolbar(ScreenshotEditButtonTwoLvOneType.Rectangle, this.ShapeButtonOnClick);
            this._penToolbar = this.CreateToolbar(ScreenshotEditButtonTwoLvTwoType.Small, this.PenButtonOnClick);
            this._editButtonToolbar = this.CreateToolbar(ScreenshotEditButtonType.Revert, this.EditButtonOnClick);
            // Undo-stack changes move CanRevert and CanCancelRevert, which ToolbarButtonOnPaint
            // reads to grey the Revert and CancelRevert labels, so each of these events repaints
            // the buttons.
            this._editorForm.BaseStackChangeEvent += (object sender, EventArgs e) => { this.RefreshToolbarButtons(); };
            this._editorForm.PreStackChangeEvent += (object sender, EventArgs e) => { this.RefreshToolbarButtons(); };
            this._editorForm.EditToolbarNeedRefreshEvent += (object sender, EventArgs e) => { this.RefreshToolbarButtons(); };
            // The sender carries the new TopMost value as a boxed bool; any other sender makes the
            // cast throw InvalidCastException.
            this._editorForm.TopMostSettingEvent += (object sender, EventArgs e) =>
            {
                this.TopMost = (bool)sender;
                this.BringToFront();
            };
            // A click on the draw layer closes the colour row.
            this._editorForm.MouseDown += (object sender, MouseEventArgs e) =>
            {
                this._isColorWheelOpen = false;
                this.ToolbarRelayout();
            };
            // The first layout runs on Load, so the window has its size, its bottom-right position
            // and its row visibility before it first appears.
            this.Load += (object sender, EventArgs e) => { this.ToolbarRelayout(); };
        }
        #endregion

        #region 事件
        /// <summary>
        /// 編輯按鈕<復原、重做或切換編輯模式>
        /// </summary>
        private void EditButtonOnClick(object sender, EventArgs e)
        {
            // Name holds the member's integer value as text, so a name that is not a number throws
            // FormatException here.
            ScreenshotEditButtonType buttonType = (ScreenshotEditButtonType)Convert.ToInt32(((Control)sender).Name);
            switch (buttonType)
            {
                case ScreenshotEditButtonType.Revert:
                    this._editorForm.Revert();
                    break;
                case ScreenshotEditButtonType.CancelRevert:
                    this._editorForm.CancelRevert();
                    break;
                // Every other member is a mode. It is stored before the relayout because
                // ToolbarRelayout reads EditbuttonMode to choose the rows, and the colour row is
                // closed so it does not come back under the new mode.
                default:
                    this._editorForm.EditbuttonMode = buttonType;
                    this._editorForm.ChangeMode();
                    this._isColorWheelOpen = false;
                    this.ToolbarRelayout();
                    break;
            }
            this.AfterButtonClick();
        }

        /// <summary>
        /// 圖形形狀按鈕<設定畫圖形的形狀>
        /// </summary>
        private void ShapeButtonOnClick(object sender, EventArgs e)
        {
            // The suit is read, its ShapeType is changed and the whole value is assigned back, so
            // the editor's setter runs with the new shape and the pen settings are kept.
            ScreenshotEditSuitType drawSuitValue = this._editorForm.DrawSuitValue;
            drawSuitValue.ShapeType = (ScreenshotEditButtonTwoLvOneType)Convert.ToInt32(((Control)sender).Name);
            this._editorForm.DrawSuitValue = drawSuitValue;
            this.AfterButtonClick();
        }

        /// <summary>
        /// 粗細與顏色按鈕<設定目前模式的畫筆粗細，或開關色輪>
        /// </summary>
        private void PenButtonOnClick(object sender, EventArgs e)
        {
            ScreenshotEditButtonTwoLvTwoType buttonType = (ScreenshotEditButtonTwoLvTwoType)Convert.ToInt32(((Control)sender).Name);
            // ColorButton only opens or closes the colour row; every other member is a thickness,
            // written through CurrentPenValue to the pen of the current mode.
            if (buttonType == ScreenshotEditButtonTwoLvTwoType.ColorButton)
            {
                this._isColorWheelOpen = !this._isColorWheelOpen;
                this.ToolbarRelayout();
            }
            else
            {
                ScreenshotEditPenType penValue = this.CurrentPenValue;
                penValue.PenThicknessDegree = buttonType;
                this.CurrentPenValue = penValue;
            }
            this.AfterButtonClick();
        }

        /// <summary>
        /// 色輪按鈕<設定目前模式的畫筆顏色>
        /// </summary>
        private void ColorWheelButtonOnClick(object sender, EventArgs e)
        {
            // The swatch's Name is a ScreenshotEditColorWheelType value; it becomes the current
            // mode's pen colour, and the row closes after one pick.
            ScreenshotEditPenType penValue = this.CurrentPenValue;
            penValue.PenColor = (ScreenshotEditColorWheelType)Convert.ToInt32(((Control)sender).Name);
            this.CurrentPenValue = penValue;
            this._isColorWheelOpen = false;
            this.ToolbarRelayout();
            this.AfterButtonClick();
        }

        /// <summary>
        /// 工具按鈕繪製<文字標籤或色塊，標示目前選擇與滑鼠經過>
        /// </summary>
        private void ToolbarButtonOnPaint(object sender, PaintEventArgs e)
        {
            Control button = (Control)sender;
            // Buttons sit inside the toolbar's first child panel, so the toolbar is their
            // grandparent, and the enum type of its ButtonType turns the Name back into a member
            // of that row's enum.
            BaseToolbar toolbar = (BaseToolbar)button.Parent.Parent;
            Enum buttonType = (Enum)Enum.ToObject(toolbar.ButtonType.GetType(), Convert.ToInt32(button.Name));
            // The rectangle is one pixel smaller than the control each way because DrawRectangle
            // covers width + 1 pixels; for a 40 × 40 button it is (0, 0, 39, 39).
            Rectangle bounds = new Rectangle(0, 0, button.Width - 1, button.Height - 1);
            // The hover fill is painted first, so the label, swatch and border lie on top of it.
            if (buttonType.Equals(toolbar.CurrentButtonMouseHover))
            {
                e.Graphics.FillRectangle(Brushes.Gainsboro, bounds);
            }
            if (buttonType is ScreenshotEditColorWheelType || buttonType.Equals(ScreenshotEditButtonTwoLvTwoType.ColorButton))
            {
                // A swatch shows its own colour and ColorButton shows the current pen colour;
                // DicColorWheel is keyed by the colour's integer value.
                ScreenshotEditColorWheelType colorType = buttonType is ScreenshotEditColorWheelType ? (ScreenshotEditColorWheelType)buttonType : this.CurrentPenValue.PenColor;
                using (SolidBrush colorBrush = new SolidBrush(this._editorForm.DicColorWheel[Convert.ToInt32(colorType)]))
                {
                    // Inset by 6 pixels, a (0, 0, 39, 39) button gets the swatch (6, 6, 27, 27),
                    // which leaves a margin where the hover fill and the border stay visible.
                    e.Graphics.FillRectangle(colorBrush, Rectangle.Inflate(bounds, -6, -6));
                }
            }
            else
            {
                bool isDisabled = (buttonType.Equals(ScreenshotEditButtonType.Revert) && !this._editorForm.CanRevert) || (buttonType.Equals(ScreenshotEditButtonType.CancelRevert) && !this._editorForm.CanCancelRevert);
                // Every non-colour button painted here needs a key in ButtonLabels, or the lookup
                // throws KeyNotFoundException, so a new member in these enums needs a label too.
                TextRenderer.DrawText(e.Graphics, EditToolbarForm.ButtonLabels[buttonType], button.Font, bounds, isDisabled ? Color.Silver : Color.Black, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
            // Boxed enums are equal only when both type and value match, so a mode and a thickness
            // with the same integer never mark each other's buttons.
            Enum[] chosenTypes = { this._editorForm.EditbuttonMode, this._editorForm.DrawSuitValue.ShapeType, this.CurrentPenValue.PenThicknessDegree, this.CurrentPenValue.PenColor };
            // Revert is the editor's mode before any tool is chosen, and is never marked as chosen.
            if (chosenTypes.Contains(buttonType) && !buttonType.Equals(ScreenshotEditButtonType.Revert))
            {
                using (Pen chosenPen = new Pen(EditToolbarForm.ChosenButtonBorderColor, 2))
                {
                    // The inset keeps the 2-pixel pen, which is centred on the edge, inside the
                    // button: for (0, 0, 39, 39) it draws (1, 1, 37, 37).
                    e.Graphics.DrawRectangle(chosenPen, Rectangle.Inflate(bounds, -1, -1));
                }
            }
        }
        #endregion

        #region 內部方法
        /// <summary>
        /// 目前編輯模式所用的畫筆規格(畫圖形、畫文字或隨手畫)
        /// </summary>
        private ScreenshotEditPenType CurrentPenValue
        {
            get
            {
                // DrawSuit keeps its pen inside DrawSuitValue. Any mode other than DrawSuit and
                // DrawText, Target and Pixelate included, reads and writes DrawFreeValue.
                switch (this._editorForm.EditbuttonMode)
                {
                    case ScreenshotEditButtonType.DrawSuit:
                        return this._editorForm.DrawSuitValue.PenType;
                    case ScreenshotEditButtonType.DrawText:
                        return this._editorForm.DrawTextValue;
                    default:
                        return this._editorForm.DrawFreeValue;
                }
            }
            set
            {
                switch (this._editorForm.EditbuttonMode)
                {
                    case ScreenshotEditButtonType.DrawSuit:
                        // A new suit is built from the given pen and the current shape, so
                        // changing the pen never resets the chosen shape.
                        this._editorForm.DrawSuitValue = new ScreenshotEditSuitType(value, this._editorForm.DrawSuitValue.ShapeType);
                        break;
                    case ScreenshotEditButtonType.DrawText:
                        this._editorForm.DrawTextValue = value;
                        break;
                    default:
                        this._editorForm.DrawFreeValue = value;
                        break;
                }
            }
        }

        /// <summary>
        /// 產生一列列舉對應的工具列
        /// </summary>
        /// <param name="buttonType">按鈕類型列舉</param>
        /// <param name="buttonOnClick">按鈕點擊事件</param>
        private BaseToolbar CreateToolbar(Enum buttonType, EventHandler buttonOnClick)
        {
            int buttonCount = Enum.GetValues(buttonType.GetType()).Length;
            // The width comes from the number of members of the enum type: for n buttons and a gap
            // g it is n·(40 + g) + g, one gap before each button and one after the last, so 3
            // buttons with g = 4 give 136. The Label only serves as a 40 × 40 sample, because the
            // labels are painted.
            BaseToolbar toolbar = new BaseToolbar(new Size((TOOLBAR_BUTTON_SIZE + BaseToolbar.BUTTON_AND_BUTTON_RANGE) * buttonCount + BaseToolbar.BUTTON_AND_BUTTON_RANGE, TOOLBAR_HEIGHT), new Label { Size = new Size(TOOLBAR_BUTTON_SIZE, TOOLBAR_BUTTON_SIZE) }, buttonType);
            toolbar.Click += buttonOnClick;
            toolbar.ButtonPaint += this.ToolbarButtonOnPaint;
            // BaseToolbar's own hover Refresh does not reach its buttons under Mono, so the button itself is repainted.
            toolbar.ButtonMouseEnterAfter += (object sender, EventArgs e) => { ((Control)sender).Refresh(); };
            toolbar.ButtonMouseLeaveAfter += (object sender, EventArgs e) => { ((Control)sender).Refresh(); };
            // RefreshToolbarButtons walks this Controls collection, so every row added here is
            // repainted after each click.
            this.Controls.Add(toolbar);
            return toolbar;
        }

        /// <summary>
        /// 依編輯模式顯示需要的工具列，由下往上疊放，並把表單放在編輯表單右下角
        /// </summary>
        private void ToolbarRelayout()
        {
            ScreenshotEditButtonType editButtonMode = this._editorForm.EditbuttonMode;
            // The pen row shows in the three drawing modes and the shape row only in DrawSuit. The
            // colour row shows only when the pen row does and it has been opened. The edit row
            // always shows, so Max never sees an empty sequence.
            bool isPenToolbarShown = editButtonMode == ScreenshotEditButtonType.DrawSuit || editButtonMode == ScreenshotEditButtonType.DrawText || editButtonMode == ScreenshotEditButtonType.DrawFree;
            // Rows are listed from top to bottom, and isToolbarsShown matches them index by index.
            BaseToolbar[] toolbars = { this._colorWheelToolbar, this._shapeToolbar, this._penToolbar, this._editButtonToolbar };
            bool[] isToolbarsShown = { isPenToolbarShown && this._isColorWheelOpen, editButtonMode == ScreenshotEditButtonType.DrawSuit, isPenToolbarShown, true };
            int height = toolbars.Where((toolbar, i) => isToolbarsShown[i]).Sum(toolbar => toolbar.Height);
            int width = toolbars.Where((toolbar, i) => isToolbarsShown[i]).Max(toolbar => toolbar.Width);
            // In DrawSuit with the colour row closed, three rows show, so the window is three rows
            // tall and as wide as the widest of them; narrower rows stay left-aligned at x = 0.
            this.Size = new Size(width, height);
            // The window's bottom-right corner meets the editor's, so extra rows make it grow
            // upward and the edit row stays on the editor's bottom edge.
            this.Location = new Point(this._editorForm.Right - width, this._editorForm.Bottom - height);
            int top = 0;
            for (int i = 0; i < toolbars.Length; i++)
            {
                toolbars[i].Visible = isToolbarsShown[i];
                if (isToolbarsShown[i])
                {
                    toolbars[i].Location = new Point(0, top);
                    top += toolbars[i].Height;
                }
            }
        }

        /// <summary>
        /// 按鈕點擊後重繪工具列，並把焦點還給編輯表單
        /// </summary>
        private void AfterButtonClick()
        {
            this.RefreshToolbarButtons();
            // Focus goes back to the editor, so keyboard input such as Enter and Escape reaches it
            // instead of this window.
            this._editorForm.Focus();
        }

        /// <summary>
        /// 重繪各工具列的按鈕(Mono 的 Refresh 只重繪控制項與其直接子控制項，按鈕在工具列的外觀 Panel 之內)
        /// </summary>
        private void RefreshToolbarButtons()
        {
            foreach (BaseToolbar toolbar in this.Controls.OfType<BaseToolbar>())
            {
                // Controls[0] is the panel that holds the buttons, the same parent that
                // ToolbarButtonOnPaint climbs from.
                toolbar.Controls[0].Refresh();
            }
        }
        #endregion
    }
}
