/*
 * Base contract for a frame-driver configuration: each subclass loads and saves its own tag
 * section, keeps the shared sign settings, and builds its driver through a create handle.
 */
using FileInterface;


namespace FrameControl.Timing
{
    public abstract class BaseDriverSettings
    {
        public SignSettingsData ssd;
        public string DriverName;
        public bool DriverRunError;

        public abstract CreateDriverHandle CreateHandle { get; }

        public abstract void Load(SignSettingsData settings, TagReaderDataTypes Reader);
        public abstract void Save(TagReader trReader);
        public abstract FrameDriver CreateDriver();
    }
}
