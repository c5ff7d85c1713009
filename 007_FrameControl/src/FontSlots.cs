namespace FrameControl
{
    /// <summary>
    /// Indices of a text layer's font, colour and text slots. Text and time layers hold five slots
    /// and draw with the first.
    /// </summary>
    public enum FontSlots
    {
        MainText = 0,
        Count = 5
    }
}
