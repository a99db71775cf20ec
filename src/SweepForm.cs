/*
 * Reads a finished sweep from an instrument over the VISA session held in GlobalSettings, plots it
 * with ScottPlot and lets the user inspect, rescale and export it. The constructor runs the sweep
 * read at once, so the data is fetched before the form is shown. Sweep_Button_Click first asks for
 * a summary of field names and values, then requests each record by index. It keeps the raw text
 * lines for the text export and parses time, voltage and current into DataPoint objects. Those are
 * flattened into the times, voltages and currents arrays, which PlotSweepData draws against the
 * left axis and the right axis kept in yAxis2. The crosshair toggle, Refresh and Autoscale then
 * act on that plot, and the save handlers write either the raw lines or a rendered image.
 */
using ScottPlot;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cursor = System.Windows.Forms.Cursor;

namespace RENVILIN
{
    public partial class SweepForm : Form
    {
        /// <summary>
        /// Taken from GlobalSettings.Session at the start of each sweep read. Nothing in this form
        /// opens or closes it; on errors the form only clears it.
        /// </summary>
        private Ivi.Visa.IMessageBasedSession session;

        public SweepForm()
        {
            InitializeComponent();
            // These buttons stay hidden until PlotSweepData has something to draw. The crosshair
            // toggle appears only when a sweep read reaches its end.
            Refresh_Button.Visible = false;
            SAVE_BUTT.Visible = false;
            CrosshairToggleButton.Visible = false;
            Sweep_Button.Visible = false;
            Auto_button.Visible = false;
            Save_Image_button.Visible = false;

            this.StartPosition = FormStartPosition.CenterScreen;

            // Loads the data during construction, before the form is shown, by calling the click
            // handler directly. A warning or error here leaves the plot empty and may set the
            // form's DialogResult to Cancel.
            Sweep_Button_Click(Sweep_Button, EventArgs.Empty);
        }

        private void SweepForm_Load(object sender, EventArgs e)
        {

            // Empties the plot control's right-click menu, so none of its built-in items are
            // offered.
            formsPlot1.Menu.Clear();
        }

        /// <summary>
        /// Right-hand axis for the voltage-side series. PlotSweepData creates it on the first draw
        /// and reuses it on each redraw, and the crosshair toggle refuses to run until it exists.
        /// </summary>
        private ScottPlot.IYAxis yAxis2 = null; // 右側Y軸
        /// <summary>
        /// Parsed records from the latest read; cleared at the start of each read.
        /// </summary>
        private List<DataPoint> sweepData = new List<DataPoint>();

        /// <summary>
        /// Mode text from the summary values, used to pick axis labels. Matching is by substring,
        /// so any mode text containing "ACW" or "DCW" gets the current label.
        /// </summary>
        string MODE_Data = "ACW";
        /// <summary>
        /// Numeric parts of SET1 and SET2 from the summary. SET2 sets the left axis top at 120% and
        /// the position of the limit line; SET1 sets the right axis top at 110%.
        /// </summary>
        float SET1_Value = 0;
        float SET2_Value = 0;
        /// <summary>
        /// Unit prefix characters taken from SET2 and SET1, e.g. "m" from "10.00mA". The axis
        /// labels add the base unit after them.
        /// </summary>
        string SET2_UnitStr = "";
        string SET1_UnitStr = "";
        /// <summary>
        /// Plot series, each with an extra 0 ahead of the records. They stay null until a read
        /// finishes its record loop.
        /// </summary>
        double[] times = null;
        double[] voltages = null;
        double[] currents = null;

        /// <summary>
        /// Raw lines for the text export: the record header line once, then one value line per
        /// record in request order.
        /// </summary>
        List<string> SWEEP_DATA_TXT = new List<string>();

        // Crosshair 相關
        private ScottPlot.Plottables.Crosshair crosshair = null;
        /// <summary>
        /// Value labels pinned to the left and right edges of the plot while the crosshair is on.
        /// </summary>
        private ScottPlot.Plottables.Text leftText = null;
        private ScottPlot.Plottables.Text rightText = null;
        private bool isCrosshairEnabled = false;
        /// <summary>
        /// Kept so that the same delegate can be detached from MouseMove when the crosshair is
        /// turned off or the plot is refreshed.
        /// </summary>
        private MouseEventHandler mouseMoveHandler = null;

        private void Sweep_Button_Click(object sender, EventArgs e)
        {
            // Nothing is sent to the instrument unless the link flag in GlobalSettings is set.
            if (GlobalSettings.LinkStatus)
            {
                string[] fields1 = null;
                string[] fields2 = null;
                string[] sweepfields = null;

                Status_label.Text = "Data loading...";
                Status_label.Visible = true;
                Cursor.Current = Cursors.WaitCursor;
                // DoEvents lets the status text and the wait cursor paint before the blocking
                // reads below.
                Application.DoEvents();

                session = GlobalSettings.Session;

                // Asks for the sweep summary. A reply containing "no data", in any letter case,
                // ends the read with DialogResult set to Cancel.
                session.RawIO.Write("SWEep:DATa:STATus?\r\n");
                string data = session.RawIO.ReadString();

                if (data.ToLower().Contains("no data"))
                {
                    MessageBox.Show("No data.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    DialogResult = DialogResult.Cancel;
                    return;
                }

                // Over RS232, GPIB and TCP/IP the summary takes two reads: the first reply holds
                // the field names and the second holds the values.
                if (GlobalSettings.CurrentVisaInterface == GlobalSettings.VisaInterfaceType.RS232 ||
                    GlobalSettings.CurrentVisaInterface == GlobalSettings.VisaInterfaceType.GPIB ||
                    GlobalSettings.CurrentVisaInterface == GlobalSettings.VisaInterfaceType.TCPIP)
                {
                    fields1 = data.Split(',');
                    string data2 = session.RawIO.ReadString();
                    fields2 = data2.Split(',');
                }
                else if (GlobalSettings.CurrentVisaInterface == GlobalSettings.VisaInterfaceType.USB_TMC)
                {

                    // Over USB-TMC both lines come in one reply, so the reply is split on any line
                    // ending and empty pieces are dropped. Fewer than two lines aborts the read
                    // and clears the session.
                    string[] lines = data.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
                    if (lines.Length >= 2)
                    {
                        fields1 = lines[0].Split(',');
                        fields2 = lines[1].Split(',');

                    }
                    else
                    {
                        MessageBox.Show("USB data transmission abnormality.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        session.Clear();
                        return;
                    }
                }

                // The first five names are trimmed so that the status text below reads cleanly.
                // Fewer than five fields aborts the read.
                if (fields1.Length >= 5)
                {
                    fields1[0] = fields1[0].Trim();
                    fields1[1] = fields1[1].Trim();
                    fields1[2] = fields1[2].Trim();
                    fields1[3] = fields1[3].Trim();
                    fields1[4] = fields1[4].Trim();
                }
                else
                {
                    MessageBox.Show("Unexpected data format.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    session.Clear();
                    return;
                }

                if (fields2.Length >= 5)
                {

                    // The first value must parse as an integer, but the number of records to
                    // request comes from the fifth value.
                    if (!int.TryParse(fields2[0].Trim(), out var totalData))
                    {
                        MessageBox.Show("Failed to parse STEP.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // [2] MODE
                    MODE_Data = fields2[1].Trim();

                    // [3] SET1, [4] SET2，使用 GetNumericPart & GetUnitSymbol
                    string set1 = fields2[2].Trim();
                    string set2 = fields2[3].Trim();

                    // Each SET value is split into its leading number and its first unit
                    // character. For example, "10.00mA" gives 10.00, "m" and exponent -3.
                    // set2UnitNum is the exponent that every record's current is rescaled against.
                    string set1RawNumber = GetNumericPart(set1);
                    string set2RawNumber = GetNumericPart(set2);

                    if (!float.TryParse(set1RawNumber, out SET1_Value) ||
                        !float.TryParse(set2RawNumber, out SET2_Value))
                    {
                        MessageBox.Show("Failed to parse SET1/SET2 values.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    SET1_UnitStr = GetUnitSymbol(set1);
                    SET2_UnitStr = GetUnitSymbol(set2);
                    int set2UnitNum = GetUnitExponent(set2);

                    // [5] TOTAL DATA
                    string totalDataText = fields2[4].Trim();
                    // Number of records. They are requested as indices 1 through this number, so a
                    // count of 0 leaves each series holding only its leading zero.
                    if (!int.TryParse(totalDataText, out int totalDataValue))
                    {
                        MessageBox.Show("Failed to parse TOTAL DATA.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // Shows each field name next to its value as name:value pairs joined by
                    // commas.
                    Status_label.Text = fields1[0] + ":" + fields2[0] + "," + fields1[1] + ":" + fields2[1] + "," +
                                        fields1[2] + ":" + fields2[2] + "," + fields1[3] + ":" + fields2[3] + "," +
                                        fields1[4] + ":" + fields2[4];

                    // Clearing both lists first stops a repeated read from appending to the
                    // previous one. firstline ensures the record header line is stored only once.
                    sweepData.Clear();
                    int firstline = 0;
                    SWEEP_DATA_TXT.Clear();

                    for (int i = 1; i <= totalDataValue; i++)
                    {
                        try
                        {
                            // Each record is requested by its 1-based index.
                            string cmd = $"SWEep:DATa:SHOW {i}?";
                            session.RawIO.Write(cmd + "\r\n");

                            string recordData = session.RawIO.ReadString();

                            if (GlobalSettings.CurrentVisaInterface == GlobalSettings.VisaInterfaceType.RS232 ||
                                GlobalSettings.CurrentVisaInterface == GlobalSettings.VisaInterfaceType.GPIB ||
                                GlobalSettings.CurrentVisaInterface == GlobalSettings.VisaInterfaceType.TCPIP)
                            {
                                // On these interfaces the first reply is the record's header line,
                                // which is stored once. A second read carries the values.
                                if (firstline == 0)
                                {
                                    firstline = 1;
                                    SWEEP_DATA_TXT.Add(recordData.Trim());
                                }
                                string recordData2 = session.RawIO.ReadString();


                                sweepfields = recordData2.Trim().Split(',');
                                SWEEP_DATA_TXT.Add(recordData2.Trim());
                            }
                            else if (GlobalSettings.CurrentVisaInterface == GlobalSettings.VisaInterfaceType.USB_TMC)
                            {
                                // USB-TMC returns the header and the values in one reply. The
                                // second line holds the values, and the first line is stored as
                                // the header once.
                                string[] lines = recordData.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);

                                if (lines.Length >= 2)
                                {
                                    sweepfields = lines[1].Split(',');

                                    if (firstline == 0)
                                    {
                                        firstline = 1;
                                        SWEEP_DATA_TXT.Add(lines[0].Trim());
                                    }
                                    SWEEP_DATA_TXT.Add(lines[1].Trim());
                                }
                                else
                                {
                                    MessageBox.Show("USB data transmission abnormality.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return;
                                }
                            }


                            if (string.IsNullOrWhiteSpace(recordData))
                            {
                                MessageBox.Show($"The {i} record is empty", "Warring", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                session.Clear();
                                continue;
                            }

                            if (fields2.Length >= 3)
                            {
                                string time = sweepfields[0].Trim();       
                                string voltage = sweepfields[1].Trim();   
                                string current = sweepfields[2].Trim();    

                                // Any '>' is removed because GetNumericPart stops at the first
                                // character that is neither a digit nor a dot. Text such as
                                // ">1.20mA" would otherwise give an empty number.
                                current = current.Replace(">", ""); 

                                string timeNum = GetNumericPart(time);
                                string voltageNum = GetNumericPart(voltage);
                                string currentNum = GetNumericPart(current);

                                string voltageUnit = GetUnitSymbol(voltage);
                                int voltageUnitNum = GetUnitExponent(voltage);

                                string currentUnit = GetUnitSymbol(current);
                                int currentUnitNum = GetUnitExponent(current);

                                // A part that fails to parse leaves 0 for that value; the record
                                // is still added, not skipped.
                                double t, v, c;
                                double.TryParse(timeNum, out t);
                                double.TryParse(voltageNum, out v);
                                double.TryParse(currentNum, out c);

                                // mA 單位轉換
                                double unitScale = 0.0;
                                // Rescales the current into SET2's unit prefix using the
                                // difference of exponents. For example, SET2 "10.00mA" (-3) and a
                                // reading "500uA" (-6) give -3 and a scale of 0.001, so 500
                                // becomes 0.5. Any difference outside the listed steps, including
                                // ones caused by an unrecognised unit (-1), leaves the value
                                // unchanged.
                                int currentUnitDiff = currentUnitNum - set2UnitNum;
                                switch (currentUnitDiff)
                                {
                                case -6:
                                    unitScale = 0.000001;
                                    break;
                                case -3:
                                    unitScale = 0.001;
                                    break;
                                case 0:
                                    unitScale = 1.0;
                                    break;
                                case 3:
                                    unitScale = 1000.0;
                                    break;
                                case 6:
                                    unitScale = 1000000.0;
                                    break;
                                case 9:
                                    unitScale = 1000000000.0;
                                    break;

                                default:
                                    unitScale = 1.0;
                                    break;
                                }
                                c *= unitScale;


                                // Voltage is stored as read; only current is rescaled.
                                sweepData.Add(new DataPoint
                                {
                                    Index = i,
                                    TimeStr = time,
                                    VoltageStr = voltage,
                                    CurrentStr = current,

                                    Time = t,
                                    Voltage = v,
                                    Current = c,

                                    VoltageUnit = voltageUnit,
                                    VoltageUnitCode = voltageUnitNum,

                                    CurrentUnit = currentUnit,
                                    CurrentUnitCode = currentUnitNum

                                });
                            }
                        }
                        catch (Ivi.Visa.IOTimeoutException timeoutEx)
                        {
                            // A timeout clears the session and moves on to the next index, so that
                            // record is missing from the plot. Any other error ends the read
                            // without plotting.
                            MessageBox.Show("Communication timeout (USB-TMC)：\n" + timeoutEx.Message, "IO Timeout", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            session.Clear();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Data read error (other)：\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            session.Clear();
                            return;
                        }
                    }


                    // A 0 is put in front of every series so that each curve starts from zero. For
                    // example, records at 1.0 s and 2.0 s give times {0, 1.0, 2.0}.
                    times = new double[] { 0 }.Concat(sweepData.Select(dp => dp.Time)).ToArray();
                    voltages = new double[] { 0 }.Concat(sweepData.Select(dp => dp.Voltage)).ToArray();
                    currents = new double[] { 0 }.Concat(sweepData.Select(dp => dp.Current)).ToArray();

                    PlotSweepData();
                }
                else
                {
                    MessageBox.Show("Unexpected data format.", "Error", MessageBoxButtons.OK);
                    session.Clear();

                }
                // Restores the cursor and shows the crosshair toggle once a read reaches this
                // point.
                Cursor.Current = Cursors.Default;
                CrosshairToggleButton.Visible = true;

            }
            else
            {
                // With the link off, nothing is read and the form's DialogResult is set to Cancel.
                MessageBox.Show("LINK Status is OFF.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                DialogResult = DialogResult.Cancel;
            }


        }

        private void PlotSweepData()
        {

            // Rebuilds the whole plot from the stored arrays. Current goes on the left axis and
            // the second series on the right axis, and both axes get fixed ranges from SET2 and
            // SET1 rather than from the data.
            var plt = formsPlot1.Plot;
            plt.Clear();

            // Arrays filled by a read always hold at least the leading zero, so this branch runs
            // while no read has reached plotting. The view and export buttons are hidden in that
            // case.
            if (times == null || currents == null || voltages == null || times.Length == 0 || currents.Length == 0 || voltages.Length == 0)
            {
                plt.Title("No data to display");
                formsPlot1.Refresh();
                Refresh_Button.Visible = false;
                SAVE_BUTT.Visible = false;
                Auto_button.Visible = false;
                Save_Image_button.Visible = false;

                return;
            }

            plt.Axes.Bottom.Label.Text = "Time (s)";

            // The left label is chosen by mode. Modes that match neither group are not given a
            // left label here.
            if (MODE_Data.Contains("ACW") || MODE_Data.Contains("DCW"))
            {
                plt.Axes.Left.Label.Text = "Current (" + SET2_UnitStr + "A)";
            }
            else if (MODE_Data.Contains("IR") || MODE_Data.Contains("GB") || MODE_Data.Contains("CONT"))
            {
                plt.Axes.Left.Label.Text = "Resistance (" + SET2_UnitStr + "ohm)";
            }

            var colors = new[] { ScottPlot.Color.FromHex("#90EE90"), ScottPlot.Color.FromHex("#87CEFA") };

            var currentLine = plt.Add.Scatter(times, currents, colors[1]);

            currentLine.Axes.XAxis = plt.Axes.Bottom;
            currentLine.Axes.YAxis = plt.Axes.Left;
            // The left range is fixed at 0 to 120% of SET2; for example, a SET2 of 10 gives 0 to
            // 12.
            plt.Axes.Left.Min = 0;
            plt.Axes.Left.Max = SET2_Value * 1.2;

            // Marks SET2 with a horizontal line. Excluding the line from autoscale keeps the
            // Autoscale button fitted to the data alone.
            var hline = formsPlot1.Plot.Add.HorizontalLine(SET2_Value);
            hline.LineWidth = 2;
            hline.LineColor = ScottPlot.Color.FromHex("#AA4444");
            hline.EnableAutoscale = false;

            plt.FigureBackground.Color = ScottPlot.Color.FromHex("#181818");
            plt.DataBackground.Color = ScottPlot.Color.FromHex("#1f1f1f");
            plt.Axes.Color(ScottPlot.Color.FromHex("#d7d7d7"));
            plt.Grid.MajorLineColor = ScottPlot.Color.FromHex("#404040");

            // The left label colour matches the current curve, and the right label below matches
            // the voltage curve.
            plt.Axes.Left.Label.ForeColor = ScottPlot.Color.FromHex("#87CEFA");

            // Added on the first draw only and reused afterwards, so repeated redraws keep a
            // single right axis.
            if (yAxis2 == null)
                yAxis2 = plt.Axes.AddRightAxis();

            yAxis2.TickLabelStyle.ForeColor = ScottPlot.Color.FromHex("#FFFFFF");
            yAxis2.FrameLineStyle.Color = ScottPlot.Color.FromHex("#FFFFFF");
            yAxis2.MinorTickStyle.Color = ScottPlot.Color.FromHex("#FFFFFF");
            yAxis2.Label.ForeColor = ScottPlot.Color.FromHex("#90EE90");
            // For GB the SET1 unit character is shown on its own, without a base unit after it.
            if (MODE_Data.Contains("ACW") || MODE_Data.Contains("DCW") || MODE_Data.Contains("IR"))
                yAxis2.Label.Text = "Voltage (" + SET1_UnitStr + "V)";
            else if (MODE_Data.Contains("GB"))
                yAxis2.Label.Text = "Current (" + SET1_UnitStr + ")";
            else
                yAxis2.Label.Text = "Current (" + SET1_UnitStr + "A)";

            var voltageLine = plt.Add.Scatter(times, voltages, colors[0]);
            voltageLine.Axes.XAxis = plt.Axes.Bottom;
            voltageLine.Axes.YAxis = yAxis2;

            yAxis2.Min = 0;
            // The right range is fixed at 0 to 110% of SET1.
            yAxis2.Max = SET1_Value * 1.1;

            plt.Title("Sweep Data");

            // Parsed times carry no sign, so the X range runs from the leading 0 to the largest
            // record time.
            plt.Axes.Bottom.Range.Set(times.Min(), times.Max());
            formsPlot1.Refresh();
            Refresh_Button.Visible = true;
            SAVE_BUTT.Visible = true;
            Auto_button.Visible = true;
            Save_Image_button.Visible = true;
        }

        // 十字線
        private void Crosshair_Button_Click(object sender, EventArgs e)
        {
            // Switches a crosshair on or off. When on, the crosshair follows the mouse, shows the
            // X value on its vertical line and shows the Y value of each axis in labels at the
            // plot edges.
            var plt = formsPlot1.Plot;

            // yAxis2 exists only after PlotSweepData has drawn data.
            if (yAxis2 == null)
            {
                MessageBox.Show("The right Y axis has not been created yet. Please draw a graph or create the right axis first.。");
                return;
            }
            if (!isCrosshairEnabled)
            {
                // The crosshair and both labels are added at the origin. The mouse handler moves
                // them on the first mouse move.
                crosshair = plt.Add.Crosshair(0, 0);
                crosshair.VerticalLine.Color = ScottPlot.Color.FromHex("#006666");
                crosshair.HorizontalLine.Color = ScottPlot.Color.FromHex("006666");
                crosshair.TextColor = ScottPlot.Color.FromHex("FFFFFF");

                // The left label is bound to the left axis, so its Y value is in the left-axis
                // units. The right label below is bound to yAxis2.
                leftText = plt.Add.Text("", 0, 0);
                leftText.LabelFontColor = Colors.LightSkyBlue;
                leftText.LabelFontSize = 15;
                leftText.Alignment = Alignment.MiddleLeft;
                leftText.Axes.XAxis = plt.Axes.Bottom;
                leftText.Axes.YAxis = plt.Axes.Left;
                leftText.LabelBackgroundColor = Colors.Black.WithAlpha(0.6);
                leftText.LabelBorderColor = Colors.Gray;

                rightText = plt.Add.Text("", 0, 0);
                rightText.LabelFontColor = Colors.LightGreen;
                rightText.LabelFontSize = 15;
                rightText.Alignment = Alignment.MiddleRight;
                rightText.Axes.XAxis = plt.Axes.Bottom;
                rightText.Axes.YAxis = yAxis2;
                rightText.LabelBackgroundColor = Colors.Black.WithAlpha(0.6);
                rightText.LabelBorderColor = Colors.Gray;

                // A 3-pixel inset, converted to data units on each mouse move, keeps the labels
                // off the plot edges.
                int pixelPad = 3;

                mouseMoveHandler = (s, me) =>
                {
                    if (crosshair == null || leftText == null || rightText == null)
                        return;

                    var pixel = new Pixel(me.X, me.Y);
                    // The same pixel is converted once for each Y axis, because the two axes have
                    // different ranges.
                    var clickedPointLeft = plt.GetCoordinates(pixel, plt.Axes.Bottom, plt.Axes.Left);
                    var clickedPointRight = plt.GetCoordinates(pixel, plt.Axes.Bottom, yAxis2);

                    // Converting a point 3 pixels to the right and subtracting gives the X width
                    // of the inset at the current zoom. For example, if 3 pixels span 0.05 s, the
                    // left label sits at the X minimum plus 0.05.
                    var pixPad = plt.GetCoordinates(new Pixel(me.X + pixelPad, me.Y), plt.Axes.Bottom, plt.Axes.Left);
                    double xPad = pixPad.X - clickedPointLeft.X;
                    xPad = Math.Abs(xPad);
                    double leftText_X = plt.Axes.Bottom.Min + xPad;
                    double rightText_X = plt.Axes.Bottom.Max - xPad;

                    crosshair.Position = clickedPointLeft;
                    crosshair.VerticalLine.Text = $"{clickedPointLeft.X:N3}";
                    // The horizontal line's text is left blank because the Y values are shown in
                    // the edge labels.
                    crosshair.HorizontalLine.Text = "";

                    leftText.Location = new ScottPlot.Coordinates(leftText_X, clickedPointLeft.Y);
                    leftText.LabelText = $"{clickedPointLeft.Y:N3}";

                    rightText.Location = new ScottPlot.Coordinates(rightText_X, clickedPointRight.Y);
                    rightText.LabelText = $"{clickedPointRight.Y:N3}";

                    // Redraws on every mouse move so that the new positions appear.
                    formsPlot1.Refresh();
                };


                formsPlot1.MouseMove += mouseMoveHandler;
                isCrosshairEnabled = true;
                CrosshairToggleButton.Text = "Cursor Off";
            }
            else
            {
                // Turning the crosshair off removes each plottable and detaches the handler. Each
                // item is checked for null because Refresh may already have dropped it.
                if (crosshair != null)
                {
                    plt.Remove(crosshair);
                    crosshair = null;
                }
                if (leftText != null)
                {
                    plt.Remove(leftText);
                    leftText = null;
                }
                if (rightText != null)
                {
                    plt.Remove(rightText);
                    rightText = null;
                }
                if (mouseMoveHandler != null)
                {
                    formsPlot1.MouseMove -= mouseMoveHandler;
                    mouseMoveHandler = null;
                }
                formsPlot1.Refresh();

                isCrosshairEnabled = false;
                CrosshairToggleButton.Text = "Cursor On";
            }
        }

        // 重新整理圖表 (Refresh_Button)
        private void Refresh_Button_Click(object sender, EventArgs e)
        {

            // Redraws from the stored arrays without reading the instrument again. It then resets
            // the crosshair state to off and drops the old references, so the next toggle builds
            // new ones.
            PlotSweepData();

            var plt = formsPlot1.Plot;

            if (crosshair != null)
            {
                plt.Remove(crosshair);
                crosshair = null;
            }
            if (leftText != null)
            {
                plt.Remove(leftText);
                leftText = null;
            }
            if (rightText != null)
            {
                plt.Remove(rightText);
                rightText = null;
            }
            if (mouseMoveHandler != null)
            {
                formsPlot1.MouseMove -= mouseMoveHandler;
                mouseMoveHandler = null;
            }

            isCrosshairEnabled = false;
            CrosshairToggleButton.Text = "Cursor On";

            formsPlot1.Refresh();
        }

        // 存檔 (SAVE_BUTT)
        private void SAVE_BUTT_Click(object sender, EventArgs e)
        {
            // There is nothing to export until a read has stored at least its header line.
            if (SWEEP_DATA_TXT == null || SWEEP_DATA_TXT.Count == 0)
            {
                MessageBox.Show("There is currently no Sweep data to export!", "remind", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Text files (*.txt)|*.txt";
            saveFileDialog.Title = "Save Sweep Data";
            // The default name carries the local date and time to the minute, in yyyyMMdd_HHmm
            // form.
            saveFileDialog.FileName = $"Sweep_{DateTime.Now:yyyyMMdd_HHmm}.txt";

            string folderPath = @"C:\HIPOT_TEST\Sweep";

            if (!Directory.Exists(folderPath))
            {
                // The folder is created before the dialog opens, even if the user then cancels.
                Directory.CreateDirectory(folderPath);
            }

            saveFileDialog.InitialDirectory = folderPath;

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Writes the trimmed raw instrument lines, not the rescaled values.
                    File.WriteAllLines(saveFileDialog.FileName, SWEEP_DATA_TXT);
                    MessageBox.Show("SAVE OK！", "Accomplish", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("SAVE ERROR：" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void Exit_button_Click(object sender, EventArgs e)
        {
            // Closes the form without sending anything to the instrument.
            Close();
        }

        // 存圖片
        private void Save_Image_button_Click(object sender, EventArgs e)
        {
            using (var sfd = new SaveFileDialog())
            {
                sfd.Filter = "PNG Image (*.png)|*.png|JPEG Image (*.jpg)|*.jpg|BMP Image (*.bmp)|*.bmp";
                // The file name's extension, not the chosen filter, decides the image format
                // below. The default folder is the same one the text export uses.
                sfd.FileName = $"Plot_{DateTime.Now:yyyyMMdd_HHmm}.png";

                string folderPath = @"C:\HIPOT_TEST\Sweep";

                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                sfd.InitialDirectory = folderPath;

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    int width = formsPlot1.Width;
                    int height = formsPlot1.Height;

                    try
                    {
                        // The image uses the control's current size in pixels, in the format its
                        // file name's extension names.
                        var imageBytes = formsPlot1.Plot.GetImageBytes(width, height, ScottPlot.ImageFormats.FromFilename(sfd.FileName));

                        File.WriteAllBytes(sfd.FileName, imageBytes);
                        // The message reports the path that was written.
                        MessageBox.Show("已儲存：" + sfd.FileName);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("SAVE ERROR：" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        // 自動縮放
        private void Auto_button_Click(object sender, EventArgs e)
        {
            // Fits the axes to the plotted data, leaving out the SET2 line, then raises the left
            // axis top by 10%. For example, a fitted top of 8.0 becomes 8.8.
            formsPlot1.Plot.Axes.AutoScale();
            var limits = formsPlot1.Plot.Axes.GetLimits();
            formsPlot1.Plot.Axes.Left.Max = limits.Top * 1.1;
            formsPlot1.Refresh();
        }

        // 解析模組
        internal static int GetUnitExponent(string input)
        {
            // Maps the first character that is neither a digit nor a dot to a power of ten:
            // "500uA" gives -6 and "1.5kV" gives 3. The lookup is case-sensitive, so 'm' gives -3
            // and 'M' gives 6.
            Dictionary<char, int> unitMap = new Dictionary<char, int>
            {
                {'n', -9},
                {'u', -6}, { 'm', -3 }, { 'B', 0 },{ 'A', 0 }, { 'o', 0 }, {' ', 0  },{'k', 3}, { 'M', 6 },{ 'G', 9 }
            };

            foreach (char ch in input)
            {
                if (char.IsDigit(ch) || ch == '.')
                    continue;

                // Only that first character is checked. An unmapped character returns -1, and so
                // does a string that has no such character.
                return unitMap.ContainsKey(ch) ? unitMap[ch] : -1;
            }
            return -1;
        }


        internal static string GetNumericPart(string input)
        {
            // Keeps only the leading run of digits and dots, so "12.5mA" gives "12.5". A string
            // that starts with any other character, a sign included, gives an empty string that
            // will not parse.
            return new string(input.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
        }

        /// <summary>
        /// Returns the first character that is neither a digit nor a dot, or an empty string if
        /// there is none; "10.00mA" gives "m".
        /// </summary>
        internal static string GetUnitSymbol(string input)
        {
            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];
                if (!(char.IsDigit(c) || c == '.'))
                {
                    return c.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// One parsed record: the raw strings, the parsed numbers, and the unit character and
        /// exponent for voltage and current. Current holds the value rescaled to SET2's prefix,
        /// while CurrentStr keeps the text with any '&gt;' removed.
        /// </summary>
        private class DataPoint
        {
            public int Index;
            public string TimeStr;
            public string VoltageStr;
            public string CurrentStr;
            public string VoltageUnit;
            public int VoltageUnitCode;
            public string CurrentUnit;
            public int CurrentUnitCode;
            public double Time;
            public double Voltage;
            public double Current;
        }
    }

}
