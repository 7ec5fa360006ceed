/*
 * Integer codes for twelve kinds of drawable shape, numbered consecutively from zero.
 */
namespace ObriTo
{
    /// <summary>
    /// Values run from 0 to 11 with no gaps, so any valid shape code lies in that range.
    /// </summary>
    static class ShapeType
    {
        public const int Ellipse = 0;
        public const int Rectangle = 1;
        public const int Triangle = 2;
        public const int Arrow = 3;
        public const int SolidArrow = 4;
        public const int Line = 5;
        public const int ArrowHead = 6;
        public const int Pentagon = 7;
        public const int Hexagon = 8;
        public const int Star = 9;
        public const int Rhombus = 10;
        public const int BigO = 11;
    }
}
