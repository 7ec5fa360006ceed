namespace IxvaVan.Common
{
    public class Delegates
    {
        /// <summary>p[0] is the ViewType to show, p[1] the data handed to it.</summary>
        public delegate void RedirectUIDelegate(object[] p);

        public delegate void NotifyDelegate(object p);
    }
}
