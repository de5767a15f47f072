// Stand-in for the ChartDirector chart renderer (netchartdir_cp), which is not served: see README.md.
using System;

namespace ChartDirector
{
    /// <summary>
    /// The renderer's constants and helpers.
    /// </summary>
    public static class Chart
    {
        /// <summary>Alignment: left.</summary>
        public const int Left = 4;

        /// <summary>The colour that draws nothing.</summary>
        public const int Transparent = unchecked((int)0xff000000);

        /// <summary>
        /// Takes the licence code of the renderer. The stand-in grants nothing: no code is checked and none is accepted.
        /// </summary>
        /// <returns>false: no licence is granted.</returns>
        public static bool setLicenseCode(string licenseCode)
        {
            return false;
        }

        /// <summary>
        /// Returns a new array with the <paramref name="length"/> elements of <paramref name="data"/> from <paramref name="startIndex"/> on,
        /// fewer where the array ends before.
        /// </summary>
        public static Array arraySlice(Array data, int startIndex, int length)
        {
            int start = Math.Min(Math.Max(0, startIndex), data.Length);
            int count = Math.Min(Math.Max(0, length), data.Length - start);
            Array slice = Array.CreateInstance(data.GetType().GetElementType(), count);
            Array.Copy(data, start, slice, 0, count);
            return slice;
        }
    }
}
