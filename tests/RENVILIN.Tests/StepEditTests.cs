/*
 * Exercises the main window's step grid. ADD fills a row from the connected model's defaults, up
 * to 100 rows. Choosing a Function rewrites that row's defaults and read-only cells, and numeric
 * cells filter keys. Cell validation refuses bad values with a message, NEW empties the steps, and
 * the menu's Exit closes the window. Ui.Edit returns false and cancels the edit whenever
 * validation refused it.
 */
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace RENVILIN.Tests
{
    public class StepEditTests
    {
        [Fact]
        public void AddStep_UsesTheModelsDefaultsAndStopsAt100()
        {
            Ui.Run(ui =>
            {
                var main = Ui.Main();
                var grid = Ui.Grid(main);
                // With model "5", the first step defaults to DCW, which has no frequency.
                ui.Connect(main, "ASRL1::INSTR", "5", "2");
                Ui.Click(main, "ADD_Button");
                Assert.Equal("1", Ui.Cell(grid, 0, "Step"));
                Assert.Equal("DCW", Ui.Cell(grid, 0, "Function"));
                Assert.Equal("", Ui.Cell(grid, 0, "Freq"));

                // After reconnecting with model "3", the 101 clicks leave 100 rows, and the first
                // row has that model's ACW defaults. Exactly one click is refused with the limit
                // message.
                ui.Connect(main, "ASRL1::INSTR", "3", "2");
                for (int i = 0; i < 101; i++) Ui.Click(main, "ADD_Button");
                Assert.Equal(100, grid.Rows.Count);
                Assert.Equal("ACW", Ui.Cell(grid, 0, "Function"));
                Assert.Equal("60", Ui.Cell(grid, 0, "Freq"));
                // Step numbers count from 1, so row 99 holds step 100.
                Assert.Equal("100", Ui.Cell(grid, 99, "Step"));
                Assert.Equal("Step can only be set to a maximum of 100.", Assert.Single(ui.Messages));
            });
        }

        [Fact]
        public void ChoosingAFunction_FillsItsDefaultsAndLocksUnusedCells()
        {
            Ui.Run(ui =>
            {
                var main = Ui.Main();
                var grid = Ui.Grid(main);
                ui.Connect(main, "ASRL1::INSTR", "4", "2");
                Ui.Click(main, "ADD_Button");
                var cells = grid.Rows[0].Cells;

                // IR fills its own defaults and locks the cells it does not use, while IR_Mode
                // stays editable.
                Ui.Edit(grid, 0, "Function", "IR");
                Assert.Equal(("0.050", "60000", "M ohm", "STOP_ON_FAIL"),
                    (Ui.Cell(grid, 0, "Value"), Ui.Cell(grid, 0, "Hi_Set"), Ui.Cell(grid, 0, "HiUnit"), Ui.Cell(grid, 0, "IR_Mode")));
                Assert.True(cells["InitVolt"].ReadOnly && cells["ARC_Func"].ReadOnly && cells["Freq"].ReadOnly);
                Assert.False(cells["IR_Mode"].ReadOnly);
                // Locking is per row: the new row, with its default function, gets a read-only
                // IR_Mode while row 0 keeps it editable.
                Ui.Click(main, "ADD_Button");
                Assert.False(cells["IR_Mode"].ReadOnly);
                Assert.True(grid.Rows[1].Cells["IR_Mode"].ReadOnly);

                Ui.Edit(grid, 0, "Function", "GB");
                Assert.Equal(("3.00", "A", "60", "0.0"),
                    (Ui.Cell(grid, 0, "Value"), Ui.Cell(grid, 0, "ValueUnit"), Ui.Cell(grid, 0, "Freq"), Ui.Cell(grid, 0, "GB_Contact")));
                Assert.True(cells["Ramp"].ReadOnly && cells["Wait"].ReadOnly && cells["FILTER"].ReadOnly);
                Assert.False(cells["Freq"].ReadOnly || cells["GB_Contact"].ReadOnly);

                // CONT still fills Value but locks it.
                Ui.Edit(grid, 0, "Function", "CONT");
                Assert.Equal(("100", "ohm"), (Ui.Cell(grid, 0, "Value"), Ui.Cell(grid, 0, "HiUnit")));
                Assert.True(cells["Value"].ReadOnly && cells["MAX_Hold"].ReadOnly);

                // Returning to DCW blanks Freq and locks the GB-only cells again.
                Ui.Edit(grid, 0, "Function", "DCW");
                Assert.Equal(("", "0.100", "mA", "OFF"),
                    (Ui.Cell(grid, 0, "Freq"), Ui.Cell(grid, 0, "Value"), Ui.Cell(grid, 0, "HiUnit"), Ui.Cell(grid, 0, "ARC_Func")));
                Assert.True(cells["Freq"].ReadOnly && cells["GB_Contact"].ReadOnly);
                // No function change brings up a message box.
                Assert.Empty(ui.Messages);
            });
        }

        [Fact]
        public void NumericCells_TakeOnlyDigitsAndOneDot()
        {
            Ui.Run(ui =>
            {
                var main = Ui.Main();
                var grid = Ui.Grid(main);
                // The key filter works without any link.
                Ui.Click(main, "ADD_Button");
                grid.CurrentCell = grid.Rows[0].Cells["Hi_Set"];
                grid.BeginEdit(true);
                var box = (TextBox)grid.EditingControl;
                box.Text = "1.5";
                // OnKeyPress is protected, so it is invoked by reflection to raise KeyPress on the
                // editing box; Handled set to true means the key was refused.
                var press = typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic);
                bool Refused(char c)
                {
                    var args = new KeyPressEventArgs(c);
                    press.Invoke(box, new object[] { args });
                    return args.Handled;
                }
                // Digits and backspace pass. Letters and minus are refused, and so is a dot,
                // because "1.5" already holds one.
                Assert.False(Refused('7'));
                Assert.False(Refused('\b'));
                Assert.True(Refused('a'));
                Assert.True(Refused('-'));
                Assert.True(Refused('.'));
            });
        }

        [Fact]
        public void Validation_RejectsOutOfRangeValuesWithTheirMessages()
        {
            Ui.Run(ui =>
            {
                var main = Ui.Main();
                var grid = Ui.Grid(main);
                ui.Connect(main, "ASRL1::INSTR", "4", "2");
                Ui.Click(main, "ADD_Button");
                Ui.Click(main, "ADD_Button");

                // Row 0 is ACW under model "4", whose range tops out at 5.1, so 5.2 is refused.
                Assert.False(Ui.Edit(grid, 0, "Value", "5.2"));
                // A name starting with a digit is refused.
                Assert.False(Ui.Edit(grid, 0, "Step_Name", "1HV"));
                Assert.True(Ui.Edit(grid, 0, "Value", "5"));
                // The value is compared as a number, since the cell may reformat "5".
                Assert.Equal(5.0, double.Parse(Ui.Cell(grid, 0, "Value")));
                Assert.True(Ui.Edit(grid, 0, "Step_Name", "HV_1"));
                Assert.Equal("HV_1", Ui.Cell(grid, 0, "Step_Name"));

                // The limit rules check the row's stored cells, so a bad pair is refused at the next edit.
                Ui.Edit(grid, 0, "Function", "DCW");
                Assert.True(Ui.Edit(grid, 0, "Value", "6"));
                Assert.True(Ui.Edit(grid, 0, "Hi_Set", "10"));
                // The stored values give (Hi_Set 10 + Ref 0) × Value 6 = 60, which is over the 50
                // W limit.
                Assert.False(Ui.Edit(grid, 0, "Ref", "0"));
                Assert.True(Ui.Edit(grid, 1, "Lo_Set", "2"));
                // Row 1's Lo_Set of 2 is accepted, but the row's stored Hi_Set is not above it, so
                // the following Ref edit is refused.
                Assert.False(Ui.Edit(grid, 1, "Ref", "0"));

                // There is one message per refused edit, in order; accepted edits add none.
                Assert.Equal(new[] {
                    "ACW setting range is: 0.05 ~ 5.1",
                    "Step_Name column A~Z、Numbers and bottom line（_），And the first character must be an English letter。",
                    "(Hi_Set + Ref) x Value : Over 50W",
                    "Hi_Set <= Lo_Set" }, ui.Messages);
            });
        }

        [Fact]
        public void New_ClearsEveryStep()
        {
            Ui.Run(ui =>
            {
                var main = Ui.Main();
                Ui.Click(main, "ADD_Button");
                Ui.Click(main, "ADD_Button");
                // NEW empties both the grid and the step count.
                Ui.Click(main, "NEW_Button");
                Assert.Equal(0, Ui.Grid(main).Rows.Count);
                Assert.Equal(0, GlobalSettings.StepCount);
                // With no steps, the Test Page handler refuses with its no-data message.
                Ui.ClickTestPage(main);
                Assert.Equal(new[] { "No Data." }, ui.Messages);
            });
        }

        [Fact]
        public void Exit_ClosesTheMainWindow()
        {
            Ui.Run(ui =>
            {
                var main = Ui.Main();
                Ui.Click(main, "ADD_Button");
                // Items[2] is Exit in the menu order Setting, LINK OFF, Exit.
                main.MainMenuStrip.Items[2].PerformClick();
                Assert.True(main.IsDisposed);
            });
        }
    }
}
