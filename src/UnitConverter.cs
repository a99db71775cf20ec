/*
 * Converts current and resistance readings into fixed base units (milliamps and megaohms) and
 * turns base-unit numbers into display strings. TryParseValueWithUnit takes the first number in
 * raw text, treats the rest of the text as the unit, and hands both to ToBaseUnit, which returns
 * NaN for any unit pair it does not list. NormalizeValue truncates a number to four significant
 * digits. The two Format methods parse using the current culture and choose a unit and digit
 * pattern by magnitude. No state is shared.
 */
namespace RENVILIN
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    public static class UnitConverter
    {
        /// <summary>
        /// Unit names must match exactly after trimming, case included, so "ma" or "kohm" give NaN.
        /// Any target other than "mA", "Mohm" or "M ohm" also gives NaN.
        /// </summary>
        public static double ToBaseUnit(double value, string fromUnit, string toUnit)
        {
            if (string.IsNullOrWhiteSpace(fromUnit) || string.IsNullOrWhiteSpace(toUnit))
                return double.NaN;

            fromUnit = fromUnit.Trim();
            toUnit = toUnit.Trim();

            // Current → base: mA
            if (toUnit == "mA")
            {
                switch (fromUnit)
                {
                    case "uA": return value / 1000.0;  // µA → mA
                    case "mA": return value;           // already
                    case "A": return value * 1000.0;  // A → mA
                    default: return double.NaN;
                }
            }

            // Resistance → base: MΩ
            if (toUnit == "Mohm" || toUnit == "M ohm")
            {
                switch (fromUnit)
                {
                    case "Kohm":
                    case "KOhm":
                    case "K Ohm":
                    case "K ohm":
                        return value / 1000.0;   // kΩ → MΩ

                    case "Mohm":
                    case "MOhm":
                    case "M Ohm":
                    case "M ohm":
                        return value;            // already MΩ

                    case "Gohm":
                    case "GOhm":
                    case "G Ohm":
                    case "G ohm":
                        return value * 1000.0;   // GΩ → MΩ

                    default:
                        return double.NaN;
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Tries to parse something like "3.54 A", "100 Mohm" into 
        /// a double normalized in the target unit.
        /// </summary>
        public static bool TryParseValueWithUnit(string raw, string targetUnit, out double result)
        {
            result = double.NaN;
            if (string.IsNullOrWhiteSpace(raw)) return false;

            // extract number and unit from string (ex. "3.56 A")
            var match = Regex.Match(raw, @"([-+]?[0-9]*\.?[0-9]+)");
            if (!match.Success) return false;

            var valueStr = match.Value;
            // Replace strips every occurrence of the number text, not only the first. Whatever is
            // left becomes the unit, for example "Mohm" from "100 Mohm".
            var unitStr = raw.Replace(valueStr, "").Trim();

            if (!double.TryParse(valueStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double val))
                return false;

            // A NaN here means ToBaseUnit did not recognise the unit pair, so it becomes a false
            // return.
            result = ToBaseUnit(val, unitStr, targetUnit);
            return !double.IsNaN(result);
        }

        /// <summary>
        /// Works through the digit count before the decimal point, taken from log10. For example,
        /// 123456 has 6 digits, so factor is 100 and the result is 123400. A value of 3.14159 has 1
        /// digit, so it is cut to 3 decimals and gives 3.141. Floor moves negative values away from
        /// zero.
        /// </summary>
        public static double NormalizeValue(double value)
        {
            if (value == 0) return 0;

            // Подсчитываем порядок числа (log10)
            int digits = (int)Math.Floor(Math.Log10(Math.Abs(value)) + 1);

            if (digits >= 4)
            {
                // если число имеет 4 и более цифры → отрезаем младшие
                int factor = (int)Math.Pow(10, digits - 4);
                return Math.Floor(value / factor) * factor;
            }
            else
            {
                // если меньше 4 цифр, оставляем до 4 позиций после запятой
                int decimals = 4 - digits;
                double scale = Math.Pow(10, decimals);
                // Rounding to 6 places before Floor absorbs binary error. For example, 0.29*100 is
                // 28.999999999999996, which would otherwise floor to 28.
                return Math.Floor(Math.Round(value * scale, 6)) / scale;
            }
        }

        public static string FormatCurrent(string valueStr)    // Current format
        {
            // пробуем распарсить число
            if (double.TryParse(valueStr, out var val))
            {
                // The input is read as milliamps. Values below 1 are shown in µA, so 0.25 becomes
                // "250 µA". Other examples: 5.5 becomes "5.500 mA" and 42.1 becomes "42.10 mA".
                // Negative values, and values of 1000 or more, drop to the unformatted last
                // branch.
                if (val >= 0 && val < 1)
                {
                    // в микроамперах
                    double microA = val * 1000;
                    return $"{microA:0} µA"; // без дробной части
                }
                else if (val >= 1 && val < 10)
                {
                    // 1.000–9.999 mA
                    return $"{val:0.000} mA";
                }
                else if(val >= 10 && val < 100)
                {
                  return $"{val:00.00} mA";  // 2 знака после запятой
                }
                else if (val >= 100 && val < 1000)
                {
                    return $"{val:000.0} mA"; // 1 знак после запятой
                }
                else
                {
                    return $"{val} mA";
                }
            }
            // Text that does not parse as a number comes back unchanged.
            return valueStr; // если не число, вернём как есть
        }

        public static string FormatResistance(string valueStr) // Resistence format
        {
            // The input is read as megaohms. For example, 12.3 becomes "012.3 MΩ", 1234 becomes
            // "1.234 GΩ" and 25350 becomes "25.35 GΩ". Values above 50000 become "OFF". Negative
            // values fall to the plain MΩ branch.
            if (double.TryParse(valueStr, out var val))
            {
                // 000.0 – 999.9 MΩ
                if (val >= 0 && val < 1000)
                {
                    return $"{val:000.0} MΩ";
                }
                // 1000 – 9999.9 MΩ → показываем в GΩ
                else if (val >= 1000 && val < 10000)
                {
                    double gig = val / 1000;
                    return $"{gig:0.000} GΩ"; // пример: 1.234 GΩ
                }
                // 10 – 50 GΩ → оставляем ввод в GΩ
                else if (val >= 10000 && val <= 50000)
                {
                    double gig = val / 1000;
                    return $"{gig:00.00} GΩ"; // пример: 25.35 GΩ
                }
                else if (val > 50000)
                {
                    return "OFF";
                }
                else
                {
                    return $"{val} MΩ";
                }
            }
            return valueStr;
        }
    }
}
