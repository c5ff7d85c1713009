/*
 * Shows one line of text sliding through a clipped strip the size of the item's box. UpdateControl
 * styles the text and scales the line to the strip's height. UpdateTime turns the slide time into
 * a fraction of one pass and from that into the line's left edge on the strip. The pass length is
 * either the set ScrollingDuration or the strip width plus the line width, covered at
 * AutomaticSpeed. Duration is never shorter than one pass, and the tags for text, duration,
 * direction and loop are written after the shared ones from the base class.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using FileInterface;
using MessageEditor_WPF.DesignItems.Properties;
using MessageEditor_WPF.Panes;
using MessageEditor_WPF.Saving;

namespace MessageEditor_WPF.DesignItems {
	/// <summary>
	/// One line of text that scrolls through its box (tag "scrollingtext"). The text is scaled to
	/// the box's height; it enters at one side and leaves at the other over ScrollingDuration
	/// (null: automatic, at AutomaticSpeed), once or, with Loop, again and again. The scroll is the
	/// item's animation, from the slide's start.
	/// </summary>
	public class PvScrollingText : PvTextBlockControlBase, IPvUserControl, IPvOutlineUserControl, IPvSavable, IPvDuplicable, IPvAnimatedUserControl, IPvUserControlEffect {
		/// <summary>
		/// Speed of an automatic scroll, in design units (sign pixels) per second.
		/// </summary>
		private const double AutomaticSpeed = 32;
		/// <summary>
		/// The text block and its outline path share one grid cell, so the outline geometry lies
		/// over the glyphs. That grid sits on a Canvas that clips to its bounds, so only the part
		/// of the line inside the box shows.
		/// </summary>
		private readonly TextBlock textBlock = new TextBlock();
		private readonly Path outline = new Path();
		private readonly Grid line = new Grid();
		private readonly Canvas strip = new Canvas { ClipToBounds = true };

		public override PvDesignItemType DesignItemType => PvDesignItemType.ScollingText;

		public IPvDesignerBrush MyForground {
			get { return MyForeground; }
			set { MyForeground = value; }
		}
		/// <summary>
		/// The same dependency property object as the base's MyForegroundProperty, so both property
		/// names read and write one value.
		/// </summary>
		public static readonly DependencyProperty MyForgroundProperty = MyForegroundProperty;

		public TimeSpan? ScrollingDuration {
			get { return (TimeSpan?)GetValue(ScrollingDurationProperty); }
			set { SetValue(ScrollingDurationProperty, value); }
		}
		public static readonly DependencyProperty ScrollingDurationProperty =
				DependencyProperty.Register(nameof(ScrollingDuration), typeof(TimeSpan?), typeof(PvScrollingText),
						new PropertyMetadata(null, (d, e) => (d as PvScrollingText).CallVisualChanged()));

		/// <summary>
		/// RightToLeft: the text moves from the right edge to the left, as a ticker.
		/// </summary>
		public FlowDirection ScrollingDirection {
			get { return (FlowDirection)GetValue(ScrollingDirectionProperty); }
			set { SetValue(ScrollingDirectionProperty, value); }
		}
		public static readonly DependencyProperty ScrollingDirectionProperty =
				DependencyProperty.Register(nameof(ScrollingDirection), typeof(FlowDirection), typeof(PvScrollingText),
						new PropertyMetadata(FlowDirection.RightToLeft, (d, e) => (d as PvScrollingText).CallVisualChanged()));

		public bool Loop {
			get { return (bool)GetValue(LoopProperty); }
			set { SetValue(LoopProperty, value); }
		}
		public static readonly DependencyProperty LoopProperty =
				DependencyProperty.Register(nameof(Loop), typeof(bool), typeof(PvScrollingText),
						new PropertyMetadata(false, (d, e) => (d as PvScrollingText).CallVisualChanged()));

		public PvScrollingText(DesignerPane MyParent, Size ParentSize, bool IsRendering)
				: base(MyParent, ParentSize, IsRendering) {
			textBlock.TextWrapping = TextWrapping.NoWrap;
			line.Children.Add(textBlock);
			line.Children.Add(outline);
			strip.Children.Add(line);
			SetContent(strip);
			// The box starts at the parent's full size. Through the base's MySize callback this
			// sizes the strip and runs UpdateControl.
			MySize = new Size(ParentSize.Width, ParentSize.Height);
			DefaultProperty = new PvPropertyScrollingTextEditorHelper(this);
		}

		/// <summary>
		/// Called from the base's MySize callback on every size change, including the silent ones
		/// from UpdateRotateSize. The strip follows the box, and the text is rescaled to the new
		/// height.
		/// </summary>
		protected override void OnMySizeChanged(Size NewSize) {
			strip.Width = NewSize.Width;
			strip.Height = NewSize.Height;
			UpdateControl();
		}

		public override void UpdateControl() {
			StyleText(textBlock, outline, TextAlignment.Left);
			strip.Background = BrushOf(MyBackground);
			// The old scale is removed before measuring, so DesiredSize is the text's natural
			// height. Example: 16 units of text in a 32-unit strip gives scale 2.
			line.LayoutTransform = null;
			line.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			// No scale is applied while the strip has no height yet (NaN before a size is set) or
			// the text measures zero high.
			if (line.DesiredSize.Height > 0 && !Double.IsNaN(strip.Height)) {
				double scale = strip.Height / line.DesiredSize.Height;
				line.LayoutTransform = new ScaleTransform(scale, scale);
			}
		}

		/// <summary>
		/// Width of the scaled line of text.
		/// </summary>
		private double LineWidth {
			get {
				// The measurement includes the LayoutTransform set by UpdateControl, so the width
				// is in strip units after scaling.
				line.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				return line.DesiredSize.Width;
			}
		}
		/// <summary>
		/// One pass: from touching the entry edge to gone at the other.
		/// </summary>
		private TimeSpan PassDuration {
			get {
				if (ScrollingDuration != null)
					return ScrollingDuration.Value;
				// Example: a 128-wide strip and a 64-wide scaled line give (128 + 64) / 32 = 6
				// seconds. An unset strip width counts as 0.
				double width = Double.IsNaN(strip.Width) ? 0 : strip.Width;
				return TimeSpan.FromSeconds((width + LineWidth) / AutomaticSpeed);
			}
		}
		/// <summary>
		/// The scroll always starts at the slide's start, so HasAnimation is true for every
		/// scrolling text, with or without templates.
		/// </summary>
		public override TimeSpan? BeginTime => TimeSpan.Zero;
		/// <summary>
		/// The longer of the templates' latest end and one pass, so the slide lasts at least long
		/// enough for the text to cross once.
		/// </summary>
		public override TimeSpan Duration => base.Duration > PassDuration ? base.Duration : PassDuration;

		public override void UpdateTime(TimeSpan CurrentTime) {
			base.UpdateTime(CurrentTime);
			double pass = PassDuration.TotalSeconds;
			// A zero or negative pass jumps straight to the end position.
			double progress = pass <= 0 ? 1 : CurrentTime.TotalSeconds / pass;
			// With Loop only the fractional part is kept: 7.5 s into a 6 s pass is 1.25 passes, so
			// the text is a quarter of the way through. Without Loop, progress is clamped to 0..1,
			// so the line stays off the strip before and after the pass.
			progress = Loop ? progress - Math.Floor(progress) : Math.Min(Math.Max(progress, 0), 1);
			double width = Double.IsNaN(strip.Width) ? 0 : strip.Width;
			double distance = progress * (width + LineWidth);
			// RightToLeft: at progress 0 the line's left edge sits on the strip's right edge, and
			// at 1 it is at -LineWidth, just gone on the left. LeftToRight mirrors this, running
			// from -LineWidth to the strip width.
			Canvas.SetLeft(line, ScrollingDirection == FlowDirection.RightToLeft ? width - distance : distance - LineWidth);
		}

		public object SelfCopy() {
			// CopyCommonTo carries the shared values; only the three scroll settings are copied
			// here.
			PvScrollingText copy = CopyCommonTo(new PvScrollingText(MyDesignerPane, MyParentSize, IsRendering));
			copy.ScrollingDuration = ScrollingDuration;
			copy.ScrollingDirection = ScrollingDirection;
			copy.Loop = Loop;
			return copy;
		}

		public override string ToString() {
			return "Scrolling Text: \"" + MyText + "\"";
		}

		public void SaveToConfigStream(TagReader TagReader) {
			TagReader.SaveTagRoot("scrollingtext", true);
			SaveCommon(TagReader);
			TagReader.SaveTag("text", MyText);
			ScrollingDuration.SaveTimeSpan(TagReader, "scrollingduration");
			TagReader.SaveTag("direction", ScrollingDirection.ToString());
			TagReader.SaveTag("loop", Loop.ToString());
			TagReader.SaveTagRoot("scrollingtext", false);
		}
		public void LoadFromConfigStream(TagReaderDataTypes Reader) {
			LoadUntil(Reader, "/scrollingtext", Tag => {
				switch (Tag.Tag) {
					case "text":
						MyText = Tag.StringResult;
						return true;
					case "scrollingduration":
						ScrollingDuration = Reader.LoadTimeSpan();
						return true;
					case "direction":
						// The name written by ScrollingDirection.ToString() is parsed back. A name
						// that is not a FlowDirection member makes Enum.Parse throw.
						ScrollingDirection = (FlowDirection)Enum.Parse(typeof(FlowDirection), Tag.StringResult);
						return true;
					case "loop":
						Loop = Tag.BoolResult;
						return true;
				}
				return false;
			});
		}
	}
}
