/*
 * Plain holder for one test step, with 28 string properties and no checks or conversions. Numbers
 * stay text exactly as entered. Each of Value, Hi_Set, Lo_Set and Ref pairs with its own unit
 * property, so a number and its unit are always set and read separately.
 */
namespace RENVILIN
{
    // One grid row as LOAD_Button_Click sends it to the instrument.
    public class StepData
    {
        public string Step { get; set; }
        public string Step_Name { get; set; }
        public string Function { get; set; }
        public string Freq { get; set; }
        public string Value { get; set; }
        public string ValueUnit { get; set; }
        public string Hi_Set { get; set; }
        public string HiUnit { get; set; }
        public string Lo_Set { get; set; }
        public string LoUnit { get; set; }
        public string Ref { get; set; }
        public string RefUnit { get; set; }
        public string Ramp { get; set; }
        public string Test { get; set; }
        public string Wait { get; set; }
        public string Down { get; set; }
        public string PassHold { get; set; }
        public string InitVolt { get; set; }
        public string ARC_Func { get; set; }
        public string ARC_Set { get; set; }
        public string ARC_Speed { get; set; }
        public string GROUND_Mode { get; set; }
        public string MAX_Hold { get; set; }
        public string CONTACT { get; set; }
        public string FILTER { get; set; }
        public string IR_Mode { get; set; }
        public string GND_Offset { get; set; }
        public string GB_Contact { get; set; }
    }
}
