// Stand-in for the game's script host API: calling game functions by hash (GTA.Native.Function) with
// InputArgument and OutputArgument. What each hash does lives in Natives.cs.
using System;
using System.Globalization;

namespace GTA.Native
{
    public class InputArgument
    {
        internal object Value;

        protected InputArgument() { }
        internal InputArgument(object value) { Value = value; }

        public static implicit operator InputArgument(int value) => new InputArgument(value);
        public static implicit operator InputArgument(uint value) => new InputArgument((int)value);
        public static implicit operator InputArgument(float value) => new InputArgument(value);
        public static implicit operator InputArgument(double value) => new InputArgument((float)value);
        public static implicit operator InputArgument(bool value) => new InputArgument(value);
        public static implicit operator InputArgument(string value) => new InputArgument(value);
        /// <summary>An entity is passed as its handle, as the script also passes Handle itself.</summary>
        public static implicit operator InputArgument(Entity entity) => new InputArgument(entity?.Handle ?? 0);

        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);
    }

    /// <summary>A place a game function writes a result into.</summary>
    public class OutputArgument : InputArgument
    {
        public OutputArgument() { }

        internal void Set(object value) { Value = value; }

        public T GetResult<T>() => Function.ConvertTo<T>(Value);
    }

    public static class Function
    {
        public static void Call(Hash hash, params InputArgument[] arguments) => Natives.Invoke(hash, arguments);

        public static T Call<T>(Hash hash, params InputArgument[] arguments) => ConvertTo<T>(Natives.Invoke(hash, arguments));

        internal static T ConvertTo<T>(object value)
        {
            if (value == null) return default(T);
            if (value is T t) return t;
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
