using System;
using System.Resources;
using System.Text;
using System.Windows.Markup;
using ViewerHostKeyPopup.Properties;

namespace ViewerHostKeyPopup
{
	public class ProdnameExtension : System.Windows.Markup.MarkupExtension
	{
		public string Key { get; }

		public ProdnameExtension(string key)
		{
			this.Key = key;
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return string.Format(strings.ResourceManager.GetString(this.Key) ?? ("!!" + this.Key + "!!"), ProductInfo.Name);
		}
	}
}
