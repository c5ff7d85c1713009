/*
 * Enumerations in the MediaInfoLib namespace grouping file options, info kinds, option queries and
 * stream kinds. Every member has an explicit number, so reordering members does not change their
 * values.
 */
namespace MediaInfoLib
{
    public enum InfoFileOptions
    {
        FileOption_Nothing = 0,
        FileOption_NoRecursive = 1,
        FileOption_CloseAll = 2,
        /// <summary>
        /// Max is 4 rather than 3, so each nonzero value is a distinct bit.
        /// </summary>
        FileOption_Max = 4,
    }

    public enum InfoKind
    {
        Name = 0,
        Text = 1,
        Measure = 2,
        Options = 3,
        NameText = 4,
        MeasureText = 5,
        Info = 6,
        HowTo = 7,
    }

    public enum InfoOptions
    {
        ShowInInform = 0,
        Support = 1,
        ShowInSupported = 2,
        TypeOfValue = 3,
    }

    public enum StreamKind
    {
        General = 0,
        Video = 1,
        Audio = 2,
        Text = 3,
        Chapters = 4,
        Image = 5,
        Menu = 6,
    }
}
