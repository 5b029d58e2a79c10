/*
 * Supplies a fixed palette of UI colors in three tiers: strong base colors, pale background tints
 * and mid-tone button fills. Red, green, yellow and blue appear in each tier, and gray only as a
 * base color.
 */
namespace Pelrolia.Field.Common
{
    public static class ColorHelper
    {
        #region LColor Properties
        /// <summary>
        /// Each getter parses its hex string again on every read, and nothing is cached.
        /// </summary>
        public static Color Red => Color.FromArgb("#C0392B");
        public static Color Green => Color.FromArgb("#6AA116");
        public static Color Yellow => Color.FromArgb("#D3A71C");
        public static Color Blue => Color.FromArgb("#006EB7");
        public static Color Gray => Color.FromArgb("#7F8C8D");
        #endregion // LColor Properties

        #region LBgColor Properties
        public static Color RedBg => Color.FromArgb("#FADBD8");
        public static Color GreenBg => Color.FromArgb("#E8F3D3");
        public static Color YellowBg => Color.FromArgb("#F4E9D8");
        public static Color BlueBg => Color.FromArgb("#D1EDFF");
        #endregion // LBgColor Properties

        #region LBtnColor Properties
        public static Color RedButton => Color.FromArgb("#F3C8C8");
        public static Color GreenButton => Color.FromArgb("#D4E4B5");
        public static Color YellowButton => Color.FromArgb("#EEDCBF");
        public static Color BlueButton => Color.FromArgb("#B4DFFB");
        #endregion // LBtnColor Properties
    }
}
