/*
 * Lists eight compass directions, the four sides and four corners, numbered one to eight.
 */
namespace TorleTix.UI.Themes.Controls.Base
{
    /// <summary>
    /// Уникальный идентификатор к действию.
    /// </summary>
    public enum SizingAction
    {
        West = 1,
        East = 2,
        North = 3,
        NorthWest = 4,
        NorthEast = 5,
        South = 6,
        SouthWest = 7,
        SouthEast = 8
    }
}
