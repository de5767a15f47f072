/*
 * Hands out line colours and dash patterns for chart series. Callers keep a running index for each
 * and pass it by ref. An explicit colour or line type is used as given and leaves the index
 * untouched, while a missing one takes the next default and advances the index, wrapping back to
 * the start.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Fdi.Ui.DataModel;

namespace Fdi.Ui.View.Charts
{    
    internal static class Palette
    {
        /// <summary>
        /// Ten defaults; these are the shared frozen Brushes instances, so callers get the same
        /// objects back rather than new brushes.
        /// </summary>
        private static readonly List<SolidColorBrush> DefaultColors =   new List<SolidColorBrush>{ Brushes.Blue,   Brushes.Green, Brushes.Orange, Brushes.LightBlue,
                                                                                                   Brushes.Chocolate,    Brushes.Gray, Brushes.Lime, Brushes.Pink,
                                                                                                            Brushes.Purple, Brushes.Gold    };

        public static DoubleCollection GetStrokeArrayForLineType(LineTypeT? lineType, ref int currentDefaultLineTypeIndex)
        {
            if (lineType.HasValue)return GetStrokeArrayForLineType(lineType.Value);

            // The reset is checked before use, so an index at or past the limit restarts at 0.
            // With N enum names, only indices 0 to N-2 are produced, leaving the last-declared
            // position out of the cycle; the int is then cast straight to LineTypeT.
            if(currentDefaultLineTypeIndex >= Enum.GetNames(typeof(LineTypeT)).Length -1)
            {
                //don't include EmptyLine
                currentDefaultLineTypeIndex=0;
            }

            var stroke = GetStrokeArrayForLineType((LineTypeT)currentDefaultLineTypeIndex);
            currentDefaultLineTypeIndex++;
            return stroke;            
        }

        public static SolidColorBrush GetLineColor(Color? color,ref int currentDefaultLineColorIndex)
        {
            if (color.HasValue)
            {
                // An explicit colour yields a new brush on each call.
                return new SolidColorBrush(color.Value);
            }

            // Example: index 9 returns Gold and leaves 10; the next call resets to 0, returns Blue
            // and leaves 1.
            if (currentDefaultLineColorIndex >= DefaultColors.Count)
            {
                currentDefaultLineColorIndex = 0;
            }

            var defaultColor = DefaultColors[currentDefaultLineColorIndex];
            currentDefaultLineColorIndex++;
            return defaultColor;
        }

        private static DoubleCollection GetStrokeArrayForLineType(LineTypeT lineType)
        {
            // Each call builds a new collection, so the result is not shared between series;
            // unlisted values fall back to the same pattern as SolidLine.
            switch (lineType)
            {
                case LineTypeT.SolidLine:
                    return new DoubleCollection { 1, 0 };
                case LineTypeT.DashLine:
                    return new DoubleCollection { 1,.75};
                case LineTypeT.DotLine:
                    return new DoubleCollection { 2, 1 };
                case LineTypeT.ArrowLine:
                    return new DoubleCollection { 4, 1 };
                case LineTypeT.DashDotLine:
                    return new DoubleCollection { 2, 2 };
                case LineTypeT.ShortDashLine:
                    return new DoubleCollection { 1,.25};
                case LineTypeT.ShortDashShortDashLine:
                    return new DoubleCollection{0.25, .5 };
                case LineTypeT.ShortDashLongDashLine:
                    return new DoubleCollection{ .5, 1 };
                case LineTypeT.LongDashLine:
                    return new DoubleCollection { 1, 3 };
                case LineTypeT.ShortDashDotLine:
                    return new DoubleCollection { .25, 1 };
                case LineTypeT.DotLine2:
                    return new DoubleCollection {   5, 5 };
                case LineTypeT.DashDot1:
                    return new DoubleCollection { 2, 1, 4, 1 };
                case LineTypeT.DashDot2:
                    return new DoubleCollection { 8, 1, 1, 4 };
                case LineTypeT.DashDot3:
                    return new DoubleCollection { 2, 2.5, 2, 2.5, 2.5, 2.5 };
                case LineTypeT.DashDot4:
                    return new DoubleCollection { 4, 1.5, 4, 1.5, 4, 1.5 };
                default:
                    return new DoubleCollection { 1, 0 };
            }
        }
    }
}
