/*
 * Contract for objects written through a TagReader and read back from a TagReaderDataTypes.
 */
using FileInterface;

namespace MessageEditor_WPF.Saving
{
    public interface IPvSavable
    {
        void SaveToConfigStream(TagReader TagReader);
        void LoadFromConfigStream(TagReaderDataTypes Reader);
    }
}
