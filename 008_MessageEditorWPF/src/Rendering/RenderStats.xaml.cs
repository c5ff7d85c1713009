/*
 * Times intervals with a stopwatch: Start restarts it from zero, and Stop halts it and appends the
 * elapsed milliseconds as a new line of the text box.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MessageEditor_WPF.Rendering
{
    /// <summary>
    /// Interaction logic for RenderStats.xaml
    /// </summary>
    public partial class RenderStats : Window
    {
        private Stopwatch stopwatch;

        public RenderStats()
        {
            InitializeComponent();

            stopwatch = new Stopwatch();
        }

        public void Start()
        {
            stopwatch.Restart();
        }

        public void Stop()
        {
            stopwatch.Stop();
            textBox.Text += stopwatch.ElapsedMilliseconds.ToString() + "\n";
        }
    }
}
