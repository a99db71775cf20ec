using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Ivi.Visa;

namespace RENVILIN
{
    // 全域設定：各視窗共用的連線狀態、型號與步驟資料
    public static class GlobalSettings
    {
        public enum VisaInterfaceType { RS232, GPIB, TCPIP, USB_TMC }

        public static string TEST_Check;
        public static string Model_Data;
        public static string SelectedComPort;
        // The program's own version, shown in the status bar even when nothing is connected.
        public static string Soft_Ver = "Ver " + Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        // "" while unset, so FunctionMap.TryGetValue falls back to all five functions.
        public static string SelectedPM = "";
        public static string SelectedVT = "";

        public static bool LinkStatus;
        public static int StepCount;
        public static List<StepData> StepDataList = new List<StepData>();

        public static IMessageBasedSession Session;
        public static VisaInterfaceType CurrentVisaInterface;

        public static string StatusText { get; private set; }
        public static event Action<string> StatusChanged;

        public static void UpdateStatus(string text)
        {
            StatusText = text;
            StatusChanged?.Invoke(text);
        }

        // DoubleBuffered is protected on Control, so it is set by reflection.
        public static void EnableDoubleBuffering(DataGridView grid)
        {
            typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(grid, true, null);
        }
    }
}
