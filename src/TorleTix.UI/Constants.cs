using System.Windows;

namespace TorleTix.UI
{
    /// <summary>
    /// These are shared spacing steps, each one the previous doubled, except that Large is 24: 4,
    /// 8, 16, 24, 32. Thickness values built from them follow this scale.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Changing a step here moves every padding and margin built from it in both nested
        /// classes.
        /// </summary>
        public const double XLargeSpacing = 32;
        public const double LargeSpacing = 24;
        public const double NormalSpacing = 16;
        public const double SmallSpacing = 8;
        public const double XSmallSpacing = 4;

        /// <summary>
        /// Every getter builds a new Thickness on each read. Thickness is a struct, so callers get
        /// a value and cannot change the shared one.
        /// </summary>
        public static class PaddingConstants
        {
            /// <summary>
            /// Вертикальный и горизонтальный отступ.
            /// </summary>
            public static Thickness XLarge => new(XLargeSpacing);

            /// <summary>
            /// Вертикальный и горизонтальный отступ.
            /// </summary>
            public static Thickness Large => new(LargeSpacing);

            /// <summary>
            /// Вертикальный и горизонтальный отступ.
            /// </summary>
            public static Thickness Normal => new(NormalSpacing);

            /// <summary>
            /// Вертикальный и горизонтальный отступ.
            /// </summary>
            public static Thickness Small => new(SmallSpacing); // 8

            /// <summary>
            /// Вертикальный и горизонтальный отступ.
            /// </summary>
            public static Thickness XSmall => new(XSmallSpacing);

            /// <summary>
            /// Левый отступ.
            /// </summary>
            public static Thickness LeftXLarge => new(XLargeSpacing, 0, 0, 0);

            /// <summary>
            /// Левый отступ.
            /// </summary>
            public static Thickness LeftLarge => new(LargeSpacing, 0, 0, 0);

            /// <summary>
            /// Левый отступ.
            /// </summary>
            public static Thickness Left => new(NormalSpacing, 0, 0, 0);

            /// <summary>
            /// Левый отступ.
            /// </summary>
            public static Thickness LeftSmall => new(SmallSpacing, 0, 0, 0); // 8

            /// <summary>
            /// Левый отступ.
            /// </summary>
            public static Thickness LeftXSmall => new(XSmallSpacing, 0, 0, 0);

            /// <summary>
            /// Верхний отступ.
            /// </summary>
            public static Thickness TopXLarge => new(0, XLargeSpacing, 0, 0);

            /// <summary>
            /// Верхний отступ.
            /// </summary>
            public static Thickness TopLarge => new(0, LargeSpacing, 0, 0);

            /// <summary>
            /// Верхний отступ.
            /// </summary>
            public static Thickness Top => new(0, NormalSpacing, 0, 0);

            /// <summary>
            /// Верхний отступ.
            /// </summary>
            public static Thickness TopSmall => new(0, SmallSpacing, 0, 0); // 8

            /// <summary>
            /// Верхний отступ.
            /// </summary>
            public static Thickness TopXSmall => new(0, XSmallSpacing, 0, 0);

            /// <summary>
            /// Правый отступ.
            /// </summary>
            public static Thickness RightXLarge => new(0, 0, XLargeSpacing, 0);

            /// <summary>
            /// Правый отступ.
            /// </summary>
            public static Thickness RightLarge => new(0, 0, LargeSpacing, 0);

            /// <summary>
            /// Правый отступ.
            /// </summary>
            public static Thickness Right => new(0, 0, NormalSpacing, 0);

            /// <summary>
            /// Правый отступ.
            /// </summary>
            public static Thickness RightSmall => new(0, 0, SmallSpacing, 0); // 8

            /// <summary>
            /// Правый отступ.
            /// </summary>
            public static Thickness RightXSmall => new(0, 0, XSmallSpacing, 0);

            /// <summary>
            /// Нижний отступ.
            /// </summary>
            public static Thickness BottomXLarge => new(0, 0, 0, XLargeSpacing);

            /// <summary>
            /// Нижний отступ.
            /// </summary>
            public static Thickness BottomLarge => new(0, 0, 0, LargeSpacing);

            /// <summary>
            /// Нижний отступ.
            /// </summary>
            public static Thickness Bottom => new(0, 0, 0, NormalSpacing);

            /// <summary>
            /// Нижний отступ.
            /// </summary>
            public static Thickness BottomSmall => new(0, 0, 0, SmallSpacing); // 8

            /// <summary>
            /// Нижний отступ.
            /// </summary>
            public static Thickness BottomXSmall => new(0, 0, 0, XSmallSpacing);

            /// <summary>
            /// Горизонтальный размер границ.
            /// </summary>
            public static Thickness HorizontalXLarge => new(XLargeSpacing, 0, XLargeSpacing, 0);

            /// <summary>
            /// Горизонтальный размер границ.
            /// </summary>
            public static Thickness HorizontalLarge => new(LargeSpacing, 0, LargeSpacing, 0);

            /// <summary>
            /// Горизонтальный размер границ.
            /// </summary>
            public static Thickness Horizontal => new(NormalSpacing, 0, NormalSpacing, 0);

            /// <summary>
            /// Горизонтальный размер границ.
            /// </summary>
            public static Thickness HorizontalSmall => new(SmallSpacing, 0, SmallSpacing, 0); // 8

            /// <summary>
            /// Горизонтальный размер границ.
            /// </summary>
            public static Thickness HorizontalXSmall => new(XSmallSpacing, 0, XSmallSpacing, 0);

            /// <summary>
            /// Вертикальный размер границ.
            /// </summary>
            public static Thickness VerticalXLarge => new(0, XLargeSpacing, 0, XLargeSpacing);

            /// <summary>
            /// Вертикальный размер границ.
            /// </summary>
            public static Thickness VerticalLarge => new(0, LargeSpacing, 0, LargeSpacing);

            /// <summary>
            /// Вертикальный размер границ.
            /// </summary>
            public static Thickness Vertical => new(0, NormalSpacing, 0, NormalSpacing);

            /// <summary>
            /// Вертикальный размер границ.
            /// </summary>
            public static Thickness VerticalSmall => new(0, SmallSpacing, 0, SmallSpacing); // 8

            /// <summary>
            /// Вертикальный размер границ.
            /// </summary>
            public static Thickness VerticalXSmall => new(0, XSmallSpacing, 0, XSmallSpacing);
        }

        /// <summary>
        /// This holds the same values as PaddingConstants. The separate name only records whether a
        /// value is meant for Margin or for Padding, so a change here should be made in both
        /// classes to keep them matching.
        /// </summary>
        public static class MarginConstants
        {
            /// <summary>
            /// Вертикальный и горизонтальный отступ.
            /// </summary>
            public static Thickness XLarge => new(XLargeSpacing);

            /// <summary>
            /// Вертикальный и горизонтальный отступ.
            /// </summary>
            public static Thickness Large => new(LargeSpacing);

            /// <summary>
            /// Вертикальный и горизонтальный отступ.
            /// </summary>
            public static Thickness Normal => new(NormalSpacing);

            /// <summary>
            /// Вертикальный и горизонтальный отступ.
            /// </summary>
            public static Thickness Small => new(SmallSpacing); // 8

            /// <summary>
            /// Вертикальный и горизонтальный отступ.
            /// </summary>
            public static Thickness XSmall => new(XSmallSpacing);

            /// <summary>
            /// Левый отступ.
            /// </summary>
            public static Thickness LeftXLarge => new(XLargeSpacing, 0, 0, 0);

            /// <summary>
            /// Левый отступ.
            /// </summary>
            public static Thickness LeftLarge => new(LargeSpacing, 0, 0, 0);

            /// <summary>
            /// Левый отступ.
            /// </summary>
            public static Thickness Left => new(NormalSpacing, 0, 0, 0);

            /// <summary>
            /// Левый отступ.
            /// </summary>
            public static Thickness LeftSmall => new(SmallSpacing, 0, 0, 0); // 8

            /// <summary>
            /// Левый отступ.
            /// </summary>
            public static Thickness LeftXSmall => new(XSmallSpacing, 0, 0, 0);

            /// <summary>
            /// Верхний отступ.
            /// </summary>
            public static Thickness TopXLarge => new(0, XLargeSpacing, 0, 0);

            /// <summary>
            /// Верхний отступ.
            /// </summary>
            public static Thickness TopLarge => new(0, LargeSpacing, 0, 0);

            /// <summary>
            /// Верхний отступ.
            /// </summary>
            public static Thickness Top => new(0, NormalSpacing, 0, 0);

            /// <summary>
            /// Верхний отступ.
            /// </summary>
            public static Thickness TopSmall => new(0, SmallSpacing, 0, 0); // 8

            /// <summary>
            /// Верхний отступ.
            /// </summary>
            public static Thickness TopXSmall => new(0, XSmallSpacing, 0, 0);

            /// <summary>
            /// Правый отступ.
            /// </summary>
            public static Thickness RightXLarge => new(0, 0, XLargeSpacing, 0);

            /// <summary>
            /// Правый отступ.
            /// </summary>
            public static Thickness RightLarge => new(0, 0, LargeSpacing, 0);

            /// <summary>
            /// Правый отступ.
            /// </summary>
            public static Thickness Right => new(0, 0, NormalSpacing, 0);

            /// <summary>
            /// Правый отступ.
            /// </summary>
            public static Thickness RightSmall => new(0, 0, SmallSpacing, 0); // 8

            /// <summary>
            /// Правый отступ.
            /// </summary>
            public static Thickness RightXSmall => new(0, 0, XSmallSpacing, 0);

            /// <summary>
            /// Нижний отступ.
            /// </summary>
            public static Thickness BottomXLarge => new(0, 0, 0, XLargeSpacing);

            /// <summary>
            /// Нижний отступ.
            /// </summary>
            public static Thickness BottomLarge => new(0, 0, 0, LargeSpacing);

            /// <summary>
            /// Нижний отступ.
            /// </summary>
            public static Thickness Bottom => new(0, 0, 0, NormalSpacing);

            /// <summary>
            /// Нижний отступ.
            /// </summary>
            public static Thickness BottomSmall => new(0, 0, 0, SmallSpacing); // 8

            /// <summary>
            /// Нижний отступ.
            /// </summary>
            public static Thickness BottomXSmall => new(0, 0, 0, XSmallSpacing);

            /// <summary>
            /// Горизонтальный размер границ.
            /// </summary>
            public static Thickness HorizontalXLarge => new(XLargeSpacing, 0, XLargeSpacing, 0);

            /// <summary>
            /// Горизонтальный размер границ.
            /// </summary>
            public static Thickness HorizontalLarge => new(LargeSpacing, 0, LargeSpacing, 0);

            /// <summary>
            /// Горизонтальный размер границ.
            /// </summary>
            public static Thickness Horizontal => new(NormalSpacing, 0, NormalSpacing, 0);

            /// <summary>
            /// Горизонтальный размер границ.
            /// </summary>
            public static Thickness HorizontalSmall => new(SmallSpacing, 0, SmallSpacing, 0); // 8

            /// <summary>
            /// Горизонтальный размер границ.
            /// </summary>
            public static Thickness HorizontalXSmall => new(XSmallSpacing, 0, XSmallSpacing, 0);

            /// <summary>
            /// Вертикальный размер границ.
            /// </summary>
            public static Thickness VerticalXLarge => new(0, XLargeSpacing, 0, XLargeSpacing);

            /// <summary>
            /// Вертикальный размер границ.
            /// </summary>
            public static Thickness VerticalLarge => new(0, LargeSpacing, 0, LargeSpacing);

            /// <summary>
            /// Вертикальный размер границ.
            /// </summary>
            public static Thickness Vertical => new(0, NormalSpacing, 0, NormalSpacing);

            /// <summary>
            /// Вертикальный размер границ.
            /// </summary>
            public static Thickness VerticalSmall => new(0, SmallSpacing, 0, SmallSpacing); // 8

            /// <summary>
            /// Вертикальный размер границ.
            /// </summary>
            public static Thickness VerticalXSmall => new(0, XSmallSpacing, 0, XSmallSpacing);
        }
    }
}
