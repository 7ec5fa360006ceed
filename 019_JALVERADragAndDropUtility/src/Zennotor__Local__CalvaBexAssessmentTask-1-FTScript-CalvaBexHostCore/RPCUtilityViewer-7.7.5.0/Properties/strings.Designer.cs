// Typed access to Properties/strings.resx (the texts of the progress window, progress dialog and prompts).
namespace ZalleRix.Properties
{
    public class strings
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("ZalleRix.Properties.strings", typeof(strings).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string Line_Pd1 { get { return ResourceManager.GetString("Line_Pd1", Culture); } }
        public static string Line_Pd2 { get { return ResourceManager.GetString("Line_Pd2", Culture); } }
        public static string Srting_bMsgResult { get { return ResourceManager.GetString("Srting_bMsgResult", Culture); } }
        public static string String_Access_Denied { get { return ResourceManager.GetString("String_Access_Denied", Culture); } }
        public static string String_AlreadyFile { get { return ResourceManager.GetString("String_AlreadyFile", Culture); } }
        public static string String_Boutof { get { return ResourceManager.GetString("String_Boutof", Culture); } }
        public static string String_CalculateTheTime { get { return ResourceManager.GetString("String_CalculateTheTime", Culture); } }
        public static string String_DisplayString1 { get { return ResourceManager.GetString("String_DisplayString1", Culture); } }
        public static string String_DisplayString2 { get { return ResourceManager.GetString("String_DisplayString2", Culture); } }
        public static string String_DisplayString3 { get { return ResourceManager.GetString("String_DisplayString3", Culture); } }
        public static string String_DisplayString4 { get { return ResourceManager.GetString("String_DisplayString4", Culture); } }
        public static string String_DisplayString5 { get { return ResourceManager.GetString("String_DisplayString5", Culture); } }
        public static string String_Error_Copy { get { return ResourceManager.GetString("String_Error_Copy", Culture); } }
        public static string String_FreeUpSpace { get { return ResourceManager.GetString("String_FreeUpSpace", Culture); } }
        public static string String_GBoutof { get { return ResourceManager.GetString("String_GBoutof", Culture); } }
        public static string String_Hours { get { return ResourceManager.GetString("String_Hours", Culture); } }
        public static string String_KBoutof { get { return ResourceManager.GetString("String_KBoutof", Culture); } }
        public static string String_MBoutof { get { return ResourceManager.GetString("String_MBoutof", Culture); } }
        public static string String_Minutes { get { return ResourceManager.GetString("String_Minutes", Culture); } }
        public static string String_Overrideit { get { return ResourceManager.GetString("String_Overrideit", Culture); } }
        public static string String_Seconds { get { return ResourceManager.GetString("String_Seconds", Culture); } }
        public static string String_Wait { get { return ResourceManager.GetString("String_Wait", Culture); } }
        public static string String_strFormatted { get { return ResourceManager.GetString("String_strFormatted", Culture); } }
        public static string TextBlock_DnDCenterProgress_1 { get { return ResourceManager.GetString("TextBlock_DnDCenterProgress_1", Culture); } }
        public static string TextBlock_DnDCenterProgress_2 { get { return ResourceManager.GetString("TextBlock_DnDCenterProgress_2", Culture); } }
        public static string TextBlock_DnDCenterProgress_3 { get { return ResourceManager.GetString("TextBlock_DnDCenterProgress_3", Culture); } }
        public static string TextBlock_DnDCenterProgress_4 { get { return ResourceManager.GetString("TextBlock_DnDCenterProgress_4", Culture); } }
        public static string TextBlock_DnDCenterProgress_5 { get { return ResourceManager.GetString("TextBlock_DnDCenterProgress_5", Culture); } }
        public static string Text_Timeremaining { get { return ResourceManager.GetString("Text_Timeremaining", Culture); } }
        public static string Title_Pd { get { return ResourceManager.GetString("Title_Pd", Culture); } }
    }
}
