/*
 * Checks UnitConverter's scaling between units and its parsing of a number followed by a unit. It
 * also checks truncation to four significant digits and the display formatting of milliamp and
 * megohm strings.
 */
using Xunit;

namespace RENVILIN.Tests
{
    public class UnitConverterTests
    {
        [Fact]
        public void ToBaseUnit_ConvertsKnownUnitsAndGivesNaNOtherwise()
        {
            // 500 uA is 0.5 mA, and 2 A is 2000 mA.
            Assert.Equal(0.5, UnitConverter.ToBaseUnit(500, "uA", "mA"));
            Assert.Equal(2000, UnitConverter.ToBaseUnit(2, "A", "mA"));
            // Ohm units are known both with and without a space: 250 K ohm is 0.25 Mohm, and 3
            // Gohm is 3000 M ohm.
            Assert.Equal(0.25, UnitConverter.ToBaseUnit(250, "K ohm", "Mohm"));
            Assert.Equal(3000, UnitConverter.ToBaseUnit(3, "Gohm", "M ohm"));
            // Unit names are case-sensitive, a current cannot convert to volts, and a blank unit
            // is unknown; each of these gives NaN.
            Assert.True(double.IsNaN(UnitConverter.ToBaseUnit(1, "ma", "mA")));
            Assert.True(double.IsNaN(UnitConverter.ToBaseUnit(1, "mA", "kV")));
            Assert.True(double.IsNaN(UnitConverter.ToBaseUnit(1, " ", "mA")));
        }

        [Fact]
        public void TryParseValueWithUnit_ReadsTheNumberAndItsUnit()
        {
            Assert.True(UnitConverter.TryParseValueWithUnit("3.56 A", "mA", out double current));
            Assert.Equal(3560, current, 6);
            // No space is needed before the unit, and a trailing newline is accepted.
            Assert.True(UnitConverter.TryParseValueWithUnit("0.1Mohm\n", "Mohm", out double resistance));
            Assert.Equal(0.1, resistance);
            // A failed parse sets the output to NaN, and text with no number fails.
            Assert.False(UnitConverter.TryParseValueWithUnit("5.000kV", "mA", out double unknown));
            Assert.True(double.IsNaN(unknown));
            Assert.False(UnitConverter.TryParseValueWithUnit("OFF", "Mohm", out _));
        }

        [Fact]
        public void NormalizeValue_KeepsFourLeadingDigits()
        {
            // Digits past the fourth are dropped, not rounded: 123456 becomes 123400, not 123500.
            Assert.Equal(123400, UnitConverter.NormalizeValue(123456));
            Assert.Equal(1234, UnitConverter.NormalizeValue(1234));
            Assert.Equal(0.05678, UnitConverter.NormalizeValue(0.056789), 10);
            Assert.Equal(0, UnitConverter.NormalizeValue(0));
        }

        [Fact]
        public void FormatCurrentAndResistance_PickTheirRange()
        {
            // FormatCurrent reads milliamps. Values under 1 mA are shown in µA, more integer
            // digits leave fewer decimals, and unparsable text is returned unchanged.
            Assert.Equal("500 µA", UnitConverter.FormatCurrent("0.5"));
            Assert.Equal("5.000 mA", UnitConverter.FormatCurrent("5"));
            Assert.Equal("12.50 mA", UnitConverter.FormatCurrent("12.5"));
            Assert.Equal("150.0 mA", UnitConverter.FormatCurrent("150"));
            Assert.Equal("abc", UnitConverter.FormatCurrent("abc"));
            // FormatResistance reads megohms and pads to three integer digits. It shows 1234 and
            // 25350 in GΩ, and shows 60000, the IR default Hi_Set, as OFF.
            Assert.Equal("012.3 MΩ", UnitConverter.FormatResistance("12.3"));
            Assert.Equal("1.234 GΩ", UnitConverter.FormatResistance("1234"));
            Assert.Equal("25.35 GΩ", UnitConverter.FormatResistance("25350"));
            Assert.Equal("OFF", UnitConverter.FormatResistance("60000"));
        }
    }
}
