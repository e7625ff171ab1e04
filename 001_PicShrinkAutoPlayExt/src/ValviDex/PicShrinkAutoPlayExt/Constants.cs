namespace ValviDex.PicShrinkAutoPlayExt
{
    internal static class Constants
    {
        public const string Quote = "\"";
        public const string AllFilesShellKey = "*\\shell\\PicShrinkAutoPlayExt.AutoPlayOnArrivalHandler";

        public const string BackgroundShellKey = "Directory\\Background\\shell\\PicShrinkAutoPlayExt.AutoPlayOnArrivalHandler";
        public const string ClassesClsidKey = "Software\\Classes\\CLSID";
        public const string JpgClassesKey = @"Software\Classes\.jpg";
        public const string ClassesAppIdKey = @"Software\Classes\AppID";

        public const string HandlerClassesKey = @"Software\Classes\AutoPlayOnArrivalHandler";
        public const string ProgId = "com.valvidex.PicShrinkAutoPlayExt.AutoPlayOnArrivalHandler";

        public const string ClassIdKey = @"Software\Classes\CLSID\{88EDF076-AE3B-4249-9315-31EE418AE00D}";

        public const string ProgIdClassIdKey = @"com.valvidex.PicShrinkAutoPlayExt.AutoPlayOnArrivalHandler\CLSID";

        public const string BackgroundShellProgIdKey = @"Software\Classes\Directory\Background\shell\com.valvidex.PicShrinkAutoPlayExt.AutoPlayOnArrivalHandler";
        public const string AppIdKey = @"AppID";
        public const string ClassName = @"ValviDex.PicShrinkAutoPlayExt.AutoPlayOnArrivalHandler";

        public const string HandlerSubKey = "Handler";
    }
}
