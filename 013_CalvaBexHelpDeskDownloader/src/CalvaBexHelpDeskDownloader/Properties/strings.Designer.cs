namespace RPCDownloader.Properties
{
    // Strongly typed access to strings.resx (toast texts)
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class strings
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal strings()
        {
        }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("RPCDownloader.Properties.strings", typeof(strings).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string String_1 => ResourceManager.GetString("String_1", resourceCulture);
        internal static string String_Downloading => ResourceManager.GetString("String_Downloading", resourceCulture);
        internal static string String_Upgrading => ResourceManager.GetString("String_Upgrading", resourceCulture);
        internal static string string_4 => ResourceManager.GetString("string_4", resourceCulture);
    }
}
