/*
 * Holds a rotary attachment's settings, stored as XML through the settings system, and turns
 * linear move distances into axis words for the rotary. Init derives the circumference from
 * Diameter and the steps-per-unit values from Type and Output, so it must run again after those
 * fields change. GetCode calls GetValue to scale and optionally negate a distance, then prefixes
 * the chosen axis letter.
 */
using System;
using System.Configuration;
namespace BRALADEX
{
    [Serializable]
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class RotarySetting
    {
        public bool Enable;
        public bool Reverse;
        public RotaryOutput Output = RotaryOutput.A;
        public RotaryType Type;
        public double Diameter = 45;
        public double Round;
        public double Yspm = 80, Zspm = 800, Aspm = 8.889;
        public RotarySetting()
        {
            Init();
        }
        public RotarySetting(bool enable,  double diameter, RotaryOutput output, RotaryType type)
        {
            Enable = enable;Type = type;Output = output;Diameter = diameter;
            // Fields are assigned first because Init reads Type, Output and Diameter.
            Init();
        }
        public void Init()
        {
            Yspm = 80;
            Zspm = 800;
            Aspm = 8.889;
            // For Diameter 45, Round is about 141.37, so 3200 / Round is about 22.64.
            Round = Math.PI * Diameter;
            if(Type == RotaryType.CN || Type == RotaryType.Other)
            {
                if (Output == RotaryOutput.Y) { Yspm = 3200 / Round; }
                if (Output == RotaryOutput.Z) { Zspm = 3200 / Round; }
            }
            if(Type == RotaryType.BRALADEX_R6)
            {
                if (Output == RotaryOutput.Y) { Yspm = 16000 / Round; }
                if (Output == RotaryOutput.Z) { Zspm = 16000 / Round; }
                if (Output == RotaryOutput.A) { Aspm = 44.444; }
            }
        }
        public double GetValue(double value)
        {
            if (!Enable)
            {
                return value;
            }
            if (Reverse) { value = -value; }
            switch (Output)
            {
                case RotaryOutput.A:
                    // Converts surface travel to degrees: with Round 141.37, a value of 10 gives
                    // about 25.46.
                    return 360.0 / Round * value;
                case RotaryOutput.Y:
                case RotaryOutput.Z:
                default:
                    return value;
            }
        }
        public string GetCode(double value)
        {
            if (!Enable)
                return FormattableString.Invariant($"Y{GetValue(value):0.###}");
            if (Output == RotaryOutput.A)
                return FormattableString.Invariant($"A{GetValue(value):0.###}");
            if (Output == RotaryOutput.Y || Output == RotaryOutput.Z)
                return FormattableString.Invariant($"{Output}{GetValue(value):0.###}");
            // Reached only for an Output value outside the three named members.
            return "";
        }
    }
}
namespace BRALADEX
{
    public enum RotaryOutput { Y, Z, A }
    public enum RotaryType { CN, BRALADEX_R6, Other }
}
