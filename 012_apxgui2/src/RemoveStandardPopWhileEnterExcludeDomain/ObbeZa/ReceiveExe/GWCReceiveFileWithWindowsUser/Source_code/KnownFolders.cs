namespace KnownFolderPaths
{
    public enum KnownFolder
    {
        Desktop,
        Documents,
        Downloads,
        Music,
        Pictures,
        Videos
    }
}
