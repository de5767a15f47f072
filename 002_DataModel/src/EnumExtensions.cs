#nullable enable
using System;

namespace Fdi.Ui
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Allows to check if the flags are contained in the [variable] [enumeration]. If it is the case,
        /// it means that a == [flags] which incidently means that [variable] contains [flags].
        /// </summary>
        /// <param name="variable">The value to check</param>
        /// <param name="value">The flags to check</param>
        /// <returns>True if value is included in the other.</returns>
        public static bool HasFlag(this Enum variable, Enum value)
        {
            if (variable.GetType() != value.GetType())
            {
                throw new ArgumentException("The checked flag is not from the same type as the checked variable.");
            }

            // A negative underlying value makes Convert.ToUInt64 throw OverflowException.
            ulong numFlags = Convert.ToUInt64(value);
            ulong numVariable = Convert.ToUInt64(variable);

            // Zero flags always match. For example, variable 0b0110 with flags 0b0100 gives 0b0100
            // and returns true, while flags 0b0101 also gives 0b0100 and returns false.
            return (numVariable & numFlags) == numFlags;
        }
    }
}
