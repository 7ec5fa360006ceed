/*
 * String codes for whiteboard tools and actions, canvas visibility and text alignment, kept
 * together in one class.
 */
namespace ObriTo
{
    static class WhiteBoardTool
    {
        public const string ArrowCursor = "1";
        public const string Pen = "2";
        public const string Eraser = "3";
        public const string ClearWB = "4";
        public const string CloseWB = "5";
        public const string CaptureWB = "6";
        public const string Add_Text = "7";
        public const string Shape = "8";
        public const string HighLighter = "9";
        /// <summary>
        /// At two characters, this is the only multi-character code, so matching must compare whole
        /// strings rather than first characters.
        /// </summary>
        public const string EditMode = "10";
        /// <summary>
        /// Codes repeat across groups: ShowCanvas shares "1" with ArrowCursor and HideCanvas shares
        /// "0" with LeftAllign, so the group a value is read in decides its meaning.
        /// </summary>
        public const string ShowCanvas = "1";
        public const string HideCanvas = "0";
        public const string LeftAllign = "0";
        public const string CenterAllign = "1";
        public const string RightAllign = "2";
    }
}
