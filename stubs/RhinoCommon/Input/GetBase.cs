// Stand-in for the CAD host's SDK: the command line's getters (Rhino.Input, Rhino.Input.Custom).
// GetBaseClass is the engine: it prints the prompt with its options and current values, reads one
// entry a line and reads it as an option ("Name" or "Name=value"), a number, a point "x,y,z", or
// what the getter itself accepts (object names). A blank line is Enter; "Escape" cancels.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Runtime;

namespace Rhino.Input
{
    /// <summary>
    /// Command-line getters driven by typed entries. GetBaseClass.Run loops until an entry yields a
    /// GetResult, trying Enter first, then options, numbers, points and finally a subclass's
    /// TryOther, and it stores the result, the chosen option and the number for the accessors.
    /// Option objects are held by reference, so option entries change the caller's OptionToggle,
    /// OptionDouble and OptionInteger values in place.
    /// </summary>
    public enum GetResult { NoResult, Cancel, Nothing, Option, Number, Color, Undo, Miss, Point, Point2d, Line2d, Rectangle2d, Object, String, CustomMessage, Timeout, Circle, Plane, Cylinder, Sphere, Angle, Distance, Direction, Frame, User1, User2, User3, User4, User5, ExitRhino }
}

namespace Rhino.Input.Custom
{
    using Rhino.Input;

    public class OptionToggle
    {
        public OptionToggle(bool initialValue, string offValue, string onValue) { CurrentValue = initialValue; OffValue = offValue; OnValue = onValue; }
        public bool CurrentValue { get; set; }
        internal string OffValue { get; }
        internal string OnValue { get; }
    }

    public class OptionDouble
    {
        public OptionDouble(double initialValue) { CurrentValue = initialValue; }
        public OptionDouble(double initialValue, bool setLowerLimit, double limit) : this(initialValue) { if (setLowerLimit) Lower = limit; }
        public OptionDouble(double initialValue, double lowerLimit, double upperLimit) : this(initialValue) { Lower = lowerLimit; Upper = upperLimit; }
        public double CurrentValue { get; set; }
        internal double? Lower, Upper;
    }

    public class OptionInteger
    {
        public OptionInteger(int initialValue) { CurrentValue = initialValue; }
        public OptionInteger(int initialValue, int lowerLimit, int upperLimit) : this(initialValue) { Lower = lowerLimit; Upper = upperLimit; }
        public int CurrentValue { get; set; }
        internal int? Lower, Upper;
    }

    public class CommandLineOption
    {
        public int Index { get; internal set; }
        public string EnglishName { get; internal set; }
        internal object Value;        // OptionToggle, OptionDouble, OptionInteger or a string (or null)

        internal string Shown
        {
            get
            {
                switch (Value)
                {
                    case OptionToggle t: return $"{EnglishName}={(t.CurrentValue ? t.OnValue : t.OffValue)}";
                    case OptionDouble d: return $"{EnglishName}={RhinoMath.Format(d.CurrentValue)}";
                    case OptionInteger i: return $"{EnglishName}={i.CurrentValue}";
                    case string s: return $"{EnglishName}={s}";
                    default: return EnglishName;
                }
            }
        }
    }

    public abstract class GetBaseClass
    {
        string m_prompt = "";
        readonly List<CommandLineOption> m_options = new List<CommandLineOption>();
        bool m_acceptNothing, m_acceptNumber, m_acceptZero = true;
        GetResult m_result = GetResult.NoResult;
        CommandLineOption m_option;
        double m_number = RhinoMath.UnsetValue;
        internal double? DefaultNumber;
        protected Point3d m_point = Point3d.Unset;

        public void SetCommandPrompt(string prompt) => m_prompt = prompt;
        public void AcceptNothing(bool enable) => m_acceptNothing = enable;
        public void AcceptNumber(bool enable, bool acceptZero) { m_acceptNumber = enable; m_acceptZero = acceptZero; }
        public void ClearCommandOptions() => m_options.Clear();

        int Add(string name, object value)
        {
            m_options.Add(new CommandLineOption { Index = m_options.Count + 1, EnglishName = name, Value = value });
            return m_options.Count;
        }
        public int AddOption(string englishName) => Add(englishName, null);
        public int AddOption(string englishName, string englishValue) => Add(englishName, englishValue);
        public int AddOptionDouble(string englishName, ref OptionDouble numberValue) => Add(englishName, numberValue);
        /// <summary>
        /// The prompt argument is ignored here, and ReadNumber asks with the option's name and
        /// current value instead, whereas RhinoCommon shows this prompt when asking for the
        /// option's value.
        /// </summary>
        public int AddOptionDouble(string englishName, ref OptionDouble numberValue, string prompt) => Add(englishName, numberValue);
        public int AddOptionInteger(string englishName, ref OptionInteger intValue) => Add(englishName, intValue);
        /// <summary>
        /// The prompt is ignored here too, for the same reason as in AddOptionDouble.
        /// </summary>
        public int AddOptionInteger(string englishName, ref OptionInteger intValue, string prompt) => Add(englishName, intValue);
        public int AddOptionToggle(string englishName, ref OptionToggle toggleValue) => Add(englishName, toggleValue);

        public CommandLineOption Option() => m_option;
        public double Number() => m_number;
        public Point3d Point() => m_point;
        public GetResult Result() => m_result;
        internal GetResult SetResult(GetResult result) => m_result = result;
        /// <summary>The active view once a point was given, as a typed point lands in it.</summary>
        public RhinoView View() => m_point.IsValid ? RhinoDoc.ActiveDoc.Views.ActiveView : null;

        public Commands.Result CommandResult()
        {
            switch (m_result)
            {
                case GetResult.Cancel: case GetResult.NoResult: return Commands.Result.Cancel;
                case GetResult.Nothing: return Commands.Result.Nothing;
                default: return Commands.Result.Success;
            }
        }

        internal string PromptText
        {
            get
            {
                var s = m_prompt;
                if (DefaultNumber.HasValue) s += $" <{RhinoMath.Format(DefaultNumber.Value)}>";
                if (m_options.Count > 0) s += " ( " + string.Join(" ", m_options.Select(o => o.Shown)) + " )";
                return s;
            }
        }

        // What the getter accepts beyond options and numbers; null answers "not this".
        internal virtual bool AcceptsPoint => false;
        internal virtual bool AcceptsNumber => m_acceptNumber;
        internal virtual GetResult? OnPoint(Point3d point) => null;
        /// <summary>False when the entry means nothing to this getter; result stays null to ask again.</summary>
        internal virtual bool TryOther(string entry, ref GetResult? result) => false;
        internal virtual bool NumberAllowed(double number)
        {
            if (!m_acceptZero && number == 0) { RhinoApp.WriteLine("Number must not be zero"); return false; }
            return true;
        }

        internal virtual GetResult OnEnter()
        {
            if (DefaultNumber.HasValue) { m_number = DefaultNumber.Value; return GetResult.Number; }
            return m_acceptNothing ? GetResult.Nothing : GetResult.Cancel;
        }

        /// <summary>Reads entries until one gives a result.</summary>
        internal GetResult Run()
        {
            m_option = null;
            while (true)
            {
                var line = CommandLine.ReadLine(PromptText);
                if (line == null || line.Trim().Equals("Escape", StringComparison.OrdinalIgnoreCase)) return m_result = GetResult.Cancel;
                line = line.Trim();
                GetResult? r;
                if (line.Length == 0) r = OnEnter();
                else if (TryOption(line, out bool handled)) r = handled ? GetResult.Option : (GetResult?)null;
                else if (double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) && AcceptsNumber)
                {
                    r = null;
                    if (NumberAllowed(n)) { m_number = n; r = GetResult.Number; }
                }
                else if (AcceptsPoint && Point3d.TryParse(line, out var p)) r = OnPoint(p);
                else
                {
                    r = null;
                    if (!TryOther(line, ref r)) RhinoApp.WriteLine($"Invalid input: {line}");
                }
                if (r.HasValue) return m_result = r.Value;
            }
        }

        /// <summary>True when the entry names an option; handled is false when its value was refused.</summary>
        bool TryOption(string entry, out bool handled)
        {
            handled = false;
            int eq = entry.IndexOf('=');
            var name = (eq > 0 ? entry.Substring(0, eq) : entry).Trim();
            string value = eq > 0 ? entry.Substring(eq + 1).Trim() : null;
            var opt = m_options.FirstOrDefault(o => o.EnglishName.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (opt == null) return false;
            switch (opt.Value)
            {
                case OptionToggle t:
                    if (value == null) t.CurrentValue = !t.CurrentValue;
                    else if (value.Equals(t.OnValue, StringComparison.OrdinalIgnoreCase)) t.CurrentValue = true;
                    else if (value.Equals(t.OffValue, StringComparison.OrdinalIgnoreCase)) t.CurrentValue = false;
                    else { RhinoApp.WriteLine($"{name} is {t.OffValue} or {t.OnValue}"); return true; }
                    break;
                case OptionDouble d:
                    if (!ReadNumber(opt, value, out var x)) return true;
                    if (x < d.Lower || x > d.Upper) { RhinoApp.WriteLine($"{opt.EnglishName} must be {Range(d.Lower, d.Upper)}"); return true; }
                    d.CurrentValue = x;
                    break;
                case OptionInteger i:
                    if (!ReadNumber(opt, value, out var y)) return true;
                    if (y != Math.Floor(y) || y < i.Lower || y > i.Upper) { RhinoApp.WriteLine($"{opt.EnglishName} must be a whole number {Range(i.Lower, i.Upper)}"); return true; }
                    i.CurrentValue = (int)y;
                    break;
                default:
                    // A plain option's value is the next entry of whatever the command asks next.
                    if (value != null) CommandLine.Push(value);
                    break;
            }
            m_option = opt;
            handled = true;
            return true;
        }

        static string Range(double? lower, double? upper) =>
            upper == null ? $"at least {RhinoMath.Format(lower ?? 0)}" : lower == null ? $"at most {RhinoMath.Format(upper.Value)}"
            : $"from {RhinoMath.Format(lower.Value)} to {RhinoMath.Format(upper.Value)}";

        static bool ReadNumber(CommandLineOption opt, string value, out double number)
        {
            number = 0;
            if (value == null)
            {
                value = CommandLine.ReadLine($"{opt.Shown.Replace("=", " <")}>")?.Trim();
                if (string.IsNullOrEmpty(value)) return false;
            }
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return true;
            RhinoApp.WriteLine($"Invalid input: {value}");
            return false;
        }
    }
}
