/*
 * Shows the About dialog with the release version and the EULA text, and animates its text blocks
 * in when the window loads. The constructor puts the about text 400 pixels to the left before the
 * first render. The Loaded handler then fades and slides that text into place and drops the title
 * and subtitle in from above. Both the version and the EULA come from static members of
 * MainWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MessageEditor_WPF.FrameManager;

namespace MessageEditor_WPF.Dialogs
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();

            textBlockVersion.Text = "Version: " + MainWindow.RELEASE_VERSION;

            // The about text starts 400 pixels to the left. Until its delayed slide begins, this
            // base value is what is drawn.
            TranslateTransform translateXform = new TranslateTransform();
            translateXform.X = 0 - 400;
            
            // About_Loaded reads this transform back with an 'as' cast, so it must stay a
            // TranslateTransform or that call gets null.
            textBlockAbout.RenderTransform = translateXform;

            this.Loaded += About_Loaded;
        }

        void About_Loaded(object sender, RoutedEventArgs e)
        {
            // The text is hidden at first, so it appears only through the fade below.
            textBlockAbout.Opacity = 0;

            DoubleAnimation translateAbout = new DoubleAnimation();
            DoubleAnimation fadeAbout = new DoubleAnimation();

            translateAbout.From = 0 - 400;
            translateAbout.To = 0;
 
            translateAbout.DecelerationRatio = 1;

            translateAbout.EasingFunction = new ElasticEase()
            {
                Oscillations = 0,
                Springiness = 1.0
            };

            translateAbout.Duration = TimeSpan.FromMilliseconds(1600);

            fadeAbout.From = 0;
            fadeAbout.To = 1;
            fadeAbout.Duration = TimeSpan.FromMilliseconds(1200);

            // Timing: the fade runs from 600 to 1800 ms and the slide from 1000 to 2600 ms, so the
            // text is already half visible at -400 before it starts moving.
            translateAbout.BeginTime = TimeSpan.FromMilliseconds(1000);
            fadeAbout.BeginTime = TimeSpan.FromMilliseconds(600);

            (textBlockAbout.RenderTransform as TranslateTransform).BeginAnimation(TranslateTransform.XProperty, translateAbout);
            textBlockAbout.BeginAnimation(TextBlock.OpacityProperty, fadeAbout);


            DoubleAnimation translateTitle = new DoubleAnimation();
            DoubleAnimation translateSubtitle = new DoubleAnimation();

            translateTitle.From = 0 - 200;
            translateSubtitle.From = 0 - 200;

            translateTitle.To = 0;
            translateSubtitle.To = 0;

            translateTitle.Duration = TimeSpan.FromMilliseconds(600);
            translateSubtitle.Duration = TimeSpan.FromMilliseconds(400);

            translateTitle.AccelerationRatio = 0.9;
            translateSubtitle.AccelerationRatio = 0.9;

            // Each header gets a new transform here, replacing whatever RenderTransform the markup
            // gave it.
            TranslateTransform transformTitle = new TranslateTransform();
            TranslateTransform transformSupertitle = new TranslateTransform();

            // The -500 base value is never shown, because each animation starts at once from -200
            // and holds 0 when it ends.
            transformTitle.Y = -500;
            transformSupertitle.Y = -500;

            textBlockTitle.RenderTransform = transformTitle;
            textBlockSubtitle.RenderTransform = transformSupertitle;

            transformTitle.BeginAnimation(TranslateTransform.YProperty, translateTitle);
            transformSupertitle.BeginAnimation(TranslateTransform.YProperty, translateSubtitle);


            string eulatext = MainWindow.EULA;

            textBoxEULA.Text = eulatext;
        }
    }
}
