/*
 * Declares a save contract for settings written through a TagReader between named start and end
 * elements, plus a channel mapping enum.
 */
#region Using directives

using FileInterface;
using Communications.TCPCommunications;
#endregion


namespace FrameControl.Networking.Thunderbolt.Settings
{
    public interface IThunderboltSave
    {
        string ElementName { get; }
        string EndElementName { get; }
        void Save(FileInterface.TagReader tgLocal);
    }

    public enum ThunderboltColorChannelMapping
    {
        NONE,
        Default = 0x81, 
    }
}
