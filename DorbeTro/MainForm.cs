/*
 * Shows a one-button main window whose click hides it, copies the primary screen into a new
 * EditorForm and opens an EditToolbarForm for it. The main window then listens to the editor:
 * Enter saves the edited image as a PNG in the Pictures folder and closes, and Escape or a MouseUp
 * closes without saving. Closing always shows the main window again, and every capture builds a
 * new editor and toolbar.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace DorbeTro
{
    ///<summary>
    /// 主選單表單
    ///</summary>
    public class MainForm : Form
    {
        #region 常數
        /// <summary>
        /// 隱藏主選單後等待其下視窗重繪再截圖的毫秒數
        /// </summary>
        private const int HIDE_BEFORE_CAPTURE_MILLISECONDS = 200;
        #endregion

        #region 變數
        /// <summary>
        /// 截圖按鈕
        /// </summary>
        private readonly Button _screenshotButton;

        /// <summary>
        /// 截圖編輯表單
        /// </summary>
        private EditorForm _editorForm;

        /// <summary>
        /// 截圖編輯工具列表單
        /// </summary>
        private EditToolbarForm _editToolbarForm;
        #endregion

        #region 建構子
        /// <summary>
        /// 主選單表單建構子
        /// </summary>
        public MainForm()
        {
            this._screenshotButton = new Button { Text = "截圖", Dock = DockStyle.Fill };
            this._screenshotButton.Click += this.ScreenshotButtonOnClick;
            this.Controls.Add(this._screenshotButton);
            this.ClientSize = new Size(240, 80);
            this.Text = "DorbeTro";
        }
        #endregion

        #region 事件
        /// <summary>
        /// 截圖按鈕<擷取主螢幕並開啟編輯表單與工具列>
        /// </summary>
        private void ScreenshotButtonOnClick(object sender, EventArgs e)
        {
            this.Hide();
            // Messages are pumped for a moment, so that the windows under the main window repaint before the capture.
            DateTime captureTime = DateTime.Now.AddMilliseconds(MainForm.HIDE_BEFORE_CAPTURE_MILLISECONDS);
            // DoEvents runs other queued handlers inside this click, and the 10 ms sleep stops the
            // wait from spinning the processor.
            while (DateTime.Now < captureTime)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // Only the primary screen is captured, and the editor is placed and sized to cover
            // exactly that screen.
            Rectangle screenBounds = Screen.PrimaryScreen.Bounds;
            this._editorForm = new EditorForm(screenBounds.Location, screenBounds.Size) { ShowInTaskbar = false };
            using (Bitmap screenImage = new Bitmap(screenBounds.Width, screenBounds.Height))
            {
                using (Graphics screenGraphics = Graphics.FromImage(screenImage))
                {
                    screenGraphics.CopyFromScreen(screenBounds.Location, new Point(0, 0), screenBounds.Size);
                }
                // screenImage is disposed as soon as this block ends, so the editor must not keep
                // relying on this instance after the setter returns.
                this._editorForm.MyBackgroundImage = screenImage;
            }
            this._editorForm.MouseUp += this.EditorFormOnMouseup;
            this._editorForm.KeyPress += this.EditorFormOnKeypress;
            // The toolbar subscribes the editor's other events, MouseDown among them, before the editor is shown.
            this._editToolbarForm = new EditToolbarForm(this._editorForm);
            // The toolbar is shown after the editor, and focus goes to the editor last, so key
            // presses reach the editor.
            this._editorForm.Show();
            this._editToolbarForm.Show();
            this._editorForm.Focus();
        }

        /// <summary>
        /// 編輯表單<Enter 存檔後結束，Esc 不存檔結束>
        /// </summary>
        private void EditorFormOnKeypress(object sender, KeyPressEventArgs e)
        {
            // KeyPress delivers Enter and Escape as the characters 13 and 27, the values of
            // Keys.Enter and Keys.Escape; every other key does nothing.
            switch (e.KeyChar)
            {
                case (char)Keys.Enter:
                    this.SaveEditedImage();
                    this.CloseEditor();
                    break;
                case (char)Keys.Escape:
                    this.CloseEditor();
                    break;
            }
        }

        /// <summary>
        /// 編輯表單<滑鼠右鍵放開，不存檔結束>
        /// </summary>
        private void EditorFormOnMouseup(object sender, MouseEventArgs e)
        {
            this.CloseEditor();
        }
        #endregion

        #region 內部方法
        /// <summary>
        /// 將編輯結果以日期時間命名存成PNG於使用者的圖片資料夾
        /// </summary>
        private void SaveEditedImage()
        {
            // DoNotVerify returns the path even when the folder does not exist yet, and
            // CreateDirectory then makes it or does nothing if it is already there.
            string picturesFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.DoNotVerify);
            Directory.CreateDirectory(picturesFolder);
            using (Bitmap editedImage = this._editorForm.MyBackgroundImage)
            {
                // The name runs down to milliseconds, so two saves get the same name only within
                // the same millisecond.
                editedImage.Save(Path.Combine(picturesFolder, DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png"), ImageFormat.Png);
            }
        }

        /// <summary>
        /// 關閉編輯表單與工具列並回到主選單
        /// </summary>
        private void CloseEditor()
        {
            // The toolbar, which subscribed to the editor's events, is closed before the editor,
            // and the main window then comes back.
            this._editToolbarForm.Close();
            this._editorForm.Close();
            this._editorForm.Dispose();
            this.Show();
        }
        #endregion
    }
}
