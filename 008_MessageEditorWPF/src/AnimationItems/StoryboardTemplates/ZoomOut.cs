/*
 * Animation template that shows a layer at three times its size and shrinks it linearly to normal
 * scale on both axes, over the time set by the speed setting. It does not read the layer's
 * position or the parent size, but it still rebuilds when they change, through the base class. The
 * speed combo, its event wiring, and the saving and loading of the speed tag work as in Bounce.
 */
using System;
using System.Windows;
using MessageEditor_WPF.DesignItems;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace MessageEditor_WPF.AnimationItems.StoryboardTemplates
{
    public class ZoomOut : StoryboardTemplate
    {
        public static String THUMBNAIL_SOURCE = @"pack://application:,,,/MessageEditor;component/Artwork/AnimationIcons/Down.png";
        public static String TITLE = "Zoom Out";
        public static String DESCRIPTION = "Zooms out of a layer.";

        /// <summary>
        /// The template is initialized first so the storyboard and settings list exist before
        /// MyParentSize's callback or RegisterControls uses them.
        /// </summary>
        public ZoomOut(IPvUserControl selectedControl, Size ParentSize)
        {
            InitializeStoryboardTemplate(selectedControl);
            MyUserControl = selectedControl;
            MyParentSize = ParentSize;

            RegisterControls();


            ThumbnailSource = THUMBNAIL_SOURCE;
            Title = TITLE;
            Description = DESCRIPTION;


            IsEditable = true;
            IsEnabled = true;
        }


        #region Storyboard Properties
        public StoryboardConfigurationSpeeds MySpeed
        {
            get { return (StoryboardConfigurationSpeeds)GetValue(MySpeedProperty); }
            set { SetValue(MySpeedProperty, value); }
        }
        /// <summary>
        /// Normal is the default speed. The enum is converted to and from the combo's index by
        /// casting, so its values must follow the item order.
        /// </summary>
        public static readonly DependencyProperty MySpeedProperty = DependencyProperty.Register("MySpeed", typeof(StoryboardConfigurationSpeeds), typeof(ZoomOut),
            new PropertyMetadata(StoryboardConfigurationSpeeds.Normal, OnMySpeedPropertyChanged));
        /// <summary>
        /// Rebuilds the scale animations for the new speed if the control is loaded. It then raises
        /// MySpeedPropertyChanged, and MyPropertyChanged unless a handler set Handled.
        /// </summary>
        private static void OnMySpeedPropertyChanged(DependencyObject DependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ZoomOut obj = DependencyObject as ZoomOut;
            StoryboardConfigurationSpeeds currentProperty = (StoryboardConfigurationSpeeds)e.NewValue;

            if (obj.MyUserControl != null && obj.MyUserControl.PvUserControlLoaded)
            {
                obj.ClearAnimation();
                obj.CreateAnimation();

            }

            if (obj.RegisteredEvents)
            {
                RoutedEventArgs newEventArgs = new RoutedEventArgs();
                if (obj.MySpeedPropertyChanged != null)
                {
                    obj.MySpeedPropertyChanged(obj, newEventArgs);
                }

                if (newEventArgs.Handled == false)
                {
                    obj.CallPropertyChangedEvent(MySpeedProperty);
                }
            }
        }
        public event RoutedEventHandler MySpeedPropertyChanged;
        #endregion


        /// <summary>
        /// Drops the old animations so CreateAnimation can add fresh ones without doubling them.
        /// </summary>
        protected override void ClearAnimation() 
        {
            mover1 = null;
            mover2 = null;

            this.MyStoryboard.Children.Clear();
        }
        /// <summary>
        /// Both axes run from 3 to 1 with the same duration and no easing. For example, speed index
        /// 2 (Fast in the combo) makes both take 1 s.
        /// </summary>
        protected override void CreateAnimation() 
        {
            mover1 = new DoubleAnimation()
            {
                From = 3,
                To = 1,
                Duration = StoryboardConfigurationControls.GetSpeedFromIndex((int)MySpeed)
            };

            mover2 = new DoubleAnimation()
            {
                From = 3,
                To = 1,
                Duration = StoryboardConfigurationControls.GetSpeedFromIndex((int)MySpeed)
            };
            
            // Targets ScaleY and ScaleX on the second child of the control's RenderTransform, so
            // that group needs a scale transform at index 1.
            Storyboard.SetTarget(mover1, this.MyUserControl as System.Windows.Controls.UserControl);
            Storyboard.SetTargetProperty(mover1, new PropertyPath("RenderTransform.Children[1].ScaleY", new object[] { }));

            Storyboard.SetTarget(mover2, this.MyUserControl as System.Windows.Controls.UserControl);
            Storyboard.SetTargetProperty(mover2, new PropertyPath("RenderTransform.Children[1].ScaleX", new object[] { }));

            this.MyStoryboard.Children.Add(mover1);
            this.MyStoryboard.Children.Add(mover2);
        }
        private DoubleAnimation mover1, mover2;


        /// <summary>
        /// Written as a storyboardtemplate block holding the class name and the speed's enum name,
        /// the form that LoadFromConfigStream reads back.
        /// </summary>
        public override void SaveToConfigStream(FileInterface.TagReader Reader)
        {
            Reader.SaveTagRoot("storyboardtemplate", true);

            Reader.SaveTag("type", (typeof(ZoomOut).Name));
            Reader.SaveTag("speed", MySpeed.ToString());

            Reader.SaveTagRoot("storyboardtemplate", false);
        }
        /// <summary>
        /// Reads tags after the base has taken 'type' and stops at the closing tag. An unknown tag
        /// throws.
        /// </summary>
        protected override void LoadStoryboardFromConfigStream(FileInterface.TagReaderDataTypes Reader)
        {
            while (Reader.ReadNextTag())
            {
                switch (Reader.Results.Tag)
                {
                    case "/storyboardtemplate":
                        {
                            return;
                        }

                    case "speed":
                        {
                            String GradientDirectionS = Reader.Results.StringResult;
                            Object GradientDirectionO = Enum.Parse(typeof(StoryboardConfigurationSpeeds), Reader.Results.StringResult);
                            this.MySpeed = (StoryboardConfigurationSpeeds)GradientDirectionO;
                            break;
                        }

                    default:
                        {
                            throw new NotImplementedException("ERROR LOADING - [StoryboardTemplate-" + typeof(ZoomOut).Name + "]: Developer has not implemented definition for tag '" + Reader.Results.Tag + "'");
                        }
                }
            }
        }
        
        protected void RegisterControls()
        {
            {
                // A single speed combo is the only setting this template offers.
                ComboBox tr = StoryboardConfigurationControls.CreateSpeedComboBox();
                tr.Loaded += new RoutedEventHandler(speed_Loaded);
                tr.Unloaded += new RoutedEventHandler(speed_Unloaded);
                this.ConfiuragtionControls.Add(tr);
            }
        }

        /// <summary>
        /// Selection is set before the handler is attached, so the sync itself does not feed back
        /// into MySpeed.
        /// </summary>
        void speed_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            combo.SelectedIndex = ((Int32)this.MySpeed);
            combo.SelectionChanged += new SelectionChangedEventHandler(speed_SelectionChanged);
        }
        /// <summary>
        /// Detaching here pairs with the subscription in speed_Loaded.
        /// </summary>
        void speed_Unloaded(object sender, RoutedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            combo.SelectionChanged -= new SelectionChangedEventHandler(speed_SelectionChanged);
        }
        /// <summary>
        /// A selection of -1 throws; any other index is cast straight to the speed enum.
        /// </summary>
        void speed_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            if (combo.SelectedIndex == -1)
            {
                throw new NotSupportedException("You have performed an action which does not follow internal logic. Please report to the developers as ERROR: 3301");
            }


            this.MySpeed = (StoryboardConfigurationSpeeds)combo.SelectedIndex;
        }
    }
}
