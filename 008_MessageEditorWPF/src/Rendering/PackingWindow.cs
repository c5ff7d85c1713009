using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FrameControl;
using MessageEditor_WPF.Rendering;

namespace MessageEditor_WPF
{
    /// <summary>
    /// Packs a sign's messages for sending: each messages\&lt;name&gt;.amfx is rendered through
    /// RenderAMFX into pack\&lt;name&gt;.amfx, one after the other, with the sign's virtual-pixel and
    /// monochrome settings. Only messages without a packed copy are rendered, as the sign's packer
    /// does for .amf files; saving a message deletes its packed copy. The window shows the
    /// progress the shared RenderingMessageHandle reports.
    /// </summary>
    public class PackingWindow : Window
    {
        private readonly string SignDirectory;
        private readonly SignConfig Sign;
        private readonly Queue<string> Pending = new Queue<string>();
        private readonly TextBlock textStatus = new TextBlock { Margin = new Thickness(10) };
        private readonly ProgressBar progressHoldTimes = new ProgressBar { Height = 16, Margin = new Thickness(10, 0, 10, 10) };
        private readonly DispatcherTimer timerProgress = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        private RenderingMessageHandle Handle;
        private EventHandler PackedHandler;
        private string CurrentName;

        public PackingWindow(string SignDirectory, SignConfig Sign)
        {
            this.SignDirectory = SignDirectory;
            this.Sign = Sign;
            Title = "Packing Messages";
            Width = 360;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var panel = new StackPanel();
            panel.Children.Add(textStatus);
            panel.Children.Add(progressHoldTimes);
            Content = panel;
            timerProgress.Tick += timerProgress_Tick;
            Loaded += PackingWindow_Loaded;
        }

        /// <summary>
        /// Shown with nothing begun (File > Pack Messages), it packs the messages that need it and
        /// closes once they are written.
        /// </summary>
        private void PackingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (Handle == null)
            {
                PackedHandler = (s, a) => Close();
                BeginPackingRequiredMessages();
            }
        }

        /// <summary>
        /// Starts packing every message that has no packed copy; the handle reports IsFinished
        /// once the last one is written.
        /// </summary>
        public RenderingMessageHandle BeginPackingRequiredMessages()
        {
            foreach (string file in Directory.GetFiles(SignDirectory + "\\messages", "*.amfx"))
                Enqueue(file);
            return Begin();
        }

        /// <summary>
        /// Packs one message (its name in messages\) and then calls Handler with this window as
        /// the sender. An .amf message is not rendered here (009's Pack packs it).
        /// </summary>
        public void BeginPackSingleMessage(string File, EventHandler Handler)
        {
            PackedHandler = Handler;
            Enqueue(SignDirectory + "\\messages\\" + Path.GetFileName(File));
            Begin();
        }

        private string PackedPath(string File)
        {
            return SignDirectory + "\\pack\\" + Path.GetFileName(File);
        }

        private void Enqueue(string File)
        {
            if (Path.GetExtension(File).Equals(".amfx", StringComparison.OrdinalIgnoreCase) && !System.IO.File.Exists(PackedPath(File)))
                Pending.Enqueue(File);
        }

        private RenderingMessageHandle Begin()
        {
            Directory.CreateDirectory(SignDirectory + "\\pack");
            Handle = new RenderingMessageHandle();
            timerProgress.Start();
            PackNext(null, null);
            return Handle;
        }

        /// <summary>
        /// Renders the next message; RenderAMFX calls back here when it has written it.
        /// </summary>
        private void PackNext(object sender, RoutedEventArgs e)
        {
            if (Pending.Count == 0)
            {
                timerProgress.Stop();
                Handle.IsFinished = true;
                PackedHandler?.Invoke(this, EventArgs.Empty);
                return;
            }
            string file = Pending.Dequeue();
            CurrentName = Path.GetFileNameWithoutExtension(file);
            var render = new RenderAMFX(file, Handle, Sign.IsVirtualPixel, Sign.IsMonochrome);
            render.RenderMessage(PackedPath(file), PackNext);
        }

        private void timerProgress_Tick(object sender, EventArgs e)
        {
            lock (Handle)
            {
                textStatus.Text = string.Format("Packing \"{0}\": slide {1} of {2}", CurrentName, Handle.CurrentFrame + 1, Handle.TotalFrameCount);
                progressHoldTimes.Maximum = Math.Max(1, Handle.TotalHoldTimes);
                progressHoldTimes.Value = Handle.CurrentHoldTime;
            }
        }
    }
}
