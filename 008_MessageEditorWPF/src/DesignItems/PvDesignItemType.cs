/*
 * Kinds of design item, numbered from TextBlock at 0 to SimpleText at 7.
 */
namespace MessageEditor_WPF.DesignItems
{
    public enum PvDesignItemType
    {
        TextBlock,
        Image,
        Movie,
        XMLReader,
        RSSReader,
        LiveData,
        ScollingText,
        SimpleText
    }
}
