/*
 * Writes WPF brushes, colors, gradient stops, points, sizes, time spans and drop-shadow effects to
 * a TagReader stream as nested tags, and rebuilds them from a TagReaderDataTypes reader. Each
 * block is written as an opening root tag, child value tags and a matching closing tag. The
 * loaders for a block body are entered after its opening tag has been read, and they consume tags
 * through the closing "/name" tag. Brushes and effects call into LoadGradientStop and LoadColor,
 * and all of them advance one shared reader. Unknown tags throw in LoadBrush, LoadDesignerBrush,
 * LoadColor, LoadGradientStop and LoadDropShadowEffect, while the brush body loaders ignore them.
 */
using MessageEditor_WPF.DesignItems;
using FileInterface;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Windows.Media.Animation;

namespace MessageEditor_WPF.Saving {
    public static class SaveExtensions {
        /// <summary>
        /// This function saves the Brush based on the root tag
        /// </summary>
        public static void SaveBrush(this Brush MyBrush, TagReader Reader) {
            // Dispatch compares the exact runtime type, so a brush of any other type, including a
            // subclass of these four, writes no tags at all.
            System.Type brushType = MyBrush.GetType();
            if (brushType == typeof(SolidColorBrush)) {
                SolidColorBrush brush = MyBrush as SolidColorBrush;
                Reader.SaveTagRoot("solidcolorbrush", true);
                brush.Color.SaveColor(Reader);
                Reader.SaveTagRoot("solidcolorbrush", false);
            }
            else if (brushType == typeof(LinearGradientBrush)) {
                LinearGradientBrush brush = MyBrush as LinearGradientBrush;
                Reader.SaveTagRoot("lineargradientbrush", true);
                // Invariant culture, so a decimal comma never meets the ", " separator.
                Reader.SaveTag("start", brush.StartPoint.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + brush.StartPoint.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
                Reader.SaveTag("end", brush.EndPoint.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + brush.EndPoint.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
                // Each stop becomes its own gradientstop block, and LoadLinearGradientBrush adds
                // the stops back in the order it reads them.
                foreach (GradientStop MyStop in brush.GradientStops) {
                    MyStop.SaveGradientStop(Reader);
                }
                
                Reader.SaveTagRoot("lineargradientbrush", false);
            }
            else if (brushType == typeof(RadialGradientBrush)) {
                RadialGradientBrush brush = MyBrush as RadialGradientBrush;
                // A radial brush writes only its gradient stops, and LoadRadialGradientBrush reads
                // back only stops.
                Reader.SaveTagRoot("radialgradientbrush", true);
                foreach (GradientStop MyStop in brush.GradientStops) {
                    MyStop.SaveGradientStop(Reader);
                }
                Reader.SaveTagRoot("radialgradientbrush", false);
            }
            else if (brushType == typeof(ImageBrush)) {

                ImageBrush brush = MyBrush as ImageBrush;
                Reader.SaveTagRoot("imagebrush", true);
                // This text is saved when the image source is not a BitmapImage (the as-cast gives
                // null and the dereference throws) or has no UriSource. On load, the text does not
                // parse as a Uri, so LoadImageBrush substitutes the placeholder artwork.
                string source = "Invalid Source";
                try {
                    source = (((ImageBrush)brush).ImageSource as System.Windows.Media.Imaging.BitmapImage).UriSource.AbsoluteUri;
                    if (source == "pack://application:,,,/MessageEditor;component/Artwork/PvControlImage2.png")
                        throw new System.Exception("Image Brush does not have a valid source.");
                }
                catch {
                }
                Reader.SaveTag("source", source);
                Reader.SaveTagRoot("imagebrush", false);

            }

        }

        /// <summary>
        /// This function saves the Color based on the root tag
        /// </summary>
        static public void SaveColor(this Color MyColor, TagReader Reader) {
            Reader.SaveTagRoot("color", true);
            // Each channel is written as its decimal byte value, so opaque red gives a=255, r=255,
            // g=0, b=0. LoadColor matches the channels by name, so their order in the file does
            // not matter.
            Reader.SaveTag("a", MyColor.A.ToString());
            Reader.SaveTag("r", MyColor.R.ToString());
            Reader.SaveTag("g", MyColor.G.ToString());
            Reader.SaveTag("b", MyColor.B.ToString());
            Reader.SaveTagRoot("color", false);
        }

        /// <summary>
        /// This function saves the GradientStop based on the root tag
        /// </summary>
        static public void SaveGradientStop(this GradientStop MyStop, TagReader Reader) {
            Reader.SaveTagRoot("gradientstop", true);
            //save fields
            MyStop.Color.SaveColor(Reader);
            // The offset is written in the current culture's number format, and LoadGradientStop
            // reads it back through DoubleResult.
            Reader.SaveTag("offset", MyStop.Offset.ToString());

            Reader.SaveTagRoot("gradientstop", false);
        }


        //Load
        /// <summary>
        /// This function loads saves the Brush reads the tag and calls on necessary brushes
        /// </summary>
        static public Brush LoadBrush(this TagReaderDataTypes Reader) {
            // Handles only the first tag read, so the caller must be positioned just before the
            // brush root. The result is null when the stream ends or the first result is invalid.
            Brush result = null;
            while (Reader.ReadNextTag()) {
                TagResults tag = Reader.Results;
                if (!tag.ResultValid)
                    break;
                switch (tag.Tag) {
                    case "solidcolorbrush":
                        return LoadSolidColorBrush(Reader);
                    case "lineargradientbrush":
                        return LoadLinearGradientBrush(Reader);
                    case "radialgradientbrush":
                        return LoadRadialGradientBrush(Reader);
                    case "imagebrush":
                        return LoadImageBrush(Reader);

                    // Any other first tag, a closing tag included, aborts loading with an
                    // exception instead of being skipped.
                    default:
                        throw new System.NotSupportedException("Not Supported: You tried to LOAD a tag that is currently not supported. [Tag Name: " + tag.Tag + "]");


                }
            }
            return result;
        }

        /// <summary>
        /// This function loads saves the Brush reads the tag and calls on necessary brushes
        /// </summary>
        static public void LoadDesignerBrush(this TagReaderDataTypes Reader, DependencyObject currentObject, DependencyProperty prop) {
            
            // This stays null when the stream ends or the first result is invalid, and the
            // property is then set to null.
            IPvDesignerBrush designerbrush = null;

            // As in LoadBrush, only the first tag is examined: the break after the switch ends the
            // loop once one brush has been built.
            while (Reader.ReadNextTag()) {
                TagResults tag = Reader.Results;
                if (!tag.ResultValid)
                    break;
                switch (tag.Tag) {
                    case "solidcolorbrush":
                        designerbrush = new DesignItems.Helpers.PvSolidColorBrush(LoadSolidColorBrush(Reader));
                        break;
                    case "lineargradientbrush":
                        designerbrush = new DesignItems.Helpers.PvGradientBrush(LoadLinearGradientBrush(Reader));
                        break;
                    case "radialgradientbrush":
                        designerbrush = new DesignItems.Helpers.PvGradientBrush(LoadRadialGradientBrush(Reader));
                        break;
                    case "imagebrush":
                        designerbrush = new DesignItems.Helpers.PvImageBrush(LoadImageBrush(Reader));
                        break;

                    case "moviebrush":

                        // MovieBrush reads its own body. Its Duration and BeginTime are then
                        // copied into a single NullAnimation inside a non-editable storyboard
                        // template titled Movie Brush.
                        DesignItems.Helpers.MovieBrush brush = DesignItems.Helpers.MovieBrush.LoadDesignerBrush(Reader) as DesignItems.Helpers.MovieBrush;
                        
                        // If currentObject does not implement IPvAnimatedUserControl, control is
                        // null and the AddStoryboardTemplate call below throws.
                        IPvAnimatedUserControl control = currentObject as IPvAnimatedUserControl;

                        //make the template
                        brush.MyStoryboardTemplate = AnimationItems.StoryboardTemplate.Empty();
                        brush.MyStoryboardTemplate.IsEditable = false;
                        brush.MyStoryboardTemplate.Title = "Movie Brush";
                        brush.MyStoryboardTemplate.MyStoryboard.Children.Add(new AnimationItems.NullAnimation() {
                            Duration = brush.Duration,
                            BeginTime = brush.BeginTime
                        });
                        
                        //add it to the control
                        control.AddStoryboardTemplate(brush.MyStoryboardTemplate);

                        //set parent of brush to the brush
                        brush.MyParent = currentObject;
                        designerbrush = brush;

                        break;

                    default:
                        throw new System.NotSupportedException("Not Supported: You tried to LOAD a tag that is currently not supported. [Tag Name: " + tag.Tag + "]");


                }
                break;
            }
            // The property receives the IPvDesignerBrush wrapper rather than the raw Brush.
            currentObject.SetValue(prop, designerbrush);

        }


        /// <summary>
        /// Called after the solidcolorbrush opening tag has been read. It returns null if no color
        /// child appears before the closing tag, and with several color children the last one wins.
        /// </summary>
        static private SolidColorBrush LoadSolidColorBrush(TagReaderDataTypes Reader) {
            SolidColorBrush brush = null;

            while (Reader.ReadNextTag()) {
                TagResults tag = Reader.Results;
                if (!tag.ResultValid) {
                    break;
                }
                if (tag.Tag == "/solidcolorbrush")
                    break;

                //Load Children
                if (tag.Tag.Equals("color")) {
                    // LoadColor consumes tags through /color, so this loop resumes at the next
                    // sibling tag.
                    brush = new SolidColorBrush(LoadColor(Reader));
                }

            }

            return brush;
        }
        static private LinearGradientBrush LoadLinearGradientBrush(TagReaderDataTypes Reader) {

            // The brush starts from WPF defaults, so a missing start or end tag leaves that point
            // at its default value.
            LinearGradientBrush brush = new LinearGradientBrush();
            while (Reader.ReadNextTag()) {
                TagResults tag = Reader.Results;
                if (!tag.ResultValid) {
                    break;
                }
                if (tag.Tag == "/lineargradientbrush")
                    break;
                //start
                if (tag.Tag.Equals("start")) {
                    // "0.5, 1" splits into "0.5" and " 1". The invariant-culture parse accepts the
                    // leading space, which gives Point(0.5, 1).
                    string[] xyStart = tag.StringResult.Split(',');
                    double x = System.Convert.ToDouble(xyStart[0], System.Globalization.CultureInfo.InvariantCulture);
                    double y = System.Convert.ToDouble(xyStart[1], System.Globalization.CultureInfo.InvariantCulture);
                    brush.StartPoint = new Point(x, y);
                }
                    //end
                else if (tag.Tag.Equals("end")) {
                    string[] xyEnd = tag.StringResult.Split(',');
                    double x = System.Convert.ToDouble(xyEnd[0], System.Globalization.CultureInfo.InvariantCulture);
                    double y = System.Convert.ToDouble(xyEnd[1], System.Globalization.CultureInfo.InvariantCulture);
                    brush.EndPoint = new Point(x, y);

                }
                    //Stop
                else if (tag.Tag.Equals("gradientstop")) {
                    brush.GradientStops.Add(LoadGradientStop(Reader));
                }


            }
            return brush;
        }
        static private RadialGradientBrush LoadRadialGradientBrush(TagReaderDataTypes Reader) {

            RadialGradientBrush brush = new RadialGradientBrush();
            while (Reader.ReadNextTag()) {
                TagResults tag = Reader.Results;
                if (!tag.ResultValid) {
                    break;
                }
                if (tag.Tag == "/radialgradientbrush")
                    break;

                if (tag.Tag.Equals("gradientstop")) {
                    brush.GradientStops.Add(LoadGradientStop(Reader));
                }

            }
            return brush;
        }

        /// <summary>
        /// Returns null when the block contains no source tag.
        /// </summary>
        static private ImageBrush LoadImageBrush(TagReaderDataTypes Reader) {
            ImageBrush brush = null;

            while (Reader.ReadNextTag()) {
                TagResults tag = Reader.Results;
                if (!tag.ResultValid) {
                    break;
                }
                if (tag.Tag == "/imagebrush")
                    break;
                //Load Children
                    if (tag.Tag.Equals("source")) {
                        try {
                            // If building the Uri or the bitmap fails, for example on the "Invalid
                            // Source" text that SaveBrush can write, the catch falls back to the
                            // built-in placeholder artwork. Both paths stretch the image with
                            // UniformToFill.
                            brush = new ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new System.Uri(tag.StringResult)));
                            brush.Stretch = Stretch.UniformToFill;
                        }
                        catch {
                        brush = new ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/MessageEditor;component/Artwork/PvControlImage2.png")));
                        brush.Stretch = Stretch.UniformToFill;
                    }
                    }

            }

            return brush;
        }


        /// <summary>
        /// This function reads the reader for specific nodes within the color tag
        /// </summary>
        static public Color LoadColor(this TagReaderDataTypes Reader) {
            // Channels missing from the block keep Transparent's values, which are A=0 with R, G
            // and B at 255. So a block holding only a=255 yields opaque white.
            Color Result = Colors.Transparent;
            while (Reader.ReadNextTag()) {
                TagResults tag = Reader.Results;
                if (!tag.ResultValid)
                    break;
                // Only the closing tag is compared case-insensitively. Channel names must be lower
                // case, or they reach the default branch and throw.
                if (tag.Tag.ToLower() == "/color")
                    break;
                switch (tag.Tag) {
                    case "a":
                        // IntResult is narrowed to a byte, so each channel value is expected to
                        // lie from 0 to 255.
                        Result.A = (byte)tag.IntResult;
                        break;
                    case "r":
                        Result.R = (byte)tag.IntResult;
                        break;
                    case "g":
                        Result.G = (byte)tag.IntResult;
                        break;
                    case "b":
                        Result.B = (byte)tag.IntResult;
                        break;
                    default:
                        throw new System.NotSupportedException("Not Supported: You tried to LOAD a tag that is currently not supported. [Tag Name: " + tag.Tag + "]");


                }
            }

            return Result;
        }

        /// <summary>
        /// This function reads the reader for specific nodes within the gradient stop tag
        /// </summary>
        static public GradientStop LoadGradientStop(this TagReaderDataTypes Reader) {
            // A stop with no offset tag keeps offset 0, and one with no color tag keeps its
            // default color.
            GradientStop stop = new GradientStop();
            while (Reader.ReadNextTag()) {
                TagResults tag = Reader.Results;
                if (!tag.ResultValid)
                    break;
                if (tag.Tag == "/gradientstop")
                    break;
                switch (tag.Tag) {
                    case "color":
                        stop.Color = LoadColor(Reader);
                        break;
                    case "offset":
                        stop.Offset = tag.DoubleResult;
                        break;

                    default:
                        throw new System.NotSupportedException("Not Supported: You tried to LOAD a tag that is currently not supported. [Tag Name: " + tag.Tag + "]");


                }
            }
            return stop;
        }




        //Other Utilities
        /// <summary>
        /// This function saves a system.windows.point structure and saves the field to the next tag
        /// </summary>
        static public void SavePoint(this System.Windows.Point myPoint, TagReader Reader, string Tag) {
            // Written in the current culture's number format with a ", " separator. LoadPoint
            // splits on the comma and parses with the current culture as well.
            Reader.SaveTag(Tag, myPoint.X + ", " + myPoint.Y);
        }
        /// <summary>
        /// This function saves a system.windows size structure and saves the field to the next tag
        /// </summary>
        static public void SaveSize(this System.Windows.Size mySize, TagReader Reader, string Tag) {
            Reader.SaveTag(Tag, mySize.Width + ", " + mySize.Height);
        }


        /// <summary>
        /// This function loads a System.Windows.Point structure from the tag reader
        /// </summary>
        static public System.Windows.Point LoadPoint(this TagReaderDataTypes Reader) {
            // This reads the current result without advancing, so the caller must already have
            // read the tag that holds the value.
            string[] xy = Reader.Results.StringResult.Split(',');
            double x = System.Convert.ToDouble(xy[0]);
            double y = System.Convert.ToDouble(xy[1]);

            return new System.Windows.Point(x, y);
        }

        /// <summary>
        /// This function loads a System.Windows.Size structure from the tag reader
        /// </summary>
        static public System.Windows.Size LoadSize(this TagReaderDataTypes Reader) {
            // The same pattern as LoadPoint: the width comes before the comma and the height after
            // it, so "800, 600" gives Size(800, 600). A negative value makes the Size constructor
            // throw.
            string[] xy = Reader.Results.StringResult.Split(',');
            double width = System.Convert.ToDouble(xy[0]);
            double height = System.Convert.ToDouble(xy[1]);

            return new System.Windows.Size(width, height);
        }


        static public void SaveTimeSpan(this System.TimeSpan? myTimeSpan, TagReader Reader, string Tag) {

            // Null is written as the word Automatic. LoadTimeSpan fails to parse that word and
            // returns null, so null round-trips. A value such as 2.5 seconds is written as
            // 00:00:02.5000000, which TimeSpan.Parse reads back.
            if (myTimeSpan.HasValue)
                Reader.SaveTag(Tag, myTimeSpan.Value.ToString());
            else
                Reader.SaveTag(Tag, "Automatic");
        }

        static public System.TimeSpan? LoadTimeSpan(this TagReaderDataTypes Reader) {
            string content = Reader.Results.StringResult;

            System.TimeSpan? myTimeSpan = null;

            try {
                myTimeSpan = System.TimeSpan.Parse(content);
            }
            catch {
                //Assume they choose automatic
            }

            return myTimeSpan;


        }


        static public System.Windows.Media.Effects.Effect Clone(this System.Windows.Media.Effects.Effect effect) {
            // The copy is made by writing the effect to an in-memory stream, rewinding it and
            // reading it back. It therefore carries only what Save writes: a drop shadow's depth,
            // direction, blur radius and color.
            TagReader Reader = new TagReader(new MemoryStream());
            Save(effect, Reader);
            Reader.SeekStart();
            TagReaderDataTypes Data = new TagReaderDataTypes(Reader);
            // LoadEffect dispatches on the current tag, so the effect's root tag is read first.
            Data.ReadNextTag();
            return LoadEffect(Data);
        }

        static public void Save(this System.Windows.Media.Effects.Effect effect, TagReader Reader) {
            // A null effect writes nothing. Any effect other than a drop shadow throws before
            // anything is written.
            if (effect != null) {
                if (effect is System.Windows.Media.Effects.DropShadowEffect) {
                    System.Windows.Media.Effects.DropShadowEffect drop = effect as System.Windows.Media.Effects.DropShadowEffect;
                    Reader.SaveTagRoot("DropShadowEffect", true);
                    Reader.SaveTag("ShadowDepth", effect.GetValue(System.Windows.Media.Effects.DropShadowEffect.ShadowDepthProperty).ToString());
                    Reader.SaveTag("Direction", effect.GetValue(System.Windows.Media.Effects.DropShadowEffect.DirectionProperty).ToString());
                    Reader.SaveTag("BlurRadius", effect.GetValue(System.Windows.Media.Effects.DropShadowEffect.BlurRadiusProperty).ToString());
                    drop.Color.SaveColor(Reader);
                    Reader.SaveTagRoot("DropShadowEffect", false);
                }
                else
                    throw new System.NotImplementedException("Could not save effect: '" + effect.GetType().FullName + "'");
            }
        }

        static public System.Windows.Media.Effects.Effect LoadEffect(this TagReaderDataTypes Reader) {
            System.Windows.Media.Effects.Effect effect = null;
            // This does not advance the reader, so the effect's root tag must already be the
            // current result, as Clone arranges.
            string result = Reader.Results.Tag;

            if (result == "DropShadowEffect")
                effect = LoadDropShadowEffect(Reader);
            else
                throw new System.NotSupportedException("Could not load unsupported effect type: '" + result + "'");
            return effect;
        }

        static private System.Windows.Media.Effects.DropShadowEffect LoadDropShadowEffect(TagReaderDataTypes Reader) {

            System.Windows.Media.Effects.DropShadowEffect result = new System.Windows.Media.Effects.DropShadowEffect();
            // The loop stops at the closing tag, at an invalid result or at the end of the stream.
            // Children may appear in any order, and an unknown child throws.
            while (Reader.ReadNextTag() && Reader.Results.ResultValid) {

                if (Reader.Results.Tag == "/DropShadowEffect")
                    break;


                switch (Reader.Results.Tag) {
                    case "ShadowDepth": result.ShadowDepth = Reader.Results.DoubleResult; break;
                    case "Direction": result.Direction = Reader.Results.DoubleResult; break;
                    case "BlurRadius": result.BlurRadius = Reader.Results.DoubleResult; break;
                    case "color": result.Color = LoadColor(Reader); break;

                    default: throw new System.NotImplementedException("Tried to load an unsupported property of 'DropShadowEffect': Property = '" + Reader.Results.Tag + "'");
                }
            }
            return result;
        }

    }
}
