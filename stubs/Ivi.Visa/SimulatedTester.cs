// Stand-in for the hipot tester: a plain simulated instrument behind the Ivi.Visa stand-in.
// It keeps its steps in memory and answers the commands the program sends from what was sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Ivi.Visa
{
    public class SimulatedTester
    {
        private const int MaxRecords = 500;
        private const double SampleSeconds = 0.1;
        // The simulated device under test.
        private const double LeakageMohm = 10;      // ACW / DCW: current = voltage / 10 M ohm
        private const double InsulationMohm = 500;  // IR: reading rises with the output to 500 M ohm
        private const double BondMohm = 50;         // GB
        private const double ContinuityOhm = 0.5;   // CONT

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly HashSet<string> StepKeys = new HashSet<string>
        {
            "FREQ", "VOLT", "CURR", "CHIS", "CLOS", "RHIS", "RLOS", "REF", "TTIM", "WAIT", "RAMP", "PASS",
            "INIT", "ARCC", "ARCF", "ARCS", "GRO", "MAXH", "CONT", "FILT", "MOD", "GND"
        };

        private class Step
        {
            public string Function = "";
            public string Name = "";
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        }

        private readonly Dictionary<int, Step> steps = new Dictionary<int, Step>();
        private int selected = 1;
        private string mainFunction = "MAIN";

        private Step Selected
        {
            get
            {
                if (!steps.TryGetValue(selected, out Step step))
                    steps[selected] = step = new Step();
                return step;
            }
        }

        // Runs one command; a query returns its reply lines, anything else null.
        public List<string> Execute(string command)
        {
            string text = Regex.Replace(command.Trim(), @":\s+", ":");
            bool query = text.EndsWith("?");
            if (query) text = text.Substring(0, text.Length - 1).TrimEnd();
            int space = text.IndexOf(' ');
            string header = (space < 0 ? text : text.Substring(0, space)).ToUpperInvariant();
            string arg = space < 0 ? "" : text.Substring(space + 1).Trim();

            switch (header)
            {
                case "*IDN":
                    // The identity reply is a fixed string in this stub, so every connection
                    // reports the model HT-SIM5. An instrument following IEEE 488.2 answers *IDN?
                    // with its own maker, model, serial and firmware.
                    return query ? Lines("SIMULATED,HT-SIM5,SN000001,1.00") : null;
                case "MAIN:FUNCTION":
                    if (query) return Lines(mainFunction);
                    mainFunction = arg.ToUpperInvariant();
                    return null;
                case "MANU:STEP":
                    if (query) return Lines(selected.ToString(Inv));
                    selected = int.Parse(arg, Inv);
                    return null;
                case "MANU:EDIT:MODE":
                    if (query) return Lines(Selected.Function);
                    Selected.Function = arg.ToUpperInvariant();
                    return null;
                case "MANU:INITIAL":
                    Selected.Values.Clear();
                    return null;
                case "MANU:NAME":
                    if (query) return Lines(Selected.Name);
                    Selected.Name = arg.Trim('"');
                    return null;
                case "MANU:RTIM":
                    if (query) return Lines(Get(Selected, "RTIM"));
                    Selected.Values["RTIM"] = arg;
                    return null;
                case "SWEEP:DATA:STATUS":
                    return Status();
                case "SWEEP:DATA:SHOW":
                    return Record(int.Parse(arg, Inv));
            }

            string[] parts = header.Split(':');
            if (parts.Length == 3 && parts[0] == "MANU" && StepKeys.Contains(parts[2]))
            {
                string key = parts[1] + ":" + parts[2];
                if (query) return Lines(Answer(parts[1], parts[2], Get(Selected, key)));
                Selected.Values[key] = arg;
            }
            return null;
        }

        // The stored value in the form the instrument reports it.
        private static string Answer(string function, string key, string stored)
        {
            bool limit = key == "CHIS" || key == "CLOS" || key == "REF" || key == "RHIS" || key == "RLOS";
            if (limit && (function == "ACW" || function == "DCW"))
                return stored + "mA";
            if (limit && function == "IR")
                return stored.ToUpperInvariant() == "NULL" ? "OFF" : stored.TrimEnd('M', 'm') + "Mohm";
            return stored;
        }

        private static string Get(Step step, string key) =>
            step.Values.TryGetValue(key, out string value) ? value : "0";

        private static double Number(string text)
        {
            double.TryParse(text.TrimEnd('M', 'm'), NumberStyles.Float, Inv, out double value);
            return value;
        }

        private static string Format(double value, string format, string unit) => value.ToString(format, Inv) + unit;

        private static List<string> Lines(params string[] lines) => new List<string>(lines);

        private bool HasData(out Step step) => steps.TryGetValue(selected, out step) && step.Function != "";

        // SET1 is the output the step applies, SET2 the limit its reading is judged against.
        private static double Output(Step step)
        {
            switch (step.Function)
            {
                case "GB": return Number(Get(step, "GB:CURR"));
                case "CONT": return 100;
                default: return Number(Get(step, step.Function + ":VOLT"));
            }
        }

        private static string Set1(Step step)
        {
            switch (step.Function)
            {
                case "GB": return Format(Output(step), "0.00", "A");
                case "CONT": return Format(Output(step), "0.0", "mA");
                default: return Format(Output(step), "0.000", "kV");
            }
        }

        private static string Set2(Step step)
        {
            switch (step.Function)
            {
                case "IR": return Format(Number(Get(step, "IR:RLOS")), "0.0", "Mohm");
                case "GB": return Format(Number(Get(step, "GB:RHIS")), "0.0", "mohm");
                case "CONT": return Format(Number(Get(step, "CONT:RHIS")), "0.00", " ohm");
                default: return Format(Number(Get(step, step.Function + ":CHIS")), "0.000", "mA");
            }
        }

        private int RecordCount(Step step, out double ramp, out double seconds)
        {
            ramp = Number(Get(step, "RTIM"));
            string test = Get(step, step.Function + ":TTIM");
            seconds = ramp + (test.ToUpperInvariant() == "OFF" ? 1000 : Number(test));
            return Math.Max(1, Math.Min(MaxRecords, (int)Math.Round(seconds / SampleSeconds)));
        }

        private List<string> Status()
        {
            if (!HasData(out Step step))
                return Lines("No data");
            int count = RecordCount(step, out _, out _);
            return Lines("STEP,MODE,SET1,SET2,TOTAL DATA",
                string.Join(",", selected.ToString(Inv), step.Function, Set1(step), Set2(step), count.ToString(Inv)));
        }

        // Record i: the output rises linearly over the ramp time, then holds; the load follows it.
        private List<string> Record(int index)
        {
            if (!HasData(out Step step))
                return Lines("No data");
            int count = RecordCount(step, out double ramp, out double seconds);
            if (index < 1 || index > count)
                return Lines("No data");

            double time = seconds * index / count;
            double share = ramp > 0 && time < ramp ? time / ramp : 1.0;
            double output = Output(step) * share;
            string outputText, reading;
            switch (step.Function)
            {
                case "GB":
                    outputText = Format(output, "0.00", "A");
                    reading = Format(BondMohm, "0.0", "mohm");
                    break;
                case "CONT":
                    outputText = Format(output, "0.0", "mA");
                    reading = Format(ContinuityOhm, "0.00", " ohm");
                    break;
                case "IR":
                    outputText = Format(output, "0.000", "kV");
                    reading = Format(InsulationMohm * share, "0.0", "Mohm");
                    break;
                default:
                    outputText = Format(output, "0.000", "kV");
                    double milliAmps = output / LeakageMohm; // kV / M ohm = mA
                    reading = milliAmps < 1 ? Format(milliAmps * 1000, "0.0", "uA") : Format(milliAmps, "0.000", "mA");
                    break;
            }
            return Lines("TIME,VOLT,CURR", string.Join(",", Format(time, "0.000", "s"), outputText, reading));
        }
    }
}
