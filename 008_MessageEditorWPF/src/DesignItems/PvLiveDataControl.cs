using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FileInterface;
using MessageEditor_WPF.Panes;
using MessageEditor_WPF.Saving;

namespace MessageEditor_WPF.DesignItems {
	/// <summary>
	/// A date, time or temperature that the sign fills in as it shows the message (tag "live").
	/// The render writes it as a field with a font table (PvRenderSavingFrameHelper), not as
	/// pixels; the designer shows the current date or time, and dashes for the temperature, which
	/// only the sign knows. On a virtual-pixel sign the text is shown twice as large, the design
	/// being at twice the sign's pixels.
	/// </summary>
	public class PvLiveDataControl : PvTextBlockControlBase, IPvUserControl, IPvSavable, IPvDuplicable {
		private readonly TextBlock textBlock = new TextBlock();
		private bool _IsVirtualPixel;

		public override PvDesignItemType DesignItemType => PvDesignItemType.LiveData;

		public bool IsVirtualPixel {
			get { return _IsVirtualPixel; }
			set {
				_IsVirtualPixel = value;
				textBlock.LayoutTransform = value ? new ScaleTransform(2, 2) : null;
			}
		}

		public LiveDataTypes MyLiveDataType {
			get { return (LiveDataTypes)GetValue(MyLiveDataTypeProperty); }
			set { SetValue(MyLiveDataTypeProperty, value); }
		}
		public static readonly DependencyProperty MyLiveDataTypeProperty =
				DependencyProperty.Register(nameof(MyLiveDataType), typeof(LiveDataTypes), typeof(PvLiveDataControl),
						new PropertyMetadata(LiveDataTypes.Date, (d, e) => (d as PvLiveDataControl).CallVisualChanged()));

		public PvLiveDataControl(DesignerPane MyParent, Size ParentSize, bool IsRendering)
				: base(MyParent, ParentSize, IsRendering) {
			AntiAliasing = false;
			SetContent(new Border { Child = textBlock });
		}

		public override void UpdateControl() {
			// Only the characters of the sign's font table for the type (PvRenderSavingFrameHelper).
			switch (MyLiveDataType) {
				case LiveDataTypes.Date:
					MyText = DateTime.Now.ToString("M/d/yyyy");
					break;
				case LiveDataTypes.Time:
					MyText = DateTime.Now.ToString("h:mm tt", System.Globalization.CultureInfo.InvariantCulture);
					break;
				case LiveDataTypes.Temperature:
					MyText = "--°";
					break;
			}
			StyleText(textBlock, null, TextAlignment.Left);
		}

		public object SelfCopy() {
			PvLiveDataControl copy = CopyCommonTo(new PvLiveDataControl(MyDesignerPane, MyParentSize, IsRendering) { IsVirtualPixel = IsVirtualPixel });
			copy.MyLiveDataType = MyLiveDataType;
			return copy;
		}

		public override string ToString() {
			return "Live Data: " + MyLiveDataType;
		}

		public void SaveToConfigStream(TagReader TagReader) {
			TagReader.SaveTagRoot("live", true);
			SaveCommon(TagReader);
			TagReader.SaveTag("livetype", MyLiveDataType.ToString());
			TagReader.SaveTagRoot("live", false);
		}
		public void LoadFromConfigStream(TagReaderDataTypes Reader) {
			LoadUntil(Reader, "/live", Tag => {
				if (Tag.Tag != "livetype")
					return false;
				MyLiveDataType = (LiveDataTypes)Enum.Parse(typeof(LiveDataTypes), Tag.StringResult);
				return true;
			});
		}
	}
}
