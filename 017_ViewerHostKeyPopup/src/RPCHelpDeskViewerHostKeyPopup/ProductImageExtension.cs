using System;
using System.Windows.Media.Imaging;

namespace ViewerHostKeyPopup
{
	public class ProductImageExtension : System.Windows.Markup.MarkupExtension
	{
		public string Suffix { get; set; }

		public ProductImageExtension(string suffix)
		{
			Suffix = suffix;
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return new BitmapImage(new Uri($@".\Images\ProductChange\{ProductInfo.ImagePrefix + Suffix}.png", UriKind.RelativeOrAbsolute));
		}
	}
}
