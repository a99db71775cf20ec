/*
 * Hosts the HIPOT step editor. It is a grid where each row is one test step, and the row's
 * Function decides which cells can be edited and which defaults they get. CellValidating checks
 * each edit against ranges set per Function and against limits that span several fields, then
 * rewrites numbers as fixed-decimal text. CellValueChanged refills a row whenever its Function
 * changes. Rows can be added, cleared, saved to comma-separated .cfg files and reopened from them.
 * LOAD writes every row to the instrument through the session in GlobalSettings and reads each
 * setting back. GlobalSettings.TEST_Check records empty ("0"), changed ("1") or loaded ("2"), and
 * only a complete load enables the test button.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using Ivi.Visa;
using System.Threading;
using System.Text;
using System.Linq; // LINQ is required for calculations and data loading.
using System.Text.RegularExpressions;   //Regular Expression


namespace RENVILIN
{
    // 主視窗類別 MAIN_Form：程式的主畫面，包含選單、設定與功能主視窗
    // 負責整體視窗初始化、使用者操作流程控制
    public class MAIN_Form : Form 
    {
        // 每一步驟的對應功能模式,透過選定 PM 型號來決定 /  Function的下拉式選單
        private readonly Dictionary<string, string[]> FunctionMap = new Dictionary<string, string[]>()
        {
            {"1", new[] { "ACW", "CONT" }},                  // 單機型
            {"2", new[] { "ACW", "DCW", "CONT" }},           // DCW 擴充版   可打ACW DCW CONT
            {"3", new[] { "ACW", "DCW", "IR", "CONT" }},     // IR 擴充版   可打ACW DCW IR CONT    
            {"4", new[] { "ACW", "DCW", "IR", "GB", "CONT" }},   // GB IR 擴充版
            {"5", new[] { "DCW", "IR" }}                   // DCW+IR 機型   可打DCW IR 
        };
        /// <summary>
        /// Only the Exit menu item and FormClosing set this flag. While it is true, CellValidating
        /// returns before running any check, so a cell left holding bad text cannot raise a message
        /// box or cancel validation during shutdown.
        /// </summary>
        private bool isForceClosing = false; // 標記是否為強制關閉

        /// <summary>
        /// The constructor creates and starts this timer with a 1000 ms interval. A
        /// System.Windows.Forms.Timer raises Tick on the UI thread, so StatusTimer_Tick may touch
        /// controls without marshalling.
        /// </summary>
        private System.Windows.Forms.Timer statusTimer;
        // 定時器 statusTimer：controls the periodic update of the status bar.(Circulating cycles)
        // 每隔數秒（INTERVAL）自動更新一次主視窗下方的狀態列資訊，例如：
        // 顯示目前時間、通訊狀態、設備型號等資訊。
        // 讓使用者無需手動刷新就能隨時得知最新系統狀態。
        // 狀態列 資訊   變數值設定於 GlobalSettings 類別  statusTimer會觸發GlobalSettings.UpdateStatus
        // 此類別 接收到外部單元的StatusChanged
        // Decrease Coupling and Enhance Scalability

        private IMessageBasedSession session;

        /// <summary>
        /// InitializeComponent never assigns this field, so it stays null and the check in Dispose
        /// skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The designer's items are discarded at load. SetupMenuItems clears the strip and rebuilds
        /// Setting, a LINK status item and Exit, and UpdateLinkStatusUI later swaps the item at
        /// index 1.
        /// </summary>
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem settingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        /// <summary>
        /// This is the step table. InitDataGridView builds its columns in code, and every handler
        /// looks cells up by the column Name given there. Renaming a column therefore means
        /// changing each string lookup in this class.
        /// </summary>
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Button LOAD_Button;
        private System.Windows.Forms.Button NEW_Button;
        private System.Windows.Forms.Button ADD_Button;
        private System.Windows.Forms.Button SAVE_Button;
        private System.Windows.Forms.Button OPEN_Button;
        /// <summary>
        /// Stays hidden except while LOAD runs. It shows the step number being written, and LOAD's
        /// finally block hides it again.
        /// </summary>
        private System.Windows.Forms.Label Load_Step_label;
        /// <summary>
        /// Enabled only at the end of a LOAD that sent and verified every row. The constructor,
        /// every grid value change, ADD, NEW, OPEN and row removal disable it again.
        /// </summary>
        private System.Windows.Forms.Button TEST_button;
        /// <summary>
        /// The constructor hides this button. Its handler opens TEST_Form modally without checking
        /// TEST_Check.
        /// </summary>
        private System.Windows.Forms.Button TEST_PAGE_button;
        private System.Windows.Forms.StatusStrip statusStrip1;
        /// <summary>
        /// Two places write these four labels: the StatusChanged handler, and
        /// OnOpenPortSettingsClick right after the interface dialog closes. Every label after the
        /// time starts with a " | " separator.
        /// </summary>
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_Time;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_Model;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_COM;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_Ver;

        /// <summary>
        /// The order matters. InitializeComponent creates the controls that the following lines
        /// use, and InitDataGridView must build the columns before MAIN_Form_Load looks up the
        /// Function column by name.
        /// </summary>
        public MAIN_Form()
        {
            InitializeComponent();
            InitDataGridView();                                                     // 初始化 DataGridView
            this.StartPosition = FormStartPosition.CenterScreen;
            Load_Step_label.Visible = false;                                        // 隱藏"步驟載入中" 文字標籤
            // TEST_PAGE_button is hidden at startup.
            TEST_PAGE_button.Visible = false;                                       // Test button

            // The form starts in the empty state: no rows, TEST_Check "0", and the test button
            // disabled until a LOAD succeeds.
            GlobalSettings.TEST_Check = "0";
            TEST_button.Enabled = false;

            // These are placeholder texts for the status bar handler, which re-reads these
            // GlobalSettings values on every call.
            GlobalSettings.Model_Data = "No Moedl.";
            GlobalSettings.SelectedComPort = "Device: Not Connected.";
            // The timer starts ticking here, before the form is shown. The StatusChanged
            // subscription that writes the labels is only added in MAIN_Form_Load.
            statusTimer = new System.Windows.Forms.Timer { Interval = 1000 };
            statusTimer.Tick += StatusTimer_Tick;
            statusTimer.Start();
        }

        /// <summary>
        /// Runs once per second on the UI thread and only formats the clock. The labels are written
        /// by the StatusChanged handler added in MAIN_Form_Load, which takes a time string and
        /// reads model, port and version from GlobalSettings itself.
        /// </summary>
        private void StatusTimer_Tick(object sender, EventArgs e)      // event handler Parameter is sender 、event defines sender.)
        {// 每一秒更新一次顯示時間文字，透過事件通知主視窗更新畫面
            // The format gives a four-digit year, then month and day padded to two digits, then a
            // 24-hour time with seconds. In a custom format string, '/' becomes the current
            // culture's date separator.
            string nowTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");// 用GlobalSettings中的 StatusText 存目前時間
            GlobalSettings.UpdateStatus(nowTime); // 更新GlobalSettings.StatusText與時間事件    
        }


        // 主視窗 載入事件
        private void MAIN_Form_Load(object sender, EventArgs e)
        {
            // The menu is rebuilt first so that Setting is item 0 and the LINK item is item 1, the
            // position where UpdateLinkStatusUI later reinserts it.
            SetupMenuItems(menuStrip1);


            // Narrows the Function dropdown to what GlobalSettings.SelectedPM allows. A SelectedPM
            // that is not a FunctionMap key leaves all five functions available.
            UpdateFunctionColumnOptions();  // 每一步驟的對應功能模式
            GlobalSettings.EnableDoubleBuffering(dataGridView1);    //強制啟用雙重緩衝，並確認它會產生效果 ,避免閃爍與提升效能  
                                                                    // 開啟 ComboBox 編輯即時提交值
            dataGridView1.CurrentCellDirtyStateChanged += dataGridView1_CurrentCellDirtyStateChanged;

            // 綁定資料變更事件 
            dataGridView1.CellValueChanged += dataGridView1_CellValueChanged;
            // Mono enters edit mode on a new row's first cell before Rows.Add or OPEN fills it. A
            // cell set while it is being edited shows its new value, so ending that edit cannot
            // write the old one back.
            dataGridView1.CellValueChanged += (s, ev) => { if (dataGridView1.IsCurrentCellInEditMode && dataGridView1.CurrentCellAddress == new Point(ev.ColumnIndex, ev.RowIndex)) dataGridView1.RefreshEdit(); };

            // 綁定「行被刪除 的事件」
            dataGridView1.RowsRemoved += dataGridView1_RowsRemoved;

          
            // 綁定驗證事件（選填）
            dataGridView1.CellValidating += dataGridView1_CellValidating;

            // CellValueChanged now has two handlers: the named defaults handler, then the
            // anonymous edit-refresh lambda. OPEN detaches only the named one.
            // EditingControlShowing attaches the keystroke filter each time a cell enters edit
            // mode.
            dataGridView1.EditingControlShowing += dataGridView1_EditingControlShowing;



            // 訂閱狀態更新事件（全域式通知）,更新主視窗狀態列   
            GlobalSettings.StatusChanged += (time) =>
            {
                // Receives the time string on each call. Model, port and version are read from
                // GlobalSettings every time, so a change there shows on the next call.
                toolStripStatusLabel_Time.Text = time;
                toolStripStatusLabel_Model.Text = " | " + GlobalSettings.Model_Data;
                toolStripStatusLabel_COM.Text = " | " + GlobalSettings.SelectedComPort;
                toolStripStatusLabel_Ver.Text = " | " + GlobalSettings.Soft_Ver;
            };


        }
        // 建立並設定 MenuStrip 的選單項目
        private void SetupMenuItems(MenuStrip strip)
        {
            // 清除原有項目（避免在 Load 後重複加入）
            strip.Items.Clear();

            // 建立主選單：設定 Setting
            ToolStripMenuItem settingMenu = new ToolStripMenuItem("Setting");
            // Setting is always index 0 here. UpdateLinkStatusUI relies on that when it inserts
            // the new LINK item at index 1.
            strip.Items.Add(settingMenu);

            // 加入 Interface Setting 子選項，並設定事件
            ToolStripMenuItem portSettingItem = new ToolStripMenuItem("Interface Setting", null, OnOpenPortSettingsClick);
            settingMenu.DropDownItems.Add(portSettingItem);

            // Starts as LINK OFF in red whatever GlobalSettings.LinkStatus holds. The menu shows
            // the real state only after the interface dialog has been closed once.
            ToolStripMenuItem linkStatusItem = new ToolStripMenuItem("LINK OFF");
            strip.Items.Add(linkStatusItem);
            linkStatusItem.ForeColor = Color.Red;

            // Exit 項目
            ToolStripMenuItem exitItem = new ToolStripMenuItem("Exit", null, OnExitClick);
            // Exit raises isForceClosing before closing. The window's close box instead reaches
            // FormClosing with the flag still false.
            strip.Items.Add(exitItem);
        }

        /// <summary>
        /// This is the Exit menu path. Raising the flag first makes CellValidating skip its checks
        /// while the grid loses focus during Close.
        /// </summary>
        private void OnExitClick(object sender, EventArgs e)
        {
            isForceClosing = true; // 設定為強制關閉
            Close();
        }
        // 開啟 port 設定表單 Interface_Form
        private void OnOpenPortSettingsClick(object sender, EventArgs e)
        {
            // ShowDialog blocks until Interface_Form closes, so the lines below see whatever PM,
            // VT and link values GlobalSettings holds at that point.
            var PortForm = new Interface_Form();
            PortForm.ShowDialog();
            // A trace line on standard output; it does not affect the UI.
            Console.WriteLine($"Selected: PM={GlobalSettings.SelectedPM}, VT={GlobalSettings.SelectedVT}");

            // Replaces the LINK menu item to match GlobalSettings.LinkStatus: LINK OK in green or
            // LINK OFF in red.
            UpdateLinkStatusUI();   // 更新主視窗通訊情形選單文字與顏色
            // The labels are written here at once instead of waiting for the next tick. When the
            // link is down they show fixed disconnected texts until the StatusChanged handler next
            // writes them from GlobalSettings.
            if (GlobalSettings.LinkStatus)  // 更新主視窗狀態表列的型號、COM port、版本
            {
                toolStripStatusLabel_Model.Text = " | " + GlobalSettings.Model_Data;
                toolStripStatusLabel_COM.Text = " | " + GlobalSettings.SelectedComPort;
                toolStripStatusLabel_Ver.Text = " | " + GlobalSettings.Soft_Ver;
            }
            else
            {
                toolStripStatusLabel_Model.Text = " | No Moedl";
                toolStripStatusLabel_COM.Text = " | Device: Not Connected";
                toolStripStatusLabel_Ver.Text = " | " + GlobalSettings.Soft_Ver;

            }

            // The grid is emptied after every visit to the dialog, because rows made under another
            // PM could hold functions the new PM excludes. The Function list is then narrowed to
            // the current PM.
            dataGridView1.Rows.Clear();     // 清除 DataGridView 裡的所有資料
            UpdateFunctionColumnOptions();  // 每一步驟的對應功能模式
        }



        // 更新通訊狀態選單（移除舊 LINK項目 → 建立新 LINK 通訊狀態指示）
        private void UpdateLinkStatusUI()
        {
            // 尋找並移除名稱為 "LINK OK" or "LINK OFF" 的 ToolStripMenuItem
            foreach (ToolStripItem item in menuStrip1.Items)
            {
                // Matches by text, so only an item whose Text is exactly LINK OK or LINK OFF is
                // removed. Leaving the loop right after Remove means the collection is not
                // enumerated again after it changes.
                if (item.Text == "LINK OK" || item.Text == "LINK OFF")
                {
                    menuStrip1.Items.Remove(item);
                    break; // 找到就可以離開
                }
            }

            // 再插入新的 LINK 項目
            var linkStatus = new ToolStripMenuItem(GlobalSettings.LinkStatus ? "LINK OK" : "LINK OFF")
            {
                ForeColor = GlobalSettings.LinkStatus ? Color.Green : Color.Red
            };

            // Index 1 places the item right after Setting, which SetupMenuItems always adds as
            // item 0.
            menuStrip1.Items.Insert(1, linkStatus); // 插入在 Setting 後面
        }
        /// <summary>
        /// Builds the 28 columns in a fixed order. SAVE writes fields in this order, ADD passes its
        /// Rows.Add values in it, and AddValidatedRow fills cells by this index. A column added or
        /// moved here changes the .cfg layout and must be mirrored in all three places.
        /// </summary>
        private void InitDataGridView()  // 初始化 DataGridView
        {
            // 設定color
            dataGridView1.EnableHeadersVisualStyles = false;    //禁用欄位標頭上的視覺樣式
            dataGridView1.AllowUserToResizeRows = false;        //禁止使用者調整列高
            dataGridView1.BackgroundColor = Color.Black;        // 表格背景 
            dataGridView1.DefaultCellStyle.BackColor = Color.Black; // 儲存格背景
            dataGridView1.DefaultCellStyle.ForeColor = Color.White; // 儲存格文字
            dataGridView1.ColumnHeadersDefaultCellStyle.BackColor = Color.Black; // 標題背景
            dataGridView1.ColumnHeadersDefaultCellStyle.ForeColor = Color.White; // 標題文字
            dataGridView1.GridColor = Color.Gray; // 格線顏色
            dataGridView1.CellBorderStyle = DataGridViewCellBorderStyle.Single; // 單線格線

            // With no blank new-row at the bottom, every row is a data row. The AllowUserToAddRows
            // checks elsewhere therefore always count Rows.Count as the step count, and IsNewRow
            // is never true.
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // EditOnEnter puts a cell into edit mode as soon as it becomes current. A dropdown can
            // be used with one click, and EditingControlShowing fires on every cell entry.
            dataGridView1.EditMode = DataGridViewEditMode.EditOnEnter;

            // 清除預設欄位
            dataGridView1.Columns.Clear();
            // For text columns the Name is the key every handler uses. The header text is only
            // what SAVE writes on the first file line, so the four "Unit" headers repeat there.
            dataGridView1.Columns.Add("Step", "Step");
            dataGridView1.Columns.Add("Step_Name", "Step_Name");


            // 功能欄位（下拉選單）
            DataGridViewComboBoxColumn functionCol = new DataGridViewComboBoxColumn();
            functionCol.Name = "Function";
            functionCol.HeaderText = "Function";
            // The column-level list holds all five functions. UpdateFunctionColumnOptions replaces
            // it with the PM's subset at load and after the interface dialog.
            functionCol.Items.AddRange(new string[] { "ACW", "DCW", "IR", "GB", "CONT" });
            dataGridView1.Columns.Add(functionCol);

            DataGridViewComboBoxColumn freqCol = new DataGridViewComboBoxColumn();
            freqCol.Name = "Freq";
            freqCol.HeaderText = "Freq(Hz)";
            // Column-level item lists are the starting lists for new cells. CellValueChanged and
            // AddValidatedRow replace them per cell through SetComboBoxCell, so one row's Freq or
            // FILTER list can differ from another's.
            freqCol.Items.AddRange(new string[] { "50", "60" });
            dataGridView1.Columns.Add(freqCol);

            dataGridView1.Columns.Add("Value", "Value");
            dataGridView1.Columns.Add("ValueUnit", "Unit");

            dataGridView1.Columns.Add("Hi_Set", "Hi_Set");
            dataGridView1.Columns.Add("HiUnit", "Unit");

            dataGridView1.Columns.Add("Lo_Set", "Lo_Set");
            dataGridView1.Columns.Add("LoUnit", "Unit");

            dataGridView1.Columns.Add("Ref", "Ref");
            dataGridView1.Columns.Add("RefUnit", "Unit");



            dataGridView1.Columns.Add("Ramp", "RAMP(s)");
            dataGridView1.Columns.Add("Test", "TEST(s)");
            dataGridView1.Columns.Add("Wait", "WAIT(s)");
            dataGridView1.Columns.Add("Down", "DOWN(s)");
            dataGridView1.Columns.Add("PassHold", "PASS_Hold(s)");
            dataGridView1.Columns.Add("InitVolt", "Init_Volt(%)");


            // 下拉選單欄位
            DataGridViewComboBoxColumn arcFuncCol = new DataGridViewComboBoxColumn() { Name = "ARC_Func", HeaderText = "ARC_Func" };
            arcFuncCol.Items.AddRange(new string[] { "OFF", "ON_CONT", "ON_STOP" });
            dataGridView1.Columns.Add(arcFuncCol);
            dataGridView1.Columns.Add("ARC_Set", "ARC_SET(mA)");

            DataGridViewComboBoxColumn arcSpeedCol = new DataGridViewComboBoxColumn() { Name = "ARC_Speed", HeaderText = "ARC_Speed" };
            arcSpeedCol.Items.AddRange(new string[] { "FAST", "NORMAL", "SLOW" });
            dataGridView1.Columns.Add(arcSpeedCol);

            DataGridViewComboBoxColumn groundModeCol = new DataGridViewComboBoxColumn() { Name = "GROUND_Mode", HeaderText = "GROUND_Mode" };
            groundModeCol.Items.AddRange(new string[] { "ON", "OFF" });
            dataGridView1.Columns.Add(groundModeCol);

            DataGridViewComboBoxColumn maxHoldCol = new DataGridViewComboBoxColumn() { Name = "MAX_Hold", HeaderText = "MAX_Hold" };
            maxHoldCol.Items.AddRange(new string[] { "ON", "OFF" });
            dataGridView1.Columns.Add(maxHoldCol);

            DataGridViewComboBoxColumn contactCol = new DataGridViewComboBoxColumn() { Name = "CONTACT", HeaderText = "CONTACT" };
            contactCol.Items.AddRange(new string[] { "ON", "OFF" });
            dataGridView1.Columns.Add(contactCol);

            DataGridViewComboBoxColumn filterCol = new DataGridViewComboBoxColumn() { Name = "FILTER", HeaderText = "FILTER" };
            filterCol.Items.AddRange(new string[] { "ON", "OFF" });
            dataGridView1.Columns.Add(filterCol);

            DataGridViewComboBoxColumn irModeCol = new DataGridViewComboBoxColumn() { Name = "IR_Mode", HeaderText = "IR_Mode" };
            irModeCol.Items.AddRange(new string[] { "STOP_ON_FAIL", "STOP_ON_PASS", "TIMER" });
            dataGridView1.Columns.Add(irModeCol);

            DataGridViewComboBoxColumn gndOffsetCol = new DataGridViewComboBoxColumn() { Name = "GND_Offset", HeaderText = "GND_Offset" };
            gndOffsetCol.Items.AddRange(new string[] { "ON", "OFF" });
            dataGridView1.Columns.Add(gndOffsetCol);

            dataGridView1.Columns.Add("GB_Contact", "GB_Contact(s)");

            // 所有欄位設為自動調整
            foreach (DataGridViewColumn col in dataGridView1.Columns)
            {
                // AllCells sizes each column to its widest cell including the header, so long
                // values widen the column as rows are added.
                col.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            }
            // 禁用欄位排序功能
            foreach (DataGridViewColumn col in dataGridView1.Columns)
            {
                // Sorting is off because row order is the step order. RowsRemoved renumbers Step
                // by position, and LOAD sends rows from top to bottom.
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            // 固定凍結 Index 0 ~ 2 欄
            dataGridView1.Columns[2].Frozen = true; // Step ~ Function
        }
        /// <summary>
        /// Looks up SelectedPM in FunctionMap, whose keys are "1" to "5"; any other value falls
        /// back to all five functions. Only the column's dropdown list changes, and cells already
        /// holding a function keep it, so OnOpenPortSettingsClick clears the rows before calling
        /// this.
        /// </summary>
        private void UpdateFunctionColumnOptions()  // 每一步驟的對應功能模式
        {
            // 取得對應型號的功能選單
            if (!FunctionMap.TryGetValue(GlobalSettings.SelectedPM, out var allowedFunctions))
                allowedFunctions = new[] { "ACW", "DCW", "IR", "GB", "CONT" }; // fallback 預設全部

            // 更新 DataGridView 的 "Function" 欄位
            if (dataGridView1.Columns["Function"] is DataGridViewComboBoxColumn functionCol)
            {
                functionCol.Items.Clear();
                functionCol.Items.AddRange(allowedFunctions);
            }
        }

        // 讓 ComboBox 在使用者點選後立刻提交值 → 才能即時更新下一列的預設值與狀態。
        // 開啟 ComboBox 編輯即時提交值
        private void dataGridView1_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Commits on the first change rather than when the cell is left, so a dropdown choice
            // reaches the cell Value and raises CellValueChanged straight away. The check is not
            // limited to ComboBox columns.
            if (dataGridView1.IsCurrentCellDirty)
                dataGridView1.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        // 工具函式
        // 設定指定行的 ComboBox 選項與是否可編輯，並可選擇性設定一個預設值。
        private void SetComboBoxCell(DataGridViewRow row, string columnName, bool readOnly, string[] items, string defaultValue = "")
        {
            // Does nothing when the named cell is not a ComboBox cell. The value is cleared before
            // the list is replaced, so the cell never holds a value missing from its new list. The
            // default is applied only when it is one of the new items, so an empty list leaves the
            // cell null.
            if (row.Cells[columnName] is DataGridViewComboBoxCell cell)
            {
                cell.Value = null;
                cell.Items.Clear();
                cell.Items.AddRange(items);
                cell.ReadOnly = readOnly;

                if (items.Contains(defaultValue))
                    cell.Value = defaultValue;
            }
        }
        // 設定指定儲存格的值與是否為唯讀狀態
        private void SetCellValue(DataGridViewRow row, string columnName, object value, bool readOnly = false)
        {
            // Writes the value and the lock together. Callers pass readOnly true for unit cells
            // and for cells the chosen Function does not use, usually together with an empty
            // value.
            row.Cells[columnName].Value = value;
            row.Cells[columnName].ReadOnly = readOnly;
        }


        /// <summary>
        /// Re-applies a full default profile to the row whenever its Function cell changes,
        /// overwriting whatever had been typed in that row. These writes raise CellValueChanged
        /// again for other columns, and those nested calls only reach the TEST_Check update at the
        /// end. A change in any other column just marks the grid as changed.
        /// </summary>
        private void dataGridView1_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            //偵測函數
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return; // ← 避免對標題列進行操作
            DataGridViewRow row = dataGridView1.Rows[e.RowIndex];
            string changedCol = dataGridView1.Columns[e.ColumnIndex].Name;

            if (changedCol == "Function") // function 欄位值改變的偵測
            {
                // The value is null when the cell is empty, and null falls to the final else
                // branch.
                string selectedFunction = row.Cells["Function"].Value?.ToString();

                // Step is locked here as well as in ADD, so a row's number stays read-only once
                // its Function has been picked.
                row.Cells["Step"].ReadOnly = true; // ← 設為唯讀

                // ACW and DCW share one profile and differ only in Freq. ACW offers 50/60 with 60
                // as the default, and DCW locks Freq empty.
                if (selectedFunction == "ACW" || selectedFunction =="DCW")
                {

                    // 適用於 ACW 所有可以設定的項目 ！！！ 帶入預設值

                    SetCellValue(row, "Step_Name", "", false);   // Step_formName 

                    if (selectedFunction == "ACW")
                        SetComboBoxCell(row, "Freq", false, new[] { "50", "60" }, defaultValue: "60");
                    else
                        SetComboBoxCell(row, "Freq", true, new string[] { });

                    // "Value" 欄位 預設/範圍值可自訂ACW_001kVACW_060kV
                    SetCellValue(row, "Value", "0.100", false);
                    // Unit cells are always written read-only, so only the number beside them can
                    // be typed. LOAD sends the number alone and never the unit text.
                    SetCellValue(row, "ValueUnit", "kV", true);

                    // "Hi_Set" 欄位： 預設/範圍值可自訂
                    SetCellValue(row, "Hi_Set", "1.000", false);
                    SetCellValue(row, "HiUnit", "mA", true);

                    // "Lo_Set" 欄位： 預設/範圍值可自訂
                    SetCellValue(row, "Lo_Set", "0.000", false);
                    SetCellValue(row, "LoUnit", "mA", true);

                    // "Ref" 欄位： 預設/範圍值可自訂
                    SetCellValue(row, "Ref", "0.000", false); // 單位不可編輯
                    SetCellValue(row, "RefUnit", "mA", true);

                    // "Ramp"欄位： 預設/範圍值可自訂 單位水程式控制
                    SetCellValue(row, "Ramp", "0.1", false);

                    // "Test"欄位： 預設/範圍值可自訂 單位水程式控制
                    SetCellValue(row, "Test", "0.3", false);

                    // "Wait"欄位： 預設/範圍值可自訂 單位水程式控制
                    SetCellValue(row, "Wait", "0.0", false);

                    // "Down"欄位： 預設/範圍值可自訂 單位水程式控制
                    SetCellValue(row, "Down", "0.0", false);

                    // "Pass Hold"欄位： 預設/範圍值可自訂 單位水程式控制
                    SetCellValue(row, "PassHold", "0.5", false);

                    // "InitVolt(%)"欄位： 預設/範圍值可自訂 單位水程式控制
                    SetCellValue(row, "InitVolt", "00", false);

                    // "ARC_Func"欄位 預設/範圍值可自訂
                    SetComboBoxCell(row, "ARC_Func", false, new[] { "OFF", "ON_CONT", "ON_STOP" }, defaultValue: "OFF");
                    // ARC_Set starts at 1.000 with ARC_Func OFF. CellValidating enforces ARC_Set
                    // of at least 1.0 and Hi_Set below ARC_Set only once ARC_Func is ON_CONT or
                    // ON_STOP. With these defaults (Hi_Set 1.000, ARC_Set 1.000), switching arc on
                    // is refused until one of the two changes.
                    SetCellValue(row, "ARC_Set", "1.000", false);
                    // "ARC_SPEED"欄位 預設/範圍值可自訂
                    SetComboBoxCell(row, "ARC_Speed", false, new[] { "FAST", "NORMAL", "SLOW" }, defaultValue: "NORMAL");

                    // "GROUND_Mode"欄位 預設/範圍值可自訂乙個
                    SetComboBoxCell(row, "GROUND_Mode", false, new[] { "ON", "OFF" }, defaultValue: "ON");
                    // "MAX_Hold"欄位 預設/範圍值可自訂乙個
                    SetComboBoxCell(row, "MAX_Hold", false, new[] { "ON", "OFF" }, defaultValue: "OFF");
                    // "CONTACT"欄位 預設/範圍值可自訂乙個
                    SetComboBoxCell(row, "CONTACT", false, new[] { "ON", "OFF" }, defaultValue: "OFF");

                    // "FILTER"欄位 預設/範圍值可自訂乙個
                    SetComboBoxCell(row, "FILTER", false, new[] { "ON", "OFF" }, defaultValue: "OFF");

                    // "IR_Mode"欄位 ACW不回設
                    SetComboBoxCell(row, "IR_Mode", true, new string[] { }                                );
                    // "GND_Offset"欄位 ACW不回設
                    SetComboBoxCell(row, "GND_Offset", true, new string[] { }                             );

                    // "GB_Contact"欄位 ACW不回設
                    SetCellValue(row, "GB_Contact", "", true);
                }
                else if (selectedFunction == "IR")
                {
                    // 適用於 IR 所有可以設定的項目 ！！！ 帶入預設值

                    SetCellValue(row, "Step_Name", "", false); // Step_formName 
                    
                    // "Freq" 欄位 預設/範圍值自訂 ACW、 GB
                    SetComboBoxCell(row, "Freq", true, new string[] { });

                    // "Value" 欄位 預設/範圍值可自訂ACW_001kVACW_060kV
                    SetCellValue(row, "Value", "0.050", false);
                    // IR uses the Value column for its test voltage in kV. The default 0.050 is
                    // the smallest value CellValidating allows and sits on its 0.05 grid.
                    SetCellValue(row, "ValueUnit", "kV", true);

                    // "Hi_Set" 欄位： 預設/範圍值可自訂
                    SetCellValue(row, "Hi_Set", "60000", false);
                    // The IR limits are resistances in M ohm. LOAD appends M to Hi_Set, Lo_Set and
                    // Ref when sending them, and sends a Hi_Set above 50000 as NULL.
                    SetCellValue(row, "HiUnit", "M ohm", true);

                    // "Lo_Set" 欄位： 預設/範圍值可自訂
                    SetCellValue(row, "Lo_Set", "0.1", false);
                    SetCellValue(row, "LoUnit", "M ohm", true);

                    // "Ref" 欄位： 預設/範圍值可自訂
                    SetCellValue(row, "Ref", "0.0", false);
                    SetCellValue(row, "RefUnit", "M ohm", true);

                    // "Ramp"欄位： 預設/範圍值可自訂 單位水程式控制
                    SetCellValue(row, "Ramp", "0.1", false);

                    // "Test"欄位： 預設/範圍值可自訂 單位水程式控制
                    SetCellValue(row, "Test", "0.3", false);

                    // "Wait"欄位： 預設/範圍值可自訂 單位水程式控制
                    SetCellValue(row, "Wait", "0.0", false);

                    // "Down"欄位： 預設/範圍值可自訂 單位水程式控制
                    SetCellValue(row, "Down", "0.0", false);

                    // "Pass Hold"欄位： 預設/範圍值可自訂 單位水程式控制
                    SetCellValue(row, "PassHold", "0.5", false);

                    // "Init. Volt."欄位：ACW不回設          
                    SetCellValue(row, "InitVolt", "", true);

                    // "ARC_Func"欄位 ACW不回設  
                    SetComboBoxCell(row, "ARC_Func", true, new string[] { });
                    // IR has no arc or initial-voltage settings, so these cells are emptied and
                    // locked. LOAD sends the ARC and INIT commands only for ACW and DCW.
                    SetCellValue(row, "ARC_Set", "", true);

                    // "ARC_Speed"欄位 ACW不回設  
                    SetComboBoxCell(row, "ARC_Speed", true, new string[] { });

                    // "GROUND_Mode"欄位 預設/範圍值可自訂乙個
                    SetComboBoxCell(row, "GROUND_Mode", false, new[] { "ON", "OFF" }, defaultValue: "OFF");
                    // "MAX_Hold"欄位 預設/範圍值可自訂乙個
                    SetComboBoxCell(row, "MAX_Hold", false, new[] { "ON", "OFF" }, defaultValue: "OFF");
                    // "CONTACT"欄位 SELECTED_PM = "5",CONTACT不顯示
                    if (GlobalSettings.SelectedPM == "5")
                        SetComboBoxCell(row, "CONTACT", true, new string[] { });
                    else
                        SetComboBoxCell(row, "CONTACT", false, new[] { "ON", "OFF" }, defaultValue: "OFF");

                    // "FILTER"欄位 預設/範圍值 12個  除 OFF外 LEVEL1~10 可減X倍粗糙度 10是原始資料
                    SetComboBoxCell(row, "FILTER", false,
                    new[] { "OFF", "LEVEL1", "LEVEL2", "LEVEL3", "LEVEL4", "LEVEL5", "LEVEL6", "LEVEL7", "LEVEL8", "LEVEL9", "LEVEL10" }, defaultValue: "OFF");
                    // "IR_Mode"欄位 IR_mode
                    SetComboBoxCell(row, "IR_Mode", false, new[] { "STOP_ON_FAIL", "STOP_ON_PASS", "TIMER" }, defaultValue: "STOP_ON_FAIL");
                    // "GND_Offset"欄位 GND OFFSET
                    SetComboBoxCell(row, "GND_Offset", false, new[] { "ON", "OFF" }, defaultValue: "OFF");

                    // "GB_Contact"欄位 ACW/IR 不回設
                    SetCellValue(row, "GB_Contact", "", true);
                }
                else if (selectedFunction == "GB")
                {

                    // 適用於 GB 所有可以設定的項目 ！！！ 帶入預設值

                    SetCellValue(row, "Step_Name", "", false);


                    // GB offers 50/60 Hz like ACW. LOAD sends Freq only for these two functions.
                    SetComboBoxCell(row, "Freq", false, new[] { "50", "60" }, defaultValue: "60");

                    // "Value" 欄位 預設/範圍值可自訂ACW_001kVACW_060kV
                    SetCellValue(row, "Value", "3.00", false);
                    // For GB, Value is a current in A. CellValidating accepts 3 to 33, and LOAD
                    // sends it with the CURR command instead of VOLT.
                    SetCellValue(row, "ValueUnit", "A", true);

                    // "Hi_Set" 欄位： 預設/範圍值可自訂
                    SetCellValue(row, "Hi_Set", "100.0", false);
                    // GB limits are in m ohm, unlike IR's M ohm. LOAD sends them as plain numbers
                    // with RHIS, RLOS and REF, without a suffix.
                    SetCellValue(row, "HiUnit", "m ohm", true);

                    // "Lo_Set" 欄位： 預設/範圍值可自訂
                    SetCellValue(row, "Lo_Set", "0", false);
                    SetCellValue(row, "LoUnit", "m ohm", true);

                    // "Ref" 欄位： 預設/範圍值可自訂
                    SetCellValue(row, "Ref", "0", false);
                    SetCellValue(row, "RefUnit", "m ohm", true);

                    // "Ramp"欄位： 預設/範圍值可自訂 單位水程式控制 "GB"不使用
                    SetCellValue(row, "Ramp", "", true);

                    // "Test"欄位： 預設/範圍值可自訂 單位水程式控制
                    SetCellValue(row, "Test", "0.3", false);

                    // "Wait"欄位： 預設/範圍值可自訂 單位水程式控制 "GB"不使用
                    SetCellValue(row, "Wait", "", true);

                    // "Down"欄位： 預設/範圍值可自訂 單位水程式控制 "GB"不使用
                    SetCellValue(row, "Down", "", true);

                    // "Pass Hold"欄位： 預設/範圍值可自訂 單位水程式控制
                    SetCellValue(row, "PassHold", "0.5", false);

                    // "InitVolt(%)"欄位： 預設/範圍值可自訂 單位水程式控制
                    SetCellValue(row, "InitVolt", "", true);

                    // "ARC_Func"欄位 預設/範圍值可自訂
                    SetComboBoxCell(row, "ARC_Func", true, new string[] { });
                    SetCellValue(row, "ARC_Set", "", true);
                    // "ARC_SPEED"欄位 預設/範圍值可自訂
                    SetComboBoxCell(row, "ARC_Speed", true, new string[] { });

                    // "GROUND_Mode"欄位 GB復歸OFF 預設/範圍值可自訂乙個
                    SetComboBoxCell(row, "GROUND_Mode", false, new[] { "ON", "OFF" }, defaultValue: "OFF");
                    // "MAX_Hold"欄位 預設/範圍值可自訂乙個
                    SetComboBoxCell(row, "MAX_Hold", false, new[] { "ON", "OFF" }, defaultValue: "OFF");
                    // "CONTACT"欄位 GB不顯示
                    SetComboBoxCell(row, "CONTACT", true, new string[] { });

                    // "FILTER"欄位 GB不顯示
                    SetComboBoxCell(row, "FILTER", true, new string[] { });
                    // "IR_Mode"欄位 IR_mode GB不顯示
                    SetComboBoxCell(row, "IR_Mode", true, new string[] { });
                    // "GND_Offset"欄位 GND OFFSET GB不顯示
                    SetComboBoxCell(row, "GND_Offset", true, new string[] { });



                    // "GB_Contact"欄位 Use GB(mohm)
                    SetCellValue(row, "GB_Contact", "0.0", false);
                }
                else if (selectedFunction == "CONT")
                {
                    // 適用於 CONT 所有可以設定的項目 ！！！ 帶入預設值

                    SetCellValue(row, "Step_Name", "", false);


                    // "Freq" 欄位 預設/範圍值自訂 ACW、 GB CONT不顯示
                    SetComboBoxCell(row, "Freq", true, new string[] { });

                    // "Value" 欄位 預設/範圍值可自訂 CONT_100mA
                    SetCellValue(row, "Value", "100", true);
                    // CONT fixes Value at 100 and locks it. CellValidating skips the Value range
                    // check for CONT, and LOAD never sends Value for it.
                    SetCellValue(row, "ValueUnit", "mA", true);

                    // "Hi_Set" 欄位： 預設/範圍值可自訂
                    SetCellValue(row, "Hi_Set", "1", false);
                    // CONT limits are in ohm. CellValidating keeps Hi_Set within 0.01 to 80 and
                    // requires Hi_Set + Ref to fall inside the same band.
                    SetCellValue(row, "HiUnit", "ohm", true);

                    // "Lo_Set" 欄位： 預設/範圍值可自訂
                    SetCellValue(row, "Lo_Set", "0", false);
                    SetCellValue(row, "LoUnit", "ohm", true);

                    // "Ref" 欄位： 預設/範圍值可自訂
                    SetCellValue(row, "Ref", "0", false);
                    SetCellValue(row, "RefUnit", "ohm", true);

                    // "Ramp"欄位： 預設/範圍值可自訂 單位水程式控制 "CONT"不使用
                    SetCellValue(row, "Ramp", "", true);

                    // "Test"欄位： 預設/範圍值可自訂 單位水程式控制
                    SetCellValue(row, "Test", "0.3", false);

                    // "Wait"欄位： 預設/範圍值可自訂 單位水程式控制 "CONT"不使用
                    SetCellValue(row, "Wait", "", true);

                    // "Down"欄位： 預設/範圍值可自訂 單位水程式控制 "CONT"不使用
                    SetCellValue(row, "Down", "", true);

                    // "Pass Hold"欄位： 預設/範圍值可自訂 單位水程式控制
                    SetCellValue(row, "PassHold", "0.5", false);

                    // "InitVolt(%)"欄位： 預設/範圍值可自訂 單位水程式控制
                    SetCellValue(row, "InitVolt", "", true);

                    // "ARC_Func"欄位 CONT不設定
                    SetComboBoxCell(row, "ARC_Func", true, new string[] { });
                    SetCellValue(row, "ARC_Set", "", true);
                    // "ARC_SPEED"欄位 預設/範圍值可自訂
                    SetComboBoxCell(row, "ARC_Speed", true, new string[] { });

                    // "GROUND_Mode"欄位 CONT 強制 ON
                    SetComboBoxCell(row, "GROUND_Mode", true, new string[] { }, defaultValue: "ON");// 強制 ON
                                                                                                    // "MAX_Hold"欄位 CONT 不設定
                    SetComboBoxCell(row, "MAX_Hold", true, new string[] { });   // 強制 OFF
                                                                                // "CONTACT"欄位 CONT 不設定
                    SetComboBoxCell(row, "CONTACT", true, new string[] { });       // 強制 OFF

                    // "FILTER"欄位 是否濾波乙個 CONT不設定
                    SetComboBoxCell(row, "FILTER", true, new string[] { });

                    // "IR_Mode"欄位 IR_mode CONT不顯示
                    SetComboBoxCell(row, "IR_Mode", true, new string[] { });

                    // "GND_Offset"欄位 GND OFFSET CONT不顯示
                    SetComboBoxCell(row, "GND_Offset", true, new string[] { });


                    //"GB_Contact"欄位 CONT (mohm) 不顯示
                    SetCellValue(row, "GB_Contact", "", true);
                }
                else // defult
                {
                    // 其他機型
                    row.Cells["Freq"].ReadOnly = false;
                    // Reached when Function is empty or holds any other text. Only Freq is
                    // unlocked and the three limit units are reset to mA; no other cell changes.
                    row.Cells["HiUnit"].Value = "mA";
                    row.Cells["LoUnit"].Value = "mA";
                    row.Cells["RefUnit"].Value = "mA";

                }

            }




            // Every value change in any column marks the grid as changed since the last LOAD and
            // disables the test button. Even a reformat written by CellValidating forces a reload.
            GlobalSettings.TEST_Check = "1"; 
            TEST_button.Enabled = false;
        }

        // 刪除 step 後重排
        private void dataGridView1_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            // 重新編號 Step 欄位
            for (int i = 0; i < dataGridView1.Rows.Count; i++)
            {
                // Step numbers are rewritten 1..n from top to bottom after any removal. Deleting
                // row 3 of 5 turns the old steps 4 and 5 into 3 and 4, and LOAD sends these
                // numbers with MANu:STEP.
                dataGridView1.Rows[i].Cells["Step"].Value = (i + 1).ToString();
            }

            // 計算實際資料列數（有 AllowUserToAddRows 時要扣掉空白列）
            int actualRowCount = dataGridView1.AllowUserToAddRows
                ? dataGridView1.Rows.Count - 1
                : dataGridView1.Rows.Count;


            // 寫入 GlobalSettings
            GlobalSettings.StepCount = actualRowCount;

            // Zero rows means there is nothing to test ("0"). Otherwise the remaining rows differ
            // from what was last loaded ("1"). Either way the test button stays off until the next
            // LOAD.
            if (actualRowCount == 0)
            {
                GlobalSettings.TEST_Check = "0";
                TEST_button.Enabled = false;
            }
            else
            {
                GlobalSettings.TEST_Check = "1";
                TEST_button.Enabled = false;
            }
        }


        // 資料是否合理
        private void dataGridView1_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // Returns before any check during a forced close, so no message box or cancel can
            // block shutdown.
            if (isForceClosing) return;
            // Each block below matches one column, or a group of columns, by this name. The blocks
            // do not exclude each other, so a Value edit runs both the Value block and the
            // Hi_Set/Lo_Set/Ref block.
            string editingCol = dataGridView1.Columns[e.ColumnIndex].Name;
            if (e.RowIndex < 0) return; // ← 避免對標題列進行操作
            DataGridViewRow row = dataGridView1.Rows[e.RowIndex];
            // The row's Function decides every range below. It is null when the cell is empty, and
            // then most rules do not apply.
            string functionValue = row.Cells["Function"].Value?.ToString();

            // Step_Name欄位驗證
            if (editingCol == "Step_Name")
            {
                // FormattedValue holds the text being committed, which is not yet the cell's
                // Value.
                string newValue = e.FormattedValue.ToString();
                // An empty name is accepted; LOAD then skips the MANu:NAMe command for that step.
                if (newValue == "") return; // 尚未有值就離開，免得出現錯誤訊息
                
                //只接收A~Z and 0~9 and  「_」
                string pattern = "^[a-zA-Z][a-zA-Z0-9_]*$";

                // The name must start with a letter, followed by letters, digits or underscores:
                // "AC_1" passes, while "1AC" and "AC-1" fail. The pattern also keeps commas out of
                // the one free-text column, and SAVE and OPEN split rows on commas.
                if (!Regex.IsMatch(newValue, pattern))
                {
                    MessageBox.Show("Step_Name column A~Z、Numbers and bottom line（_），And the first character must be an English letter。",
                                    "Input error",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                    e.Cancel = true;
                }

                // The length limit is 10 characters, so "STEP_ABCDEF" (11 characters) is refused.
                if (newValue.Length > 10)
                {
                    MessageBox.Show("Step_Name Please enter a maximum of 10 characters.");
                    e.Cancel = true;
                }
            }

            //  Value欄位
            if (editingCol == "Value")
            {
                // The Value block parses the typed text and refuses it when no Function is chosen.
                // It then applies a range for each Function, the IR 0.05 grid, and a fixed decimal
                // format.
                double newValue;    //數值先轉存在newValue裡

                //1. 確認輸入的數值可以轉成double型別
                if (!double.TryParse(e.FormattedValue.ToString(), out newValue))
                {
                    // double.TryParse here uses the current culture's number format.
                    MessageBox.Show("Data Error，Please enter valid numbers");
                    e.Cancel = true;
                    return;
                }
                // 若 Function 為空，提示先選擇 Function
                if (string.IsNullOrEmpty(functionValue))
                {
                    MessageBox.Show("Please select first Function");
                    e.Cancel = true;
                    return;
                }

                // 預設範圍
                double minLimit = 0.05;
                // The defaults (0.05 to 5.0) apply unchanged to IR, and the switch widens or moves
                // them for the other functions. For example, DCW 8.0 with PM "2" has a maximum of
                // 6.1 and is refused with "DCW setting range is: 0.05 ~ 6.1"; with PM "5" (maximum
                // 12.1) the same value passes.
                double maxLimit = 5.0; // 預設上限

                // 2. 根據不同 Function 設定不同範圍
                switch (functionValue)
                {
                    case "ACW":
                        maxLimit = 5.1;
                        break;

                    case "DCW":
                        if (GlobalSettings.SelectedPM == "5")
                            maxLimit = 12.1;
                        else
                            maxLimit = 6.1;
                        break;

                    case "IR":
                        maxLimit = 5.0;
                        break;

                    case "GB":
                        minLimit = 3.0;
                        maxLimit = 33;
                        break;

                    // CONT keeps the default limits but is exempted from the range check just
                    // below.
                    case "CONT":
                        break;
                        // CONT 不需要 value

                }

                // 3. 超出範圍就警告
                if (functionValue == "CONT")
                {
                    // 不需要驗證
                }
                else if (newValue < minLimit || newValue > maxLimit)
                {
                    MessageBox.Show($"{functionValue} setting range is: {minLimit} ~ {maxLimit}");
                    e.Cancel = true;
                    return;
                }


                // 4. 如果是 IR，則須為 0.05 倍數，否則 Cancel
                if (functionValue == "IR")
                {
                    // Snaps the value to the nearest multiple of 0.05 and clamps it to the range.
                    // For example, 0.07 / 0.05 = 1.4, which rounds to 1, giving 0.05. That differs
                    // from the input by 0.02, so the corrected text is written into the cell and
                    // the edit is cancelled, keeping the cell in edit mode.
                    double roundedValue = Math.Round(newValue / 0.05) * 0.05;
                    if (roundedValue < minLimit)
                        roundedValue = minLimit;
                    if (roundedValue > maxLimit)
                        roundedValue = maxLimit;

                    // The 0.0001 tolerance absorbs floating-point error, since a product such as 3
                    // × 0.05 need not equal a typed 0.15 exactly in binary.
                    if (Math.Abs(roundedValue - newValue) > 0.0001)
                    {
                        MessageBox.Show($"IR mode only allows multiples of 0.05, which is automatically corrected to {roundedValue:F2}");
                        row.Cells["Value"].Value = roundedValue.ToString("F2");
                        e.Cancel = true; // 不接受原本輸入

                        return;
                    }
                }
                // 格式化 Cell 數值的小數位數
                if (functionValue == "ACW" || functionValue == "DCW" || functionValue =="IR")
                {
                    // Values up to 9.999 get three decimals and larger ones get two: ACW 1.5
                    // becomes "1.500" and DCW 10.5 becomes "10.50". GB always gets two, so 3
                    // becomes "3.00". LOAD looks for this exact text in the instrument's reply.
                    if (newValue <= 9.999)
                        row.Cells["Value"].Value = newValue.ToString("F3");
                    else
                        row.Cells["Value"].Value = newValue.ToString("F2");
                }
                 else if ( functionValue =="GB")
                    row.Cells["Value"].Value = newValue.ToString("F2");


            }



            // 限三位有效數字Function= "ACW" / "DCW" / "IR" 的 Hi_Set、Lo_Set、Ref、ARC_Set
            if (editingCol == "Hi_Set" || editingCol == "Lo_Set" || editingCol == "Ref" || editingCol == "Value" || editingCol == "ARC_Set")
            {
                // Reads the row's limit, value, ARC and time cells as numbers. A cell that is
                // empty or not numeric gives false and 0. Most rules check the matching flag
                // first; where one does not, the 0 enters the sum.
                double hiSet, loSet, refSet,valueSet,ARC_Value,RampT,TestT;

                bool hiOk = double.TryParse(row.Cells["Hi_Set"].Value?.ToString(), out hiSet);
                bool loOk = double.TryParse(row.Cells["Lo_Set"].Value?.ToString(), out loSet);
                bool refOk = double.TryParse(row.Cells["Ref"].Value?.ToString(), out refSet);
                bool valueOk = double.TryParse(row.Cells["Value"].Value?.ToString(), out valueSet);
                bool ARC_SetOk = double.TryParse(row.Cells["ARC_Set"].Value?.ToString(), out ARC_Value);
                bool RampOk = double.TryParse(row.Cells["Ramp"].Value?.ToString(), out RampT);
                bool TestOk = double.TryParse(row.Cells["Test"].Value?.ToString(), out TestT);

                // Hi_Set must exceed Lo_Set whenever both parse, so equal values such as Hi 1.000
                // and Lo 1.000 are refused.
                if (hiOk && loOk)
                {
                    if (hiSet <= loSet)
                    {
                        MessageBox.Show("Hi_Set <= Lo_Set");
                        e.Cancel = true;
                        return;
                    }
                }
                // The arc limits only apply while ARC_Func is ON_CONT or ON_STOP. Then ARC_Set
                // must be at least 1.0 and strictly above Hi_Set.
                if (hiOk && ARC_SetOk)
                {
                    string arc_Func = row.Cells["ARC_Func"].Value?.ToString();
                    
                    if (arc_Func == "ON_CONT" || arc_Func == "ON_STOP")
                    {  
                        if (ARC_Value < 1.0)
                        {
                            MessageBox.Show("ARC_Set < 1.000mA");
                            e.Cancel = true;
                            return;
                        }
                        if (hiSet >= ARC_Value)
                        {
                            MessageBox.Show("Hi_Set >= ARC_Set");
                            e.Cancel = true;
                            return;
                        }                        
                    }
                }




                // Every case of the switch overwrites these defaults. For a row with no Function,
                // none of the range rules run.
                double minLimit = 0.2;
                double maxLimit = 40;

                // 依 Function 設定範圍
                switch (functionValue)
                {
                    // ACW current budget: Hi_Set + Ref must be above 0.001 and at most 42 when
                    // SelectedVT is "2", else at most 110. When the sum is 30 or more (VT "2") or
                    // 80 or more (otherwise), Ramp + Test may not exceed 240 s. Example: VT "2",
                    // Hi 25 + Ref 5 = 30 with Ramp 10 + Test 235 = 245 is refused.
                    case "ACW":
                        minLimit = 0.001;
                        if (GlobalSettings.SelectedVT == "2")
                            maxLimit =  42 ;

                        else
                            maxLimit =  110 ;
                        //避免索引指向錯誤而出現警告
                        if (hiOk && refOk)
                        {
                            double sum = hiSet + refSet;
                            double SUM_T = RampT + TestT;
                            if (sum <= minLimit || sum > maxLimit)
                            {
                                if (GlobalSettings.SelectedVT == "2")
                                    MessageBox.Show($"Hi_Set + Ref Must be between 0.001 ~ 42");
                                else
                                    MessageBox.Show($"Hi_Set + Ref Must be between 0.001 ~ 110");
                                e.Cancel = true;
                                return;
                            };
                            if (GlobalSettings.SelectedVT == "2")
                            {
                                if (sum >= 30 && SUM_T > 240)
                                {
                                    MessageBox.Show($"(Hi_Set + Ref) >= 30mA and TIME OVER 240s ");
                                    e.Cancel = true;
                                    return;
                                };

                            }
                            else
                            {
                                if (sum >= 80 && SUM_T > 240)
                                {
                                    MessageBox.Show($"(Hi_Set + Ref) >= 80mA and TIME OVER 240s ");
                                    e.Cancel = true;
                                    return;
                                };
                            }

                        }
                        break;


                    // DCW applies two rules. First, Hi_Set + Ref must lie in (0.001, 11] for VT
                    // "2", or (0.001, 21] otherwise. Second, (Hi_Set + Ref) in mA times Value in
                    // kV gives watts, capped at 50 for VT "2", else at 120 with PM "5" and 100
                    // otherwise. Example: another VT with PM "2", 20 mA × 6 kV = 120 W, is
                    // refused.
                    case "DCW":
                        minLimit = 0.001;
                        if (GlobalSettings.SelectedVT == "2")
                            maxLimit = 11;

                        else
                            maxLimit = 21;
                        //避免索引指向錯誤而出現警告
                        if (hiOk && refOk)
                        {
                            double sum = hiSet + refSet;
                            if (sum <= minLimit || sum > maxLimit)
                            {
                                if (GlobalSettings.SelectedVT == "2")
                                    MessageBox.Show($"Hi_Set + Ref Must be between 0.001 ~ 11");
                                else
                                    MessageBox.Show($"Hi_Set + Ref Must be between 0.001 ~ 21");
                                e.Cancel = true;
                                return;
                            }
                        }
                        //避免索引指向錯誤而出現警告Hi_Set + Ref :VTI_VT2: 50w / VTI_VT5: 60W
                        if (hiOk && valueOk)
                        {
                            // Uses refSet even when Ref did not parse; it is then 0 and the
                            // product reduces to Hi_Set × Value.
                            double sum = hiSet + refSet;
                            if (GlobalSettings.SelectedVT == "2")
                            {
                                if (sum * valueSet > 50)
                                {
                                    MessageBox.Show($"(Hi_Set + Ref) x Value : Over 50W");
                                    e.Cancel = true;
                                    return; 
                                }
                            }
                            else
                            {
                                if (GlobalSettings.SelectedPM == "5")
                                {
                                    if (sum * valueSet > 120)
                                    {
                                        MessageBox.Show($"(Hi_Set + Ref) x Value : Over 120W");
                                        e.Cancel = true;
                                        return;
                                    }
                                }
                                else
                                {
                                    if (sum * valueSet > 100)
                                    {
                                        MessageBox.Show($"(Hi_Set + Ref) x Value : Over 100W");
                                        e.Cancel = true;
                                        return;
                                    }
                                }
                            }

                        }

                        break;

                    case "IR":
                        // IR: Hi_Set must be at most 60000 and Lo_Set at least 0.1, both in M ohm.
                        // The numbers are then passed through UnitConverter.NormalizeValue, and
                        // the formatting further down uses the returned numbers rather than the
                        // raw ones.
                        minLimit = 0.1;
                        maxLimit = 60000;
                        // Hi_Set的判定不需要轉換為mΩ
                        if (hiOk && hiSet > maxLimit)
                        {
                            MessageBox.Show("Hi_Set > 60000 M ohm.");
                            e.Cancel = true;
                            return;
                        }
                        // 轉為 mΩ
                        if (hiOk)
                            hiSet = UnitConverter.NormalizeValue(hiSet);

                        if (loOk)
                        {
                            if (loSet < minLimit)        //判斷範圍值
                            {
                                MessageBox.Show("Lo_Set < 0.1 M ohm.");
                                e.Cancel = true;
                                return;
                            }
                            loSet = UnitConverter.NormalizeValue(loSet);    //轉換為 mΩ
                        }
                        if (refOk)
                        {
                            refSet = UnitConverter.NormalizeValue(refSet);  //轉換為 mΩ
                        }
                        break;

                    case "GB":
                        // GB: Hi_Set must be 0.1 to 650 m ohm, and Hi_Set + Ref must lie in (0.1,
                        // 650]. For example, Hi 600 + Ref 60 = 660 is refused.
                        minLimit = 0.1;
                        maxLimit = 650;
                        // Hi_Set的判定不需要轉換為mΩ
                        if (hiOk && hiSet > maxLimit)
                        {
                            MessageBox.Show("Hi_Set > 650 m ohm.");
                            e.Cancel = true;
                            return;
                        }
                        // Hi_Set的判定不需要轉換為mΩ
                        if (hiOk && hiSet < minLimit)
                        {
                            MessageBox.Show("Hi_Set < 0.1 m ohm.");
                            e.Cancel = true;
                            return;
                        }
                        if (hiOk && refOk)
                        {
                            double sum = hiSet + refSet;
                            if (sum <= minLimit || sum > maxLimit)
                            {
                                MessageBox.Show("Hi_Set + Ref Must be between 0.1 ~ 650");
                                e.Cancel = true;
                                return;
                            }
                        }

                        break;

                    case "CONT":
                        // CONT: Hi_Set must be 0.01 to 80 ohm, and Hi_Set + Ref must lie in (0.01,
                        // 80].
                        minLimit = 0.01;
                        maxLimit = 80;
                        // Hi_Set的判定不需要轉換為mΩ
                        if (hiOk && hiSet > maxLimit)
                        {
                            MessageBox.Show("Hi_Set > 80 ohm.");
                            e.Cancel = true;
                            return;
                        }
                        // Hi_Set的判定不需要轉換為mΩ
                        if (hiOk && hiSet < minLimit)
                        {
                            MessageBox.Show("Hi_Set < 0.1 ohm.");
                            e.Cancel = true;
                            return;
                        }
                        if (hiOk && refOk)
                        {
                            double sum = hiSet + refSet;
                            if (sum <= minLimit || sum > maxLimit)
                            {
                                MessageBox.Show("Hi_Set + Ref Must be between 0.01 ~ 80");
                                e.Cancel = true;
                                return;
                            }
                        }
                        break;


                }
                   

                // 依數值大小格式化小數位數
                if (functionValue == "ACW" || functionValue == "DCW")
                {
                    // ACW and DCW limits get three decimals up to 9.999, two up to 99.99 and one
                    // above that: 1 becomes "1.000", 25 becomes "25.00" and 105 becomes "105.0".
                    // Only the column being edited is rewritten.
                    if (editingCol == "Hi_Set")
                    {
                        if (hiSet <=9.999)
                            row.Cells["Hi_Set"].Value = hiSet.ToString("F3");
                        else if( hiSet <= 99.99)
                            row.Cells["Hi_Set"].Value = hiSet.ToString("F2");
                        else
                            row.Cells["Hi_Set"].Value = hiSet.ToString("F1");
                    }
                    else if (editingCol == "Lo_Set")
                    {
                        if (loSet <= 9.999)
                            row.Cells["Lo_Set"].Value = loSet.ToString("F3");
                        else if (loSet <= 99.99)
                            row.Cells["Lo_Set"].Value = loSet.ToString("F2");
                        else         
                        row.Cells["Lo_Set"].Value = loSet.ToString("F1");
                    }
                    else if (editingCol == "Ref")
                    {
                        if (refSet <= 9.999)
                            row.Cells["Ref"].Value = refSet.ToString("F3");
                        else if (refSet <= 99.99)
                            row.Cells["Ref"].Value = refSet.ToString("F2");
                        else
                        row.Cells["Ref"].Value = refSet.ToString("F1");
                    }
                    else if (editingCol == "ARC_Set")
                    {
                        if (ARC_Value <= 9.999)
                            row.Cells["ARC_Set"].Value = ARC_Value.ToString("F3");
                        else if (ARC_Value <= 99.99)
                            row.Cells["ARC_Set"].Value = ARC_Value.ToString("F2");
                        else
                        row.Cells["ARC_Set"].Value = ARC_Value.ToString("F1");
                    }
                }
                else if(functionValue == "IR" || functionValue =="GB")
                {
                    // IR and GB get one decimal below 999.95 and none from there on, so 0.1 stays
                    // "0.1" and 60000 becomes "60000". For IR these numbers are the NormalizeValue
                    // results.
                    if (editingCol == "Hi_Set")
                    {
                        if (hiSet < 999.95)
                            row.Cells["Hi_Set"].Value = hiSet.ToString("F1");
                        else
                            row.Cells["Hi_Set"].Value = hiSet.ToString("F0");
                    }
                    else if (editingCol == "Lo_Set")
                    {
                        if (loSet < 999.95)
                            row.Cells["Lo_Set"].Value = loSet.ToString("F1");
                        else
                            row.Cells["Lo_Set"].Value = loSet.ToString("F0");
                    }
                    else if (editingCol == "Ref")
                    {
                        if (refSet < 999.95)
                            row.Cells["Ref"].Value = refSet.ToString("F1");
                        else
                            row.Cells["Ref"].Value = refSet.ToString("F0");
                    }
                }
                else if(functionValue =="CONT")
                {

                    // CONT limits always get two decimals, so 1 becomes "1.00".
                    if (editingCol == "Hi_Set")
                        row.Cells["Hi_Set"].Value = hiSet.ToString("F2");
                    else if (editingCol == "Lo_Set")
                        row.Cells["Lo_Set"].Value = loSet.ToString("F2");
                    else if (editingCol == "Ref")
                        row.Cells["Ref"].Value = refSet.ToString("F2");

                }

            }


            // ARC_Func 項目改變時 - 檢查 ARC_Set 是否小於 Hi_Set
            if (editingCol == "ARC_Func")
            {
                // Only ON_CONT and ON_STOP trigger the Hi_Set < ARC_Set rule here. For example,
                // Hi_Set 2.000 with ARC_Set 1.500 refuses switching arc on, while OFF skips the
                // check.
                double hiSet, arcSet;
                bool hiOk = double.TryParse(row.Cells["Hi_Set"].Value?.ToString(), out hiSet);
                bool arcOk = double.TryParse(row.Cells["ARC_Set"].Value?.ToString(), out arcSet);
                string arcFuncValue = row.Cells["ARC_Func"].Value?.ToString();

                if (hiOk && arcOk)
                {
                    if (arcFuncValue == "ON_CONT" || arcFuncValue == "ON_STOP")
                    {
                        if (hiSet >= arcSet)
                        {
                            MessageBox.Show("Hi_Set >= ARC_Set");
                            e.Cancel = true;
                            return;
                        }
                    }
                }
            }

            // 欄位驗證，輸入合理值 Ramp、Test、Wait、Down、PassHold、InitVolt、GB_Contact
            if (editingCol == "Ramp" || editingCol == "Test" || editingCol == "Wait" || editingCol == "Down" || editingCol == "PassHold" || editingCol == "InitVolt" || editingCol == "GB_Contact")
            {
                // All nine cells are parsed up front so each rule can compare fields. The rules
                // depend on Function, not on which time column is being edited, so editing Test
                // also re-checks Ramp, Wait and Down.
                double rampVal, testVal, waitVal, downVal, passHoldVal, initVoltVal, GBcontactVal, HiSetVal, RefVal;
                bool rampOk = double.TryParse(row.Cells["Ramp"].Value?.ToString(), out rampVal);
                bool testOk = double.TryParse(row.Cells["Test"].Value?.ToString(), out testVal);
                bool waitOk = double.TryParse(row.Cells["Wait"].Value?.ToString(), out waitVal);
                bool downOk = double.TryParse(row.Cells["Down"].Value?.ToString(), out downVal);
                bool passOk = double.TryParse(row.Cells["PassHold"].Value?.ToString(), out passHoldVal);
                bool initVoltok = double.TryParse(row.Cells["InitVolt"].Value?.ToString(), out initVoltVal);
                bool gbContactOK = double.TryParse(row.Cells["GB_Contact"].Value?.ToString(), out GBcontactVal);
                bool hiSetOk = double.TryParse(row.Cells["Hi_Set"].Value?.ToString(), out HiSetVal);
                bool refOk = double.TryParse(row.Cells["Ref"].Value?.ToString(), out RefVal);

                //Ramp判斷 --- 只判斷ACW/DCW/IR 
                if (functionValue == "ACW" || functionValue == "DCW" || functionValue == "IR")
                {
                    // Ramp must be 0.1 to 999.9 s, and Wait and Down at most 999.9 s, only for
                    // ACW, DCW and IR. GB and CONT leave these cells empty and locked.
                    if (rampOk)
                    {
                        if (rampVal < 0.1)
                        {
                            MessageBox.Show("Ramp < 0.1s");
                            e.Cancel = true;
                            return;
                        }
                        if (rampVal > 999.9)
                        {
                            MessageBox.Show("Ramp > 999.9s");
                            e.Cancel = true;
                            return;
                        }
                    }
                    //Wait判斷
                    if (waitOk)
                    {

                        if ( waitVal > 999.9)
                        {
                            MessageBox.Show("Wait > 999.9s");
                            e.Cancel = true;
                            return;
                        }
                    }
                    if (rampOk && testOk && waitOk )
                    {
                        // Applies only when Ramp, Test and Wait all parse, and Wait must end
                        // before Ramp + Test does. With Ramp 1.0 and Test 2.0, Wait 3.0 is refused
                        // and 2.9 accepted.
                        if (waitVal >= (rampVal + testVal))
                        {
                            MessageBox.Show("Wait >= Test + Ramp");
                            e.Cancel = true;
                            return;
                        }
                    }

                    //Down判斷
                    if (downOk)
                    {
                        if (downVal > 999.9)
                        {
                            MessageBox.Show("Down > 999.9s");
                            e.Cancel = true;
                            return;
                        }
                    }

                }


                //Test判斷
                if (testOk) 
                {
                    // For ACW, the current-and-time budget is checked again using the time cells,
                    // then Test must be 0.3 to 1000 s. These ACW checks only run when Hi_Set and
                    // Ref both parse.
                    if (functionValue == "ACW" && hiSetOk && refOk)

                    {
                        double sum = HiSetVal + RefVal;
                        double SUM_T = rampVal + testVal;
                        if (GlobalSettings.SelectedVT == "2")
                        {
                            if (sum >= 30 && SUM_T > 240)
                            {
                                MessageBox.Show($"(Hi_Set + Ref) >= 30mA and (RAMP + TIME) OVER 240s ");
                                e.Cancel = true;
                                return;
                            };
                        }
                        else
                        {
                            if (sum >= 80 && SUM_T > 240)
                            {
                                MessageBox.Show($"(Hi_Set + Ref) >= 80mA and (RAMP + TIME) OVER 240s ");
                                e.Cancel = true;
                                return;
                            };
                        }
                        if (testVal < 0.3)
                        {
                            MessageBox.Show("Test < 0.3s");
                            e.Cancel = true;
                            return;
                        }
                        if (testVal > 1000)
                        {
                            MessageBox.Show("Test > 1000s");
                            e.Cancel = true;
                            return;
                        }
                    }
                    else if (functionValue == "DCW")
                    {
                        // DCW also allows Test up to 1000 s. LOAD sends a Test of exactly "1000"
                        // as OFF for ACW and DCW.
                        if (testVal < 0.3)
                        {
                            MessageBox.Show("Test < 0.3s");
                            e.Cancel = true;
                            return;
                        }
                        
                        if (testVal > 1000)
                        {
                            MessageBox.Show("Test > 1000s");
                            e.Cancel = true;
                            return;
                        }
                    }
                    else
                    {
                        // IR, GB and CONT allow Test from 0.3 to 999.9 s.
                        if (testVal < 0.3)
                        {
                            MessageBox.Show("Test < 0.3s");
                            e.Cancel = true;
                            return;
                        }
                        if (testVal > 999.9)
                        {
                            MessageBox.Show("Test > 999.9s");
                            e.Cancel = true;
                            return;
                        }
                    }
                }



                // PassHold判斷（ACW / DCW / IR / GB）
                if (functionValue == "ACW" || functionValue == "DCW" || functionValue == "IR" || functionValue == "GB")
                {
                    // PassHold may not exceed 1000 s for ACW, DCW, IR and GB.
                    if (passOk)
                    {
                        if (passHoldVal > 1000)
                        {
                            MessageBox.Show("Test > 999.9s");
                            e.Cancel = true;
                            return;
                        }
                    }
                }

                // 需要判斷值域，initVolt 判斷
                if (functionValue == "ACW" || functionValue == "DCW")
                {
                    // InitVolt is a percentage up to 99 for ACW and DCW. It is formatted with no
                    // decimals, so a stored "00" is rewritten as "0" when this column is edited.
                    if (initVoltok)
                    {
                        if (initVoltVal > 99)
                        {
                            MessageBox.Show("InitVolt > 99%");
                            e.Cancel = true;
                            return;
                        }
                    }
                }

                // GB的判定 需要 - 需判定值域
                if (functionValue == "GB")
                {
                    if (gbContactOK)
                    {
                        if (GBcontactVal > 999.9)
                        {
                            MessageBox.Show("GB_Contact > 999.9");
                            e.Cancel = true;
                            return;
                        }
                    }
                }


                if (editingCol == "Ramp" || editingCol == "Test" || editingCol == "Wait" || editingCol == "Down"|| editingCol == "PassHold" || editingCol == "InitVolt" || editingCol == "GB_Contact")
                {

                    // Ramp, Wait, Down, PassHold and GB_Contact get one decimal, so 2 becomes
                    // "2.0". Test gets one decimal up to 999.9 and none above it, so 1000
                    // becomes "1000". These strings are what LOAD sends and then looks for in the
                    // replies.
                    if (editingCol == "Ramp" && (functionValue == "ACW" || functionValue == "DCW" || functionValue == "IR"))
                    { row.Cells["Ramp"].Value = rampVal.ToString("F1"); }
                    else if (editingCol == "Test")
                    {
                        // The 999.95 boundary sends values that would print as 1000.0 to the
                        // no-decimal form, so 999.96 gives "1000". LOAD compares Test against
                        // "1000" to decide whether to send OFF.
                        if (testVal < 999.95)
                            row.Cells["Test"].Value = testVal.ToString("F1");
                        else
                            row.Cells["Test"].Value = testVal.ToString("F0");
                    }
                    else if (editingCol == "Wait" && (functionValue == "ACW" || functionValue == "DCW" || functionValue == "IR"))
                    { row.Cells["Wait"].Value = waitVal.ToString("F1"); }
                    else if (editingCol == "Down" && (functionValue == "ACW" || functionValue == "DCW" || functionValue == "IR"))
                    { row.Cells["Down"].Value = downVal.ToString("F1"); }
                    else if (editingCol == "PassHold" && functionValue != "CONT")
                    { row.Cells["PassHold"].Value = passHoldVal.ToString("F1"); }
                    else if (editingCol == "InitVolt" && (functionValue == "ACW" || functionValue == "DCW"))
                    { row.Cells["InitVolt"].Value = initVoltVal.ToString("F0"); }
                    else if (editingCol == "GB_Contact" && functionValue == "GB")
                    { row.Cells["GB_Contact"].Value = GBcontactVal.ToString("F1"); }
                }
            }

            //ACW Value 判斷 Ramp+Test
            if (functionValue == "ACW" && (editingCol == "Hi_Set" ||editingCol == "Ref" ||editingCol == "Ramp" ||editingCol == "Test"))
            {

                // Last ACW check, run for Hi_Set, Ref, Ramp and Test edits. A current above 40 (VT
                // "2") or above 80 (otherwise) together with Ramp + Test above 240 s is refused;
                // for example VT "2", Hi 45 + Ref 0 with Ramp 10 + Test 235. All four cells must
                // parse for this check to run.
                bool hiSetOk = double.TryParse(row.Cells["Hi_Set"].Value?.ToString(), out double hiSet);
                bool refOk = double.TryParse(row.Cells["Ref"].Value?.ToString(), out double refSet);
                bool rampOk = double.TryParse(row.Cells["Ramp"].Value?.ToString(), out double rampVal);
                bool testOk = double.TryParse(row.Cells["Test"].Value?.ToString(), out double testVal);

                if (GlobalSettings.SelectedVT == "2")
                {
                    if (hiSetOk && refOk && rampOk && testOk)
                    {
                        if (hiSet + refSet > 40 && rampVal + testVal > 240)
                        {
                            MessageBox.Show($"(Hi_Set + Ref) >= 30mA and (RAMP + TIME) OVER 240s ");
                            e.Cancel = true;
                            return;
                        };
                    }
                }
                else
                {
                    if (hiSetOk && refOk && rampOk && testOk)
                    {
                        if (hiSet + refSet > 80 && rampVal + testVal > 240)
                        {
                            MessageBox.Show($"(Hi_Set + Ref) >= 80mA and (RAMP + TIME) OVER 240s ");
                            e.Cancel = true;
                            return;
                        };
                    }

                }

            }
        }



        // 限制只能輸入數字與一個小數點 == 0~9 AND . AND  小數點只能有1個（防止輸入`12.3.4`）
        private void dataGridView1_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // 只監聽數值欄位
            string colName = dataGridView1.CurrentCell.OwningColumn.Name;
            // The grid may reuse one TextBox editing control for every text cell, so the filter
            // is removed first and added back only for the numeric columns, once.
            if (e.Control is TextBox reused) reused.KeyPress -= OnlyAllowNumericInput;   // 先移除舊事件（防止重複綁定）
            // Columns not listed here, such as Step_Name, leave the TextBox without the filter,
            // since it was detached just above.
            if (colName == "Value" || colName == "Hi_Set" || colName == "Lo_Set" || colName == "Ref"
                || colName == "Ramp" || colName == "Test" || colName == "Wait" || colName == "Down"
                || colName == "PassHold" || colName=="InitVolt"||colName=="ARC_Set" || colName == "GB_Contact")
            {
                if (e.Control is TextBox tb)
                {
                    tb.KeyPress += OnlyAllowNumericInput;
                }
            }
        }

        /// <summary>
        /// Control characters such as Backspace pass. Any other character that is not a digit or
        /// '.' is blocked, including '-' and letters. A second '.' is blocked when the box already
        /// contains one. Pasted text does not go through KeyPress, so CellValidating remains the
        /// final check.
        /// </summary>
        private void OnlyAllowNumericInput(object sender, KeyPressEventArgs e)
        {
            char c = e.KeyChar;
            // 讓「退格鍵(Backspace)」和「刪除鍵(Delete)」正常運作。
            if (char.IsControl(c)) return; // Allow Backspace
            // 允許數字
            if (!char.IsDigit(c) && c != '.')
            {
                e.Handled = true; // 禁止輸入
            }
            // 不允許超過一次小數點
            TextBox tb = sender as TextBox;
            // tb is null only when the sender is not a TextBox; then only the digit rule applies.
            if (c == '.' && tb != null && tb.Text.Contains("."))
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Appends one step with ACW defaults, or DCW defaults when SelectedPM is "5". The 28
        /// values follow InitDataGridView's column order. The new Step is Rows.Count + 1, so with 4
        /// rows it is "5".
        /// </summary>
        private void ADD_Button_Click(object sender, EventArgs e)  // 插入一列
        {
            int nextStep = dataGridView1.Rows.Count + 1;
            // A nextStep of 101 means 100 rows already exist, so the add is refused and nothing
            // changes.
            if (nextStep > 100)
            {
                MessageBox.Show("Step can only be set to a maximum of 100.");
            }
            else
            { 
                int rowIndex;
                // PM "5" gets a DCW row with an empty Freq, because its FunctionMap entry contains
                // only DCW and IR.
                if (GlobalSettings.SelectedPM == "5") 
                {
                     rowIndex = dataGridView1.Rows.Add(
                    nextStep.ToString(),    // Step
                    "",                     // Step_Name
                    "DCW",                  // Function
                    "",                     // Freq
                    "0.100",                // Value
                    "kV",                   // ValueUnit
                    "1.000",                // Hi_Set
                    "mA",                   // HiUnit
                    "0.000",                // Lo_Set
                    "mA",                   // LoUnit
                    "0.000",                // Ref
                    "mA",                   // RefUnit
                    "0.1",                 // Ramp
                    "0.3",                 // Test
                    "0.0",                 // Wait
                    "0.0",                 // Down
                    "0.5",                // PassHold
                    "00",                  // InitVolt
                    "OFF",                 // ARC_Func
                    "1.000",               // ARC_Set
                    "NORMAL",              // ARC_Speed
                    "ON",                  // GROUND_Mode
                    "OFF",                 // MAX_Hold
                    "OFF",                 // CONTACT
                    "OFF",                 // FILTER
                    "",                  // IR_Mode
                    "",                   // GND_Offset
                    ""                      // GB_Contact
                    );
                }
                else
                {
                    rowIndex = dataGridView1.Rows.Add(
                    nextStep.ToString(),    // Step
                    "",                     // Step_Name
                    "ACW",                  // Function
                    "60",                   // Freq
                    "0.100",                // Value
                    "kV",                   // ValueUnit
                    "1.000",                // Hi_Set
                    "mA",                   // HiUnit
                    "0.000",                // Lo_Set
                    "mA",                   // LoUnit
                    "0.000",                // Ref
                    "mA",                   // RefUnit
                    "0.1",                 // Ramp
                    "0.3",                 // Test
                    "0.0",                 // Wait
                    "0.0",                 // Down
                    "0.5",                // PassHold
                    "00",                  // InitVolt
                    "OFF",                 // ARC_Func
                    "1.000",               // ARC_Set
                    "NORMAL",              // ARC_Speed
                    "ON",                  // GROUND_Mode
                    "OFF",                 // MAX_Hold
                    "OFF",                 // CONTACT
                    "OFF",                 // FILTER
                    "",                  // IR_Mode
                    "",                   // GND_Offset
                    ""                      // GB_Contact
                    );
                }

                // 強制所有列的 step / 單位等欄位「唯讀」
                foreach (DataGridViewRow row in dataGridView1.Rows)
                {
                    // Step and the unit cells are never editable by the operator. Freq is locked
                    // for PM "5" because its rows start as DCW. The IR and GB cells are locked on
                    // the new row alone, whose Function starts as ACW or DCW.
                    row.Cells["Step"].ReadOnly = true;
                    row.Cells["ValueUnit"].ReadOnly = true;
                    row.Cells["HiUnit"].ReadOnly = true;
                    row.Cells["LoUnit"].ReadOnly = true;
                    row.Cells["RefUnit"].ReadOnly = true;
                    if (GlobalSettings.SelectedPM == "5") row.Cells["Freq"].ReadOnly = true;
                    if (row.Index != rowIndex) continue;
                    row.Cells["IR_Mode"].ReadOnly = true;
                    row.Cells["GND_Offset"].ReadOnly = true;
                    row.Cells["GB_Contact"].ReadOnly = true;
                }
                // 計算實際資料列數（有 AllowUserToAddRows 時要扣掉空白列）
                int actualRowCount = dataGridView1.AllowUserToAddRows
                    ? dataGridView1.Rows.Count - 1
                    : dataGridView1.Rows.Count;


                // 寫入 GlobalSettings
                GlobalSettings.StepCount = actualRowCount;

                // 獲取新增列
                DataGridViewRow newRow = dataGridView1.Rows[rowIndex];

                // 自動定位到新增列並聚焦
                dataGridView1.FirstDisplayedScrollingRowIndex = newRow.Index;
                // The new row is scrolled into view and selected, but CurrentCell is not moved, so
                // editing continues in whichever cell was current.
                dataGridView1.ClearSelection();
                newRow.Selected = true;
                // Adding a row changes the step list, so a reload is required before testing.
                GlobalSettings.TEST_Check = "1";
                TEST_button.Enabled = false;
            }
        }
        private void NEW_Button_Click(object sender, EventArgs e)
        {
            // Clears every row and returns to the empty state. StepCount becomes 0, since there is
            // no blank new-row to subtract.
            dataGridView1.Rows.Clear();
            GlobalSettings.TEST_Check = "0";
            TEST_button.Enabled = false;

            int actualRowCount = dataGridView1.AllowUserToAddRows
                ? dataGridView1.Rows.Count - 1
                : dataGridView1.Rows.Count;


            // 寫入 GlobalSettings
            GlobalSettings.StepCount = actualRowCount;
        }

        // 寫出檔案
        private void SAVE_Button_Click(object sender, EventArgs e)
        {
            // Writes the grid as plain comma-separated text: one header line of HeaderText values,
            // then one line per row with each cell's Value, or empty for null. Nothing is quoted,
            // so every row must keep exactly one field per column for OPEN to accept it.
            using (SaveFileDialog saveDialog = new SaveFileDialog())
            {
                saveDialog.Filter = "Config Files (*.cfg)|*.cfg";
                // The default name is Config_ followed by the date and the time to the minute
                // (yyyyMMdd_HHmm), with a .cfg extension.
                saveDialog.FileName = $"Config_{DateTime.Now:yyyyMMdd_HHmm}.cfg";

                // SAVE and OPEN both start in this fixed folder and create it when it is missing.
                // CreateDirectory also creates any missing parent folders.
                string settingPath = @"C:\HIPOT_TEST\Setting";
       

                // 確保資料夾存在
                if (!Directory.Exists(settingPath))
                    Directory.CreateDirectory(settingPath);

                // 設定預設儲存路徑
                saveDialog.InitialDirectory = settingPath;
                if (saveDialog.ShowDialog() == DialogResult.OK)
                {
                    StringBuilder sb = new StringBuilder();

                    // 寫入欄位標題
                    foreach (DataGridViewColumn column in dataGridView1.Columns)
                        sb.Append(column.HeaderText + ",");
                    // Drops the comma after the last header. The grid always has 28 columns, so
                    // the length is never 0 here.
                    sb.Length--; // 移除最後一個逗號
                    sb.AppendLine();

                    // 寫入每一列資料
                    foreach (DataGridViewRow row in dataGridView1.Rows)
                    {
                        // Always true while AllowUserToAddRows is false.
                        if (!row.IsNewRow)
                        {
                            foreach (DataGridViewCell cell in row.Cells)
                                sb.Append(cell.Value?.ToString() ?? "").Append(",");
                            sb.Length--; // 移除最後逗號
                            sb.AppendLine();
                        }
                    }

                    // 寫入 cfg 檔並確認完成
                    File.WriteAllText(saveDialog.FileName, sb.ToString(), Encoding.UTF8);
                    MessageBox.Show("saved: " + saveDialog.FileName);
                }
            }
        }
        /// <summary>
        /// Builds one grid row from a split file line whose field count OPEN has already checked.
        /// FILTER's list is rebuilt first because its items depend on Function: eleven for IR,
        /// ON/OFF for ACW and DCW, none otherwise. All other cells, including the other ComboBox
        /// cells, take the file text as it is.
        /// </summary>
        private void AddValidatedRow(string[] cells)
        {
            // 新增一列，後續設定 style
            int newRowIndex = dataGridView1.Rows.Add();
            DataGridViewRow row = dataGridView1.Rows[newRowIndex];

            // 先取 Function（根據它決定 FILTER 内容）
            string function = cells[dataGridView1.Columns["Function"].Index];

            // 根據 Function 將 FILTER 改為 ComboBoxCell
            switch (function)
            {
                case "IR":
                    SetComboBoxCell(row, "FILTER", false, new[] { "OFF", "LEVEL1", "LEVEL2", "LEVEL3", "LEVEL4", "LEVEL5", "LEVEL6", "LEVEL7", "LEVEL8", "LEVEL9", "LEVEL10" }, defaultValue: "OFF");
                    break;
                case "ACW":
                case "DCW":
                    SetComboBoxCell(row, "FILTER", false, new[] { "ON", "OFF" }, defaultValue: "OFF");
                    break;
                default:
                    SetComboBoxCell(row, "FILTER", true, new string[] { });
                    break;
            }

            // 依欄位名稱逐一填入資料
            for (int j = 0; j < dataGridView1.Columns.Count; j++)
            {
                // OPEN detaches CellValueChanged while it reads, so writing Function applies no
                // defaults and every cell keeps the file's value.
                string columnName = dataGridView1.Columns[j].Name;
                string value = cells[j];

                if (columnName == "FILTER")
                {
                    // 若原先是 ComboBoxCell，要防止不存在值造成錯誤
                    var cell = (DataGridViewComboBoxCell)row.Cells["FILTER"];
                    // A stored value missing from the rebuilt list becomes an empty string. An IR
                    // row saved with LEVEL3 keeps it, while a GB row's FILTER always ends empty.
                    if (cell.Items.Contains(value))
                        cell.Value = value;
                    else
                        cell.Value = "";
                }
                else
                {
                    // Written by index j, which matches the file's field order because SAVE wrote
                    // cells in column order.
                    row.Cells[j].Value = value;
                }
            }
        }
        /// <summary>
        /// Reads a .cfg file written by SAVE. The first line is skipped as the header, and each
        /// later line becomes one row after checks on field count, Function name and the functions
        /// SelectedPM allows. The first bad line stops the loop, keeping the rows already added and
        /// still showing the Loaded message.
        /// </summary>
        private void OPEN_Button_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openDialog = new OpenFileDialog())
            {
                openDialog.Filter = "Config Files (*.cfg)|*.cfg";

                string settingPath = @"C:\HIPOT_TEST\Setting";


                // 確保資料夾存在
                if (!Directory.Exists(settingPath))
                    Directory.CreateDirectory(settingPath);
                // 設定預設開啟路徑
                openDialog.InitialDirectory = settingPath;

                if (openDialog.ShowDialog() == DialogResult.OK)
                {

                    // ReadAllLines returns no extra empty string for the final line break SAVE
                    // writes, so a file with two steps yields three lines.
                    string[] lines = File.ReadAllLines(openDialog.FileName);

                    // Fewer than two lines means at most a header. The method returns before
                    // clearing the grid, so the current rows stay.
                    if (lines.Length < 2) return; // 空檔或沒有資料列

                    dataGridView1.Rows.Clear();
                    // The finally block below re-attaches this handler even when a row throws. The
                    // anonymous CellValueChanged handler added in MAIN_Form_Load stays attached
                    // throughout.
                    dataGridView1.CellValueChanged -= dataGridView1_CellValueChanged;

                    try
                    {
                        // 顯示主視窗檢查的資料結果
                        for (int i = 1; i < lines.Length; i++)
                        {
                            // String.Split keeps empty fields, so a row with empty cells still
                            // yields one string per column.
                            string[] cells = lines[i].Split(',');

                            // 是否與dataGridView1.Columns數量一致
                            if (cells.Length != dataGridView1.Columns.Count)
                            {
                                // i is the file line index with the header as 0, so the message
                                // numbers data rows from 1.
                                MessageBox.Show($"Line {i} Wrong number of data fields, loading stopped.");
                                break;
                            }

                            // Check function只能是這五種
                            string function = cells[dataGridView1.Columns["Function"].Index];
                            // Only the five exact uppercase names pass, so "acw" is refused.
                            if (!new[] { "ACW", "DCW", "IR", "GB", "CONT" }.Contains(function))
                            {
                                MessageBox.Show($"Line {i} Function 「{function}」Illegal, stop loading.");
                                break;
                            }

                            // 依據型號不同檢查哪些功能是不允許執行的
                            if ((GlobalSettings.SelectedPM == "1" && function != "ACW" && function != "CONT") ||
                                (GlobalSettings.SelectedPM == "2" && (function == "IR" || function == "GB")) ||
                                (GlobalSettings.SelectedPM == "3" && function == "GB") ||
                                (GlobalSettings.SelectedPM == "5" && (function != "DCW" && function != "IR")))
                            {
                                // These rules mirror FunctionMap. PM "1" allows ACW and CONT; "2"
                                // excludes IR and GB; "3" excludes GB; "5" allows only DCW and IR.
                                // PM "4" and any other value allow all five.
                                MessageBox.Show($"Line {i} Function 「{function}」Illegal, stop loading.");
                                break;
                            }

                            AddValidatedRow(cells);
                        }

                        MessageBox.Show("Loaded: " + openDialog.FileName);
                    }
                    finally
                    {
                        dataGridView1.CellValueChanged += dataGridView1_CellValueChanged;
                    }
                    // 更新剩餘筆數
                    // 實際資料列數（扣除空白列）
                    int actualRowCount = dataGridView1.AllowUserToAddRows
                    ? dataGridView1.Rows.Count - 1
                    : dataGridView1.Rows.Count;

                    // Same TEST_Check rule as RowsRemoved: "0" when no row was loaded, "1"
                    // otherwise, with the test button disabled either way.
                    GlobalSettings.StepCount = actualRowCount;
                    if (actualRowCount == 0)
                    {
                        GlobalSettings.TEST_Check = "0";
                        TEST_button.Enabled = false;
                    }
                    else
                    {
                        GlobalSettings.TEST_Check = "1";
                        TEST_button.Enabled = false;
                    }


                }


            }


        }
        // 關閉視窗前釋放編輯資源
        private void MAIN_Form_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A forced close abandons any open cell edit, so its uncommitted value is discarded
            // rather than committed.
            if (isForceClosing)
            {
                // 若為強制關閉，釋放編輯資源後允許關閉
                if (dataGridView1.IsCurrentCellInEditMode)
                {
                    dataGridView1.CancelEdit();    // 放棄編輯中的 ComboBox 值（例如正在開啟狀態）
                }
                // 允許關閉
            }
            else
            {
                // 若非強制關閉，做更多確認或改由 OnExitClick 處理
                isForceClosing = true;
                // Closing with the window's close box lands here. The flag is raised so validation
                // is silenced, then Close is requested again. e.Cancel is never set, so the
                // current close goes ahead.
                Close();
            }
        }

        //初始化
        //- Step 1「全部設定完」→ 發送「設定值」→ 發送後立即查詢確認是否設定成功。
        //- 所有 Step 設定完畢後會關閉 get 視窗，並顯示「設定完成」。
        //- 若過程中任一 Step 出錯，會中斷載入流程並提示該 Step 錯誤

        private void LOAD_Button_Click(object sender, EventArgs e)
        {
            // Write-and-verify loop: for each row it sends a setter command, waits, sends the
            // matching query and checks the reply before moving on. Any failed check names the
            // failing row and returns at once. Earlier steps stay written to the instrument, and
            // TEST_Check is left as it was.
            string response = "";
            // 實際資料列數（扣除空白列）
            int actualRowCount = dataGridView1.AllowUserToAddRows
                                ? dataGridView1.Rows.Count - 1
                                : dataGridView1.Rows.Count;
            // 寫入 GlobalSettings
            GlobalSettings.StepCount = actualRowCount;

            // Any exception inside, from session I/O or from double.Parse on a cell's text, is
            // caught below and shown as a message. The finally block hides the progress label on
            // every exit path, including the early returns.
            try
            {
                // 檢查 GlobalSettings.StepCount是否為0，若是則提示無資料
                if (GlobalSettings.StepCount == 0)
                {
                    MessageBox.Show("No configuration data.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Requires LinkStatus and uses the session stored in GlobalSettings; no connection
                // is opened here.
                if (GlobalSettings.LinkStatus)
                {
                    // 顯示等待指標（滑鼠指針變成沙漏）
                    Cursor.Current = Cursors.WaitCursor;
                    session = GlobalSettings.Session;
                    // Commands are text lines ending in CR LF, written with RawIO.Write, and each
                    // query's reply is read with RawIO.ReadString.
                    session.RawIO.Write("MAIN:FUNCtion MANu\r\n");
                    Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                    // First Step is MANU mode
                    session.RawIO.Write("MAIN:FUNCtion?\r\n");
                    response = session.RawIO.ReadString();

                    // The reply is upper-cased and searched for a substring, so "MANU" anywhere in
                    // the answer counts as success.
                    if (!response.ToUpper().Contains("MANU"))
                    {
                        MessageBox.Show("Setting Error.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return; // 若 MANU 模式設定失敗，直接結束方法
                    }
                }
                else  // 若 LINK 狀態為 false，提示使用者先連線
                {
                    MessageBox.Show("LINK Status is OFF.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return; // 未連線，直接結束方法

                }
                // 每一個步驟參數全部都送出去
                GlobalSettings.StepDataList.Clear(); // 先清空舊資料

                // LOAD開始
                int rowCount = 0;    // 計算Data Grid現在 step 數目
                Load_Step_label.Visible = true;     // 顯示 Loading Step 說明文字

                // Rows go out in grid order. The instrument's step number comes from the Step
                // cell, not from rowCount.
                foreach (DataGridViewRow row in dataGridView1.Rows)
                {
                    if (row.IsNewRow) continue;  // 跳過啟用AddingRow後它末端還有一列空白因此跳過否則讀取會有系統異常的空白

                    rowCount++;

                    
                    // 顯示過場中step數目
                    Load_Step_label.Text = $"Step {rowCount} : Loading...";
                    // Refresh repaints the label immediately; the loop runs on the UI thread and
                    // would otherwise block painting until LOAD returns.
                    Load_Step_label.Refresh();   // 強制畫面馬上更新顯示

                    // 選取目前 row 並滾動讓使用者看到
                    dataGridView1.ClearSelection();
                    row.Selected = true;
                    dataGridView1.CurrentCell = row.Cells[0]; // 預設聚焦某欄
                    // DoEvents processes pending window messages, so the selection and scroll
                    // position are painted before the row is sent.
                    Application.DoEvents(); // 讓 UI 有機會更新
                    // This pause happens on every row, so loading 100 steps spends at least 10 s
                    // in these pauses alone.
                    Thread.Sleep(100);      //暫停一下讓使用者可以看到目前步驟

                    // 取得目前 DataGridView Row 的內容
                    StepData stepData = new StepData
                    {
                        Step = row.Cells["Step"].Value?.ToString() ?? "",
                        Step_Name = row.Cells["Step_Name"].Value?.ToString() ?? "",
                        Function = row.Cells["Function"].Value?.ToString() ?? "",
                        Freq = row.Cells["Freq"].Value?.ToString() ?? "",
                        Value = row.Cells["Value"].Value?.ToString() ?? "",
                        ValueUnit = row.Cells["ValueUnit"].Value?.ToString() ?? "",
                        Hi_Set = row.Cells["Hi_Set"].Value?.ToString() ?? "",
                        HiUnit = row.Cells["HiUnit"].Value?.ToString() ?? "",
                        Lo_Set = row.Cells["Lo_Set"].Value?.ToString() ?? "",
                        LoUnit = row.Cells["LoUnit"].Value?.ToString() ?? "",
                        Ref = row.Cells["Ref"].Value?.ToString() ?? "",
                        RefUnit = row.Cells["RefUnit"].Value?.ToString() ?? "",
                        Ramp = row.Cells["Ramp"].Value?.ToString() ?? "",
                        Test = row.Cells["Test"].Value?.ToString() ?? "",
                        Wait = row.Cells["Wait"].Value?.ToString() ?? "",
                        Down = row.Cells["Down"].Value?.ToString() ?? "",
                        PassHold = row.Cells["PassHold"].Value?.ToString() ?? "",
                        InitVolt = row.Cells["InitVolt"].Value?.ToString() ?? "",
                        ARC_Func = row.Cells["ARC_Func"].Value?.ToString() ?? "",
                        ARC_Set = row.Cells["ARC_Set"].Value?.ToString() ?? "",
                        ARC_Speed = row.Cells["ARC_Speed"].Value?.ToString() ?? "",
                        GROUND_Mode = row.Cells["GROUND_Mode"].Value?.ToString() ?? "",
                        MAX_Hold = row.Cells["MAX_Hold"].Value?.ToString() ?? "",
                        CONTACT = row.Cells["CONTACT"].Value?.ToString() ?? "",
                        FILTER = row.Cells["FILTER"].Value?.ToString() ?? "",
                        IR_Mode = row.Cells["IR_Mode"].Value?.ToString() ?? "",
                        GND_Offset = row.Cells["GND_Offset"].Value?.ToString() ?? "",
                        GB_Contact = row.Cells["GB_Contact"].Value?.ToString() ?? ""
                    };

                    // 加入DATA記錄
                    GlobalSettings.StepDataList.Add(stepData);
                    //由前一個step 切換使用者會跳進MAIN模式因此必須再做一次MANU


                    session.RawIO.Write("MAIN:FUNCtion MANu\r\n");
                    Thread.Sleep(100);  // 等待 100ms（時間可依實際調整）

                    // 檢查每個STEP是否改成MANU 模式
                    session.RawIO.Write("MAIN:FUNCtion?\r\n");
                    response = session.RawIO.ReadString();

                    if (!response.ToUpper().Contains("MANU"))
                    {
                        MessageBox.Show($"Line {rowCount} MANU MODE Setting Error.");
                        return; // 若 MANU 模式設定失敗，直接結束方法
                    }


                    // Send data grid value  STEP
                    string stepCmd = "MANu:STEP ";
                    // Selects the instrument step by the row's Step text, and the query reply must
                    // contain that same text.
                    session.RawIO.Write(stepCmd + stepData.Step + "\r\n");

                    Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                    // Check value  STEP
                    session.RawIO.Write(stepCmd + "?\r\n");
                    response = session.RawIO.ReadString();

                    // Check step 號碼是否正確
                    if (!response.ToUpper().Contains(stepData.Step))
                    {
                        MessageBox.Show($"Line {rowCount} Step Setting Error.");
                        return; // 若設定失敗，直接結束方法
                    }

                    // Send data grid value  FUNCTION
                    string functionCmd = "MANu:EDIT:MODe ";
                    // Sets the step's mode to the row's Function (ACW, DCW, IR, GB or CONT). The
                    // 200 ms wait after it is the longest in the loop.
                    session.RawIO.Write(functionCmd + stepData.Function + "\r\n");

                    Thread.Sleep(200);  // 等待 200ms

                    // Check value  FUNCTION
                    session.RawIO.Write(functionCmd + "?\r\n");
                    response = session.RawIO.ReadString();

                    // 檢查MANU 模式是否改成 FUNCTION 模式...如 ACW DCW GB IR CONT
                    if (!response.ToUpper().Contains(stepData.Function))
                    {
                        MessageBox.Show($"Line {rowCount} Function Setting Error.");
                        return; // 若 FUNCTION 設定失敗，直接結束方法
                    }

                    //  每次都需要復歸
                    session.RawIO.Write("MANu: INITial\r\n");  // 回復初始值 
                    // Sent after the mode is confirmed and before any parameter, and never read
                    // back. All later parameter commands for the step follow it.
                    Thread.Sleep(100);
                    // 開始下一次 step初始化步驟


                    if (stepData.Function == "ACW" || stepData.Function == "GB")
                    {
                        // Send value  FREQ
                        string freqCmd = "MANu:" + stepData.Function + ":FREQ ";

                        // Freq is sent only for ACW and GB, as the 50 or 60 text from the
                        // dropdown.
                        session.RawIO.Write(freqCmd + stepData.Freq + "\r\n");
                        Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                        // Check value  FREQ
                        session.RawIO.Write(freqCmd + "?\r\n");
                        response = session.RawIO.ReadString();
                        if (!response.ToUpper().Contains(stepData.Freq))
                        {
                            MessageBox.Show($"Line {rowCount} Freq Setting Error.");
                            return; // 若設定失敗，直接結束方法
                        }

                    }

                    // Check value  step_Name
                    //If step_Name for Null skip send command
                    if (stepData.Step_Name == "")
                    {
                        // 未設定名稱時不送出命令
                    }
                    else
                    {
                        // The name is sent inside double quotes. The reply check here is
                        // case-sensitive, unlike the other checks, which upper-case the reply.
                        string nameCmd = "MANu:NAMe ";

                        // 把字串加上雙引號
                        session.RawIO.Write(nameCmd + "\"" + stepData.Step_Name + "\"\r\n");
                        Thread.Sleep(50);  // 等待 50ms

                        // Check value  Step_Name
                        session.RawIO.Write(nameCmd + "?\r\n");
                        response = session.RawIO.ReadString();

                        if (!response.Contains(stepData.Step_Name))
                        {
                            MessageBox.Show($"Line {rowCount} Step_Name Setting Error.");
                            return; // 若設定失敗，直接結束方法
                        }
                    }

                    // Send data grid value  VOLTage / CURRent
                    // 根據不同的 Function 選擇不同的命令開頭
                    string VC_Cmd = "";
                    // ACW, DCW and IR send Value with VOLT and GB with CURR; CONT sends no Value.
                    if (stepData.Function == "ACW" || stepData.Function == "DCW" || stepData.Function == "IR")
                    {
                        VC_Cmd = "MANu:" + stepData.Function + ":VOLT ";

                    }
                    else if (stepData.Function == "GB")
                    {
                        VC_Cmd = "MANu:" + stepData.Function + ":CURR ";
                    }


                    //  送DataGrid的 value值
                    if ((stepData.Function == "ACW" || stepData.Function == "DCW") || stepData.Function == "IR"
                        || stepData.Function == "GB")
                    {
                        session.RawIO.Write(VC_Cmd + stepData.Value + "\r\n");
                        Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）
                                           // Check value  VOLTage / CURRent
                        session.RawIO.Write(VC_Cmd + "?\r\n");
                        response = session.RawIO.ReadString();
                        // The reply must contain the formatted cell text, for example "0.100" for
                        // the default ACW value.
                        if (!response.ToUpper().Contains(stepData.Value))
                        {
                            MessageBox.Show($"Line {rowCount} Value Setting Error.");
                            return; // 若設定失敗，直接結束方法
                        }
                    }

                    // Send data grid value Hi_Set   
                    string Hi_Cmd = "";
                    string Lo_Cmd = "";
                    // ACW and DCW limits use CHIS and CLOS; IR, GB and CONT use RHIS and RLOS.
                    if (stepData.Function == "ACW" || stepData.Function == "DCW")
                    {
                        Hi_Cmd = "MANu:" + stepData.Function + ":CHIS ";
                        Lo_Cmd = "MANu:" + stepData.Function + ":CLOS ";
                    }
                    else
                    {
                        Hi_Cmd = "MANu:" + stepData.Function + ":RHIS ";
                        Lo_Cmd = "MANu:" + stepData.Function + ":RLOS ";
                    }



                    // Send Hi_Set
                    if (stepData.Function == "IR")
                    {
                        // An IR Hi_Set above 50000 is sent as NULL, and the reply must then
                        // contain OFF. Otherwise the number goes out with an M suffix: "60000"
                        // becomes NULL and "100.0" becomes "100.0M". double.Parse throws on an
                        // empty Hi_Set, and the catch block reports it.
                        if (double.Parse(stepData.Hi_Set) > 50000)
                        {
                            session.RawIO.Write(Hi_Cmd + " NULL\r\n");
                        }
                        else
                        {
                            session.RawIO.Write(Hi_Cmd + stepData.Hi_Set + "M\r\n");
                        }
                    }
                    else
                    {
                        session.RawIO.Write(Hi_Cmd + stepData.Hi_Set + "\r\n");

                    }
                    Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）
                                       // Check value  Hi_Set / CHIS
                    session.RawIO.Write(Hi_Cmd + "?\r\n");
                    response = session.RawIO.ReadString();

                    // ACW, DCW and IR replies are parsed as numbers with
                    // UnitConverter.TryParseValueWithUnit ("mA" or "Mohm") instead of being
                    // matched as text. A read value within 0.01 of the cell passes, so Hi_Set
                    // 1.000 read as 1.005 is accepted. A reply that does not parse fails the row.
                    if (stepData.Function == "ACW" || stepData.Function == "DCW")
                    {
                        double requiredValue = double.Parse(stepData.Hi_Set);

                        if (UnitConverter.TryParseValueWithUnit(response, "mA", out double readValue))
                        {
                            if (Math.Abs(readValue - requiredValue) > 0.01)
                            {
                                MessageBox.Show($"Line {rowCount} Hi_Set mismatch. Expected: {requiredValue} mA, Read: {readValue} mA");
                                return;
                            }
                        }
                        else
                        {
                            MessageBox.Show($"Line {rowCount} Hi_Set Setting Error.");
                            return;
                        }
                    }
                    else if (stepData.Function == "IR")
                    {
                        double requiredValue = double.Parse(stepData.Hi_Set);

                        if (stepData.Function == "IR" && requiredValue > 50000)
                        {
                            // Hi_Set > 50000 → 回應字串應該包含 OFF
                            if (!response.ToUpper().Contains("OFF"))
                            {
                                MessageBox.Show($"Line {rowCount} Hi_Set Setting Error.");
                                return;
                            }
                        }
                        else
                        {
                            if (UnitConverter.TryParseValueWithUnit(response, "Mohm", out double readValue))
                            {
                                if (Math.Abs(readValue - requiredValue) > 0.01)
                                {
                                    MessageBox.Show($"Line {rowCount} Hi_Set mismatch. Expected: {requiredValue} Mohm, Read: {readValue} Mohm");
                                    return;
                                }
                            }
                            else
                            {
                                MessageBox.Show($"Line {rowCount} Hi_Set Setting Error.");
                                return;
                            }
                        }
                    }
                    else
                    {
                        // GB and CONT use the substring check on the cell text.
                        if (!response.ToUpper().Contains(stepData.Hi_Set))
                        {
                            MessageBox.Show($"Line {rowCount} Hi_Set Setting Error.");
                            return;
                        }
                    }


                    // Send Lo_Set
                    if (stepData.Function == "IR")
                    {
                        // IR Lo_Set also gets the M suffix. It is read back like Hi_Set, without
                        // the NULL case.
                        session.RawIO.Write(Lo_Cmd + stepData.Lo_Set + "M\r\n");
                    }
                    else
                    {
                        session.RawIO.Write(Lo_Cmd + stepData.Lo_Set + "\r\n");
                    }
                    Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）
                                       // Check value  Lo_Set / CLOS
                    session.RawIO.Write(Lo_Cmd + "?\r\n");
                    response = session.RawIO.ReadString();
                    if (stepData.Function == "ACW" || stepData.Function == "DCW")
                    {
                        double requiredValue = double.Parse(stepData.Lo_Set);

                        if (UnitConverter.TryParseValueWithUnit(response, "mA", out double readValue))
                        {
                            if (Math.Abs(readValue - requiredValue) > 0.01)
                            {
                                MessageBox.Show($"Line {rowCount} Lo_Set mismatch. Expected: {requiredValue} mA, Read: {readValue} mA");
                                return;
                            }
                        }
                        else
                        {
                            MessageBox.Show($"Line {rowCount} Lo_Set Setting Error.");
                            return;
                        }
                    }
                    else if (stepData.Function == "IR")
                    {
                        double requiredValue = double.Parse(stepData.Lo_Set);

                        if (UnitConverter.TryParseValueWithUnit(response, "Mohm", out double readValue))
                        {
                            if (Math.Abs(readValue - requiredValue) > 0.01)
                            {
                                MessageBox.Show($"Line {rowCount} Lo_Set mismatch. Expected: {requiredValue} Mohm, Read: {readValue} Mohm");
                                return;
                            }
                        }
                        else
                        {
                            MessageBox.Show($"Line {rowCount} Lo_Set Setting Error.");
                            return;
                        }
                    }
                    else
                    {
                        if (!response.ToUpper().Contains(stepData.Lo_Set))
                        {
                            MessageBox.Show($"Line {rowCount} Lo_Set Setting Error.");
                            return;
                        }
                    }

                    // Send value  REF  單位為 mΩ / mA / kV 等...
                    string refCmd = "MANu:" + stepData.Function + ":REF ";

                    // REF follows the limits' pattern: M suffix and Mohm parsing for IR, mA
                    // parsing for ACW and DCW, and a text match for GB and CONT.
                    if (stepData.Function == "IR")
                    {
                        session.RawIO.Write(refCmd + stepData.Ref + "M\r\n");

                    }
                    else
                    {
                        session.RawIO.Write(refCmd + stepData.Ref + "\r\n");
                    }
                  

                    Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                    // Check value  REF
                    session.RawIO.Write(refCmd + "?\r\n");
                    response = session.RawIO.ReadString();
                    if (stepData.Function == "ACW" || stepData.Function == "DCW")
                    {
                        double requiredValue = double.Parse(stepData.Ref);

                        if (UnitConverter.TryParseValueWithUnit(response, "mA", out double readValue))
                        {
                            if (Math.Abs(readValue - requiredValue) > 0.01)
                            {
                                MessageBox.Show($"Line {rowCount} Ref mismatch. Expected: {requiredValue} mA, Read: {readValue} mA");
                                return;
                            }
                        }
                        else
                        {
                            MessageBox.Show($"Line {rowCount} Ref Setting Error.");
                            return;
                        }
                    }
                    else if (stepData.Function == "IR")
                    {
                        double requiredValue = double.Parse(stepData.Ref);

                        if (UnitConverter.TryParseValueWithUnit(response, "Mohm", out double readValue))
                        {
                            if (Math.Abs(readValue - requiredValue) > 0.01)
                            {
                                MessageBox.Show($"Line {rowCount} Ref mismatch. Expected: {requiredValue} Mohm, Read: {readValue} Mohm");
                                return;
                            }
                        }
                        else
                        {
                            MessageBox.Show($"Line {rowCount} Ref Setting Error.");
                            return;
                        }
                    }
                    else
                    {
                        if (!response.ToUpper().Contains(stepData.Ref))
                        {
                            MessageBox.Show($"Line {rowCount} Ref Setting Error.");
                            return;
                        }
                    }

                    // Send value  RAMP
                    if (stepData.Function == "ACW" || stepData.Function == "DCW" || stepData.Function == "IR")
                    {
                        // Ramp uses MANu:RTIM with no function prefix and is sent only for ACW,
                        // DCW and IR.
                        string ramCmd = "MANu:RTIM ";

                        session.RawIO.Write(ramCmd + stepData.Ramp + "\r\n");
                        Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                        // Check value  RAMP
                        session.RawIO.Write(ramCmd + "?\r\n");
                        response = session.RawIO.ReadString();
                        if (!response.ToUpper().Contains(stepData.Ramp))
                        {
                            MessageBox.Show($"Line {rowCount} Ramp Setting Error.");
                            return; // 若設定失敗，直接結束方法
                        }
                    }
                    string testCmd;

                    // Send Test
                    if (stepData.Function == "ACW" || stepData.Function == "DCW")
                    { 
                        // A Test of exactly "1000", the text CellValidating produces for 999.95
                        // and above, is sent as OFF for ACW and DCW. The reply must then contain
                        // OFF.
                        if (stepData.Test == "1000")
                        {
                            testCmd = "MANu:" + stepData.Function + ":TTIM ";

                            session.RawIO.Write(testCmd + "OFF\r\n");

                            Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                            // Check value  Test
                            session.RawIO.Write(testCmd + "?\r\n");
                            response = session.RawIO.ReadString();
                            if (!response.ToUpper().Contains("OFF"))
                            {
                                MessageBox.Show($"Line {rowCount} Test Setting Error.");
                                return; // 若設定失敗，直接結束方法
                            }
                        }
                        else
                        {
                            testCmd = "MANu:" + stepData.Function + ":TTIM ";
                            session.RawIO.Write(testCmd  + stepData.Test + "\r\n");
                            Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                            // Check value  Test
                            session.RawIO.Write(testCmd + "?\r\n");
                            response = session.RawIO.ReadString();
                            if (!response.ToUpper().Contains(stepData.Test))
                            {
                                MessageBox.Show($"Line {rowCount} Test Setting Error.");
                                return; // 若設定失敗，直接結束方法
                            }
                        }

                    }
                    else
                    {
                        testCmd = "MANu:" + stepData.Function + ":TTIM ";

                     
                        session.RawIO.Write(testCmd + stepData.Test + "\r\n");
                        Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                        // Check value  Test
                        session.RawIO.Write(testCmd + "?\r\n");
                        response = session.RawIO.ReadString();
                        if (!response.ToUpper().Contains(stepData.Test))
                        {
                            MessageBox.Show($"Line {rowCount} Test Setting Error.");
                            return; // 若設定失敗，直接結束方法
                        }

                    }


                    // Wait and Down are sent only for ACW, DCW and IR, and Down goes out with the
                    // :RAMP command.
                    if (stepData.Function == "ACW" || stepData.Function == "DCW" || stepData.Function == "IR")
                    {
                        // Send Wait
                        string waitCmd = "MANu:" + stepData.Function + ":WAIT ";

                        session.RawIO.Write(waitCmd + stepData.Wait + "\r\n");
                        Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                        // Check value  WAIT
                        session.RawIO.Write(waitCmd + "?\r\n");
                        response = session.RawIO.ReadString();
                        if (!response.ToUpper().Contains(stepData.Wait))
                        {
                            MessageBox.Show($"Line {rowCount} Test Setting Error.");
                            return; // 若設定失敗，直接結束方法
                        }
                    }
                    if (stepData.Function == "ACW" || stepData.Function == "DCW" || stepData.Function == "IR")
                    {
                        // Send Down
                        string downCmd = "MANu:" + stepData.Function + ":RAMP ";

                        session.RawIO.Write(downCmd + stepData.Down + "\r\n");
                        Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                        // Check value  DOWN
                        session.RawIO.Write(downCmd + "?\r\n");
                        response = session.RawIO.ReadString();
                        if (!response.ToUpper().Contains(stepData.Down))
                        {
                            MessageBox.Show($"Line {rowCount} Down Setting Error.");
                            return; // 若設定失敗，直接結束方法
                        }
                    }

                    // Send PASS  Hold
                    string passCmd = "MANu:" + stepData.Function + ":PASS ";
                    // PassHold is sent for every Function, including CONT, whose default is 0.5.
                    session.RawIO.Write(passCmd + stepData.PassHold + "\r\n");
                    Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                    // Check value  PASS  Hold
                    session.RawIO.Write(passCmd + "?\r\n");
                    response = session.RawIO.ReadString();
                    if (!response.ToUpper().Contains(stepData.PassHold))
                    {
                        MessageBox.Show($"Line {rowCount} PassHold Setting Error.");
                        return; // 若設定失敗，直接結束方法
                    }


                    // Send INIT Value   InitVolt
                    if (stepData.Function == "ACW" || stepData.Function == "DCW")
                    {
                        // InitVolt is sent as its cell text, so an unedited "00" goes out
                        // unchanged.
                        string initCmd = "MANu:" + stepData.Function + ":INIT ";

                        session.RawIO.Write(initCmd + stepData.InitVolt + "\r\n");
                        Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                        // Check value   InitVolt
                        session.RawIO.Write(initCmd + "?\r\n");
                        response = session.RawIO.ReadString();
                        if (!response.ToUpper().Contains(stepData.InitVolt))
                        {
                            MessageBox.Show($"Line {rowCount} InitVolt Setting Error.");
                            return; // 若設定失敗，直接結束方法
                        }
                    }

                    // Send ARCC

                    if (stepData.Function == "ACW" || stepData.Function == "DCW")
                    {
                        // ARC_Set, ARC_Func and ARC_Speed are sent in that order, for ACW and DCW
                        // only.
                        string ARCCCmd = "MANu:" + stepData.Function + ":ARCC ";
                        session.RawIO.Write(ARCCCmd + stepData.ARC_Set + "\r\n");
                        Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                        // Check value   ARC_Set
                        session.RawIO.Write(ARCCCmd + "?\r\n");
                        response = session.RawIO.ReadString();
                        if (!response.ToUpper().Contains(stepData.ARC_Set))
                        {
                            MessageBox.Show($"Line {rowCount} ARC_Set Setting Error.");
                            return; // 若設定失敗，直接結束方法
                        }
                    }
                    if (stepData.Function == "ACW" || stepData.Function == "DCW")
                    {
                        // Send ARCF
                        string ARCFCmd = "MANu:" + stepData.Function + ":ARCF ";

                        session.RawIO.Write(ARCFCmd + stepData.ARC_Func + "\r\n");
                        Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                        // Check value   ARC_Func
                        session.RawIO.Write(ARCFCmd + "?\r\n");
                        response = session.RawIO.ReadString();
                        if (!response.ToUpper().Contains(stepData.ARC_Func))
                        {
                            MessageBox.Show($"Line {rowCount} ARC_Func Setting Error.");
                            return; // 若設定失敗，直接結束方法
                        }


                        // Send ARCS
                        string ARCCmd = "MANu:" + stepData.Function + ":ARCS ";

                        session.RawIO.Write(ARCCmd + stepData.ARC_Speed + "\r\n");
                        Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                        // Check value   ARC_Speed
                        session.RawIO.Write(ARCCmd + "?\r\n");
                        response = session.RawIO.ReadString();
                        if (!response.ToUpper().Contains(stepData.ARC_Speed))
                        {
                            MessageBox.Show($"Line {rowCount} ARC_Speed Setting Error.");
                            return; // 若設定失敗，直接結束方法
                        }
                    }

                    // GROUND_Mode and MAX_Hold are sent for every Function except CONT.
                    if (stepData.Function == "ACW" || stepData.Function == "DCW" || stepData.Function == "IR" || stepData.Function == "GB")
                    {
                        // Send GROUND  Mode
                        string groundCmd = "MANu:" + stepData.Function + ":GRO ";

                        session.RawIO.Write(groundCmd + stepData.GROUND_Mode + "\r\n");
                        Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                        // Check value  GROUND  Mode
                        session.RawIO.Write(groundCmd + "?\r\n");
                        response = session.RawIO.ReadString();
                        if (!response.ToUpper().Contains(stepData.GROUND_Mode))
                        {
                            MessageBox.Show($"Line {rowCount} GROUND_Mode Setting Error.");
                            return; // 若設定失敗，直接結束方法
                        }
                    }

                    // Send MAX  HOLD
                    if (stepData.Function == "ACW" || stepData.Function == "DCW" || stepData.Function == "IR" || stepData.Function == "GB")
                    {
                        string maxCmd = "MANu:" + stepData.Function + ":MAXH ";

                        session.RawIO.Write(maxCmd + stepData.MAX_Hold + "\r\n");
                        Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                        // Check value  MAX  HOLD
                        session.RawIO.Write(maxCmd + "?\r\n");
                        response = session.RawIO.ReadString();
                        if (!response.ToUpper().Contains(stepData.MAX_Hold))
                        {
                            MessageBox.Show($"Line {rowCount} MAX_Hold Setting Error.");
                            return; // 若設定失敗，直接結束方法
                        }
                    }
                    // CONTACT is sent for ACW, DCW and IR, except IR with PM "5", whose CONTACT
                    // cell is locked empty.
                    if (stepData.Function == "ACW" || stepData.Function == "DCW" || stepData.Function == "IR")
                    {
                         // Send Cont Check（PM 5 的 IR 不設定 CONTACT）
                        if (!((GlobalSettings.SelectedPM =="5") && (stepData.Function == "IR")))
                        {
                            string contCmd = "MANu:" + stepData.Function + ":CONT ";

                            session.RawIO.Write(contCmd + stepData.CONTACT + "\r\n");
                            Thread.Sleep(50);  // 等待 50ms（換成時間可依實際調整）

                            // Check value  Cont Check
                            session.RawIO.Write(contCmd + "?\r\n");
                            response = session.RawIO.ReadString();
                            if (!response.ToUpper().Contains(stepData.CONTACT))
                            {
                                MessageBox.Show($"Line {rowCount} CONTACT Setting Error.");
                                return; // 若設定失敗，直接結束方法
                            }
                        }


                    }
                    // FILTER is sent for ACW, DCW and IR. Its text is ON or OFF, or for IR, OFF or
                    // LEVEL1 to LEVEL10.
                    if (stepData.Function == "ACW" || stepData.Function == "DCW" || stepData.Function == "IR")
                    {
                        // Send FILT
                        string filterCmd = "MANu:" + stepData.Function + ":FILT ";

                        session.RawIO.Write(filterCmd + stepData.FILTER + "\r\n");
                        Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                        // Check value FILT 
                        session.RawIO.Write(filterCmd + "?\r\n");
                        response = session.RawIO.ReadString();
                        if (!response.ToUpper().Contains(stepData.FILTER))
                        {
                            MessageBox.Show($"Line {rowCount} CONTACT Setting Error.");
                            return; // 若設定失敗，直接結束方法
                        }
                    }
                    if (stepData.Function == "IR")
                    {
                        // Send IR_Mode
                        string IR_ModeCmd = "MANu:" + stepData.Function + ":MOD ";

                        session.RawIO.Write(IR_ModeCmd + stepData.IR_Mode + "\r\n");
                        Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                        // Check value   IR_Mode
                        session.RawIO.Write(IR_ModeCmd + "?\r\n");
                        response = session.RawIO.ReadString();
                        // Spaces in the reply become underscores before the check, so a reply such
                        // as STOP ON FAIL matches STOP_ON_FAIL in the cell.
                        response = response.Replace(' ', '_');
                        if (!response.ToUpper().Contains(stepData.IR_Mode))
                        {
                            MessageBox.Show($"Line {rowCount} IR_Mode Setting Error.");
                            return; // 若設定失敗，直接結束方法
                        }


                        // Send GND mode
                        string GND_OFFSETCmd = "MANu:" + stepData.Function + ":GND ";

                        // GND_Offset is sent only for IR.
                        session.RawIO.Write(GND_OFFSETCmd + stepData.GND_Offset + "\r\n");
                        Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                        // Check value   GND_OFFSET
                        session.RawIO.Write(GND_OFFSETCmd + "?\r\n");
                        response = session.RawIO.ReadString();
                        if (!response.ToUpper().Contains(stepData.GND_Offset))
                        {
                            MessageBox.Show($"Line {rowCount} GND_Offset Setting Error.");
                            return; // 若設定失敗，直接結束方法
                        }
                    }


                    // GB sends GB_Contact with :CONT, the same command name that ACW, DCW and IR
                    // use for the CONTACT switch.
                    if (stepData.Function == "GB")
                    {
                        // Send CONTACT  C
                        string ContactCmd = "MANu:" + stepData.Function + ":CONT ";

                        session.RawIO.Write(ContactCmd + stepData.GB_Contact + "\r\n");
                        Thread.Sleep(50);  // 等待 50ms（時間可依實際調整）

                        // Check value  CONTACT  C
                        session.RawIO.Write(ContactCmd + "?\r\n");
                        response = session.RawIO.ReadString();
                        if (!response.ToUpper().Contains(stepData.GB_Contact))
                        {
                            MessageBox.Show($"Line {rowCount} GB_Contact Setting Error.");
                            return; // 若設定失敗，直接結束方法
                        }
                    }
                    
                    

                }

        

                //確定可以關閉處理資料中{Load_Step_label}，並允許後續動作。
                Load_Step_label.Visible = false;
                //確定完整送出所有 STEP至MAIN 裝置完成 狀態碼GlobalSettings。
                GlobalSettings.TEST_Check = "2";
                // Reached only after every row has passed. TEST_Check "2" is what
                // TEST_button_Click requires to open the test window, and the button is enabled
                // only here.
                MessageBox.Show("Loading Complete.");
                TEST_button.Enabled = true;

            }
            catch (Exception ex)
            {
                // An I/O error or a parse failure ends the load here, and TEST_Check is not
                // changed.
                MessageBox.Show("Error: " + ex.Message);
            }
            finally
            {
                Load_Step_label.Visible = false;
            }
        }



        // 測試 TEST 按鍵
        private void TEST_button_Click(object sender, EventArgs e)
        {
            // TEST_Check states: "0" means no rows, "1" means rows changed since the last complete
            // LOAD, and "2" means loaded.
            if (GlobalSettings.TEST_Check == "0")
            {
                MessageBox.Show(
                    "No Data.",
                    "Warning",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                    );
            }
            else if (GlobalSettings.TEST_Check == "1")
            {
                MessageBox.Show(
                    "The data has changed, Please loadind.",
                    "Warning",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                    );

            }
            else if (GlobalSettings.TEST_Check == "2")
            {
                // A new TEST_Form is created each time. The main window is hidden, not closed, and
                // shown again from the FormClosed handler, so the grid and its loaded state
                // survive the test session.
                TEST_Form testForm = new TEST_Form();

                // 訂閱 FormClosed 事件
                testForm.FormClosed += (s, ev) => this.Show(); // 顯示主視窗

                this.Hide();       // 隱藏主視窗
                testForm.Show();   // 顯示測試視窗

            }
        }
        /// <summary>
        /// Opens TEST_Form modally without checking TEST_Check; the constructor hides this button.
        /// </summary>
        private void TEST_PAGE_button_Click(object sender, EventArgs e)
        {
            TEST_Form testForm = new TEST_Form();
            testForm.ShowDialog();
        }

        /// <summary>
        /// components is never assigned, so base.Dispose does the real work, disposing the form and
        /// its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated layout: it creates and positions the controls and wires the Click,
        /// FormClosing and Load handlers. The grid columns and menu items used at run time come
        /// from InitDataGridView and SetupMenuItems instead.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MAIN_Form));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.settingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.LOAD_Button = new System.Windows.Forms.Button();
            this.NEW_Button = new System.Windows.Forms.Button();
            this.ADD_Button = new System.Windows.Forms.Button();
            this.SAVE_Button = new System.Windows.Forms.Button();
            this.OPEN_Button = new System.Windows.Forms.Button();
            this.Load_Step_label = new System.Windows.Forms.Label();
            this.TEST_button = new System.Windows.Forms.Button();
            this.TEST_PAGE_button = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel_Time = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel_Model = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel_COM = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel_Ver = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Font = new System.Drawing.Font("Arial Unicode MS", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.settingToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1334, 28);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // settingToolStripMenuItem
            // 
            this.settingToolStripMenuItem.Name = "settingToolStripMenuItem";
            this.settingToolStripMenuItem.Size = new System.Drawing.Size(66, 24);
            this.settingToolStripMenuItem.Text = "Setting";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(46, 24);
            this.exitToolStripMenuItem.Text = "Exit";
            // 
            // dataGridView1
            // 
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Location = new System.Drawing.Point(0, 27);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowTemplate.Height = 24;
            this.dataGridView1.Size = new System.Drawing.Size(1330, 575);
            this.dataGridView1.TabIndex = 1;
            // 
            // LOAD_Button
            // 
            this.LOAD_Button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.LOAD_Button.Font = new System.Drawing.Font("Arial Rounded MT Bold", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LOAD_Button.Location = new System.Drawing.Point(129, 610);
            this.LOAD_Button.Name = "LOAD_Button";
            this.LOAD_Button.Size = new System.Drawing.Size(90, 40);
            this.LOAD_Button.TabIndex = 2;
            this.LOAD_Button.Text = "Loading";
            this.LOAD_Button.UseVisualStyleBackColor = true;
            this.LOAD_Button.Click += new System.EventHandler(this.LOAD_Button_Click);
            // 
            // NEW_Button
            // 
            this.NEW_Button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.NEW_Button.Font = new System.Drawing.Font("Arial Rounded MT Bold", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NEW_Button.Location = new System.Drawing.Point(498, 609);
            this.NEW_Button.Name = "NEW_Button";
            this.NEW_Button.Size = new System.Drawing.Size(85, 40);
            this.NEW_Button.TabIndex = 4;
            this.NEW_Button.Text = "New";
            this.NEW_Button.UseVisualStyleBackColor = true;
            this.NEW_Button.Click += new System.EventHandler(this.NEW_Button_Click);
            // 
            // ADD_Button
            // 
            this.ADD_Button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ADD_Button.Font = new System.Drawing.Font("Arial Rounded MT Bold", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ADD_Button.Location = new System.Drawing.Point(382, 609);
            this.ADD_Button.Name = "ADD_Button";
            this.ADD_Button.Size = new System.Drawing.Size(90, 40);
            this.ADD_Button.TabIndex = 7;
            this.ADD_Button.Text = "Add Step";
            this.ADD_Button.UseVisualStyleBackColor = true;
            this.ADD_Button.Click += new System.EventHandler(this.ADD_Button_Click);
            // 
            // SAVE_Button
            // 
            this.SAVE_Button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.SAVE_Button.Font = new System.Drawing.Font("Arial Rounded MT Bold", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SAVE_Button.Location = new System.Drawing.Point(607, 609);
            this.SAVE_Button.Name = "SAVE_Button";
            this.SAVE_Button.Size = new System.Drawing.Size(85, 40);
            this.SAVE_Button.TabIndex = 6;
            this.SAVE_Button.Text = "Save";
            this.SAVE_Button.UseVisualStyleBackColor = true;
            this.SAVE_Button.Click += new System.EventHandler(this.SAVE_Button_Click);
            // 
            // OPEN_Button
            // 
            this.OPEN_Button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.OPEN_Button.Font = new System.Drawing.Font("Arial Rounded MT Bold", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.OPEN_Button.Location = new System.Drawing.Point(12, 610);
            this.OPEN_Button.Name = "OPEN_Button";
            this.OPEN_Button.Size = new System.Drawing.Size(95, 40);
            this.OPEN_Button.TabIndex = 5;
            this.OPEN_Button.Text = "Open";
            this.OPEN_Button.UseVisualStyleBackColor = true;
            this.OPEN_Button.Click += new System.EventHandler(this.OPEN_Button_Click);
            // 
            // Load_Step_label
            // 
            this.Load_Step_label.AutoSize = true;
            this.Load_Step_label.Font = new System.Drawing.Font("Arial Rounded MT Bold", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Load_Step_label.ForeColor = System.Drawing.Color.Red;
            this.Load_Step_label.Location = new System.Drawing.Point(344, 6);
            this.Load_Step_label.Name = "Load_Step_label";
            this.Load_Step_label.Size = new System.Drawing.Size(128, 18);
            this.Load_Step_label.TabIndex = 8;
            this.Load_Step_label.Text = "Loading... Step";
            // 
            // TEST_button
            // 
            this.TEST_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.TEST_button.Font = new System.Drawing.Font("Arial Rounded MT Bold", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TEST_button.Location = new System.Drawing.Point(241, 610);
            this.TEST_button.Name = "TEST_button";
            this.TEST_button.Size = new System.Drawing.Size(100, 40);
            this.TEST_button.TabIndex = 9;
            this.TEST_button.Text = "Test Page";
            this.TEST_button.UseVisualStyleBackColor = true;
            this.TEST_button.Click += new System.EventHandler(this.TEST_button_Click);
            // 
            // TEST_PAGE_button
            // 
            this.TEST_PAGE_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.TEST_PAGE_button.Font = new System.Drawing.Font("Arial Rounded MT Bold", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TEST_PAGE_button.Location = new System.Drawing.Point(767, 609);
            this.TEST_PAGE_button.Name = "TEST_PAGE_button";
            this.TEST_PAGE_button.Size = new System.Drawing.Size(120, 40);
            this.TEST_PAGE_button.TabIndex = 10;
            this.TEST_PAGE_button.Text = "TEST_PAGE";
            this.TEST_PAGE_button.UseVisualStyleBackColor = true;
            this.TEST_PAGE_button.Click += new System.EventHandler(this.TEST_PAGE_button_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Font = new System.Drawing.Font("Arial Unicode MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel_Time,
            this.toolStripStatusLabel_Model,
            this.toolStripStatusLabel_COM,
            this.toolStripStatusLabel_Ver});
            this.statusStrip1.Location = new System.Drawing.Point(0, 658);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1334, 23);
            this.statusStrip1.TabIndex = 11;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel_Time
            // 
            this.toolStripStatusLabel_Time.Name = "toolStripStatusLabel_Time";
            this.toolStripStatusLabel_Time.Size = new System.Drawing.Size(41, 18);
            this.toolStripStatusLabel_Time.Text = "Timer";
            // 
            // toolStripStatusLabel_Model
            // 
            this.toolStripStatusLabel_Model.Name = "toolStripStatusLabel_Model";
            this.toolStripStatusLabel_Model.Size = new System.Drawing.Size(43, 18);
            this.toolStripStatusLabel_Model.Text = "Model";
            // 
            // toolStripStatusLabel_COM
            // 
            this.toolStripStatusLabel_COM.Name = "toolStripStatusLabel_COM";
            this.toolStripStatusLabel_COM.Size = new System.Drawing.Size(66, 18);
            this.toolStripStatusLabel_COM.Text = "COM Port";
            // 
            // toolStripStatusLabel_Ver
            // 
            this.toolStripStatusLabel_Ver.Name = "toolStripStatusLabel_Ver";
            this.toolStripStatusLabel_Ver.Size = new System.Drawing.Size(52, 18);
            this.toolStripStatusLabel_Ver.Text = "Version";
            // 
            // MAIN_Form
            // 
            this.ClientSize = new System.Drawing.Size(1334, 681);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.TEST_PAGE_button);
            this.Controls.Add(this.TEST_button);
            this.Controls.Add(this.Load_Step_label);
            this.Controls.Add(this.ADD_Button);
            this.Controls.Add(this.SAVE_Button);
            this.Controls.Add(this.OPEN_Button);
            this.Controls.Add(this.NEW_Button);
            this.Controls.Add(this.LOAD_Button);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.menuStrip1);
            this.Font = new System.Drawing.Font("Arial Unicode MS", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MAIN_Form";
            this.Text = "HIPOT TEST";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MAIN_Form_FormClosing);
            this.Load += new System.EventHandler(this.MAIN_Form_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
